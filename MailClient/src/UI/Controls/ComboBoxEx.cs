using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.Collections;

namespace MailClient.UI.Controls {
    /// <summary>
    /// A combo box whose drop-down is a ControlDataGrid with one selectable row per item;
    /// SelectedIndexChanged is raised whenever the grid's focused row changes.
    /// </summary>
    public class ComboBoxEx : ComboBoxControl {
        
        private ControlDataGrid.ControlDataGrid controlDataGrid;
        
        public event EventHandler<EventArgs> SelectedIndexChanged;
        public event EventHandler<ComboBoxOwnerDrawEventArgs> OwnerDraw;
        
        public ControlDataGrid.ControlDataGrid DataGrid {
            get {
                return controlDataGrid;
            }
        }

        /// <summary>
        /// Gets whether the <see cref="ComboBoxEx"/> will use the letter lookup to iterate through the items.
        /// </summary>
        public bool UseLetterLookup {
            get {
                return controlDataGrid.UseLetterLookup;
            }
            set {
                controlDataGrid.UseLetterLookup = value;
            }
        }

        /// <summary>
        /// The grid passed to the base constructor becomes the drop-down; here it is set up as a
        /// single-select, read-only list without headers that takes the combo's width.
        /// </summary>
        public ComboBoxEx() : base(new ControlDataGrid.ControlDataGrid()) {
            controlDataGrid = (ControlDataGrid.ControlDataGrid)this.Control;
            controlDataGrid.AutomaticallyResizeColumnsToFit = true;
            controlDataGrid.AutoHeight = true;
            controlDataGrid.BackColor = SystemColors.Window;
            controlDataGrid.BindingFontSelectionProperty = null;

            controlDataGrid.CellSpacing = new Padding(4, 1, 4, 1);
            controlDataGrid.ColumnHeaderContextMenuStrip = null;
            controlDataGrid.ColumnHeaderHeight = 20;
            controlDataGrid.ColumnHeaderSpacing = new Padding(4, 1, 4, 1);
            controlDataGrid.UseDoubleBuffering = false;
            controlDataGrid.Editable = false;
            controlDataGrid.FocusedIndex = -1;
            controlDataGrid.FocusedItem = null;
            controlDataGrid.HideSelection = false;
            controlDataGrid.HighlightedFontStyle = FontStyle.Bold;
            controlDataGrid.HoverSelection = true;
            controlDataGrid.Location = new Point(0, 0);
            controlDataGrid.MultiLine = false;
            controlDataGrid.MultilineHorizontalMargin = 2;
            controlDataGrid.MultilineLineHeight = 17;
            controlDataGrid.MultilineMaxNumberOfLines = 2;
            controlDataGrid.MultilineVerticalMargin = 2;
            controlDataGrid.MultiSelect = false;
            controlDataGrid.NoDataContextMenuStrip = null;
            controlDataGrid.OwnerDraw = false;
            controlDataGrid.RowCount = 0;
            controlDataGrid.RowHeight = 17;
            controlDataGrid.ShowColumnHeader = false;
            controlDataGrid.Size = new Size(Width, 160);
            controlDataGrid.Margin = new Padding(0, 0, 0, 0);
            controlDataGrid.ScrollDownWithNewItems = false;
            controlDataGrid.FocusedIndexChanged += new EventHandler<EventArgs>(controlDataGrid_FocusedIndexChanged);
            controlDataGrid.LostFocus += new EventHandler(controlDataGrid_LostFocus);
            controlDataGrid.KeyDown += new KeyEventHandler(controlDataGrid_KeyDown);
        }
        
        public void ForceDropDown() {
            // Does nothing while the drop-down is already open.
            if (!buttonPushed) {
                buttonPushed = true;
                ShowDropDown();
                this.Invalidate();
            }
        }
        
