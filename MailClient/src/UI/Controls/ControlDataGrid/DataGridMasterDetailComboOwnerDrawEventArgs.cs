/*
 * Immutable event data for owner-drawing a master-detail combo cell in a data grid. The
 * constructor fixes the column, Graphics surface, cell rectangle, bound data object, colours,
 * background brush and selection state. Read-only properties then hand each of these to the
 * drawing handler.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using Microsoft.DotNetRulz.UI.Localization;
using Microsoft.DotNetRulz.UI.Controls.DataGrid;
using Microsoft.DotNetRulz.UI.Controls;

namespace MailClient.UI.Controls.ControlDataGrid {
    public class DataGridMasterDetailComboOwnerDrawEventArgs : EventArgs {
        #region ** fields

        private readonly DataGridColumn column;
        private readonly Graphics graphics;
        private readonly Rectangle clientRectangle;
        /// <summary>
        /// The row's bound item, typed as object, so a handler must cast it to the type it expects.
        /// </summary>
        private readonly object dataObject;
        private readonly Color foreColor;
        private readonly Color backColor;
        private readonly Brush backBrush;
        /// <summary>
        /// Row and cell selection are separate flags, so a cell can belong to a selected row
        /// without itself being selected.
        /// </summary>
        private readonly bool rowSelected;
        private readonly bool cellSelected;

        #endregion

        #region ** initialization

        /// <summary>
        /// Each argument is stored as given, without copying or validation.
        /// </summary>
        public DataGridMasterDetailComboOwnerDrawEventArgs(
            DataGridColumn column,
            Graphics graphics,
            Rectangle clientRectangle,
            object dataObject,
            Color foreColor,
            Color backColor,
            Brush backBrush,
            bool rowSelected,
            bool cellSelected) {

            this.column = column;
            this.graphics = graphics;
            this.clientRectangle = clientRectangle;
            this.dataObject = dataObject;
            this.foreColor = foreColor;
            this.backColor = backColor;
            this.backBrush = backBrush;
            this.rowSelected = rowSelected;
            this.cellSelected = cellSelected;
        }

        #endregion

        #region ** properties

        public DataGridColumn Column {
            get { return column; }
        }

        public Graphics Graphics {
            get { return graphics; }
        }

        public Rectangle ClientRectangle {
            get { return clientRectangle; }
        }

        public object DataObject {
            get { return dataObject; }
        }

        public Color ForeColor {
            get { return foreColor; }
        }

        public Color BackColor {
            get { return backColor; }
        }

        public Brush BackBrush {
            get { return backBrush; }
        }

        public bool RowSelected {
            get { return rowSelected; }
        }

        public bool CellSelected {
            get { return cellSelected; }
        }

        #endregion
    }
}
