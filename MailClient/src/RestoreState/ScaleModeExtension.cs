using System.Windows.Forms;

namespace MailClient.RestoreState;
public static class ScaleModeExtension
{
    /// <summary>
    /// Returns the binding scale mode of the control only if it is set on the container - prevents using topmost window's scale factor.
    /// </summary>
    /// <returns></returns>
    public static AutoScaleMode GetScaleMode(this ContainerControl c)
    {
        // Inherit resolves through ContainerControl parents. A parentless control or a parent that
        // is not a ContainerControl gives None. Example: a top-level Form set to Inherit returns
        // None, so Load skips DPI rescaling.
        if (c.AutoScaleMode == AutoScaleMode.Inherit)
        {
            if (c.Parent != null)
            {
                if (c.Parent is ContainerControl parent)
                {
                    return GetScaleMode(parent);
                }
            }
            return AutoScaleMode.None;
        }
        return c.AutoScaleMode;
    }
}