        private void controlDataGrid_KeyDown(object sender, KeyEventArgs e) {
            // dataGrid key stroke processed only if the control has focus
            
            if (e.KeyCode == Keys.Escape) {
                HideDropDown();
                return;
            }
        
            if (e.KeyCode == Keys.Return) {
                // Return selects the row under the mouse pointer, because HoverSelection moves the
                // highlight without changing the focused row.
                DataGrid.FocusedItem = DataGrid.HoveredItem;
                HideDropDown();
                if (SelectedIndexChanged != null)
                    SelectedIndexChanged(this, EventArgs.Empty);
            }
        }
        
        private void controlDataGrid_LostFocus(object sender, EventArgs e) {
            // Closes only while this application has an active form, so switching to another
            // program does not close the drop-down.
            if (buttonPushed && !DataGrid.Focused && Form.ActiveForm != null) {
                HideDropDown();
            }
        }

        /// <summary>
        /// Gets the client area.
        /// </summary>
        /// <returns>The client area with the control borders (either 3d or simple) substracted</returns>
        private Rectangle clientAreaRectangle {
            get {
                Rectangle rect = this.ClientRectangle;
                if (BorderStyle == BorderStyle.Fixed3D) {
                    Size sz = SystemInformation.Border3DSize;
                    rect.Inflate(-sz.Width, -SystemInformation.Border3DSize.Height);
                } else if (BorderStyle == BorderStyle.FixedSingle) {
                    Size sz = SystemInformation.BorderSize;
                    rect.Inflate(-sz.Width, -SystemInformation.BorderSize.Height);
                }
                // Leaves room on the right for the drop-down button, which is as wide as a
                // vertical scroll bar; the result is never negative.
                rect.Width = rect.Right - SystemInformation.VerticalScrollBarWidth;
                if (rect.Width <= 0)
                    rect.Width = 0;

                return rect;
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            if (OwnerDraw != null) {
                OwnerDraw(this, new ComboBoxOwnerDrawEventArgs(e.Graphics, clientAreaRectangle, this.buttonPushed));
            } 
            else if (DataGrid.FocusedIndex > -1) {
                // Without an OwnerDraw handler, the selected row is drawn as the combo's content.
                DataGrid.DrawRowToGraphics(e.Graphics, DataGrid.FocusedIndex, 0, 0);
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Gets the list of objects in the <see cref="ControlDataGrid"/>.
        /// </summary>
        public IList DataSource {
            get {
                return DataGrid.DataSource;
            }
        }

        /// <summary>
        /// Sets the data source of the <see cref="ComboBoxEx"/>.
        /// </summary>
        /// <typeparam name="TItem">The type of items in the source.</typeparam>
        /// <param name="source">The data source.</param>
        public void SetDataSource<TItem>(IBindableList<TItem> source) {
            (Control as ControlDataGrid.ControlDataGrid).SetDataSource(source);
        }


        private void controlDataGrid_FocusedIndexChanged(object sender, EventArgs e) {
            if (SelectedIndexChanged != null) {
                SelectedIndexChanged(this, EventArgs.Empty);
            }
            
            // A focus change that does not happen while the drop-down is showing closes the
            // drop-down.
            if (!showing) {
                this.HideDropDown();
            }
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            if (controlDataGrid != null)
                controlDataGrid.Width = Width;
        }

        /// <summary>
        /// Calculates the screen location of the dropdown, placing it above the control when it does not fit below.
        /// </summary>
        /// <returns>The calculated location for the dropdown.</returns>
        protected override Point CalculateDropDownLocation() {
            Point point = new Point(0, Height);

            Point screen=this.PointToScreen(point);
            Point form=ParentForm.PointToScreen(point);

				
            Rectangle rcScreen = Screen.FromControl(this).WorkingArea;
					
            // Opens the drop-down above the control when it would run past the bottom of the
            // screen's working area. Example: control 20 high, grid 160, so Y moves up by 180.
            if (screen.Y + DataGrid.Height > rcScreen.Bottom) {
                screen.Y -= (DataGrid.Height + Height);
            }
				
            screen.X--; // For the border.

            return screen;

        }

    }
}
