/*
 * Persists and restores the on-screen placement of a form and of chosen child controls through
 * Program.Settings. Per-control flags arrive through the designer-extender properties
 * RestoreLocation and RestoreSplitter. Flags for the parent form are kept in one FormProperties
 * object, and flags for every other control sit in a dictionary of ControlProperties. EndInit
 * hooks the parent form's first show. At that point the stored window placement, control bounds
 * and splitter distances are read and applied. On Closed the current values are written back, once
 * per component. Settings keys take the form settingsPath + "\" + controlName + "." + valueName.
 */
using MailClient.Common.UI;
using MailClient.Common.UI.Forms;
using MailClient.ErrorReporter;
using MailClient.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MailClient.RestoreState;

[ToolboxBitmap(typeof(RealPosition)), ToolboxItem(true)]
[ProvideProperty("RestoreSplitter", typeof(SplitContainer))]
[ProvideProperty("RestoreLocation", typeof(Control))]
public class RealPosition : Component, IExtenderProvider, ISupportInitialize
{
    /// <summary>
    /// Copied into FormProperties on load and in GetRestoreBounds. Changing these flags after the
    /// form has loaded has no effect until the next load.
    /// </summary>
    private bool saveSize = true;
    private bool restoreState = true;
    private string settingsPath;
    private Form parentForm;
    private FormProperties formProperties;
    /// <summary>
    /// Holds one entry per non-form control that has been queried or set through the extender.
    /// Every control in this dictionary is loaded on show and saved on close.
    /// </summary>
    private readonly Dictionary<Control, ControlProperties> properties;
    private bool saveWindowState;
    /// <summary>
    /// Counts completed saves in parentForm_Closed, so settings are written at most once even if
    /// Closed is raised again.
    /// </summary>
    private int savedTimes;

    #region Constructors

    public RealPosition()
    {
        settingsPath = "RestoreState.RealPosition";
        properties = new Dictionary<Control, ControlProperties>();
    }

    public RealPosition(IContainer parent)
        : this()
    {
        parent.Add(this);
        InitializeComponent();
    }
    #endregion

    #region Public Properties

    [Category("RealPosition")]
    [DefaultValue("RestoreState.RealPosition")]
    [Description("Database setting path to store controls' positions")]
    public string SettingsPath
    {
        set => settingsPath = value;
        get => settingsPath;
    }

    [Category("RealPosition")]
    [DefaultValue(true)]
    [Description("Specifies whether control size should be saved")]
    public bool SaveSize
    {
        set => saveSize = value;
        get => saveSize;
    }

    [Category("RealPosition")]
    [DefaultValue(false)]
    [Description("Specifies whether control state should be saved")]
    public bool SaveWindowState
    {
        set => saveWindowState = value;
        get => saveWindowState;
    }

    [DefaultValue(true)]
    public bool RestoreState
    {
        set => restoreState = value;
        get => restoreState;
    }

    [DefaultValue(false)]
    public bool ShowWithoutActivation { get; set; }


    [DefaultValue(null)]
    [Browsable(false)]
    public Form Parent
    {
        // Outside design mode the parent can be assigned only once. Any later assignment throws,
        // even when it repeats the same form.
        set
        {
            if (!DesignMode && parentForm != null)
            {
                throw new InvalidOperationException();
            }
            parentForm = value;
        }
        get => parentForm;
    }

    private ControlProperties this[Control key]
    {
        // Getting a value also creates the entry. Because of this, merely reading a control's
        // flag, including the designer's ShouldSerialize check, enrols that control for Load and
        // Save.
        get
        {
            if (properties.TryGetValue(key, out var value))
            {
                return value;
            }
            value = new ControlProperties(key);
            properties[key] = value;
            return value;
        }
    }
    #endregion

    #region Public Methods

    [Description("Save and restore Control's position and size")]
    [Category("RealPosition")]
    public bool GetRestoreLocation(Control c)
    {
        // The form is kept apart from the dictionary because its placement is handled through a
        // native WINDOWPLACEMENT rather than plain bounds. The first form passed in becomes the
        // one FormProperties instance.
        if (c is Form)
        {
            if (formProperties == null)
            {
                formProperties = new FormProperties((Form)c);
            }
            return formProperties.restoreLocation;
        }
        return this[c].restoreLocation;
    }

    public void SetRestoreLocation(Control c, bool val)
    {
        if (c is Form)
        {
            if (formProperties == null)
            {
                formProperties = new FormProperties((Form)c);
            }
            formProperties.restoreLocation = val;
        }
        else
        {
            this[c].restoreLocation = val;
        }
    }

