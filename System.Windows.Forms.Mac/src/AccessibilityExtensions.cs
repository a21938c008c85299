/*
 * Maps Windows Forms controls and their UI Automation providers onto Cocoa's NSAccessibility
 * model, so that AppKit accessibility queries get roles, labels, values, actions, children and hit
 * tests. Most control-level queries first ask the UIA host provider, which
 * AccessibilityGetHostProvider fetches again on each call by sending WM_GETOBJECT to the control's
 * handle, and then fall back to the control's AccessibleObject and its AccessibleRole.
 * SWFAccessibilityObject wraps an AccessibleObject and SWFAccessibilityElement wraps a UIA
 * fragment. Each wrapper is cached per source object, so repeated child or hit-test queries return
 * the same native element. Children are built by walking the provider or AccessibleObject tree,
 * and hit tests search those wrapped children depth-first before checking an element's own frame.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Forms.CocoaInternal;

using AppKit;

using CoreGraphics;

using Foundation;

using ObjCRuntime;

namespace System.Windows.Forms.Mac;

public static class AccessibilityExtensions
{
	/// <summary>
	/// Passed as the lParam of the WM_GETOBJECT message that AccessibilityGetHostProvider sends
	/// before it asks for the host provider.
	/// </summary>
	private const int RootObjectId = -25;

	/// <summary>
	/// Caches the reflected non-public Control.GetStyle method after the first GetStyle call, so
	/// the reflection lookup runs only once.
	/// </summary>
	private static MethodInfo? getStyleMethod;

	/// <summary>
	/// Treats a selector as accessibility-related when its name starts with one of the three
	/// prefixes "accessibility", "setAccessibility" or "isAccessibility". For example,
	/// "setAccessibilityValue:" matches and "setFrame:" does not.
	/// </summary>
	public static bool IsAccessibilitySelector(this Selector sel)
	{
		string name = sel.Name;
		return name.StartsWith("accessibility", StringComparison.InvariantCulture) || name.StartsWith("setAccessibility", StringComparison.InvariantCulture) || name.StartsWith("isAccessibility", StringComparison.InvariantCulture);
	}

	/// <summary>
	/// Returns null when the control has no handle yet, so asking for the view never forces one
	/// into existence. The cast also yields null when the native object behind the handle is not an
	/// NSView.
	/// </summary>
	public static NSView? ToNSView(this Control c)
	{
		if (!c.IsHandleCreated)
			return null;

		return ObjCRuntime.Runtime.GetNSObject(c.Handle) as NSView;
	}

	public static string? AccessibilityRole(this Control control)
	{
		// Sources are tried in order: the host provider's UIA control type, then the
		// AccessibleObject role, then the control's AccessibleRole. A source whose value has no
		// table entry returns null, so the next one gets its turn.
		string? role = AccessibilityGetHostProvider(control)?.GetAccessibilityRole() ??
			control.AccessibilityObject.Role.ToNSAccessibilityRole() ??
			control.AccessibleRole.ToNSAccessibilityRole();

		// A text area that exposes a text provider is reported as a single-line text field.
		// IsAccessibilityMultilineText currently returns false, so every such control takes this
		// branch.
		if (role == NSAccessibilityRoles.TextAreaRole && AccessibilityGetTextProvider(control) is not null && !control.IsAccessibilityMultilineText())
			return NSAccessibilityRoles.TextFieldRole;

		return role;
	}

	// Per Apple's accessiblity inspector TitleUIElement is relevant to entry controls
	public static string? AccessibilityTitle(this Control control)
	{
		// Force returning nil title for entry, as TitleUIElement is what needs to be used
		if (AccessibilityGetTextProvider(control) is not null)
			return null;

		// Uses the control's Text with mnemonic ampersands stripped. When that is null, the title
		// falls back to the string form of the accessibility value.
		string? title = control.AccessibilityText();
		if (title is null) {
			object? value = control.AccessibilityValue();
			if (value is null)
				return null;
			title = value.ToString();
		}

		return title;
	}

	// Returns the most accurate string Label value for this object.
	public static string? AccessibilityLabel(this Control control)
	{
		// Prefers property 30005 from the host provider when it is a string, and otherwise uses
		// the AccessibleObject's Name.
		return AccessibilityGetHostProvider(control)?.GetPropertyValue(30005) is string label ? label : control.AccessibilityObject.Name;
	}

	public static NSObject? AccessibilityTitleUIElement(this Control control)
	{
		// Only text-entry controls, meaning those with a text provider, can point to a separate
		// title element.
		if (AccessibilityGetTextProvider(control) is null)
			return null;

		// Fallback only for when we don't have a label, as it was the previous behavior.
		if (!string.IsNullOrEmpty(control.AccessibilityLabel()))
			return null;

		// Reads property 30018 as the labelling element's provider, then reads that provider's
		// property 30020 as a native handle. Either value missing ends the lookup with null.
		if (AccessibilityGetHostProvider(control)?.GetPropertyValue(30018) is not IRawElementProviderSimple labeledByProvider ||
			labeledByProvider.GetPropertyValue(30020) is not object value)
			return null;

		// The handle may come back boxed as nint, long or int. Each form is widened to IntPtr and
		// resolved to its NSView, and any other type gives null.
		if (value is nint longValue)
			return ((IntPtr)longValue).ToNSView();

		if (value is long intValue)
			return ((IntPtr)intValue).ToNSView();

		if (value is int regularValue)
			return ((IntPtr)regularValue).ToNSView();

		return null;
	}

	public static string? AccessibilityText(this Control c, bool forceUsingCntrolText = true)
	{
		// With the default forceUsingCntrolText of true the style check is bypassed. Text is
		// withheld only when the caller passes false and the control lacks
		// ControlStyles.UseTextForAccessibility.
		if (!c.GetStyle(ControlStyles.UseTextForAccessibility) && !forceUsingCntrolText)
			return null;

		string? text = c.Text;
		return text?.RemoveMnemonic();
	}

	internal static bool IsAccessibilityPassword(this Control control)
	{
		// && binds tighter than ||, so either a TextBoxBase in password mode or a host provider
		// reporting property 30019 as true marks the control as a password field.
		return control is TextBoxBase tb && tb.IsPasswordModeRequired() || AccessibilityGetHostProvider(control)?.GetPropertyValue(30019) is bool password && password;
	}

	internal static bool IsAccessibilityMultilineText(this Control control)
	{
		return false;
	}

	public static NSObject? AccessibilityValue(this Control control)
	{
		return control.AccessibilityValueInt();
	}

	public static NSObject? AccessibilityValueInt(this Control control)
	{
		// Password fields never expose a value, so their contents never reach the accessibility
		// client through this path.
		if (control.IsAccessibilityPassword())
			return null;

		// The sources are checked from most to least specific. A value provider is used only if
		// its Value is a string; otherwise the search falls through to text, toggle,
		// AccessibleObject.Value and finally the state mapping.
		IValueProvider? value = control.AccessibilityGetValueProvider();
		if (value?.Value is string str)
			return new NSString(str.ToString());

		if (control.AccessibilityGetTextProvider() is { } text)
			return (NSString)text.DocumentRange.GetText(Int32.MaxValue);

		if (control.AccessibilityGetToggleProvider()?.ToggleState is { } toggle)
			return (NSString)((int)toggle).ToString();

		var accessibleObject = control.AccessibilityObject;
		if (accessibleObject.Value is { } objValue)
			return objValue.ToNSString();

		if (accessibleObject.State.ToAccessibilityValue() is { } nsObject)
			return nsObject;

		return null;
	}

	public static void SetAccessibilityValue(this Control control, NSObject? value)
	{
		// A null value, or one whose ToString is null, is ignored and nothing is written.
		string? stringValue = value?.ToString();
		if (stringValue is null)
			return;

		IValueProvider? provider = control.AccessibilityGetValueProvider();
		// A writable value provider takes the string and nothing else is tried. A read-only
		// provider falls through to the toggle and AccessibleObject paths.
		if (provider is not null && !provider.IsReadOnly) {
			provider.SetValue(value!.ToString()!);
			return;
		}

		IToggleProvider? toggle = control.AccessibilityGetToggleProvider();
		if (toggle is not null) {
			// Keep toggling until the desired state is reached
			for (int i = 0; i < 3; i++) {
				if (stringValue == ((int)toggle.ToggleState).ToString())
					return;

				toggle.Toggle();
			}
		}

		var accessible = control.AccessibilityObject;
		if (accessible is not null)
			accessible.Value = value!.ToString()!;
	}

	public static bool SupportsAccessibilityValue(this Control control)
	{
		if (control.AccessibilityGetValueProvider() is not null)
			return true;

		var accObj = control.AccessibilityObject;
		if (accObj is not null && accObj.Value is not null)
			return true;

		// With no value provider and no current value, support is decided by role. The
		// AccessibleObject's role is used when there is one, otherwise the control's own
		// AccessibleRole.
		switch (accObj is not null ? accObj.Role : control.AccessibleRole) {
			case AccessibleRole.Text:
			case AccessibleRole.CheckButton:
			case AccessibleRole.RadioButton:
			case AccessibleRole.ComboBox:
			case AccessibleRole.ProgressBar:
			case AccessibleRole.Slider:
			case AccessibleRole.SpinButton:
				return true;
		}

		return false;
	}

	public static bool AccessibilityFocused(this Control c)
	{
		return c.Focused;
	}

	public static void AccessibilitySetFocused(this Control c, bool value)
	{
		// Ignores the requested value and always asks the control to take focus.
		c.Focus();
	}

	public static NSArray AccessibilityActionNames(this Control c)
	{
		// Action names are built from the patterns the control supports: invoke gives AXPress,
		// expand/collapse gives AXShowMenu or AXExpand plus AXCollapse, and selection gives
		// AXPick.
		List<string> actions = new();

		if (c.AccessibilityImplementsInvoke())
			actions.Add(NSAccessibilityActions.AXPress);

		if (c.AccessibilityImplementsExpandCollapse()) {
			string? role = c.AccessibilityRole();
			// Menu-like roles open and close as a unit, so they advertise AXShowMenu. Other
			// expandable elements, such as tree nodes, get separate AXExpand and AXCollapse
			// actions.
			if (role == NSAccessibilityRoles.PopUpButtonRole ||
				role == NSAccessibilityRoles.ButtonRole ||
				role == NSAccessibilityRoles.MenuRole ||
				role == NSAccessibilityRoles.ComboBoxRole)
				actions.Add(NSAccessibilityActions.AXShowMenu);
			else {
				actions.Add(NSAccessibilityActions.AXExpand);
				actions.Add(NSAccessibilityActions.AXCollapse);
			}
		}

		if (c.AccessibilityImplementsSelected())
			actions.Add(NSAccessibilityActions.AXPick);

		return NSArray.FromStrings(actions.ToArray());
	}

	public static bool AccessibilityPerformAction(this Control c, NSString name)
	{
		// Returns true only when the matching helper reports success. Unknown action names, and
		// helpers that return false, fall through to false.
		switch (name.ToString()) {
			case NSAccessibilityActions.AXPress:
				if (c.AccessibilityInvoke())
					return true;
				break;

			case NSAccessibilityActions.AXExpand:
				if (c.AccessibilityExpand())
					return true;
				break;

			case NSAccessibilityActions.AXCollapse:
				if (c.AccessibilityCollapse())
					return true;
				break;

			case NSAccessibilityActions.AXShowMenu:
				// AXShowMenu toggles: AccessibilityExpandOrCollapse expands a collapsed element
				// and collapses an expanded one.
				if (c.AccessibilityExpandOrCollapse())
					return true;
				break;

			case NSAccessibilityActions.AXPick:
				if (c.AccessibilitySelect())
					return true;
				break;
		}

		return false;
	}

	public static int AccessibilityRowCount(this Control c)
	{
		return 0;
	}

	public static NSObject[]? AccessibilityRows(this Control c)
	{
		return null;
	}
	public static NSObject? GetAccessibilityHitTest(this Control c, Point point)
	{
		var view = c.ToNSView();

		// A host provider that is a fragment root resolves the point itself. The point is passed
		// on unconverted, and the resulting fragment is wrapped with the control's view as parent.
		if (c.AccessibilityGetHostProvider() is IRawElementProviderFragmentRoot fragmentRoot) {
			var element = fragmentRoot.ElementProviderFromPoint(point.X, point.Y);
			if (element is not null)
				return element.Wrapper(view);
		}

		// Without a fragment root, or when the root finds nothing, the control's wrapped children
		// are searched depth-first.
		return SWFAccessibilityElement.HitTestSWFAccessibilityElements(c.AccessibilityChildren(), (CGPoint)point);
	}

	public static NSObject[]? AccessibilityChildren(this Control c)
	{
		var nativeParent = c.ToNSView();
		// If the host fragment has no first child, its helper returns null, so the ?? falls back
		// to the AccessibleObject's children.
		return ((c.AccessibilityGetHostProvider() as IRawElementProviderFragment)?.AccessibilityChildren(nativeParent)
			?? c.AccessibilityObject.AccessibilityChildren(nativeParent));
	}

	public static NSObject[]? AccessibilityChildren(this IRawElementProviderFragment provider, NSObject? parent)
	{
		// Returns null rather than an empty array when there are no children.
		var firstChild = provider.Navigate(NavigateDirection.FirstChild);
		if (firstChild is null)
			return null;

		var wrapped = new List<SWFAccessibilityElement>();
		HashSet<IRawElementProviderFragment> seen = new();

		// The seen set ends the walk if NextSibling ever returns a fragment already visited. For
		// example, A → B → A stops after wrapping A and B.
		while (firstChild is not null && seen.Add(firstChild)) {
			wrapped.Add(firstChild.Wrapper(parent));
			firstChild = firstChild.Navigate(NavigateDirection.NextSibling);
		}

		var result = wrapped.ToArray();
		return result;
	}

	public static NSObject[]? AccessibilityChildren(this AccessibleObject accessibleObject, NSObject? parent)
	{
		// A child count of zero or below gives null. Null children inside the range are skipped,
		// so the result can be shorter than the count.
		var cc = accessibleObject.GetChildCount();

		if (cc <= 0)
			return null;

		var wrapped = new List<SWFAccessibilityObject>();
		for (int i = 0; i < cc; ++i) {
			var element = accessibleObject.GetChild(i);
			if (element is not null)
				wrapped.Add(element.Wrapper(parent));
		}

		var result = wrapped.ToArray();
		return result;
	}

	public static string? GetAccessibilityRole(this IRawElementProviderSimple provider)
	{
		// Property 30003 must be an int UIA control type to map to a role; any other type gives
		// null.
		if (provider.GetPropertyValue(30003) is int type)
			return type.UiaControlTypeToAccessibilityRole();

		return null;
	}

	public static string? UiaControlTypeToAccessibilityRole(this int uiaControlType)
	{
		// Control types absent from accessibilityRoleByUiaControlType give null, which lets
		// AccessibilityRole try its next source.
		if (accessibilityRoleByUiaControlType.TryGetValue(uiaControlType, out string? role))
			return role;

		return null;
	}

	public static CGRect ToCGRect(this UiaRect r)
	{
		return new CGRect(r.left, r.top, r.width, r.height);
	}

	public static Rectangle ToRectangle(this UiaRect r)
	{
		// Each double is cast to int, which truncates toward zero. For example, a left of 10.7
		// becomes 10.
		return new Rectangle((int)r.left, (int)r.top, (int)r.width, (int)r.height);
	}

	public static CGRect ToNativeScreen(this UiaRect r)
	{
		// Converts the rectangle through the XplatUICocoa instance from toolkit coordinates into
		// native screen coordinates. AccessibilityFrame relies on this result.
		return XplatUICocoa.GetInstance().MonoToNativeScreen(r.ToRectangle());
	}

	/// <summary>
	/// Indexed by the integer value of AccessibleRole. ToNSAccessibilityRole skips index 0. Entry
	/// 18 is a subrole constant and entry 57 is a literal role string. Entry 62 is null, so that
	/// role falls through to the next source in AccessibilityRole.
	/// </summary>
	private static readonly string[] accessibilityRoles = [
		NSAccessibilityRoles.UnknownRole, // 0               kAccessibleRoleNone,
		NSAccessibilityRoles.WindowRole, // 1               kAccessibleRoleTitleBar,
		NSAccessibilityRoles.MenuRole, // 2               kAccessibleRoleMenuBar,
		NSAccessibilityRoles.ScrollBarRole, // 3               kAccessibleRoleScrollBar,
		NSAccessibilityRoles.HandleRole, // 4               kAccessibleRoleGrip,
		NSAccessibilityRoles.UnknownRole, // 5               kAccessibleRoleSound,
		NSAccessibilityRoles.UnknownRole, // 6               kAccessibleRoleCursor,
		NSAccessibilityRoles.UnknownRole, // 7               kAccessibleRoleCaret,
		NSAccessibilityRoles.SheetRole, // 8               kAccessibleRoleAlert,
		NSAccessibilityRoles.WindowRole, // 9               kAccessibleRoleWindow,
		NSAccessibilityRoles.UnknownRole, // 10              kAccessibleRoleClient,
		NSAccessibilityRoles.MenuRole, // 11              kAccessibleRoleMenuPopup,
		NSAccessibilityRoles.MenuItemRole, // 12              kAccessibleRoleMenuItem,
		NSAccessibilityRoles.HelpTagRole, // 13              kAccessibleRoleTooltip,
		NSAccessibilityRoles.ApplicationRole, // 14              kAccessibleRoleApplication,
		NSAccessibilityRoles.UnknownRole, // 15              kAccessibleRoleDocument,
		NSAccessibilityRoles.LayoutItemRole, // 16              kAccessibleRolePane,
		NSAccessibilityRoles.UnknownRole, // 17              kAccessibleRoleChart,
		NSAccessibilitySubroles.DialogSubrole, // 18              kAccessibleRoleDialog,
		NSAccessibilityRoles.UnknownRole, // 19              kAccessibleRoleBorder,
		NSAccessibilityRoles.GroupRole, // 20              kAccessibleRoleGrouping,
		NSAccessibilityRoles.SplitGroupRole, // 21              kAccessibleRoleSeparator,
		NSAccessibilityRoles.ToolbarRole, // 22              kAccessibleRoleToolbar,
		NSAccessibilityRoles.StaticTextRole, // 23              kAccessibleRoleStatusBar,
		NSAccessibilityRoles.TableRole, // 24              kAccessibleRoleTable,
		NSAccessibilityRoles.ColumnRole, // 25              kAccessibleRoleColumnHeader,
		NSAccessibilityRoles.RowRole, // 26              kAccessibleRoleRowHeader,
		NSAccessibilityRoles.ColumnRole, // 27              kAccessibleRoleColumn,
		NSAccessibilityRoles.RowRole, // 28              kAccessibleRoleRow,
		NSAccessibilityRoles.CellRole, // 29              kAccessibleRoleCell,
		NSAccessibilityRoles.LinkRole, // 30              kAccessibleRoleLink,
		NSAccessibilityRoles.HelpTagRole, // 31              kAccessibleRoleHelpBalloon,
		NSAccessibilityRoles.UnknownRole, // 32              kAccessibleRoleCharacter,
		NSAccessibilityRoles.ListRole, // 33              kAccessibleRoleList,
		NSAccessibilityRoles.ListRole, // 34              kAccessibleRoleListItem,
		NSAccessibilityRoles.OutlineRole, // 35              kAccessibleRoleOutline,
		NSAccessibilityRoles.OutlineRole, // 36              kAccessibleRoleOutlineItem,
		NSAccessibilityRoles.TabGroupRole, // 37              kAccessibleRolePageTab,
		NSAccessibilityRoles.PageRole, // 38              kAccessibleRolePropertyPage,
		NSAccessibilityRoles.ValueIndicatorRole, // 39              kAccessibleRoleIndicator,
		NSAccessibilityRoles.ImageRole, // 40              kAccessibleRoleGraphic,
		NSAccessibilityRoles.StaticTextRole, // 41              kAccessibleRoleStaticText,
		NSAccessibilityRoles.TextAreaRole, // 42              kAccessibleRoleText,
		NSAccessibilityRoles.ButtonRole, // 43              kAccessibleRolePushButton,
		NSAccessibilityRoles.CheckBoxRole, // 44              kAccessibleRoleCheckButton,
		NSAccessibilityRoles.RadioButtonRole, // 45              kAccessibleRoleRadioButton,
		NSAccessibilityRoles.ComboBoxRole, // 46              kAccessibleRoleCombobox,
		NSAccessibilityRoles.PopUpButtonRole, // 47              kAccessibleRoleDropList,
		NSAccessibilityRoles.ProgressIndicatorRole, // 48              kAccessibleRoleProgressBar,
		NSAccessibilityRoles.ValueIndicatorRole, // 49              kAccessibleRoleDial,
		NSAccessibilityRoles.UnknownRole, // 50              kAccessibleRoleHotkeyField,
		NSAccessibilityRoles.SliderRole, // 51              kAccessibleRoleSlider,
		NSAccessibilityRoles.ValueIndicatorRole, // 52              kAccessibleRoleSpinButton,
		NSAccessibilityRoles.ImageRole, // 53              kAccessibleRoleDiagram,
		NSAccessibilityRoles.UnknownRole, // 54              kAccessibleRoleAnimation,
		NSAccessibilityRoles.UnknownRole, // 55              kAccessibleRoleEquation,
		NSAccessibilityRoles.PopUpButtonRole, // 56              kAccessibleRoleButtonDropDown,
		"AXMenuButton", // 57              kAccessibleRoleButtonMenu,
		NSAccessibilityRoles.PopUpButtonRole, // 58              kAccessibleRoleButtonDropDownGrid,
		NSAccessibilityRoles.UnknownRole, // 59              kAccessibleRoleWhiteSpace,
		NSAccessibilityRoles.TabGroupRole, // 60              kAccessibleRolePageTabList,
		NSAccessibilityRoles.UnknownRole, // 61              kAccessibleRoleClock,
		null, // 62              kAccessibleRoleSplitButton,
		NSAccessibilityRoles.SplitterRole, // 63              kAccessibleRoleIpAddress,
		NSAccessibilityRoles.TextAreaRole, // 64              kAccessibleRoleOutlineButton,
		NSAccessibilityRoles.ButtonRole // 65
		];

	/// <summary>
	/// Maps a UIA control type id, as read from property 30003, to a Cocoa role. Several ids map to
	/// the unknown role, and ids not listed give null.
	/// </summary>
	private static Dictionary<int, string> accessibilityRoleByUiaControlType = new Dictionary<int, string>() {
		{ 50040, NSAccessibilityRoles.ApplicationRole },
		{ 50000, NSAccessibilityRoles.ButtonRole },
		{ 50001, NSAccessibilityRoles.UnknownRole },
		{ 50002, NSAccessibilityRoles.CheckBoxRole },
		{ 50003, NSAccessibilityRoles.ComboBoxRole },
		{ 50025, NSAccessibilityRoles.UnknownRole },
		{ 50028, NSAccessibilityRoles.GridRole },
		{ 50029, NSAccessibilityRoles.RowRole },
		{ 50030, NSAccessibilityRoles.UnknownRole },
		{ 50004, NSAccessibilityRoles.TextAreaRole },
		{ 50026, NSAccessibilityRoles.GroupRole },
		{ 50034, NSAccessibilityRoles.UnknownRole },
		{ 50035, NSAccessibilityRoles.UnknownRole },
		{ 50005, NSAccessibilityRoles.LinkRole },
		{ 50006, NSAccessibilityRoles.ImageRole },
		{ 50008, NSAccessibilityRoles.ListRole },
		{ 50007, NSAccessibilityRoles.RowRole },
		{ 50010, NSAccessibilityRoles.ToolbarRole },
		{ 50009, NSAccessibilityRoles.MenuRole },
		{ 50011, NSAccessibilityRoles.MenuItemRole },
		{ 50012, NSAccessibilityRoles.ProgressIndicatorRole },
		{ 50013, NSAccessibilityRoles.RadioButtonRole },
		{ 50014, NSAccessibilityRoles.ScrollBarRole },
		{ 50039, NSAccessibilityRoles.UnknownRole },
		{ 50038, NSAccessibilityRoles.SplitterRole },
		{ 50015, NSAccessibilityRoles.SliderRole },
		{ 50016, NSAccessibilityRoles.IncrementorRole },
		{ 50031, NSAccessibilityRoles.PopUpButtonRole },
		{ 50017, NSAccessibilityRoles.UnknownRole },
		{ 50018, NSAccessibilityRoles.TabGroupRole },
		{ 50019, NSAccessibilityRoles.GroupRole },
		{ 50036, NSAccessibilityRoles.TableRole },
		{ 50020, NSAccessibilityRoles.StaticTextRole },
		{ 50027, NSAccessibilityRoles.HandleRole },
		{ 50037, NSAccessibilityRoles.WindowRole },
		{ 50021, NSAccessibilityRoles.ToolbarRole },
		{ 50022, NSAccessibilityRoles.HelpTagRole },
		{ 50023, NSAccessibilityRoles.ListRole },
		{ 50024, NSAccessibilityRoles.MenuItemRole },
		{ 50032, NSAccessibilityRoles.WindowRole }
	};

	/// <summary>
	/// Native accessibility element that stands for a Windows Forms AccessibleObject. The register
	/// name makes it visible to the Objective-C runtime under that class name.
	/// </summary>
	[Register("SWFAccessibilityObject")]
	public class SWFAccessibilityObject : NSAccessibilityElement
	{
		/// <summary>
		/// The wrapped AccessibleObject. Its own owner field is the control from which role, label,
		/// title and frame are taken.
		/// </summary>
		public AccessibleObject owner;

		public SWFAccessibilityObject(AccessibleObject owner, NSObject? parent)
		{
			this.owner = owner;
			var control = owner.owner;
			AccessibilityParent = parent;
			// Role, label and title are computed once here from the owning control. Wrapper caches
			// this instance in native_wrapper, so later changes to the control are not picked up
			// by these three properties.
			AccessibilityRole = control.AccessibilityRole();
			AccessibilityLabel = control.AccessibilityLabel();
			AccessibilityTitle = control.AccessibilityTitle();
		}

		public override NSObject[]? AccessibilityChildren => owner.AccessibilityChildren(this);

		// We call the AccessibilityObject to trigger the logic that determines which control within a group box
		// should be focused, as we want to fire focus event only when the accessible is focused
		public override bool AccessibilityFocused
		{
			get
			{
				// Reports focus only when the AccessibleObject's GetFocused returns this same
				// object, rather than a child.
				return owner.GetFocused() == owner;
			}
			set
			{
				// We don't want to do anything on set from NSView event handler, ControlObject_GotFocus events take care of that.
			}
		}

		public override NSObject? AccessibilityValue
		{
			get
			{
				// Falls back to the base element's value when the AccessibleObject's Value is
				// null.
				return owner.Value?.ToNSString() ?? base.AccessibilityValue;
			}
			set
			{
				owner.Value = value?.ToString();
			}
		}

		public override CGRect AccessibilityFrameInParentSpace
		{
			get
			{
				// Uses the owning control's view frame, which is already in its superview's
				// coordinates. The base value is used when the control has no handle or view.
				return owner.owner.ToNSView()?.Frame ?? base.AccessibilityFrameInParentSpace;
			}
			set
			{
				base.AccessibilityFrameInParentSpace = value;
			}
		}
	}

	/// <summary>
	/// Native accessibility element that stands for a UIA fragment. Pattern providers are looked up
	/// on demand, so supported actions and values track the fragment's current patterns.
	/// </summary>
	[Register("SWFAccessibilityElement")]
	public class SWFAccessibilityElement : NSAccessibilityElement
	{
		public IRawElementProviderFragment fragment;

		/// <summary>
		/// Keyed weakly by fragment, so a wrapper lives only as long as its fragment and each
		/// fragment maps to one wrapper.
		/// </summary>
		internal static ConditionalWeakTable<IRawElementProviderFragment, SWFAccessibilityElement> cache = new();

		public SWFAccessibilityElement(IRawElementProviderFragment fragment, NSObject? parent)
		{
			this.fragment = fragment;
			AccessibilityParent = parent;

			AccessibilityRole = fragment.GetAccessibilityRole();
			// Label and title both come from property 30005 and are set once at construction.
			AccessibilityLabel = ((IRawElementProviderSimple)fragment).GetPropertyValue(30005) as string;
			AccessibilityTitle = ((IRawElementProviderSimple)fragment).GetPropertyValue(30005) as string;
		}

		public override NSObject? AccessibilityValue
		{
			get
			{
				var value = fragment.AccessibilityGetValueProvider();
				return value?.Value?.ToNSString() ?? base.AccessibilityValue;
			}
			set
			{
				var provider = fragment.AccessibilityGetValueProvider();

				if (provider is null)
					return;

				string? value2 = value?.ToString();
				// A null incoming value is written as an empty string, so setting nil clears the
				// provider's value.
				value2 ??= "";
				provider.SetValue(value2);
			}
		}

		public override NSObject[]? AccessibilityChildren
		{
			get => fragment.AccessibilityChildren(this);
			set => base.AccessibilityChildren = value;
		}

		public override bool AccessibilityFocused
		{
			get => base.AccessibilityFocused;
			set
			{
				// Only a request to gain focus is forwarded. Setting false does nothing.
				if (value)
					fragment.SetFocus();
			}
		}

		public override bool AccessibilitySelected
		{
			get
			{
				if (fragment is ISelectionItemProvider selectable)
					return selectable.IsSelected;

				return base.AccessibilitySelected;
			}
			set
			{
				// A selection item provider handles both selecting and deselecting, and the base
				// property is left untouched. Elements without one keep the base behavior.
				if (fragment is ISelectionItemProvider selectable) {
					if (value)
						selectable.Select();
					else
						selectable.RemoveFromSelection();

					return;
				}

				base.AccessibilitySelected = value;
			}
		}

		/// <summary>
		/// Exported under the Objective-C selector so AppKit reaches this list directly. The rules
		/// match the control-level AccessibilityActionNames, except that the role comes from this
		/// element.
		/// </summary>
		[Export("accessibilityActionNames")]
		public virtual NSArray AccessibilityActionNames()
		{
			List<string> actions = new();

			if (fragment.AccessibilityGetInvokeProvider() is not null)
				actions.Add(NSAccessibilityActions.AXPress);

			if (fragment.AccessibilityGetExpandCollapseProvider() is not null) {
				string? role = AccessibilityRole;

				if (role == NSAccessibilityRoles.PopUpButtonRole ||
					role == NSAccessibilityRoles.ButtonRole ||
					role == NSAccessibilityRoles.MenuRole ||
					role == NSAccessibilityRoles.ComboBoxRole)
					actions.Add(NSAccessibilityActions.AXShowMenu);
				else {
					actions.Add(NSAccessibilityActions.AXExpand);
					actions.Add(NSAccessibilityActions.AXCollapse);
				}
			}

			if (fragment.AccessibilityGetSelectionItemProvider() is not null)
				actions.Add(NSAccessibilityActions.AXPick);

			return NSArray.FromStrings(actions.ToArray());
		}

		[Export("accessibilityPerformAction:")]
		public virtual void AccessibilityPerformAction(string name)
		{
			// Missing providers make the matching action a no-op. AXShowMenu always expands here
			// instead of toggling, unlike the control-level version.
			switch (name) {
				case NSAccessibilityActions.AXPress:
					fragment.AccessibilityGetInvokeProvider()?.Invoke();
					break;
				case NSAccessibilityActions.AXExpand:
					fragment.AccessibilityGetExpandCollapseProvider()?.Expand();
					break;
				case NSAccessibilityActions.AXCollapse:
					fragment.AccessibilityGetExpandCollapseProvider()?.Collapse();
					break;
				case NSAccessibilityActions.AXShowMenu:
					fragment.AccessibilityGetExpandCollapseProvider()?.Expand();
					break;
				case NSAccessibilityActions.AXPick:
					fragment.AccessibilityGetSelectionItemProvider()?.Select();
					break;
			}
		}

		public override bool AccessibilityPerformPress()
		{
			// A press prefers Invoke. Selectable items without an invoke pattern are selected
			// instead, and false is returned only when neither pattern exists.
			if (fragment.AccessibilityGetInvokeProvider() is { } invoke) {
				invoke.Invoke();
				return true;
			}

			if (fragment.AccessibilityGetSelectionItemProvider() is { } selectable) {
				selectable.Select();
				return true;
			}

			return false;
		}

		public override CGRect AccessibilityFrame
		{
			get
			{
				// BoundingRectangle is turned into native screen coordinates, and
				// AccessibilityHitTestObject compares points against this frame.
				return fragment.BoundingRectangle.ToNativeScreen();
			}
		}

		[Export("accessibilityHitTest:")]
		public virtual nint AccessibilityHitTest(CGPoint point)
		{
			var obj = AccessibilityHitTestObject(point);
			// The exported selector returns a raw object handle, with zero meaning that nothing
			// was hit.
			return obj?.Handle ?? IntPtr.Zero;
		}

		public virtual NSObject? AccessibilityHitTestObject(CGPoint point)
		{
			// Children are tried before this element's own frame, so the deepest element
			// containing the point wins.
			var accessibleObject = HitTestSWFAccessibilityElements(AccessibilityChildren, point);

			if (accessibleObject is not null) {
				return accessibleObject;
			}

			if (AccessibilityFrame.Contains(point)) {
				return this;
			}

			return null;
		}

		public static NSObject? HitTestSWFAccessibilityElements(NSObject[]? children, CGPoint point)
		{
			// Only SWFAccessibilityElement children take part, and other NSObject types are
			// skipped. The first child, in order, that reports a hit wins. Null or empty input
			// gives null.
			if (children is not null) {
				foreach (var obj in children) {
					if (obj is SWFAccessibilityElement native) {
						var foundAccObj = native.AccessibilityHitTestObject(point);

						if (foundAccObj is not null)
							return foundAccObj;
					}
				}
			}

			return null;
		}

		public override bool IsAccessibilitySelectorAllowed(Selector selector)
		{
			// Enables value, press, expanded and selected selectors only when the fragment has the
			// matching pattern. Every other selector, and a missing pattern, defers to the base
			// decision.
			switch (selector.Name) {
				case "accessibilityValue":
				case "setAccessibilityValue:":
					if (fragment.AccessibilityGetValueProvider() is not null)
						return true;

					break;
				case "accessibilityPerformPress":
					if (fragment.AccessibilityGetInvokeProvider() is not null)
						return true;

					break;
				case "setAccessibilityExpanded:":
				case "accessibilityExpanded":
					if (fragment.AccessibilityGetExpandCollapseProvider() is not null)
						return true;

					break;
				case "setAccessibilitySelected:":
				case "isAccessibilitySelected":
					if (fragment.AccessibilityGetSelectionItemProvider() is not null)
						return true;

					break;
			}

			return base.IsAccessibilitySelectorAllowed(selector);
		}

		public override string ToString()
		{
			return $"SWFAccessibilityElement: {fragment}";
		}
	}

	/// <summary>
	/// Cocoa accessibility action names used by the action lists and dispatch above.
	/// </summary>
	public static class NSAccessibilityActions
	{
		public const string AXPress = "AXPress";
		public const string AXShowMenu = "AXShowMenu";
		public const string AXCancel = "AXCancel";
		public const string AXDelete = "AXDelete";
		public const string AXExpand = "AXExpand";
		public const string AXCollapse = "AXCollapse";
		public const string AXIncrement = "AXIncrement";
		public const string AXDecrement = "AXDecrement";
		public const string AXPick = "AXPick";
		public const string AXConfirm = "AXConfirm";
		public const string AXRaise = "AXRaise";
		public const string AXScrollToVisible = "AXScrollToVisible";
	}

	public static IInvokeProvider? AccessibilityGetInvokeProvider(this Control c)
	{
		// The host provider's invoke pattern wins, and the AccessibilityObject is used only if it
		// implements IInvokeProvider itself. The other control-level pattern getters follow the
		// same order.
		return c.AccessibilityGetHostProvider()?.AccessibilityGetInvokeProvider() ??
			c.AccessibilityObject as IInvokeProvider;
	}

	public static IInvokeProvider? AccessibilityGetInvokeProvider(this IRawElementProviderSimple p)
		=> p.GetPatternProvider(10000) as IInvokeProvider;

	public static bool AccessibilityInvoke(this Control c)
	{
		var invoke = c.AccessibilityGetInvokeProvider();
		if (invoke is not null) {
			invoke.Invoke();
			return true;
		}

		// Without an invoke pattern the AccessibleObject's default action runs, so this method
		// returns true either way.
		c.AccessibilityObject.DoDefaultAction();
		return true;
	}

	public static bool AccessibilityImplementsInvoke(this Control c)
	{
		return c.AccessibilityGetInvokeProvider() is not null;
	}

	public static IValueProvider? AccessibilityGetValueProvider(this Control c)
	{
		return c.AccessibilityGetHostProvider()?.AccessibilityGetValueProvider() ??
			c.AccessibilityObject as IValueProvider;
	}

	public static IToggleProvider? AccessibilityGetToggleProvider(this Control c)
	{
		return c.AccessibilityGetHostProvider()?.AccessibilityGetToggleProvider() ??
			c.AccessibilityObject as IToggleProvider;
	}

	public static ITextProvider? AccessibilityGetTextProvider(this Control c)
	{
		return c.AccessibilityGetHostProvider()?.AccessibilityGetTextProvider() ??
			c.AccessibilityObject as ITextProvider;
	}

	public static IExpandCollapseProvider? AccessibilityGetExpandCollapseProvider(this IRawElementProviderSimple p)
		=> p.GetPatternProvider(10005) as IExpandCollapseProvider;

	public static IValueProvider? AccessibilityGetValueProvider(this IRawElementProviderSimple p)
		=> p.GetPatternProvider(10002) as IValueProvider;

	public static IToggleProvider? AccessibilityGetToggleProvider(this IRawElementProviderSimple p)
		=> p.GetPatternProvider(10015) as IToggleProvider;

	public static ITextProvider? AccessibilityGetTextProvider(this IRawElementProviderSimple p)
		=> p.GetPatternProvider(10014) as ITextProvider;

	public static IExpandCollapseProvider? AccessibilityGetExpandCollapseProvider(this Control c)
	{
		return c.AccessibilityGetHostProvider()?.AccessibilityGetExpandCollapseProvider() ??
			c.AccessibilityObject as IExpandCollapseProvider;
	}

	public static bool AccessibilityImplementsExpandCollapse(this Control c)
	{
		return c.AccessibilityGetExpandCollapseProvider() is not null;
	}

	public static bool AccessibilityExpand(this Control c)
	{
		var expandCollapse = c.AccessibilityGetExpandCollapseProvider();
		if (expandCollapse is not null) {
			// Expands through the pattern when one exists. The result is true whether or not a
			// provider was found.
			expandCollapse.Expand();
			return true;
		}

		return true;
	}

	public static bool AccessibilityExpandOrCollapse(this Control c)
	{
		var expandCollapse = c.AccessibilityGetExpandCollapseProvider();
		if (expandCollapse is not null) {
			// Only the Collapsed and Expanded states change anything. Other states leave the
			// element as it is, and true is still returned.
			if (expandCollapse.ExpandCollapseState == ExpandCollapseState.Collapsed)
				expandCollapse.Expand();
			else if (expandCollapse.ExpandCollapseState == ExpandCollapseState.Expanded)
				expandCollapse.Collapse();
		}

		return true;
	}

	public static bool AccessibilityCollapse(this Control c)
	{
		var expandCollapse = c.AccessibilityGetExpandCollapseProvider();
		if (expandCollapse is not null) {
			// Unlike AccessibilityExpand, this returns false when the control has no
			// expand/collapse provider.
			expandCollapse.Collapse();
			return true;
		}

		return false;
	}

	public static bool AccessibilitySetExpanded(this Control c, bool value)
	{
		if (!value)
			return c.AccessibilityCollapse();

		return c.AccessibilityExpand();
	}

	public static ExpandCollapseState? AccessibilityGetExpandCollapseState(this Control c)
	{
		var provider = c.AccessibilityGetExpandCollapseProvider();

		if (provider is null) {
			// Without a provider the AccessibleObject's state flags decide. Expanded is checked
			// first, so a state carrying both flags reports Expanded, and one with neither gives
			// null.
			if (c.AccessibilityObject.State.HasFlag(AccessibleStates.Expanded))
				return ExpandCollapseState.Expanded;

			if (c.AccessibilityObject.State.HasFlag(AccessibleStates.Collapsed))
				return ExpandCollapseState.Collapsed;

			return null;
		}

		return provider.ExpandCollapseState;
	}

	public static ISelectionItemProvider? AccessibilityGetSelectionItemProvider(this Control c)
	{
		return c.AccessibilityGetHostProvider()?.AccessibilityGetSelectionItemProvider() ??
			c.AccessibilityObject as ISelectionItemProvider;
	}

	public static ISelectionItemProvider? AccessibilityGetSelectionItemProvider(this IRawElementProviderSimple p)
		=> p.GetPatternProvider(10010) as ISelectionItemProvider;

	public static bool AccessibilityImplementsSelected(this Control c)
	{
		return c.AccessibilityGetSelectionItemProvider() is not null;
	}

	public static bool AccessibilitySetSelected(this Control c, bool value)
	{
		if (!value)
			return c.AccessibilityUnselect();

		return c.AccessibilitySelect();
	}

	public static bool AccessibilityIsSelected(this Control c)
	{
		// Controls with no selection item provider report as not selected.
		return c.AccessibilityGetSelectionItemProvider()?.IsSelected ?? false;
	}

	public static bool AccessibilitySelect(this Control c)
	{
		var selection = c.AccessibilityGetSelectionItemProvider();
		if (selection is not null) {
			// Selects through the pattern when one exists. The result is true whether or not a
			// provider was found, while AccessibilityUnselect returns false in that case.
			selection.Select();
			return true;
		}

		return true;
	}

	public static bool AccessibilityUnselect(this Control c)
	{
		var selection = c.AccessibilityGetSelectionItemProvider();
		if (selection is not null) {
			selection.RemoveFromSelection();
			return true;
		}

		return false;
	}

	public static SWFAccessibilityElement Wrapper(this IRawElementProviderFragment provider, NSObject? parent)
	{
		// A cache hit returns the existing wrapper even when a different parent is passed now, so
		// the parent from the first call is kept.
		if (SWFAccessibilityElement.cache.TryGetValue(provider, out var value))
			return value;

		value = new SWFAccessibilityElement(provider, parent);
		SWFAccessibilityElement.cache.AddOrUpdate(provider, value);
		return value;
	}

	public static SWFAccessibilityObject Wrapper(this AccessibleObject accessible, NSObject? parent)
	{
		// The wrapper is stored on the AccessibleObject itself. As with the fragment cache, the
		// parent from the first call is kept.
		var value = accessible.native_wrapper as SWFAccessibilityObject;
		if (value is null) {
			value = new SWFAccessibilityObject(accessible, parent);
			accessible.native_wrapper = value;
		}

		return value;
	}

	internal static void CancelKeyDown(this Control c)
	{
		// Returns early before any handle is created. The cancel applies only when the control's
		// view is a MonoView.
		if (!c.IsHandleCreated)
			return;

		var handle = c.Handle;
		var view = handle.ToNSView();

		if (view is MonoView monoView) {
			monoView.CancelInsertText();
		}
	}

	public static bool GetStyle(this Control control, ControlStyles style)
	{
		// Control.GetStyle is not public, so it is found by reflection once and invoked for each
		// call. A missing method makes the result false.
		getStyleMethod ??= typeof(Control).GetMethod("GetStyle", BindingFlags.NonPublic | BindingFlags.Instance)!;
		return (bool)(getStyleMethod?.Invoke(control, [style]) ?? false);
	}

	public static string RemoveMnemonic(this string s)
	{
		// The "\0" placeholder keeps escaped ampersands while lone ones are stripped. For example,
		// "Save && E&xit" becomes "Save \0 E&xit", then "Save \0 Exit", then "Save & Exit".
		return s.Replace("&&", "\0").Replace("&", "").Replace("\0", "&");
	}

	public static string? ToNSAccessibilityRole(this AccessibleRole role)
	{
		// Role 0, negative values and values past the end of the table give null, as does the null
		// entry in the table.
		return role > 0 && (int)role < accessibilityRoles.Length ? accessibilityRoles[(int)role] : null;
	}

	public static NSObject? ToAccessibilityValue(this AccessibleStates state)
	{
		// Only exact states are matched: None gives 0 and Checked gives 1. Combined flags such as
		// Checked together with Focused give null.
		switch (state) {
			case AccessibleStates.None:
				return new NSNumber(0);

			case AccessibleStates.Checked:
				return new NSNumber(1);
		}

		return null;
	}

	public static IRawElementProviderSimple? AccessibilityGetHostProvider(this Control c)
	{
		// The message is sent first so the control can register its provider, and then the host
		// provider is read back for the same handle. Both steps run on every call, and each
		// pattern getter goes through here.
		Application.SendMessage(c.Handle, Msg.WM_GETOBJECT, 1, RootObjectId);
		Internal.Uia.UiaHostProviderFromHwnd(c.Handle, out var provider);
		return provider;
	}
}
