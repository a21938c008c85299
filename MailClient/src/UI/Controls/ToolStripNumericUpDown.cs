/*
 * Hosts a NumericUpDown in a ToolStrip and exposes the inner control. Value clamps assignments
 * into the control's Minimum to Maximum range instead of passing out-of-range values on. The
 * control's ValueChanged is re-raised with this item as sender.
 */
using System.Windows.Forms;

namespace MailClient.UI.Controls {
 public class ToolStripNumericUpDown : ToolStripControlHost {
  // Methods
  public ToolStripNumericUpDown()
   : base(new NumericUpDown()) {

  }

  // Properties
  public NumericUpDown NumericUpDownControl {
   get {
    return this.Control as NumericUpDown;
   }
  }

  public decimal Value {
   get { return this.NumericUpDownControl.Value; }
   // For example, with range 0 to 100, setting 150 stores 100 and setting -5 stores 0.
   set { this.NumericUpDownControl.Value = System.Math.Max(this.NumericUpDownControl.Minimum, System.Math.Min(this.NumericUpDownControl.Maximum, value)); }
  }

  /// <summary>
  /// The host calls these when the control is attached or detached, so the forwarding handler is
  /// added and removed with it.
  /// </summary>
  protected override void OnSubscribeControlEvents(Control control) {
   base.OnSubscribeControlEvents(control);
   NumericUpDown n = (NumericUpDown)control;
   n.ValueChanged += new System.EventHandler(OnValueChanged);
  }

  protected override void OnUnsubscribeControlEvents(Control control) {
   base.OnUnsubscribeControlEvents(control);
   NumericUpDown n = (NumericUpDown)control;
   n.ValueChanged -= new System.EventHandler(OnValueChanged);
  }

  public event System.EventHandler ValueChanged;
  private void OnValueChanged(object sender, System.EventArgs e) {
   if (ValueChanged != null)
    ValueChanged(this, e);
  }
 }

}