    /// <summary>
    /// Every Control is offered RestoreLocation. RestoreSplitter is limited to SplitContainer by
    /// its ProvideProperty attribute.
    /// </summary>
    bool IExtenderProvider.CanExtend(object o)
    {
        if (o is Control)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The designer serializes the property only when it is true. For the form it stays false until
    /// a FormProperties object exists.
    /// </summary>
    private bool ShouldSerializeRestoreLocation(Control c)
    {
        if (c is Form)
        {
            if (formProperties == null)
            {
                return false;
            }
            return formProperties.restoreLocation;
        }
        return this[c].restoreLocation;
    }

    private void ResetRestoreLocation(Control c)
    {
        if (c is Form)
        {
            if (formProperties != null)
            {
                formProperties.restoreLocation = false;
            }
        }
    }

    [Description("Save and restore Splitter's position")]
    [Category("RealPosition")]
    public bool GetRestoreSplitter(SplitContainer c)
    {
        return this[c].restoreSplitter;
    }

    public void SetRestoreSplitter(SplitContainer c, bool val)
    {
        this[c].restoreSplitter = val;
    }

    private bool ShouldSerializeRestoreSplitter(SplitContainer c)
    {
        return this[c].restoreSplitter;
    }

    private void ResetRestoreLocation(SplitContainer c) { }

    /// <summary>
    /// Reads the stored normal-state rectangle without showing the form, for callers that need the
    /// bounds beforehand. The separator is appended locally here, so the settingsPath field is left
    /// unchanged.
    /// </summary>
    public Rectangle GetRestoreBounds()
    {
        if (formProperties == null)
        {
            return Rectangle.Empty;
        }

        formProperties.saveSize = saveSize;
        formProperties.saveWindowState = saveWindowState;
        formProperties.restoreState = restoreState;
        // With doNotSet the stored BoundsWidth and BoundsHeight are still applied to form.Size
        // when saveSize is on. SetState is not called, so the window state and location are left
        // alone.
        formProperties.Load(settingsPath + "\\", doNotSet: true);
        var placement = formProperties.Placement;
        return placement.rcNormalPosition.ToRectangle();
    }

    #endregion

    #region EventHandlers

    private void parentForm_Closed(object sender, EventArgs e)
    {
        try
        {
            // Only the first Closed event saves anything. savedTimes is incremented only after
            // every save has succeeded.
            if (savedTimes == 0)
            {
                if (formProperties != null)
                {
                    formProperties.Save(settingsPath);
                }

                foreach (var control in properties.Values)
                {
                    control.Save(settingsPath);
                }

                savedTimes++;
            }
        }
        catch (ObjectDisposedException exception)
        {
            // Attaches the form's name, type, save count and disposed state to the exception, so
            // whoever handles or reports it can see which form failed.
            exception.Data["Name"] = parentForm?.Name;
            exception.Data["Type"] = parentForm?.GetType().ToString();
            exception.Data["Times"] = savedTimes.ToString();
            exception.Data["Disposed"] = parentForm?.IsDisposed.ToString();

            // When the failure happens during the first save, the exception is rethrown to the
            // caller with the extra data attached.
            if (savedTimes > 0)
            {
                Program.ErrorReporterFactory.Create().ReportException(exception, ReporterMode.Safe);
            }
            else
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Runs once, before the first show. It copies the component's flags into FormProperties, loads
    /// the form placement, then loads each child control with layout suspended, and finally applies
    /// the window state.
    /// </summary>
    private void parentForm_Load(object sender, EventArgs e)
    {
        // Closed is subscribed here rather than in EndInit, so only a form whose load handler ran
        // will save its settings.
        parentForm.Closed += parentForm_Closed;

        try
        {
            // This assumes formProperties already exists, created by a Get or SetRestoreLocation
            // call for the form. Without it, this line throws, and the catch below swallows the
            // exception, so nothing is restored.
            formProperties.saveSize = saveSize;
            formProperties.saveWindowState = saveWindowState;
            formProperties.restoreState = restoreState;
            formProperties.showWithoutActivation = ShowWithoutActivation;

            // Mutates the field, so the later Save in parentForm_Closed uses the same trailing
            // separator as this Load.
            settingsPath += "\\";

            if (!CommonUIUtils.DesignMode)
            {
                formProperties.Load(settingsPath);
            }

            // Suspending the whole control tree lets the many size and location changes below be
            // applied without a layout pass after each one.
            formProperties.SuspendLayoutAll();
            try
            {
                foreach (var c in properties.Values)
                {
                    c.Load(settingsPath);
                }
            }
            finally
            {
                // Layout is resumed without performing it. SetState then sets the final bounds.
                formProperties.ResumeLayoutAll(performLayout: false);
            }
            formProperties.SetState();
        }
        catch (Exception)
        {
        }
    }
    #endregion


    #region Private Methods

    private void InitializeComponent()
    {
    }

    public void BeginInit()
    {
    }

    /// <summary>
    /// Hooks loading at the end of designer initialization, when Parent has already been assigned.
    /// A BorderlessForm is hooked through BeforeFirstShow instead of Load. If no parent is set,
    /// nothing is restored or saved.
    /// </summary>
    public void EndInit()
    {
        if (parentForm is BorderlessForm borderlessForm)
        {
            borderlessForm.BeforeFirstShow += parentForm_Load;
        }
        else
        {
            if (parentForm != null)
            {
                parentForm.Load += parentForm_Load;
            }
        }
    }
    #endregion

    /// <summary>
    /// Carries the restore flags for the parent form and builds a native WINDOWPLACEMENT from the
    /// settings. Load fills placement, SetState applies it to the form, and Save reads the live
    /// placement back.
    /// </summary>
    private class FormProperties
    {
        private readonly Form form;
        /// <summary>
        /// Filled only by Load when restoreLocation is set. Until then it is all zero, which
        /// SetState would treat as neither maximized nor minimized.
        /// </summary>
        private WinApi.WINDOWPLACEMENT placement;
        /// <summary>
        /// Records each ToolStrip's AutoSize value while layout is suspended, so resumeRecursive
        /// can restore it. Dictionary.Add throws on a repeated key, so SuspendLayoutAll is expected
        /// to run once per instance.
        /// </summary>
        private readonly Dictionary<ToolStrip, bool> autosizeCache;

        public bool restoreLocation;

        public bool saveSize;

        public bool saveWindowState;

        public bool restoreState;

        public bool showWithoutActivation;

        /// <summary>
        /// The restored bounds had their size scaled for DPI while the monitor
        /// scale factor was unknown at initialization.
        /// </summary>
        private bool restoredBoundsSizeScaledForDpi;

        public WinApi.WINDOWPLACEMENT Placement => placement;

        public FormProperties(Form form)
        {
            this.form = form;
            autosizeCache = new Dictionary<ToolStrip, bool>();
        }

        /// <summary>
        /// Builds placement in this order: maximize flag, normal rectangle, maximized point, show
        /// command, startup override, no-activate variant, and finally a cascade away from
        /// same-type windows. Each step reads or overwrites what the previous steps set.
        /// </summary>
        public void Load(string settingsPath, bool doNotSet = false)
        {
            // Reset on every call, so SetState rescales only after a load that actually scaled the
            // stored bounds.
            restoredBoundsSizeScaledForDpi = false;
            string prefix = settingsPath + form.Name + "." + "";
            if (restoreLocation)
            {
                placement = new WinApi.WINDOWPLACEMENT();
                placement.length = Marshal.SizeOf(placement);

                int left, top, right, bottom;

                Settings.Settings settings = Program.Settings;

                placement.flags = settings.GetDynamicKeyBoolValue(prefix + "RestoreToMaximize") ? WinApi.Win32.WPF_RESTORETOMAXIMIZED : 0;

                // This size pre-pass runs only for GetRestoreBounds. It clamps the stored size to
                // the working area of its screen, then rescales it by the current form scale over
                // the saved scale. For example, saved 1.5 and current 1.0 give a multiplier of
                // about 0.67.
                if (saveSize && doNotSet && settings.TryGetDynamicKeyIntValue(prefix + "BoundsWidth", out var width) && settings.TryGetDynamicKeyIntValue(prefix + "BoundsHeight", out var height))
                {
                    Screen screen = Screen.FromRectangle(new Rectangle(form.Location, new Size(width, height)));
                    Size actualSize = new Size(Math.Min(screen.WorkingArea.Width, width), Math.Min(screen.WorkingArea.Height, height));

                    if (settings.TryGetDynamicKeyFloatValue(prefix + "ScaleFactor", out var savedScaleFactor)
                        && form.GetScaleMode() != AutoScaleMode.None)
                    {
                        float newMultiplier = form.GetScaleFactor().Width / savedScaleFactor;
                        actualSize = ScaleUtils.Scale(new SizeF(newMultiplier, newMultiplier), actualSize);
                    }

                    form.Size = actualSize;
                }


                // All four edges must be stored. If any one is missing, the form's current bounds
                // are used instead.
                if (settings.TryGetDynamicKeyIntValue(prefix + "Left", out left)
                    && settings.TryGetDynamicKeyIntValue(prefix + "Top", out top)
                    && settings.TryGetDynamicKeyIntValue(prefix + "Right", out right)
                    && settings.TryGetDynamicKeyIntValue(prefix + "Bottom", out bottom))
                {
                    form.StartPosition = FormStartPosition.Manual;
                    // When sizes are not saved, only the stored left and top matter. The rectangle
                    // used to pick a screen then takes the form's present size.
                    Size targetSize = saveSize ? new Size(right - left, bottom - top) : form.Size;
                    var screen = Screen.FromRectangle(new Rectangle(left, top, targetSize.Width, targetSize.Height));
                    float secondMultiplier = 1f;
                    if (saveSize && settings.TryGetDynamicKeyFloatValue(prefix + "ScaleFactor", out var savedScaleFactor)
                        && form.GetScaleMode() != AutoScaleMode.None)
                    {
                        // savedMultiplier compares the target monitor's scale with the scale saved
                        // at close. newMultiplier compares the form's own current scale with the
                        // same saved scale. Saved 1.0 with monitor 1.5 scales a stored width of
                        // 800 by 1.5.
                        float savedMultiplier = screen.GetScaleFactor().Width / savedScaleFactor;
                        float newMultiplier = form.GetScaleFactor().Width / savedScaleFactor;
                        targetSize = ScaleUtils.Scale(new SizeF(savedMultiplier, savedMultiplier), targetSize);
                        // With a minimum size set and the form scale above the monitor scale, the
                        // extra factor is held back in secondMultiplier. It is applied only to the
                        // rectangle written below, after clamping.
                        if ((form.MinimumSize.Width > 0 || form.MinimumSize.Height > 0) && savedMultiplier > 0f && newMultiplier > savedMultiplier)
                        {
                            // We do not want to resize the form, because it has set its minimum size, so we have to resize again in Setstate so the minimum size can still apply.
                            secondMultiplier = newMultiplier / savedMultiplier;
                        }
                        else
                        {
                            restoredBoundsSizeScaledForDpi = true;
                        }
                    }
                    // Clamps the size to the working area and then the position into it. For
                    // example, a working area ending at 1920, a width of 800 and left 1500 give x
                    // = min(1920 - 800, 1500) = 1120. The lower bound uses screen.Bounds rather
                    // than WorkingArea.
                    Size actualSize = new Size(Math.Min(screen.WorkingArea.Width, targetSize.Width), Math.Min(screen.WorkingArea.Height, targetSize.Height));

                    Point actualLocation = new Point(Math.Max(screen.Bounds.X, Math.Min(screen.WorkingArea.Right - actualSize.Width, left)), Math.Max(screen.Bounds.Y, Math.Min(screen.WorkingArea.Bottom - actualSize.Height, top)));
                    Size secondSize = ScaleUtils.Scale(new SizeF(secondMultiplier, secondMultiplier), actualSize);
                    placement.rcNormalPosition = new WinApi.RECT(actualLocation.X, actualLocation.Y, actualLocation.X + secondSize.Width, actualLocation.Y + secondSize.Height);
                }
                else
                {
                    // When nothing is stored, a maximized or minimized form contributes its
                    // RestoreBounds, so the rectangle remains a normal-state one.
                    placement.rcNormalPosition = form.WindowState == FormWindowState.Normal
                        ? new WinApi.RECT(form.Bounds)
                        : new WinApi.RECT(form.RestoreBounds);
                }

                // restore maximized location
                if (settings.TryGetDynamicKeyIntValue(prefix + "MaximizeLeft", out left)
                    && settings.TryGetDynamicKeyIntValue(prefix + "MaximizeTop", out top))
                {
                    var screen = Screen.FromPoint(new Point(left, top));
                    // Clamping to Right - 1 and Bottom - 1 keeps the stored point inside the
                    // screen's working area, for example after a monitor has been removed or
                    // resized.
                    var restoredPoint = new Point(Math.Max(screen.Bounds.X, Math.Min(screen.WorkingArea.Right - 1, left)), Math.Max(screen.Bounds.Y, Math.Min(screen.WorkingArea.Bottom - 1, top)));
                    placement.ptMaxPosition = restoredPoint;
                }
                else
                {
                    placement.ptMaxPosition = form.Location;
                }

                if (restoreState)
                {
                    if (settings.TryGetDynamicKeyIntValue(prefix + "WindowStateNative", out var savedState))
                    {
                        placement.showCmd = savedState;
                    }
                    else
                    {
                        placement.showCmd = (int)WinApi.ShowWindowState.NORMAL;
                    }
                }
                else
                {
                    // Maps FormWindowState Normal 0, Minimized 1 and Maximized 2 onto 1, 2 and 3,
                    // the Win32 show commands for normal, minimized and maximized.
                    placement.showCmd = (int)form.WindowState + 1;
                }

                // With saveWindowState, a minimize or maximize requested by whoever started the
                // process overrides the stored state. Other requested values leave showCmd as it
                // was.
                if (form.TopLevel && saveWindowState && OperatingSystem.IsWindows())
                {
                    WinApi.STARTUPINFO startUpInfo = new WinApi.STARTUPINFO();
                    startUpInfo.cb = Marshal.SizeOf(startUpInfo);

                    // Get the startup info so can use what the window should really start as
                    WinApi.Win32.GetStartupInfo(startUpInfo);

                    // startUpInfo.dwFlags defines what information to grab from the starupinfo struct
                    // Then the startupInfo.wShowWindow is the showCmd for how the window should first show (maximized, hidden, etc).
                    // So here we are checking to see if there is information in the wShowWindow parameter by seeing if it contains STARTF_USESHOWWINDOW
                    if ((startUpInfo.dwFlags & WinApi.STARTUPINFOF.STARTF_USESHOWWINDOW) == WinApi.STARTUPINFOF.STARTF_USESHOWWINDOW)
                    {
                        switch (startUpInfo.wShowWindow)
                        {
                            case WinApi.ShowWindowState.MINIMIZED:
                            case WinApi.ShowWindowState.MINIMIZE:
                            case WinApi.ShowWindowState.MINIMIZED_NOT_ACTIVE:
                                placement.showCmd = (int)WinApi.ShowWindowState.MINIMIZED;
                                break;
                            case WinApi.ShowWindowState.MAXIMIZED:
                                placement.showCmd = (int)WinApi.ShowWindowState.MAXIMIZED;
                                break;
                        }
                    }
                }

                // Replaces the plain minimized and normal commands with their non-activating
                // variants. A maximized state is left unchanged.
                if (showWithoutActivation)
                {
                    if (placement.showCmd == (int)WinApi.ShowWindowState.MINIMIZED)
                    {
                        placement.showCmd = (int)WinApi.ShowWindowState.MINIMIZED_NOT_ACTIVE;
                    }
                    else if (placement.showCmd == (int)WinApi.ShowWindowState.NORMAL)
                    {
                        placement.showCmd = (int)WinApi.ShowWindowState.SHOWNOACTIVATE;
                    }
                }

                // Cascading applies only to a plain NORMAL command, so a form converted to
                // SHOWNOACTIVATE above is not cascaded.
                if (placement.showCmd == (int)WinApi.ShowWindowState.NORMAL)
                {
                    // Only other open forms of exactly the same type can collide. Each one is
                    // removed once it has pushed the rectangle, so it cannot push it again.
                    var windows = Application.OpenForms.Cast<Form>().Where(f => f != form && f.GetType() == form.GetType()).ToList();
                    bool collision;
                    var rect = placement.rcNormalPosition.ToRectangle();
                    var screen = Screen.FromRectangle(rect);
                    do
                    {
                        collision = false;
                        for (int i = 0; i < windows.Count; i++)
                        {
                            if (windows[i].Location == rect.Location)
                            {
                                collision = true;
                                // Each collision moves the rectangle by 20,20 and wraps to the
                                // working area's top or left edge on overflow. Forms at (100,100)
                                // and (120,120) move a new one from (100,100) to (140,140).
                                rect.Offset(new Point(20, 20));
                                if (rect.Bottom > screen.WorkingArea.Bottom)
                                {
                                    rect.Y = screen.WorkingArea.Top;
                                }
                                if (rect.Right > screen.WorkingArea.Right)
                                {
                                    rect.X = screen.WorkingArea.Left;
                                }
                                windows.RemoveAt(i);
                            }
                        }
                    } while (collision);
                    placement.rcNormalPosition = new WinApi.RECT(rect);

                }
            }
        }

        /// <summary>
        /// Writes the maximized point, the normal rectangle, the native show command and the
        /// current scale factor. The size is written only when saveSize is on. Nothing is written
        /// unless restoreLocation is set.
        /// </summary>
        public void Save(string settingsPath)
        {
            string prefix = settingsPath + form.Name + "." + "";

            if (restoreLocation)
            {
                WinApi.WINDOWPLACEMENT placement = new WinApi.WINDOWPLACEMENT();
                placement.length = Marshal.SizeOf(placement);

                // Save current data
                WinApi.Win32.GetWindowPlacement(form.Handle, out placement);
                Size offset = Size.Empty;
                // GetWindowPlacement reports workspace coordinates, so the gap between the working
                // area and the monitor bounds is added back. A 40-pixel taskbar at the top gives
                // an offset of (0,40).
                if (OperatingSystem.IsWindows())
                {
                    var screen = Screen.FromHandle(form.Handle);
                    offset = new Size(screen.WorkingArea.X - screen.Bounds.X, screen.WorkingArea.Y - screen.Bounds.Y);
                }

                Settings.Settings settings = Program.Settings;
                settings.SetDynamicKeyIntValue(prefix + "MaximizeLeft", placement.ptMaxPosition.X + offset.Width);
                settings.SetDynamicKeyIntValue(prefix + "MaximizeTop", placement.ptMaxPosition.Y + offset.Height);

                // A normal window's live Bounds are already screen coordinates and need no offset.
                // Only the placement fallback in the last branch adds it.
                if (placement.showCmd == (int)WinApi.ShowWindowState.NORMAL)
                {
                    settings.SetDynamicKeyIntValue(prefix + "Left", form.Bounds.Left);
                    settings.SetDynamicKeyIntValue(prefix + "Top", form.Bounds.Top);
                    settings.SetDynamicKeyIntValue(prefix + "Right", form.Bounds.Right);
                    settings.SetDynamicKeyIntValue(prefix + "Bottom", form.Bounds.Bottom);
                }
                else if (!form.RestoreBounds.Equals(form.Bounds)) // If the window is resized and then maximized Bounds are wrong but RestoreBounds are right.
                {
                    settings.SetDynamicKeyIntValue(prefix + "Left", form.RestoreBounds.Left);
                    settings.SetDynamicKeyIntValue(prefix + "Top", form.RestoreBounds.Top);
                    settings.SetDynamicKeyIntValue(prefix + "Right", form.RestoreBounds.Right);
                    settings.SetDynamicKeyIntValue(prefix + "Bottom", form.RestoreBounds.Bottom);
                }
                else
                {
                    settings.SetDynamicKeyIntValue(prefix + "Left", placement.rcNormalPosition.Left + offset.Width);
                    settings.SetDynamicKeyIntValue(prefix + "Top", placement.rcNormalPosition.Top + offset.Height);
                    settings.SetDynamicKeyIntValue(prefix + "Right", placement.rcNormalPosition.Right + offset.Width);
                    settings.SetDynamicKeyIntValue(prefix + "Bottom", placement.rcNormalPosition.Bottom + offset.Height);
                }

                settings.SetDynamicKeyIntValue(prefix + "WindowStateNative", placement.showCmd);
                // The scale at close is stored, so Load can compute its ratios against the DPI of
                // the next session.
                settings.SetDynamicKeyFloatValue(prefix + "ScaleFactor", form.GetScaleFactor().Width);

                if (saveSize)
                {
                    settings.SetDynamicKeyIntValue(prefix + "BoundsWidth", form.Bounds.Width);
                    settings.SetDynamicKeyIntValue(prefix + "BoundsHeight", form.Bounds.Height);
                }
            }
        }

        /// <summary>
        /// Applies the state first, then the normal-state bounds, so the form is sized and placed
        /// correctly when it is later restored. For a maximized form it also fits the bounds to the
        /// working area of the monitor that holds ptMaxPosition.
        /// </summary>
        public void SetState()
        {
            form.SuspendLayout();
            if (placement.showCmd == (int)WinApi.ShowWindowState.MAXIMIZED)
            {
                form.WindowState = FormWindowState.Maximized;
            }
            else if (placement.showCmd == (int)WinApi.ShowWindowState.MINIMIZED || placement.showCmd == (int)WinApi.ShowWindowState.MINIMIZED_NOT_ACTIVE)
            {
                form.WindowState = FormWindowState.Minimized;
            }

            int targetWidth = placement.rcNormalPosition.Right - placement.rcNormalPosition.Left;
            int targetHeight = placement.rcNormalPosition.Bottom - placement.rcNormalPosition.Top;

            // Runs only when Load scaled the size by the monitor ratio, the window handle already
            // exists, and the form will show in normal state.
            if (restoredBoundsSizeScaledForDpi && form.IsHandleCreated && OperatingSystem.IsWindows()
                && (placement.showCmd == (int)WinApi.ShowWindowState.NORMAL || placement.showCmd == (int)WinApi.ShowWindowState.SHOWNOACTIVATE))
            {
                // The restored size was scaled for DPI while the monitor scale factor was
                // still unknown at initialization. Now re-derive the scale factor from the
                // monitor the window actually restores onto and scale the size once.
                var targetScreen = Screen.FromRectangle(placement.rcNormalPosition.ToRectangle());
                float monitorScale = targetScreen.GetScaleFactor().Width;
                // Centres the form on the target monitor when its current scale differs. The ratio
                // below is read afterwards, so it reflects the form's scale after that move.
                if (form.GetScaleFactor().Width != monitorScale)
                {
                    moveIntoScreen(targetScreen);
                }
                float ratio = form.GetScaleFactor().Width / monitorScale;
                // A form still at 1.0 on a 1.5 monitor gives a ratio of about 0.67, so a width of
                // 900 becomes 600.
                targetWidth = (int)Math.Round(targetWidth * ratio);
                targetHeight = (int)Math.Round(targetHeight * ratio);
            }

            form.SetBounds(placement.rcNormalPosition.Left, placement.rcNormalPosition.Top, targetWidth, targetHeight, BoundsSpecified.All);
            if (restoredBoundsSizeScaledForDpi && form is DPIScalableForm scalableForm)
            {
                // The stored size was already scaled for DPI, so the first-show (load-time)
                // scaling must not scale it a second time.
                scalableForm.SuppressInitialDpiBoundsScaling();
            }
            if (placement.showCmd == (int)WinApi.ShowWindowState.MAXIMIZED)
            {
                // Sets the form's bounds to span the whole desktop within the correct monitor,
                // since when maximized, the form window is a little bit bigger than the desktop.
                var screenBounds = Screen.FromPoint(placement.ptMaxPosition).WorkingArea;
                form.SetBounds(screenBounds.X, screenBounds.Y, screenBounds.Width, screenBounds.Height, BoundsSpecified.None);
            }
            form.ResumeLayout();
        }

        private void moveIntoScreen(Screen screen)
        {
            var wa = screen.WorkingArea;
            var size = form.Size;
            form.Location = new Point(wa.X + (wa.Width - size.Width) / 2, wa.Y + (wa.Height - size.Height) / 2);
        }

        public void PerformLayoutAll()
        {
            layoutRecursive(form);
        }

        /// <summary>
        /// Lays out each control both before and after its children, so that a parent's layout can
        /// react to the children's sizes.
        /// </summary>
        protected void layoutRecursive(Control control)
        {
            control.PerformLayout();
            foreach (Control child in control.Controls)
            {
                layoutRecursive(child);
            }

            control.PerformLayout();
        }

        public void SuspendLayoutAll()
        {
            suspendRecursive(form);
        }

        /// <summary>
        /// Suspends the whole tree depth-first. ToolStrips placed directly in a ToolStripPanel also
        /// have AutoSize switched off, so they keep the sizes and locations about to be restored.
        /// </summary>
        protected void suspendRecursive(Control control)
        {
            control.SuspendLayout();

            bool isToolStripPanel = control is ToolStripPanel;
            ToolStrip toolStrip;
            foreach (Control child in control.Controls)
            {
                suspendRecursive(child);

                if (isToolStripPanel && (toolStrip = child as ToolStrip) != null)
                {
                    autosizeCache.Add(toolStrip, toolStrip.AutoSize);
                    toolStrip.AutoSize = false;
                }
            }
        }

        public void ResumeLayoutAll(bool performLayout)
        {
            resumeRecursive(form, performLayout);
        }

        /// <summary>
        /// A ToolStripPanel resumes before its strips get their cached AutoSize back. The cache
        /// lookup throws for a ToolStrip added after SuspendLayoutAll.
        /// </summary>
        protected void resumeRecursive(Control control, bool performLayout)
        {
            if (control is ToolStripPanel panel)
            {
                panel.ResumeLayout(performLayout);

                foreach (Control child in panel.Controls)
                {
                    if (child is ToolStrip toolStrip)
                    {
                        toolStrip.AutoSize = autosizeCache[toolStrip];
                    }

                    resumeRecursive(child, performLayout);
                }
            }
            else
            {
                control.ResumeLayout(performLayout);
                foreach (Control child in control.Controls)
                {
                    resumeRecursive(child, performLayout);
                }
            }
        }
    }

    /// <summary>
    /// Restores and saves the bounds of a non-form control, and the orientation and distance of a
    /// SplitContainer. Values are written back only for properties the user actually changed since
    /// load.
    /// </summary>
    private class ControlProperties
    {
        public bool restoreLocation;
        public bool restoreSplitter;
        private readonly Control control;
        /// <summary>
        /// Set by the Move and SizeChanged handlers that are attached only at the end of Load, so
        /// changes made by Load itself never count as user changes.
        /// </summary>
        private bool wasResized;
        private bool wasMoved;

        public ControlProperties(Control control)
        {
            this.control = control;
        }

        public void SuspendLayout()
        {
            control.SuspendLayout();
            if (control.Parent != null)
            {
                control.Parent.SuspendLayout();
            }
        }

        /// <summary>
        /// Resumes in the reverse order of SuspendLayout and performs no layout.
        /// </summary>
        public void ResumeLayout()
        {
            if (control.Parent != null)
            {
                control.Parent.ResumeLayout(false);
            }
            control.ResumeLayout(false);
        }

        public virtual void Load(string settingsPath)
        {
            int left, top, width, height;
            string prefix = settingsPath + control.Name + "." + "";
            Settings.Settings settings = Program.Settings;
            // Width and height are applied only when both are stored. Location is handled on its
            // own below, so either part can be restored without the other.
            if (restoreLocation && settings.TryGetDynamicKeyIntValue(prefix + "Width", out width) && settings.TryGetDynamicKeyIntValue(prefix + "Height", out height))
            {
                control.Size = new Size(width, height);
            }

            if (restoreLocation
                && settings.TryGetDynamicKeyIntValue(prefix + "Left", out left)
                && settings.TryGetDynamicKeyIntValue(prefix + "Top", out top))
            {
                if (control.Parent is ToolStripPanel panel
                    && control is ToolStrip toolStrip)
                {
                    // Removing and re-adding the strip makes the ToolStripPanel take it at the new
                    // location instead of keeping its current row.
                    panel.Controls.Remove(toolStrip);
                    toolStrip.Location = new Point(left, top);
                    panel.Controls.Add(toolStrip);
                }
                else
                {
                    control.Location = new Point(left, top);
                }
            }

            if (control is SplitContainer splitContainer
                && restoreSplitter)
            {
                // Orientation is set before the distance, because the meaning of SplitterDistance
                // depends on whether the split is vertical or horizontal.
                if (settings.TryGetDynamicKeyIntValue(prefix + "Orientation", out var orientation))
                {
                    splitContainer.Orientation = (Orientation)orientation;
                }

                if (settings.TryGetDynamicKeyIntValue(prefix + "SplitterDistanceRaw", out var relevantValue))
                {
                    splitContainer.SplitterDistance = relevantValue;
                }
            }

            // Handlers are added on every call, so each Load adds another subscription.
            control.Move += control_Move;
            control.SizeChanged += control_Resize;
        }

        public virtual void Save(string settingsPath)
        {
            // Calculate key
            string prefix = settingsPath + control.Name + "." + "";
            Settings.Settings settings = Program.Settings;

            // Values that were never changed are not written, so earlier stored values stay in
            // place.
            if (restoreLocation && wasMoved)
            {
                settings.SetDynamicKeyIntValue(prefix + "Left", control.Bounds.Left);
                settings.SetDynamicKeyIntValue(prefix + "Top", control.Bounds.Top);
            }

            if (restoreLocation && wasResized)
            {
                settings.SetDynamicKeyIntValue(prefix + "Width", control.Bounds.Width);
                settings.SetDynamicKeyIntValue(prefix + "Height", control.Bounds.Height);
            }

            if (control is SplitContainer splitContainer
                && restoreSplitter)
            {
                // Splitter values are written whenever restoreSplitter is set, whether or not the
                // user moved the splitter.
                settings.SetDynamicKeyIntValue(prefix + "SplitterDistanceRaw", splitContainer.SplitterDistance);
                settings.SetDynamicKeyIntValue(prefix + "Orientation", (int)splitContainer.Orientation);
            }
        }

        private void control_Resize(object sender, EventArgs e)
        {
            wasResized = true;
        }

        private void control_Move(object sender, EventArgs e)
        {
            wasMoved = true;
        }
    }
}
