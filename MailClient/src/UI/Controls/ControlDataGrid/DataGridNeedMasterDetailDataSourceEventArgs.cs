/*
 * Carries a grid's request for a master-detail data source: the column involved and the
 * ControlDataGrid to fill, both fixed at construction. Handlers can set CancelDropDown to true to
 * ask that the drop-down not open.
 */
using System;

namespace MailClient.UI.Controls.ControlDataGrid
{
    public class DataGridNeedMasterDetailDataSourceEventArgs : EventArgs
    {
        private DataGridColumn column;
        public DataGridColumn Column
        {
            get { return column; }
        }

        private ControlDataGrid masterDetailDataGrid;
        public ControlDataGrid MasterDetailDataGrid
        {
            get { return masterDetailDataGrid; }
        }

        /// <summary>
        /// Starts false, and nothing in this class sets it, so only handlers change it.
        /// </summary>
        private bool cancelDropDown;
        public bool CancelDropDown
        {
            get { return cancelDropDown; }
            set { cancelDropDown = value; }
        }


        public DataGridNeedMasterDetailDataSourceEventArgs(DataGridColumn column, ControlDataGrid masterDetailDataGrid)
        {
            this.column = column;
            this.masterDetailDataGrid = masterDetailDataGrid;
        }
    }
}
