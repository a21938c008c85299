/*
 * Keeps the macOS native menu bar in step with the WinForms tool strips of whichever form is
 * active, and answers AppKit's application-level requests. OnMenuUpdate is fed by
 * BorderlessForm.MenuUpdate, by window key notifications and by ActivateSniffer. It disposes the
 * previous NSMenu, mirrors the first tool strip button's drop-down into a fresh NSMenu through
 * RecreateMenuBarForMac and RecreateMenuItem, then adds the shared App, Edit, Window and Help
 * items. MonoMenuItem wraps each ToolStrip item, follows its Checked, Visible, Enabled and Text
 * changes, and routes a click either to a Cocoa selector or to PerformClick. MonoMenuDelegate
 * rebuilds a submenu when it opens, and text boxes hosted in menus hide the standard edit
 * shortcuts while they have focus.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Mac;
using System.Windows.Forms;
using System.Windows.Forms.Mac;
using CoreGraphics;
using AppKit;
using System.Linq;
using MailClient.Common.UI.Forms;
using Foundation;
using System.Reflection;
using MailClient.Common.UI.Controls;
using MailClient.UI.Controls.Tools;
using MailClient.UI.Controls.ToolStripMenuItems;
using WinApi;
using MacApi;
using MailClient.UI;
using MailClient.Common.UI;
using System.Runtime.InteropServices;
using MailClient.Common.UI.Controls.ControlToolStrip;
using MailClient.UI.Forms;
using MailClient.Updates;
using System.Runtime;
using MailClient.Utils;
using System.Runtime.CompilerServices;
using MailClient.Accounts;
using System.Globalization;
using System.Collections;
using ObjCRuntime;
using MailClient.UI.Controls.Menus;
using System.ComponentModel.Design;
using MailClient.Resources;

namespace MailClient
{
	public class MenuManager : NSObject
	{
		/// <summary>
		/// Shared empty list passed as ToolStripButtons when an update should show only the shared
		/// menus, as for dialogs and native modal windows.
		/// </summary>
		private static readonly List<ControlToolStripButton> NoToolStripButtons = new List<ControlToolStripButton>();
		/// <summary>
		/// Candidate names of a form's File menu field. FindFileItem looks them up by reflection,
		/// and IsFileMenuItem compares an item's Name against them.
		/// </summary>
		private static readonly string[] knownFieldNames = [ "menuItem_File", "menuItem_Main_File", "menuItem_Menu_File" ];
		/// <summary>
		/// Depth budget meaning "no limit". RecreateMenuBarForMac decrements it once per nesting
		/// level, so starting here never runs out in practice.
		/// </summary>
		private const int DefaultMaxLevels = int.MaxValue;
		/// <summary>
		/// Reason handed to Program's last-form closing and closed handlers. Power-off,
		/// ForceTerminate and Quit set it; otherwise it keeps its default value.
		/// </summary>
		private CloseReason closeReason;
		/// <summary>
		/// When set, NSApp_ShouldTerminate replies Now without closing forms or asking Program.
		/// </summary>
		private bool forceTerminate;
		private ControlToolStripButton? fileNewButton;
		/// <summary>
		/// Submenu of WindowMenuItem, also registered as NSApplication.WindowsMenu.
		/// MonoMenuDelegate compares against it to give the Window menu its own update path.
		/// </summary>
		private NSMenu windowMenu;
		/// <summary>
		/// Help item taken out of the current form menu by RecreateMenuBarForMac and appended last
		/// by InjectSharedMenus. Every OnMenuUpdate disposes it, so a fresh one is captured on each
		/// rebuild.
		/// </summary>
		private NSMenuItem helpMenuItem;
		/// <summary>
		/// Native copies of the main form's data files and profiles items, inserted into the app
		/// submenu by InjectOrRemoveDataFilesMenuItem and disposed before each rebuild.
		/// </summary>
		private NSMenuItem dataFilesItem;
		private NSMenuItem profilesItem;
		/// <summary>
		/// Chooses between the full and the basic app menu layout. See AppMenuItem and the setter
		/// below.
		/// </summary>
		private bool showAllItemsInAppMenu;
		private NSMenuItem appMenuItemFull;
		private NSMenuItem appMenuItemBasic;
		private NSMenuItem editMenuItem;
		private NSMenuItem windowMenuItem;
		/// <summary>
		/// ToolStrip models that the native App, Edit and Window menus are mirrored from. The
		/// Create* methods reassign them each time they run.
		/// </summary>
		private ToolStripMenuItemEx menuItem_App;
		private ToolStripMenuItemEx menuItem_App_About;
		private ToolStripMenuItemEx menuItem_App_CheckForUpdate;
		private ToolStripMenuItemEx menuItem_App_GcDump;
		private ToolStripMenuItemEx menuItem_App_Preferences;
		private ToolStripMenuItemEx menuItem_App_Accounts;
		private ToolStripMenuItemEx menuItem_App_AddAccount;
		private ToolStripMenuItemEx menuItem_App_Hide;
		private ToolStripMenuItemEx menuItem_App_HideOthers;
		private ToolStripMenuItemEx menuItem_App_ShowAll;
		private ToolStripMenuItemEx menuItem_App_Quit;
		private ToolStripMenuItemEx menuItem_Edit;
		private ToolStripMenuItemEx menuItem_Edit_Undo;
		private ToolStripMenuItemEx menuItem_Edit_Redo;
		private ToolStripMenuItemEx menuItem_Edit_Cut;
		private ToolStripMenuItemEx menuItem_Edit_Copy;
		private ToolStripMenuItemEx menuItem_Edit_Paste;
		private ToolStripMenuItemEx menuItem_Edit_SelectAll;
		private ToolStripMenuItemEx menuItem_Window;
		private ToolStripMenuItemEx menuItem_Window_Minimize;
		private ToolStripMenuItemEx menuItem_Window_Zoom;
		private ToolStripMenuItemEx menuItem_Window_BringAllToFront;
		private ToolStripMenuItemEx menuItem_Window_ToggleFullscreen;
		private ToolStripMenuItemEx menuItem_Window_EnterFullscreen;
		private ToolStripMenuItemEx menuItem_Window_ExitFullscreen;
		private ToolStripMenuItemEx menuItem_Window_ShowMainWindow;
		/// <summary>
		/// UI culture name in effect when the app menu model was built.
		/// MenuItem_App_DropDownOpening compares it to decide whether resources must be re-applied.
		/// </summary>
		private string appMenuItemCI;
		private ActivateSniffer activateSniffer;
		/// <summary>
		/// Tokens from the default notification center, removed in Dispose.
		/// </summary>
		private List<NSObject> observers;
		/// <summary>
		/// Tokens from the workspace notification center, which is separate from the default center
		/// and so is kept in its own list.
		/// </summary>
		private List<NSObject> workspaceObservers;
		/// <summary>
		/// Non-null while the standard copy and paste shortcuts are hidden. Disposing it restores
		/// them, as RestoreStandardEditShortcuts does.
		/// </summary>
		private IDisposable? hiddenEditMenuItems;
		/// <summary>
		/// Single observer for menus ending tracking, created the first time any hosted text box is
		/// observed.
		/// </summary>
		private NSObject? menuEndTrackingObserver;
		/// <summary>
		/// Notification tokens per hosted control. These are tied to the current native object and
		/// are dropped when the handle is destroyed.
		/// </summary>
		private readonly Dictionary<Control, List<NSObject>> textBoxObservers = new();
		/// <summary>
		/// Controls whose Disposed and Handle events are hooked. This set outlives handle
		/// recreation, so the hooks are added only once per control.
		/// </summary>
		private readonly HashSet<Control> observedTextBoxes = new();
		/// <summary>
		/// Hosted text boxes currently editing. The edit shortcuts stay hidden while this set is
		/// non-empty.
		/// </summary>
		private readonly HashSet<Control> activeTextBoxes = new();
		/// <summary>
		/// Event object reused while a non-WinForms sheet or app-modal window is key. Its Menu is
		/// the bar shown for that window, and OnMenuUpdate recognises it by reference.
		/// </summary>
		private MenuUpdateEventArgs nativeModalWindowMenuArgs;
		private ComponentResourceManager resources;
		/// <summary>
		/// Selector answered by WinForms-hosting responders, tested by IsSwfResponder.
		/// </summary>
		internal static readonly Selector swfControlHandleSel = new Selector("swfControlHandle");
		/// <summary>
		/// Selector a WinForms container answers to run a command on behalf of an embedded native
		/// responder.
		/// </summary>
		internal static readonly Selector embeddedControlDoCommandBySelectorSel = new Selector("embeddedControl:doCommandBySelector:");

		/// <summary>
		/// Registers for menu updates, culture changes, WinForms activation messages, AppKit
		/// terminate and reopen callbacks, window key changes and power-off. Dispose undoes each
		/// registration.
		/// </summary>
		public MenuManager()
		{
			BorderlessForm.MenuUpdate += OnMenuUpdate;
			CultureChanger.Instance.CultureChanged += OnCultureChanged;
			this.activateSniffer = new ActivateSniffer(this);
			Application.AddMessageFilter(activateSniffer);

			var app = NSApplication.SharedApplication;
			app.ApplicationShouldTerminate = NSApp_ShouldTerminate;
			app.WillTerminate += NSApp_WillTerminate;
			app.ApplicationShouldHandleReopen = NSApp_ApplicationShouldHandleReopen;

			observers = new List<NSObject>();
			var center = NSNotificationCenter.DefaultCenter;
			observers.Add(center.AddObserver(NSWindow.DidResignKeyNotification, HandleWindowDidResignKey));
			observers.Add(center.AddObserver(NSWindow.DidBecomeKeyNotification, HandleWindowDidBecomeKey));

			workspaceObservers = new List<NSObject>();
			workspaceObservers.Add(NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(NSWorkspace.WillPowerOffNotification, Workspace_WillPowerOff));

			// Written to the standard user defaults under this key, so the setting is stored in
			// the application's defaults domain.
			NSUserDefaults.StandardUserDefaults.SetBool(false, "NSFullScreenMenuItemEverywhere");
		}

		/// <summary>
		/// Unhooks event sources first so no new update arrives while the menus are torn down. The
		/// native modal menu is then run through OnMenuUpdate in disposing mode, and finally the
		/// AppKit callbacks are cleared.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				BorderlessForm.MenuUpdate -= OnMenuUpdate;
				CultureChanger.Instance.CultureChanged -= OnCultureChanged;
				if (activateSniffer != null)
				{
					Application.RemoveMessageFilter(activateSniffer);
					activateSniffer = null!;
				}

				if (observers != null)
				{
					NSNotificationCenter.DefaultCenter.RemoveObservers(observers);
					observers.Clear();
					observers = null!;
				}
				DisposeTextBoxObservers();

				if (nativeModalWindowMenuArgs != null)
				{
					// With Disposing set, OnMenuUpdate skips the modal guard, detaches this menu
					// if it is the one installed, disposes it and returns without building a new
					// one.
					nativeModalWindowMenuArgs.Disposing = true;
					OnMenuUpdate(this, nativeModalWindowMenuArgs);
					nativeModalWindowMenuArgs = null;
				}

				if (workspaceObservers != null)
				{
					NSWorkspace.SharedWorkspace.NotificationCenter.RemoveObservers(workspaceObservers);
					workspaceObservers.Clear();
					workspaceObservers = null!;
				}

				var app = NSApplication.SharedApplication;
				app.WillTerminate -= NSApp_WillTerminate;
				app.ApplicationShouldTerminate = null!;
				app.ApplicationShouldHandleReopen = null!;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Remembered so that a terminate that follows reports WindowsShutDown to Program's close
		/// handlers.
		/// </summary>
		internal void Workspace_WillPowerOff(NSNotification n)
		{
			closeReason = CloseReason.WindowsShutDown;
		}

		/// <summary>
		/// Sets the flag before calling Terminate, because AppKit calls NSApp_ShouldTerminate
		/// during that call and the flag makes it answer Now.
		/// </summary>
		internal void ForceTerminate()
		{
			forceTerminate = true;
			closeReason = CloseReason.ApplicationExitCall;
			NSApplication.SharedApplication.Terminate(this);
		}

		/// <summary>
		/// Before Program.Initialized the app quits at once. Afterwards every form must close and
		/// Program's last-form handler must not cancel. For example, a form that keeps its handle
		/// after WM_CLOSE makes CloseAllForms return false, the reply is Cancel, and the app keeps
		/// running.
		/// </summary>
		private NSApplicationTerminateReply NSApp_ShouldTerminate(NSApplication sender)
		{
			if (forceTerminate)
				return NSApplicationTerminateReply.Now;

			if (Program.Initialized)
			{
				if (!CloseAllForms())
					return NSApplicationTerminateReply.Cancel;

				var e = new FormClosingEventArgs(closeReason, false);
				Program.Context_LastFormClosing(null, e);
				if (e.Cancel)
					return NSApplicationTerminateReply.Cancel;
			}

			return NSApplicationTerminateReply.Now;
		}

		/// <summary>
		/// Completes the close sequence begun in NSApp_ShouldTerminate, using the same closeReason.
		/// </summary>
		private void NSApp_WillTerminate(object? sender, EventArgs e)
		{
			if (Program.Initialized)
				Program.Context_LastFormClosed(null, new FormClosedEventArgs(closeReason));
		}

		/// <summary>
		/// Called when the Dock icon is clicked again. If any form is visible and not minimised,
		/// nothing happens; otherwise the main window is shown. Every path returns false, so AppKit
		/// performs no reopen handling of its own.
		/// </summary>
		private bool NSApp_ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
		{
			if (Program.Initialized && !Program.ShuttingDown)
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.Visible && form.WindowState != FormWindowState.Minimized)
						return false;
				}

				ShowMainWindow();
			}

			return false;
		}

		/// <summary>
		/// When a window stops being key, a native modal menu still installed gets a restore
		/// queued. If no window is visible any more, the main form's menu is rebuilt, or a bar with
		/// only the shared menus when there is no main form with a handle.
		/// </summary>
		private void HandleWindowDidResignKey(NSNotification obj)
		{
			if (nativeModalWindowMenuArgs?.Menu != null)
				BeginInvokeOnMainThread(RestoreMenuAfterNativeModalWindow);

			// Works on a snapshot array of the application's windows, and stops at the first
			// visible one.
			foreach (var w in NSApplication.SharedApplication.DangerousWindows.ToArray<NSWindow>())
			{
				if (w?.IsVisible ?? false)
					return;
			}

			var form = UIUtils.FindMainForm();
			if (form != null && form.IsHandleCreated)
				form.BeginInvoke(new Action(() => { if (form != null && form.IsHandleCreated) OnMenuUpdate(this, form.CreateMenuUpdateEvent(false)); }));
			else
				OnMenuUpdate(this, new MenuUpdateEventArgs());
		}

		/// <summary>
		/// Only windows that host no WinForms content can carry a native modal menu. The work is
		/// queued, and ShowNativeModalWindowMenu checks the key window again when it runs.
		/// </summary>
		private void HandleWindowDidBecomeKey(NSNotification notification)
		{
			var window = notification.Object as NSWindow;
			if (window == null || IsSwfWindow(window))
				return;

			BeginInvokeOnMainThread(ShowNativeModalWindowMenu);
		}

		/// <summary>
		/// Acts only while a sheet or the app-modal window is key, and returns early if its menu is
		/// already installed. The event is created once, with no form and no buttons, and reused,
		/// so OnMenuUpdate lets it through the guard that blocks other updates.
		/// </summary>
		private void ShowNativeModalWindowMenu()
		{
			if (GetNativeModalKeyWindow() == null)
				return;

			var menu = nativeModalWindowMenuArgs?.Menu;
			if (menu != null && NSApplication.SharedApplication.Menu == menu)
				return;

			nativeModalWindowMenuArgs ??= CreateDialogMenuUpdateEvent(null);
			OnMenuUpdate(this, nativeModalWindowMenuArgs);
		}

		/// <summary>
		/// Restores only when the modal menu is still installed, no native modal window is key and
		/// the app is active. The target form is the one owning a WinForms key window, or else the
		/// main form.
		/// </summary>
		private void RestoreMenuAfterNativeModalWindow()
		{
			var menu = nativeModalWindowMenuArgs?.Menu;
			if (menu == null || NSApplication.SharedApplication.Menu != menu || GetNativeModalKeyWindow() != null)
				return;

			if (!NSApplication.SharedApplication.Active)
				return;

			var keyWindow = NSApplication.SharedApplication.KeyWindow;
			Form? form = keyWindow?.ContentView is { } contentView && IsSwfWindow(keyWindow)
				? contentView.ToControl()?.FindForm()
				: UIUtils.FindMainForm();
			if (form != null && form.IsHandleCreated)
				UpdateFormMenu(form);
		}

		/// <summary>
		/// A BorderlessForm builds its own event through UpdateMenu(false). Any other form gets an
		/// event with no buttons, which yields only the shared menus, with Edit included.
		/// </summary>
		internal void UpdateFormMenu(Form form)
		{
			if (form is BorderlessForm borderlessForm)
				borderlessForm.UpdateMenu(false);
			else
				OnMenuUpdate(this, CreateDialogMenuUpdateEvent(form));
		}

		/// <summary>
		/// No tool strip buttons are supplied, so OnMenuUpdate mirrors nothing and only injects the
		/// shared menus.
		/// </summary>
		private static MenuUpdateEventArgs CreateDialogMenuUpdateEvent(Form? form)
		{
			return new MenuUpdateEventArgs { ToolStripButtons = NoToolStripButtons, Form = form };
		}

		/// <summary>
		/// Returns the key window only when it hosts no WinForms content. In every other case,
		/// including no key window, it returns null.
		/// </summary>
		private static NSWindow? GetNativeKeyWindow()
		{
			var window = NSApplication.SharedApplication.KeyWindow;
			return window == null || IsSwfWindow(window) ? null : window;
		}

		/// <summary>
		/// Narrows GetNativeKeyWindow to sheets and the application's modal window.
		/// </summary>
		private static NSWindow? GetNativeModalKeyWindow()
		{
			var window = GetNativeKeyWindow();
			return window != null && IsNativeModalWindow(window) ? window : null;
		}

		private static bool IsNativeModalWindow(NSWindow window)
		{
			return window.IsSheet || ReferenceEquals(window, NSApplication.SharedApplication.ModalWindow);
		}

		/// <summary>
		/// Created on first use and shared by every Create*MenuItem call.
		/// </summary>
		private ComponentResourceManager Resources => this.resources ??= new ComponentResourceManager(typeof(MenuManager));

		/// <summary>
		/// Built on first access. The ShowAllItemsInAppMenu setter nulls the cached item of the
		/// mode being left, so it is rebuilt on its next use.
		/// </summary>
		private NSMenuItem AppMenuItemFull
		{
			get
			{
				if (this.appMenuItemFull == null)
					this.appMenuItemFull = CreateAppMenuItem(this.Resources);
				return this.appMenuItemFull;
			}
		}

		private NSMenuItem AppMenuItemBasic
		{
			get
			{
				if (this.appMenuItemBasic == null)
					this.appMenuItemBasic = CreateAppMenuItem(this.Resources, basic: true);
				return this.appMenuItemBasic;
			}
		}

		private NSMenuItem EditMenuItem
		{
			get
			{
				if (this.editMenuItem == null)
					this.editMenuItem = CreateEditMenuItem(this.Resources);
				return this.editMenuItem;
			}
		}

		/// <summary>
		/// First access also installs the submenu as AppKit's WindowsMenu, where AppKit maintains
		/// its list of open windows.
		/// </summary>
		private NSMenuItem WindowMenuItem
		{
			get
			{
				if (this.windowMenuItem == null)
				{
					this.windowMenuItem = CreateWindowMenuItem(this.Resources);
					this.windowMenu = this.windowMenuItem.Submenu;
					NSApplication.SharedApplication.WindowsMenu = this.windowMenu;
				}
				return this.windowMenuItem;
			}
		}

		/// <summary>
		/// Returns the cached native item for the current layout, building it on first use.
		/// </summary>
		internal NSMenuItem AppMenuItem => this.ShowAllItemsInAppMenu ? this.AppMenuItemFull : this.AppMenuItemBasic;

		/// <summary>
		/// Re-applies localised resources to this object's ToolStrip fields through CultureChanger,
		/// using a resource manager for MenuManager.
		/// </summary>
		private void OnCultureChanged(object? sender, EventArgs e)
		{
			CultureChanger.Instance.ScanNonControls(this, this.GetType(), new ComponentResourceManager(this.GetType()));
		}

		/// <summary>
		/// Changing the mode drops the cached native item of the old mode and disposes the
		/// ToolStrip model. For example, false to true clears appMenuItemBasic and menuItem_App, so
		/// the next AppMenuItem access builds the full layout from scratch.
		/// </summary>
		public bool ShowAllItemsInAppMenu
		{
			get => this.showAllItemsInAppMenu;
			set
			{
				if (value != this.showAllItemsInAppMenu)
				{
					if (this.showAllItemsInAppMenu)
						this.appMenuItemFull = null!;
					else
						this.appMenuItemBasic = null!;
					this.showAllItemsInAppMenu = value;
					this.menuItem_App?.Dispose();
					this.menuItem_App = null;
				}
			}
		}

		/// <summary>
		/// Disposes the delegate first so no menu callbacks reach it during teardown, then disposes
		/// the items recursively, then the menu itself.
		/// </summary>
		private void DisposeNSMenu(NSMenu menu)
		{
			((IDisposable?)menu.Delegate)?.Dispose();
			menu.Delegate = null!;
			DisposeItems(menu);
			menu.Dispose();
		}

		/// <summary>
		/// Snapshots and empties the menu before disposing. The shared App, Window and Edit items
		/// are only detached, so they can go into the next bar. Comparing against those properties
		/// builds them if they were not built yet.
		/// </summary>
		private void DisposeItems(NSMenu menu)
		{
			if (menu.Items != null)
			{
				var items = menu.Items.ToList();
				menu.RemoveAllItems();

				foreach (NSMenuItem item in items)
				{
					if (item != this.AppMenuItem && item != this.WindowMenuItem && item != this.EditMenuItem)
					{
						var submenu = item.Submenu;
						if (submenu != null)
						{
							item.Submenu = null!;
							DisposeNSMenu(submenu);
						}
						item.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Null is a no-op. Otherwise the item is detached from its parent, its submenu is
		/// disposed, and the caller's field is set to null through ref so it never points at a
		/// disposed object.
		/// </summary>
		private void DisposeMenuItem(ref NSMenuItem item)
		{
			if (item == null)
				return;
			item.Menu?.RemoveItem(item);
			var submenu = item.Submenu;
			if (submenu != null)
			{
				item.Submenu = null!;
				DisposeNSMenu(submenu);
			}
			item.Dispose();
			item = null!;
		}

		/// <summary>
		/// Replaces the application menu bar from the event. The previous menu and help item are
		/// disposed, the first button's drop-down is mirrored, e.Menu is set to the new menu, and
		/// the shared menus are injected before installing it.
		/// </summary>
		public void OnMenuUpdate(object sender, MenuUpdateEventArgs e)
		{
			// While a native sheet or modal window is key, ordinary updates are ignored so that
			// window's menu stays in place. Only the stored modal event and disposing events pass.
			if (!e.Disposing && !ReferenceEquals(e, nativeModalWindowMenuArgs) && GetNativeModalKeyWindow() != null)
				return;

			// The menu is detached from NSApplication before it is disposed, so AppKit is not left
			// holding a disposed bar.
			if (e.Disposing && NSApplication.SharedApplication.Menu == e.Menu)
				NSApplication.SharedApplication.Menu = null!;

			DisposeMenuItem(ref this.helpMenuItem);
			if (e.Menu != null)
				DisposeNSMenu(e.Menu);

			if (e.Disposing)
			{
				e.Menu = null;
				this.fileNewButton = null;
				return;
			}

			// The shared app and help submenus survive rebuilds, so their modal-disabled state is
			// refreshed here.
			DisableAllIfModal(this.AppMenuItem?.Submenu);
			DisableAllIfModal(this.helpMenuItem?.Submenu);

			var toolStripButtons = e.ToolStripButtons?.ToList() ?? NoToolStripButtons;
			// Order of preference: the event's own button, the event form's field, the last known
			// button, then the main form's field.
			this.fileNewButton = e.FileNewButton ?? FindNewButton(e.Form) ?? this.fileNewButton ?? FindNewButton(UIUtils.FindMainForm());

			var menu = new NSMenu();
			menu.Delegate = new MonoMenuDelegate(this);
			menu.AutoEnablesItems = false;

			// DropDownOpening is raised first so its handlers can fill the drop-down. The loop
			// then exits after the first button, so only that button's items become the menu bar.
			foreach (ControlToolStripButton item in toolStripButtons)
			{
				int maxLevels = DefaultMaxLevels;
				item.Raise("DropDownOpening", new CancelEventArgs());
				RecreateMenuBarForMac(item.DropDown.Items, menu, e, ref maxLevels);
				break;
			}

			e.Menu = menu;

			if (e.Menu != null)
			{
				// Edit is injected for modal forms, for forms that are not a BorderlessForm, and
				// for updates with no buttons. A BorderlessForm with buttons gets no shared Edit
				// menu.
				bool injectEditMenu = ((e.Form?.Modal ?? false)
					|| e.Form is not BorderlessForm
					|| toolStripButtons.Count == 0);
				this.InjectSharedMenus(e.Menu, injectEditMenu);
				NSApplication.SharedApplication.Menu = e.Menu;
			}
		}

		/// <summary>
		/// Help is removed first so the later append puts it last. The resulting order is App
		/// first, then the form's menus, then Edit, Window and Help.
		/// </summary>
		private void InjectSharedMenus(NSMenu menu, bool injectEditMenu = true)
		{
			RemoveMenuItem(this.helpMenuItem);
			AddMenuItem(menu, this.AppMenuItem, 0);
			if (injectEditMenu)
				AddMenuItem(menu, this.EditMenuItem);
			AddMenuItem(menu, this.WindowMenuItem);
			AddMenuItem(menu, this.helpMenuItem);
		}

		private void RemoveMenuItem(NSMenuItem item)
		{
			if (item != null && item.Menu != null)
				item.Menu.RemoveItem(item);
		}

		/// <summary>
		/// A null menu or item is ignored. An item already in the target keeps its position, and an
		/// item in another menu is moved, since an NSMenuItem can belong to only one menu. A
		/// negative index appends.
		/// </summary>
		private void AddMenuItem(NSMenu menu, NSMenuItem item, int index = -1)
		{
			if (menu == null || item == null)
				return;

			if (item.Menu != null)
			{
				if (item.Menu == menu)
					return;
				item.Menu.RemoveItem(item);
			}

			if (index < 0)
				menu.AddItem(item);
			else
				menu.InsertItem(item, index);
		}

		/// <summary>
		/// Reads the private field by reflection, but only for formMain instances; any other form,
		/// or null, yields null.
		/// </summary>
		private ControlToolStripButton? FindNewButton(Form? form)
		{
			var field = form?.GetType()?.GetField("stripButton_ActionButton", BindingFlags.NonPublic | BindingFlags.Instance);
			return form is formMain ? field?.GetValue(form) as ControlToolStripButton : null;
		}

		/// <summary>
		/// Returns the first known field whose value is a ToolStripItem, or null when none is
		/// found.
		/// </summary>
		private ToolStripItem? FindFileItem(Form form)
		{
			foreach (string knownFieldName in MenuManager.knownFieldNames)
			{
				FieldInfo? field = form.GetType().GetField(knownFieldName, BindingFlags.Instance | BindingFlags.NonPublic);
				if (field != null)
				{
					ToolStripItem? toolStripItem = field.GetValue(form) as ToolStripItem;
					if (toolStripItem != null)
						return toolStripItem;
				}
			}
			return null;
		}

		public static bool IsFileMenuItem(ToolStripItem? item)
		{
			if (item == null)
				return false;
			foreach (string knownFieldName in MenuManager.knownFieldNames)
			{
				if (knownFieldName.Equals(item.Name))
					return true;
			}
			return false;
		}

		/// <summary>
		/// True as soon as any open form is not modal; false when every open form is modal or none
		/// are open.
		/// </summary>
		public static bool IsAnyNonModalFormOpened
		{
			get
			{
				FormCollection openForms = Application.OpenForms;
				for (int index = 0; index < openForms.Count; ++index)
				{
					if (!openForms[index].Modal)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// When an AppKit modal window is running and a non-modal WinForms form is open, automatic
		/// enabling is turned off and items are disabled. Otherwise AppKit's own validation decides
		/// the enabled state again.
		/// </summary>
		private void DisableAllIfModal(NSMenu? menu)
		{
			if (menu == null)
				return;

			if (NSApplication.SharedApplication.ModalWindow != null && IsAnyNonModalFormOpened)
			{
				menu.AutoEnablesItems = false;
				DisableAll(menu);
			}
			else
			{
				menu.AutoEnablesItems = true;
			}
		}

		/// <summary>
		/// Leaf items are disabled unless their mac tag says enabled=always. Items with submenus
		/// and items directly under the Edit menu stay enabled, and recursion covers every nested
		/// submenu.
		/// </summary>
		private void DisableAll(NSMenu? menu)
		{
			if (menu == null)
				return;

			for (nint i = 0; i < menu.Count; ++i)
			{
				var item = menu.ItemAt((int)i);
				bool enabled = false;

				if (!item.HasSubmenu && item.ParentItem != this.editMenuItem)
				{
					if (item is MonoMenuItem monoItem && monoItem.Tags["enabled"] == "always")
						enabled = true;
				}
				else
					enabled = true;

				item.Enabled = enabled;

				if (item.HasSubmenu)
					DisableAll(item.Submenu);
			}
		}

		/// <summary>
		/// The ToolStrip model is built only while menuItem_App is null, but a new native copy is
		/// made on each call. Automatic enabling is off, so the Enabled values set by code govern.
		/// </summary>
		private NSMenuItem CreateAppMenuItem(ComponentResourceManager resources, NSMenu? menu = null, bool basic = false)
		{
			if (menuItem_App == null)
				menuItem_App = CreateAppToolStripMenuItem(resources, menu, basic);

			int maxLevels = DefaultMaxLevels;
			var menuItem = RecreateMenuItem(menuItem_App, menu, new MenuUpdateEventArgs(), ref maxLevels);

			if (menuItem.Submenu != null)
				menuItem.Submenu.AutoEnablesItems = false;

			return menuItem;
		}

		/// <summary>
		/// Builds the App menu model. The basic layout keeps only Hide, Hide Others, Show All and
		/// Quit. The current UI culture is recorded so later drop-downs can detect a change.
		/// </summary>
		private ToolStripMenuItemEx CreateAppToolStripMenuItem(ComponentResourceManager resources, NSMenu? menu = null, bool basic = false)
		{
			appMenuItemCI = CultureInfo.CurrentUICulture.ToString();
			this.menuItem_App = new ToolStripMenuItemEx();
			this.menuItem_App_About = new ToolStripMenuItemEx();
			this.menuItem_App_CheckForUpdate = new ToolStripMenuItemEx();
			this.menuItem_App_GcDump = new ToolStripMenuItemEx();
			this.menuItem_App_Preferences = new ToolStripMenuItemEx();
			this.menuItem_App_Accounts = new ToolStripMenuItemEx();
			this.menuItem_App_AddAccount = new ToolStripMenuItemEx();
			this.menuItem_App_Hide = new ToolStripMenuItemEx();
			this.menuItem_App_HideOthers = new ToolStripMenuItemEx();
			this.menuItem_App_ShowAll = new ToolStripMenuItemEx();
			this.menuItem_App_Quit = new ToolStripMenuItemEx();

			if (!basic)
			{
				this.menuItem_App.DropDownItems.AddRange(new ToolStripItem[]
				{
					this.menuItem_App_About,
					this.menuItem_App_CheckForUpdate,
					this.menuItem_App_GcDump,
					new ToolStripSeparator(),
					this.menuItem_App_Preferences,
					this.menuItem_App_Accounts,
					new ToolStripSeparator(),
					this.menuItem_App_AddAccount,
					new ToolStripSeparator(),
					this.menuItem_App_Hide,
					this.menuItem_App_HideOthers,
					this.menuItem_App_ShowAll,
					new ToolStripSeparator(),
					this.menuItem_App_Quit,
				});
			}
			else
			{
				this.menuItem_App.DropDownItems.AddRange(new ToolStripItem[]
				{
					this.menuItem_App_Hide,
					this.menuItem_App_HideOthers,
					this.menuItem_App_ShowAll,
					new ToolStripSeparator(),
					this.menuItem_App_Quit
				});
			}

			this.menuItem_App.Name = "menuItem_App";
			resources.ApplyResources(this.menuItem_App, this.menuItem_App.Name);
			// Assigned after ApplyResources so the brand name overrides any resource text.
			// GcDump's text below follows the same order.
			this.menuItem_App.Text = BrandingUtils.ShortBrandName;
			this.menuItem_App_About.Name = "menuItem_App_About";
			resources.ApplyResources(this.menuItem_App_About, this.menuItem_App_About.Name);
			this.menuItem_App_About.Click += (t, e) => formAbout.Present(null);
			this.menuItem_App_CheckForUpdate.Name = "menuItem_App_CheckForUpdate";
			resources.ApplyResources(this.menuItem_App_CheckForUpdate, this.menuItem_App_CheckForUpdate.Name);
			this.menuItem_App_CheckForUpdate.Click += (t, e) => UpdateManager.Instance.CheckAsync(true);
			this.menuItem_App_GcDump.Name = "menuItem_App_GcDump";
			resources.ApplyResources(this.menuItem_App_GcDump, this.menuItem_App_GcDump.Name);
			this.menuItem_App_GcDump.Text = UI_base.MenuHelpDumpHeap;
			this.menuItem_App_GcDump.Click += (t, e) => MonoProfiling.GcDump(UI.CommonSettings.LogLocation);
			this.menuItem_App_GcDump.Visible = false;
			this.menuItem_App_Preferences.Name = "menuItem_App_Preferences";
			resources.ApplyResources(this.menuItem_App_Preferences, this.menuItem_App_Preferences.Name);
			this.menuItem_App_Preferences.ImageList = MultiResImageResources.Customize;
			this.menuItem_App_Preferences.Click += (t, e) => UISettingsManager.ShowSettings(string.Empty);
			this.menuItem_App_Accounts.Name = "menuItem_App_Accounts";
			resources.ApplyResources(this.menuItem_App_Accounts, this.menuItem_App_Accounts.Name);
			this.menuItem_App_Accounts.ImageList = MultiResImageResources.AccountPolicies;
			// With no accounts configured, the new-account wizard opens instead of the properties
			// dialog.
			this.menuItem_App_Accounts.Click += (t, e) =>
			{
				if (Program.AccountManager.Accounts.Any())
					formAccounts.ShowAccountProperties(null);
				else
					wizardInitial.NewAccount(null);
			};
			this.menuItem_App_AddAccount.Name = "menuItem_App_AddAccount";
			resources.ApplyResources(this.menuItem_App_AddAccount, this.menuItem_App_AddAccount.Name);
			this.menuItem_App_AddAccount.Click += (t, e) => wizardInitial.NewAccount(null);
			this.menuItem_App_Hide.Name = "menuItem_App_Hide";
			resources.ApplyResources(this.menuItem_App_Hide, this.menuItem_App_Hide.Name);
			this.menuItem_App_Hide.Click += (t, e) => NSApplication.SharedApplication.Hide(NSApplication.SharedApplication);
			this.menuItem_App_HideOthers.Name = "menuItem_App_HideOthers";
			resources.ApplyResources(this.menuItem_App_HideOthers, this.menuItem_App_HideOthers.Name);
			this.menuItem_App_HideOthers.Click += (t, e) => NSApplication.SharedApplication.HideOtherApplications(NSApplication.SharedApplication);
			this.menuItem_App_ShowAll.Name = "menuItem_App_ShowAll";
			resources.ApplyResources(this.menuItem_App_ShowAll, this.menuItem_App_ShowAll.Name);
			this.menuItem_App_ShowAll.Click += (t, e) => NSApplication.SharedApplication.UnhideAllApplications(NSApplication.SharedApplication);
			this.menuItem_App_Quit.Name = "menuItem_App_Quit";
			resources.ApplyResources(this.menuItem_App_Quit, this.menuItem_App_Quit.Name);
			this.menuItem_App_Quit.Click += (t, e) => this.OnAppQuit(t, e);
			return this.menuItem_App;
		}

		/// <summary>
		/// Called from MonoMenuDelegate when the app submenu updates. It re-applies resources after
		/// a culture change and puts the bundle name into an About text containing {0}. Each item
		/// is enabled by its mac "enabled" tag: missing or "always" means enabled, "initialized"
		/// means enabled only after startup, and any other value means disabled.
		/// </summary>
		private void MenuItem_App_DropDownOpening(object sender, EventArgs e)
		{
			string ci = CultureInfo.CurrentUICulture.ToString();
			if (this.appMenuItemCI != ci)
			{
				this.appMenuItemCI = ci;
				CultureChanger.Instance.ScanNonControls(this, this.GetType(), new ComponentResourceManager(this.GetType()));
			}

			var shortname = NSBundle.MainBundle?.InfoDictionary?["CFBundleName"] as NSString;
			if (shortname != null)
			{
				string text = this.menuItem_App_About.Text;
				// Once formatted, the text no longer holds {0}, so the substitution happens at
				// most once per application of resources.
				if (text.Contains("{0}", StringComparison.InvariantCulture))
					text = string.Format(text, shortname);
				this.menuItem_App_About.Text = text;
			}

			foreach (object item in this.menuItem_App.DropDownItems)
			{
				if (item is ToolStripMenuItemEx tsm)
				{
					string enabled = MailClient.Common.UI.Tag.Parse(tsm.Tag as string, "mac")["enabled"];
					tsm.Enabled = enabled == null || enabled == "always" || (enabled == "initialized" && Program.Initialized);
				}
			}
		}

		/// <summary>
		/// The Edit items get no Click handlers. Automatic enabling is on, so AppKit's validation
		/// decides their state.
		/// </summary>
		private NSMenuItem CreateEditMenuItem(ComponentResourceManager resources, NSMenu? menu = null)
		{
			this.menuItem_Edit = new ToolStripMenuItemEx();
			this.menuItem_Edit.Name = "menuItem_Edit";
			resources.ApplyResources(this.menuItem_Edit, this.menuItem_Edit.Name);
			this.menuItem_Edit_Undo = new ToolStripMenuItemEx();
			this.menuItem_Edit_Undo.Name = "menuItem_Edit_Undo";
			resources.ApplyResources(this.menuItem_Edit_Undo, this.menuItem_Edit_Undo.Name);
			this.menuItem_Edit_Redo = new ToolStripMenuItemEx();
			this.menuItem_Edit_Redo.Name = "menuItem_Edit_Redo";
			resources.ApplyResources(this.menuItem_Edit_Redo, this.menuItem_Edit_Redo.Name);
			this.menuItem_Edit_Cut = new ToolStripMenuItemEx();
			this.menuItem_Edit_Cut.Name = "menuItem_Edit_Cut";
			resources.ApplyResources(this.menuItem_Edit_Cut, this.menuItem_Edit_Cut.Name);
			this.menuItem_Edit_Copy = new ToolStripMenuItemEx();
			this.menuItem_Edit_Copy.Name = "menuItem_Edit_Copy";
			resources.ApplyResources(this.menuItem_Edit_Copy, this.menuItem_Edit_Copy.Name);
			this.menuItem_Edit_Paste = new ToolStripMenuItemEx();
			this.menuItem_Edit_Paste.Name = "menuItem_Edit_Paste";
			resources.ApplyResources(this.menuItem_Edit_Paste, this.menuItem_Edit_Paste.Name);
			this.menuItem_Edit_SelectAll = new ToolStripMenuItemEx();
			this.menuItem_Edit_SelectAll.Name = "menuItem_Edit_SelectAll";
			resources.ApplyResources(this.menuItem_Edit_SelectAll, this.menuItem_Edit_SelectAll.Name);

			this.menuItem_Edit.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.menuItem_Edit_Undo,
				this.menuItem_Edit_Redo,
				new ToolStripSeparator(),
				this.menuItem_Edit_Cut,
				this.menuItem_Edit_Copy,
				this.menuItem_Edit_Paste,
				this.menuItem_Edit_SelectAll,
			});

			int maxLevels = DefaultMaxLevels;
			var menuItem = RecreateMenuItem(this.menuItem_Edit, menu, new MenuUpdateEventArgs(), ref maxLevels);
			menuItem.Submenu.AutoEnablesItems = true;
			return menuItem;
		}

		/// <summary>
		/// The Enter and Exit fullscreen items are not placed in the drop-down. They only supply
		/// texts that MonoMenuDelegate copies onto the toggle item.
		/// </summary>
		private NSMenuItem CreateWindowMenuItem(ComponentResourceManager resources, NSMenu? menu = null)
		{
			this.menuItem_Window = new ToolStripMenuItemEx();
			this.menuItem_Window.Name = "menuItem_Window";
			resources.ApplyResources(this.menuItem_Window, this.menuItem_Window.Name);
			this.menuItem_Window_Minimize = new ToolStripMenuItemEx();
			this.menuItem_Window_Minimize.Name = "menuItem_Window_Minimize";
			resources.ApplyResources(this.menuItem_Window_Minimize, this.menuItem_Window_Minimize.Name);
			this.menuItem_Window_Zoom = new ToolStripMenuItemEx();
			this.menuItem_Window_Zoom.Name = "menuItem_Window_Zoom";
			resources.ApplyResources(this.menuItem_Window_Zoom, this.menuItem_Window_Zoom.Name);
			this.menuItem_Window_BringAllToFront = new ToolStripMenuItemEx();
			this.menuItem_Window_BringAllToFront.Name = "menuItem_Window_BringAllToFront";
			resources.ApplyResources(this.menuItem_Window_BringAllToFront, this.menuItem_Window_BringAllToFront.Name);
			this.menuItem_Window_ToggleFullscreen = new ToolStripMenuItemEx();
			this.menuItem_Window_ToggleFullscreen.Name = "menuItem_Window_ToggleFullscreen";
			resources.ApplyResources(this.menuItem_Window_ToggleFullscreen, this.menuItem_Window_ToggleFullscreen.Name);
			this.menuItem_Window_EnterFullscreen = new ToolStripMenuItemEx();
			this.menuItem_Window_EnterFullscreen.Name = "menuItem_Window_EnterFullscreen";
			resources.ApplyResources(this.menuItem_Window_EnterFullscreen, this.menuItem_Window_EnterFullscreen.Name);
			this.menuItem_Window_ExitFullscreen = new ToolStripMenuItemEx();
			this.menuItem_Window_ExitFullscreen.Name = "menuItem_Window_ExitFullscreen";
			resources.ApplyResources(this.menuItem_Window_ExitFullscreen, this.menuItem_Window_ExitFullscreen.Name);
			this.menuItem_Window_ShowMainWindow = new ToolStripMenuItemEx();
			this.menuItem_Window_ShowMainWindow.Name = "menuItem_Window_ShowMainWindow";
			resources.ApplyResources(this.menuItem_Window_ShowMainWindow, this.menuItem_Window_ShowMainWindow.Name);
			// Does nothing before startup completes, so no formMain is created early.
			this.menuItem_Window_ShowMainWindow.Click += (t, e) => { if (Program.Initialized) ShowMainWindow(); };

			this.menuItem_Window.DropDownItems.AddRange(new ToolStripItem[]
			{
				this.menuItem_Window_Minimize,
				this.menuItem_Window_Zoom,
				this.menuItem_Window_BringAllToFront,
				this.menuItem_Window_ToggleFullscreen,
				this.menuItem_Window_ShowMainWindow,
			});

			int maxLevels = DefaultMaxLevels;
			var menuItem = RecreateMenuItem(this.menuItem_Window, menu, new MenuUpdateEventArgs(), ref maxLevels);
			menuItem.Submenu.AutoEnablesItems = true;
			return menuItem;
		}

		/// <summary>
		/// Reuses the first open formMain or creates one, then shows and activates it.
		/// </summary>
		public void ShowMainWindow()
		{
			var form = Application.OpenForms.OfType<formMain>().FirstOrDefault() ?? new formMain();
			form.Show();
			form.Activate();
		}

		/// <summary>
		/// Mirrors a ToolStrip collection into menuBase. The budget is decremented on entry and
		/// stops below zero. Each sibling starts from the same remaining budget through its own
		/// copy, so siblings never use up each other's depth.
		/// </summary>
		public void RecreateMenuBarForMac(ToolStripItemCollection items, NSMenu menuBase, MenuUpdateEventArgs e, ref int maxLevels)
		{
			if (--maxLevels < 0)
				return;
			int itemIndex = 0;
			foreach (ToolStripItem it in items)
			{
				ToolStripItem? owner = it.OwnerItem;
				int maxLevel = maxLevels;

				// Before the first item of a File menu, the remembered New button is mirrored with
				// its own unlimited budget.
				if (itemIndex++ == 0 && IsFileMenuItem(owner) && fileNewButton != null)
				{
					maxLevel = DefaultMaxLevels;
					RecreateMenuItem(fileNewButton, menuBase, e, ref maxLevel);
				}

				// Hosted controls become native items through CreateNSMenuItem and are watched for
				// focus. The item is moved out of any earlier menu first, because it can belong to
				// only one menu.
				if (it is ToolStripControlHost cnt)
				{
					var nsMenuItem = cnt.CreateNSMenuItem();
					ObserveTextBox(cnt.Control);
					nsMenuItem.Menu?.RemoveItem(nsMenuItem);
					menuBase.AddItem(nsMenuItem);
				}
				else
				{
					maxLevel = maxLevels;
					var ti = it as ToolStripMenuItem;
					var macItem = RecreateMenuItem(ti, menuBase, e, ref maxLevel);

					// The first item whose name contains "Help" and that has children becomes
					// helpMenuItem and is pulled out of the bar. This relies on OnMenuUpdate
					// having disposed the previous help item and nulled the field.
					if (ti != null && ti.Name.Contains("Help") && ti.DropDownItems.Count != 0 && this.helpMenuItem == null)
					{
						this.helpMenuItem = macItem;
						menuBase.RemoveItem(macItem);
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds the native copies of the main form's data files and profiles items, or only
		/// disposes them when no formMain is open. Depth 0 creates each submenu shell without
		/// filling it; its delegate fills it when it opens.
		/// </summary>
		internal void InjectOrRemoveDataFilesMenuItem()
		{
			formMain mainForm = Application.OpenForms.OfType<formMain>().FirstOrDefault();
			if (mainForm != null)
			{
				DisposeMenuItem(ref this.dataFilesItem);
				DisposeMenuItem(ref this.profilesItem);

				int maxLevels = 0;
				this.dataFilesItem = RecreateMenuItem(mainForm.menuItem_DataAccounts, null, new MenuUpdateEventArgs(), ref maxLevels);
				this.profilesItem = RecreateMenuItem(mainForm.menuItem_Profiles, null, new MenuUpdateEventArgs(), ref maxLevels);
				// Profiles is hidden whenever the main form's profiles item has no drop-down
				// items.
				this.profilesItem.Hidden = !mainForm.menuItem_Profiles.HasDropDownItems || !(mainForm.menuItem_Profiles.DropDownItems.Count > 0);

				var appMenu = this.AppMenuItem?.Submenu;
				if (appMenu != null)
				{
					// With the 14 native items of the full layout, the first insert goes at
					// Math.Min(5, 13) = 5, just after Preferences, and the second at Math.Min(6,
					// 14) = 6. With the 5 basic items the indices are 4 and 5, so both land before
					// Quit.
					int indexStart = (int)appMenu.Count;
					this.AddMenuItem(this.AppMenuItem?.Submenu, this.dataFilesItem, Math.Min(5, indexStart++ - 1));
					this.AddMenuItem(this.AppMenuItem?.Submenu, this.profilesItem, Math.Min(6, indexStart++ - 1)); //must be after
				}
			}
			else
			{
				DisposeMenuItem(ref this.dataFilesItem);
				DisposeMenuItem(ref this.profilesItem);
			}
		}

		/// <summary>
		/// A null item, such as a separator that is not a ToolStripMenuItem, becomes a separator.
		/// Items with children get a submenu whose delegate targets the item. The submenu is filled
		/// now only if budget remains, after DropDownShow is raised; otherwise the delegate fills
		/// it on open.
		/// </summary>
		public NSMenuItem RecreateMenuItem(ToolStripMenuItem? item, NSMenu? menuBase, MenuUpdateEventArgs e, ref int maxLevels)
		{
			NSMenuItem? macItem = null;

			if (item != null)
			{
				macItem = new MonoMenuItem(item, e);

				if (item.HasDropDownItems)
				{
					var menu = new NSMenu(macItem.Title);
					menu.Delegate = new MonoMenuDelegate(this, item);
					menu.AutoEnablesItems = false;
					macItem.Submenu = menu;

					if (maxLevels > 0)
					{
						item.RaiseDropDownShow(EventArgs.Empty);
						RecreateMenuBarForMac(item.DropDownItems, menu, e, ref maxLevels);
					}
				}
			}
			else
			{
				macItem = NSMenuItem.SeparatorItem;
			}

			if (menuBase != null)
				menuBase.AddItem(macItem);

			// A disabled state is set again on a later main-thread turn, but only if the native
			// item still has a handle by then.
			if (!macItem.Enabled)
				NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
				{
					if (macItem.Handle != NativeHandle.Zero)
						macItem.Enabled = false;
				});

			return macItem;
		}

		/// <summary>
		/// Unlike the other overload, this one needs a non-null menuBase and appends before
		/// building the submenu. It fills the submenu whatever the budget, and leaves the submenu's
		/// automatic enabling at AppKit's default.
		/// </summary>
		public void RecreateMenuItem(ControlToolStripButton? item, NSMenu? menuBase, MenuUpdateEventArgs e, ref int maxLevels)
		{
			if (item != null)
			{
				var menuItem = new MonoMenuItem(item, e);
				menuBase.AddItem(menuItem);

				if (item.HasDropDownItems)
				{
					var menu = new NSMenu(menuItem.Title);
					menu.Delegate = new MonoMenuDelegate(this, item);
					menuItem.Submenu = menu;
					RecreateMenuBarForMac(item.DropDownItems, menu, e, ref maxLevels);
				}
			}
			else
			{
				menuBase.AddItem(NSMenuItem.SeparatorItem);
			}
		}

		/// <summary>
		/// Before Program.Context has a main form, quitting goes through Application.Exit, and a
		/// cancelled exit is respected; otherwise QuitBeforeRun is set. After that point, AppKit
		/// termination runs NSApp_ShouldTerminate with UserClosing.
		/// </summary>
		private void OnAppQuit(object? sender, EventArgs e)
		{
			if (Program.Context?.MainForm == null)
			{
				var ce = new CancelEventArgs();
				Application.Exit(ce);
				if (ce.Cancel)
					return;
				Program.QuitBeforeRun = true;
			}
			else
			{
				closeReason = CloseReason.UserClosing;
				NSApplication.SharedApplication.Terminate(this);
			}
		}

		/// <summary>
		/// Closes forms newest-first by sending WM_CLOSE synchronously. A form whose handle still
		/// exists afterwards is taken as a refusal, and the method stops there with false.
		/// </summary>
		private bool CloseAllForms()
		{
			var forms = new ArrayList(Application.OpenForms);
			forms.Reverse();

			foreach (Form form in forms)
			{
				var tf = form as ThemeForm;
				if (tf != null)
					tf.CloseReason = CloseReason.TaskManagerClosing;

				Win32.SendMessage(form.Handle, WM.CLOSE, IntPtr.Zero, IntPtr.Zero);
				if (form.IsHandleCreated)
					return false;
			}

			return true;
		}
		/// <summary>
		/// A responder answering swfControlHandle belongs to the WinForms layer.
		/// </summary>
		internal static bool IsSwfResponder(NSResponder responder)
		{
			return responder.RespondsToSelector(MenuManager.swfControlHandleSel);
		}

		/// <summary>
		/// A window counts as WinForms when its content view is a WinForms control or its first
		/// responder sits inside one.
		/// </summary>
		private static bool IsSwfWindow(NSWindow window)
		{
			return window.ContentView?.IsSwfControl() == true
				|| (window.FirstResponder as NSView)?.IsContainedBySwfControl() == true;
		}

		/// <summary>
		/// Finds the WinForms control that owns the target's native handle and uses that control's
		/// native object as the container. Zero is used when no control is found.
		/// </summary>
		internal static bool SwfContainerDoCommandBySelector(NSResponder target, Selector command)
		{
			return SwfContainerDoCommandBySelector(Runtime.GetNSObject(Control.FromChildHandle(target.Handle)?.Handle ?? IntPtr.Zero) as NSResponder, target, command);
		}

		/// <summary>
		/// Returns false when there is no container or it lacks the selector. Otherwise it returns
		/// whatever the container reports from a direct objc_msgSend.
		/// </summary>
		internal static bool SwfContainerDoCommandBySelector(NSResponder? container, NSResponder target, Selector command)
		{
			return container != null
				&& container.RespondsToSelector(embeddedControlDoCommandBySelectorSel)
				&& LibObjc.bool_objc_msgSend_IntPtr_IntPtr(container.Handle, embeddedControlDoCommandBySelectorSel.Handle, target.Handle, command.Handle);
		}

		/// <summary>
		/// Installs a minimal bar holding only a Quit item bound to Command-Q. When NSApplication
		/// is not running, quitting calls exit(0) directly.
		/// </summary>
		public static void CreateThemeEditorMenu()
		{
			var menubar = new NSMenu("");
			var app_menu_item = new NSMenuItem("");
			var app_menu = new NSMenu("Theme Editor");
			var quit_menu_item = new NSMenuItem("Quit Theme Editor")
			{
				KeyEquivalent = "q"
			};
			quit_menu_item.Activated += (sender, e) =>
			{
				var app = NSApplication.SharedApplication;
				if (app.Running)
					app.Terminate(NSApplication.SharedApplication);
				else
					Posix.LibC.exit(0);
			};
			app_menu.AddItem(quit_menu_item);
			menubar.AddItem(app_menu_item);
			menubar.SetSubmenu(app_menu, app_menu_item);
			NSApplication.SharedApplication.Menu = menubar;
		}

		/// <summary>
		/// Skipped if the control is already observed or its handle is not an NSControl. Both
		/// notifications are filtered to this control's native object.
		/// </summary>
		private void ObserveTextBox(Control control)
		{
			if (this.textBoxObservers.ContainsKey(control)
				|| Runtime.GetNSObject(control.Handle) is not NSControl nsControl)
			{
				return;
			}

			var center = NSNotificationCenter.DefaultCenter;
			var observers = new List<NSObject> {
				center.AddObserver(TextBoxBase.MenuTextFieldDidBecomeFirstResponderNotification, _ => TextBox_GotFocus(control), nsControl),
				center.AddObserver(NSControl.TextDidEndEditingNotification, _ => TextBox_LostFocus(control), nsControl)
			};
			this.textBoxObservers.Add(control, observers);
			if (menuEndTrackingObserver == null)
				menuEndTrackingObserver = center.AddObserver(NSMenu.DidEndTrackingNotification, Menu_DidEndTracking);

			// Event hooks are added once per control, so observing it again after a new handle
			// does not subscribe twice.
			if (this.observedTextBoxes.Add(control))
			{
				control.Disposed += TextBox_Disposed;
				control.HandleDestroyed += TextBox_HandleDestroyed;
				control.HandleCreated += TextBox_HandleCreated;
			}
		}

		/// <summary>
		/// Unhooks every control, removes all notification tokens, and restores the edit shortcuts
		/// if any text box was still active.
		/// </summary>
		private void DisposeTextBoxObservers()
		{
			foreach (var control in this.observedTextBoxes)
			{
				control.Disposed -= TextBox_Disposed;
				control.HandleDestroyed -= TextBox_HandleDestroyed;
				control.HandleCreated -= TextBox_HandleCreated;
			}
			foreach (var observers in this.textBoxObservers.Values)
				NSNotificationCenter.DefaultCenter.RemoveObservers(observers);
			if (menuEndTrackingObserver != null)
			{
				NSNotificationCenter.DefaultCenter.RemoveObserver(menuEndTrackingObserver);
				menuEndTrackingObserver = null!;
			}

			this.textBoxObservers.Clear();
			this.observedTextBoxes.Clear();
			if (this.activeTextBoxes.Count != 0)
				RestoreStandardEditShortcuts();
			this.activeTextBoxes.Clear();
		}

		/// <summary>
		/// Forgets the control completely, and restores the shortcuts if it was the last active
		/// text box.
		/// </summary>
		private void TextBox_Disposed(object? sender, EventArgs e)
		{
			if (sender is not Control control)
				return;

			if (this.textBoxObservers.Remove(control, out var observers))
				NSNotificationCenter.DefaultCenter.RemoveObservers(observers);

			this.observedTextBoxes.Remove(control);
			control.Disposed -= TextBox_Disposed;
			control.HandleDestroyed -= TextBox_HandleDestroyed;
			control.HandleCreated -= TextBox_HandleCreated;
			if (this.activeTextBoxes.Remove(control) && this.activeTextBoxes.Count == 0)
				RestoreStandardEditShortcuts();
		}

		/// <summary>
		/// Drops the notification tokens tied to the old native object, but keeps the event hooks
		/// so TextBox_HandleCreated can observe the new handle.
		/// </summary>
		private void TextBox_HandleDestroyed(object? sender, EventArgs e)
		{
			if (sender is not Control control
				|| !this.textBoxObservers.Remove(control, out var observers))
			{
				return;
			}

			NSNotificationCenter.DefaultCenter.RemoveObservers(observers);

			if (this.activeTextBoxes.Remove(control) && this.activeTextBoxes.Count == 0)
				RestoreStandardEditShortcuts();
		}

		private void TextBox_HandleCreated(object? sender, EventArgs e)
		{
			if (sender is Control control)
				this.ObserveTextBox(control);
		}

		/// <summary>
		/// Shortcuts are hidden only when the count goes from zero to one. A duplicate focus, or a
		/// second box while one is active, returns early.
		/// </summary>
		private void TextBox_GotFocus(Control control)
		{
			if (!activeTextBoxes.Add(control) || activeTextBoxes.Count > 1)
				return;
			DisableStandardEditShortcuts();
		}

		/// <summary>
		/// Shortcuts return only when the last active box loses focus; an unknown control changes
		/// nothing.
		/// </summary>
		private void TextBox_LostFocus(Control control)
		{
			if (!activeTextBoxes.Remove(control) || activeTextBoxes.Count != 0)
				return;
			RestoreStandardEditShortcuts();
		}

		/// <summary>
		/// When a menu closes, every hosted field still editing gives up first responder, which
		/// ends its editing. A copy is iterated because ending editing can post TextDidEndEditing,
		/// whose handler removes from the set.
		/// </summary>
		private void Menu_DidEndTracking(NSNotification notification)
		{
			if (activeTextBoxes.Count == 0)
				return;
			foreach (var control in new List<Control>(activeTextBoxes))
			{
				if (!control.IsDisposed && control.IsHandleCreated && Runtime.GetNSObject(control.Handle) is NSControl { CurrentEditor: { } } nsControl)
					nsControl.Window?.MakeFirstResponder(null);
			}
			activeTextBoxes.Clear();
			RestoreStandardEditShortcuts();
		}

		private void RestoreStandardEditShortcuts()
		{
			this.hiddenEditMenuItems?.Dispose();
			this.hiddenEditMenuItems = null;
		}

		/// <summary>
		/// Hides the items only if they are not already hidden, so nested calls keep a single
		/// handle.
		/// </summary>
		private void DisableStandardEditShortcuts()
		{
			if (this.hiddenEditMenuItems == null)
				this.hiddenEditMenuItems = System.Windows.Forms.Mac.Extensions.HideCopyPasteMenuItems(null);
		}

		/// <summary>
		/// Submenu delegate. target is the ToolStrip item whose children the submenu mirrors, and
		/// it is cleared when that item is disposed. updatedBeforeOpen lets NeedsUpdate and
		/// MenuWillOpen rebuild only once per opening.
		/// </summary>
		internal class MonoMenuDelegate : NSMenuDelegate
		{
			private MenuManager menuManager;
			private Component? target;
			private bool updatedBeforeOpen;

			public MonoMenuDelegate(MenuManager menuManager, Component? menuItem = null)
			{
				this.menuManager = menuManager;
				this.target = menuItem;
				if (target != null)
					target.Disposed += new EventHandler(TargetDisposed);
			}

			/// <summary>
			/// Unsubscribes from the disposed item, after which UpdateMenu no longer rebuilds this
			/// submenu.
			/// </summary>
			public void TargetDisposed(object? sender, EventArgs e)
			{
				this.target!.Disposed -= new EventHandler(TargetDisposed);
				this.target = null;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && target != null)
				{
					target.Disposed -= new EventHandler(TargetDisposed);
					target = null;
				}
				base.Dispose(disposing);
			}

			public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
			{
			}

			public override void NeedsUpdate(NSMenu menu)
			{
				// Avoid expensive updates when the user starts tracking menu items with arrow keys.
				if (NSApplication.SharedApplication.CurrentEvent?.Type == NSEventType.KeyDown)
					return;

				UpdateMenu(menu);
				// Tells MenuWillOpen that this opening is already rebuilt, so only the modal check
				// remains for it.
				updatedBeforeOpen = true;
			}

			public override void MenuWillOpen(NSMenu menu)
			{
				// MenuWillOpen is called after previously highlighted menu item is notified about losing focus.
				// If we update now, menu item might change its state of disabled/enabled after it lost focus.
				// Eg. AppMenuItem will display as disabled, if MainForm was activated from taskbar.
				// e.Form loses its topLevel state after window manager activates MainForm window.

				if (updatedBeforeOpen)
				{
					updatedBeforeOpen = false;
					menuManager.DisableAllIfModal(menu);
				}
				else
				{
					this.UpdateMenu(menu);
				}
			}

			/// <summary>
			/// Clears the flag so the next opening starts fresh, even if it was closed before
			/// MenuWillOpen ran.
			/// </summary>
			public override void MenuDidClose(NSMenu menu)
			{
				updatedBeforeOpen = false;
			}

			/// <summary>
			/// For a mirrored submenu, the items are disposed, DropDownOpening is raised so the
			/// model can refresh, and the children are rebuilt with no depth limit. The app submenu
			/// also runs its own opening logic and gets its data items again. The Window menu only
			/// retitles its fullscreen toggle.
			/// </summary>
			private void UpdateMenu(NSMenu menu)
			{
				if (target is ToolStripMenuItem item && menu != menuManager.windowMenu) // Special magic for Mac Window menu
				{
					if (menu == menuManager.AppMenuItem.Submenu)
					{
						// Disposed through the fields first so they are nulled. Otherwise
						// DisposeItems would dispose these items and leave the fields pointing at
						// them.
						menuManager.DisposeMenuItem(ref menuManager.dataFilesItem);
						menuManager.DisposeMenuItem(ref menuManager.profilesItem);
					}
					menuManager.DisposeItems(menu);
					target?.Raise("DropDownOpening", EventArgs.Empty);
					if (menu == menuManager.AppMenuItem.Submenu)
						menuManager.MenuItem_App_DropDownOpening(menuManager.menuItem_App, EventArgs.Empty);

					int maxLevels = MenuManager.DefaultMaxLevels;
					menuManager.RecreateMenuBarForMac(item.DropDownItems, menu, new MenuUpdateEventArgs(), ref maxLevels);

					if (menu == menuManager.AppMenuItem.Submenu)
						menuManager.InjectOrRemoveDataFilesMenuItem();
				}
				else if (menu == menuManager.windowMenu)
				{
					// When this bit of the presentation options is set, the toggle takes the Exit
					// item's text; otherwise it takes the Enter item's text.
					bool isFullscreen = ((long)NSApplication.SharedApplication.CurrentSystemPresentationOptions
						& 1024) != 0;
					menuManager.menuItem_Window_ToggleFullscreen.Text =
						(isFullscreen ? menuManager.menuItem_Window_ExitFullscreen
							: menuManager.menuItem_Window_EnterFullscreen).Text;
				}

				// Applied on both paths, after the items are in place.
				menu.RemoveRedundantSeparators();
				menuManager.DisableAllIfModal(menu);
			}
		}

		/// <summary>
		/// Native mirror of one ToolStripMenuItem or ControlToolStripButton. It copies the item's
		/// state, follows its change events until disposed, and decides where a click goes.
		/// </summary>
		internal sealed class MonoMenuItem : NSMenuItem
		{
			/// <summary>
			/// The private "visible" field is read because ToolStripItem.Visible also depends on
			/// the parent being shown, and a drop-down that is not open would report false.
			/// </summary>
			private static FieldInfo visibleField;
			private static readonly Selector deleteSel = new Selector("delete:");
			private static readonly Selector selectAllSel = new Selector("selectAll:");
			private static readonly Selector copySel = new Selector("copy:");
			private static readonly Selector pasteSel = new Selector("paste:");
			private static readonly Selector cutSel = new Selector("cut:");
			/// <summary>
			/// Settings parsed from the item's Tag for "mac". The keys read here are enabled,
			/// hidden, alternate, hardSel, sel and global.
			/// </summary>
			internal StringDictionary Tags;
			private Component? guestItem;
			private Form? form;
			private KeysConverter keysConverter = new KeysConverter();

			static MonoMenuItem()
			{
				MonoMenuItem.visibleField = typeof(ToolStripItem).GetField("visible", BindingFlags.Instance | BindingFlags.NonPublic);
			}

			/// <summary>
			/// Wraps an existing native handle. There is no guest item, and Tags starts empty.
			/// </summary>
			public MonoMenuItem(NativeHandle handle)
				: base(handle)
			{
				this.Tags = new StringDictionary();
			}

			public MonoMenuItem(ToolStripMenuItem guestItem, MenuUpdateEventArgs args)
			{
				this.keysConverter = new KeysConverter();
				this.Tags = MailClient.Common.UI.Tag.Parse(guestItem.Tag as string, "mac");
				this.guestItem = guestItem;
				this.form = args.Form;
				Activated += ItemActivated;

				Title = (guestItem.Text ?? string.Empty).RemoveMnemonic();
				Enabled = GetEnabled(guestItem, args.Form, Tags);

				// A "hidden" tag hides the item for good, because VisibleChanged is then not
				// subscribed.
				bool hidden = Tags["hidden"] == "true";
				Hidden = hidden || !(bool)MonoMenuItem.visibleField.GetValue(guestItem);
				Alternate = Tags["alternate"] == "true";
				SetShortcut(guestItem.ShortcutKeys);
				// A hardSel tag sets a fixed action with a nil target, so AppKit sends it along
				// the responder chain.
				SetAction(Tags["hardSel"]);
				RefreshGuestItemImage(guestItem);
				// Category items get neither a checkmark state nor a CheckedChanged hook.
				if (!(guestItem is CategoryToolStripMenuItem))
				{
					if (guestItem.Checked)
						this.State = NSCellStateValue.On;
					guestItem.CheckedChanged += new EventHandler(ItemCheckedChanged);
				}

				if (!hidden)
					guestItem.VisibleChanged += new EventHandler(ItemVisibleChanged);
				guestItem.EnabledChanged += new EventHandler(ItemEnabledChanged);
				guestItem.TextChanged += new EventHandler(ItemTextChanged);

				if (guestItem is CategoryToolStripMenuItem)
				{
					guestItem.AvailableChanged += new EventHandler(ItemAvailableChanged);
					if (OperatingSystem.IsMacOSVersionAtLeast(27, 0))
						this.PreferredImageVisibility = NSMenuItemImageVisibility.Always;
				}
			}

			/// <summary>
			/// Same as the menu item constructor, but the button's own Visible is used and no image
			/// or alternate flag is applied.
			/// </summary>
			public MonoMenuItem(ControlToolStripButton guestItem, MenuUpdateEventArgs args)
			{
				this.keysConverter = new KeysConverter();
				this.guestItem = guestItem;
				this.form = args.Form;
				Activated += ItemActivated;

				Title = (guestItem.Text ?? string.Empty).RemoveMnemonic();
				Tags = MailClient.Common.UI.Tag.Parse(guestItem.Tag as string, "mac");
				Enabled = GetEnabled(guestItem, args.Form, Tags);

				bool hidden = Tags["hidden"] == "true";
				Hidden = hidden || !guestItem.Visible;
				this.SetShortcut(guestItem.ShortcutKeys);
				this.SetAction(Tags["hardSel"]);
				if (guestItem.Checked)
					this.State = NSCellStateValue.On;

				guestItem.CheckedChanged += new EventHandler(ItemCheckedChanged);

				if (!hidden)
					guestItem.VisibleChanged += new EventHandler(ItemVisibleChanged);
				guestItem.EnabledChanged += new EventHandler(ItemEnabledChanged);
				guestItem.TextChanged += new EventHandler(ItemTextChanged);
			}

			/// <summary>
			/// Releases the item image and unhooks every guest event, so the guest no longer keeps
			/// this native item alive.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (disposing)
					Activated -= new EventHandler(ItemActivated);
				var oldImage = Image;
				if (oldImage != null)
				{
					Image = null!;
					oldImage.Dispose();
				}
				if (guestItem is ToolStripMenuItem guestMenuItem)
				{
					guestMenuItem.CheckedChanged -= new EventHandler(ItemCheckedChanged);
					guestMenuItem.VisibleChanged -= new EventHandler(ItemVisibleChanged);
					guestMenuItem.EnabledChanged -= new EventHandler(ItemEnabledChanged);
					guestMenuItem.TextChanged -= new EventHandler(ItemTextChanged);
					if (guestItem is CategoryToolStripMenuItem)
						guestMenuItem.AvailableChanged -= new EventHandler(ItemAvailableChanged);
				}
				else if (guestItem is ControlToolStripButton guestButton)
				{
					guestButton.CheckedChanged -= new EventHandler(ItemCheckedChanged);
					guestButton.VisibleChanged -= new EventHandler(ItemVisibleChanged);
					guestButton.EnabledChanged -= new EventHandler(ItemEnabledChanged);
					guestButton.TextChanged -= new EventHandler(ItemTextChanged);
				}

				this.guestItem = null;
				this.form = null;
				base.Dispose(disposing);
			}

			/// <summary>
			/// In a native key window, a selector target found in its chain receives the action. A
			/// key shortcut that is an edit command, or any key press on a form item while a native
			/// modal is key, then stops. In a WinForms window the responder tries the selector,
			/// through its WinForms container first, and anything unhandled ends in PerformClick.
			/// </summary>
			private void ItemActivated(object? sender, EventArgs e)
			{
				var keyWindow = GetNativeKeyWindow();
				if (keyWindow != null)
				{
					if (this.GetSelector() is { } selector)
					{
						if (this.FindTargetInNativeWindow(keyWindow, selector) is { } target)
						{
							NSApplication.SharedApplication.SendAction(selector, target, this);
							return;
						}
					}
					if (IsKeyDownEvent && (this.GetEditShortcutSelector() != null || (form != null && GetNativeModalKeyWindow() != null)))
					{
						return;
					}
				}
				else
				{
					if (this.GetSelector() is { } selector)
					{
						if (NSApplication.SharedApplication.KeyWindow?.FirstResponder is { } responder && this.Validate(selector, responder))
						{
							if (!IsSwfResponder(responder) && SwfContainerDoCommandBySelector(responder, selector))
							{
								return;
							}
							if (responder.TryToPerformWith(selector, this))
							{
								return;
							}
						}
					}
				}

				if (this.guestItem is ToolStripMenuItem guestItem)
				{
					guestItem.PerformClick();
					return;
				}

				if (this.guestItem is ControlToolStripButton guestButton)
				{
					guestButton.PerformClick();
				}
			}

			private static bool IsKeyDownEvent => NSApplication.SharedApplication?.CurrentEvent?.Type == NSEventType.KeyDown;

			/// <summary>
			/// Walks the responder chain from the first responder, then tries the window delegate,
			/// the window controller, the application and the application delegate, in that order.
			/// </summary>
			private NSObject? FindTargetInNativeWindow(NSWindow window, Selector selector)
			{
				for (var responder = window.FirstResponder; responder != null; responder = responder.NextResponder)
				{
					if (this.FindTarget(responder, selector) is { } target)
					{
						return target;
					}
				}
				var application = NSApplication.SharedApplication;
				return this.FindTarget(window.WeakDelegate, selector)
					?? this.FindTarget(window.WindowController, selector)
					?? this.FindTarget(application, selector)
					?? this.FindTarget(application.WeakDelegate, selector);
			}

			/// <summary>
			/// The candidate itself if it responds to the selector; otherwise the supplemental
			/// target a responder offers for it.
			/// </summary>
			private NSObject? FindTarget(NSObject? candidate, Selector selector)
			{
				if (candidate == null)
					return null;
				if (candidate.RespondsToSelector(selector))
					return candidate;
				return (candidate as NSResponder)?.SupplementalTargetForAction(selector, this);
			}

			/// <summary>
			/// Delete, paste and cut inside a web view are allowed only while its editor is active.
			/// Every other selector is always allowed.
			/// </summary>
			private bool Validate(Selector selector, NSResponder responder)
			{
				switch (selector.Name)
				{
				case "delete:":
				case "paste:":
				case "cut:":
					if (responder is NSView view && view.FindEnclosingWebView() is { } webView)
					{
						return webView.IsWebEditorActive();
					}
					break;
				}
				return true;
			}

			/// <summary>
			/// During a key press an edit shortcut wins. Otherwise the sel tag is used, with a
			/// colon added if missing, so "copy" becomes "copy:". An empty tag gives null.
			/// </summary>
			private Selector? GetSelector()
			{
				if (IsKeyDownEvent && this.GetEditShortcutSelector() is { } editSel)
					return editSel;

				string? sel = Tags["sel"];
				return String.IsNullOrEmpty(sel) ? null : new Selector(sel + (sel.EndsWith(":") ? "" : ":"));
			}

			/// <summary>
			/// Matches only when Command is the sole modifier, so Command-Shift-C yields null.
			/// </summary>
			private Selector? GetEditShortcutSelector()
			{
				return this.KeyEquivalentModifierMask == NSEventModifierMask.CommandKeyMask
					? this.KeyEquivalent switch
					{
						"\u232b" /*'⌫'*/ => deleteSel,
						"a" => selectAllSel,
						"c" => copySel,
						"v" => pasteSel,
						"x" => cutSel,
						_ => null,
					}
					: null;
			}

			/// <summary>
			/// The native check state follows the guest's Checked value for either guest type.
			/// </summary>
			private void ItemCheckedChanged(object? sender, EventArgs e)
			{
				bool checkedState = false;

				if (guestItem is ToolStripMenuItem guestMenuItem)
					checkedState = guestMenuItem.Checked;
				else if (guestItem is ControlToolStripButton guestButton)
					checkedState = guestButton.Checked;

				this.State = checkedState ? NSCellStateValue.On : NSCellStateValue.Off;
			}

			/// <summary>
			/// Menu items read the private field, for the same reason as in the constructor.
			/// </summary>
			private void ItemVisibleChanged(object? sender, EventArgs e)
			{
				bool visible = false;

				if (guestItem is ToolStripMenuItem guestMenuItem)
					visible = (bool)MonoMenuItem.visibleField.GetValue(guestMenuItem);
				else if (guestItem is ControlToolStripButton guestButton)
					visible = guestButton.Visible;

				this.Hidden = !visible;
			}

			/// <summary>
			/// Recomputes with the same rule as the constructor, using the form captured when the
			/// item was built.
			/// </summary>
			private void ItemEnabledChanged(object? sender, EventArgs e)
			{
				bool state = false;

				if (guestItem is ToolStripMenuItem guestMenuItem)
					state = GetEnabled(guestMenuItem, form, Tags);
				else if (guestItem is ControlToolStripButton guestButton)
					state = GetEnabled(guestButton, form, Tags);

				this.Enabled = state;
			}

			private void ItemTextChanged(object? sender, EventArgs e)
			{
				if (guestItem is ToolStripMenuItem guestMenuItem)
					this.UpdateTitle(guestMenuItem.Text);
				else if (guestItem is ControlToolStripButton guestButton)
					this.UpdateTitle(guestButton.Text);
			}

			/// <summary>
			/// Refreshes the image only when the category item becomes available again.
			/// </summary>
			private void ItemAvailableChanged(object? sender, EventArgs e)
			{
				if (guestItem is ToolStripMenuItem item && item.Available)
					this.RefreshGuestItemImage(item);
			}

			/// <summary>
			/// An image list is asked for a 14-point image scaled by the screen DPI over 72. For
			/// example, 144 DPI gives a scale of 2 and a 28 by 28 pixel request. A plain Image is
			/// converted as it is, and no image clears it.
			/// </summary>
			private void RefreshGuestItemImage(ToolStripMenuItem item)
			{
				NSImage? newImage = null;
				if (item is ToolStripMenuItemEx itemEx && itemEx.HasImageList)
				{
					var dpi = form.GetScreenDeviceDpi();
					var scale = new SizeF(dpi.Width / 72f, dpi.Height / 72f);
					var size = new Size((int)(scale.Width * 14), (int)(scale.Height * 14));
					newImage = itemEx.ImageList.GetSuitableImageForSizeWithScale(null, size, false)?.ToNSImage();
					if (newImage != null)
					{
						if (itemEx.CanUseImageAsTemplate)
							newImage.Template = true;
						newImage.Size = newImage.Size.AdjustMenuItemImageSize();
					}
				}
				else if (item.Image != null)
				{
					newImage = item.Image.ToNSImage();
					newImage.Size = newImage.Size.AdjustMenuItemImageSize();
				}
				this.ReplaceImage(newImage);
			}

			/// <summary>
			/// Enabled only if the guest is enabled and it has a drop-down, the form is visible or
			/// none was found, or it is tagged global. For example, a leaf item of a hidden form
			/// without the global tag is disabled.
			/// </summary>
			private bool GetEnabled(ControlToolStripButton guestItem, Form? form, StringDictionary tag)
			{
				if (form == null)
					form = Form.ActiveForm ?? UIUtils.FindMainForm();

				return guestItem.Enabled
					&& (guestItem.HasDropDownItems || ((form?.Visible ?? true) || tag["global"] == "true"));
			}

			private bool GetEnabled(ToolStripMenuItem guestItem, Form? form, StringDictionary tag)
			{
				if (form == null)
					form = Form.ActiveForm ?? UIUtils.FindMainForm();

				return guestItem.Enabled
					&& (guestItem.HasDropDownItems || ((form?.Visible ?? true) || tag["global"] == "true"));
			}

			private static NSImage NewSwatch(NSColor color, CGSize size)
			{
				var image = new NSImage(size);
				image.LockFocus();
				color.DrawSwatchInRect(new CGRect(0, 0, size.Width, size.Height));
				image.UnlockFocus();
				return image;
			}

			/// <summary>
			/// When the key combination cannot be converted, the item keeps no key equivalent.
			/// </summary>
			private void SetShortcut(Keys keys)
			{
				if (keys.ToKeyEquivalentAndModifiers(out string? keyEquivalent, out NSEventModifierMask keyEquivalentModifierMask, false))
				{
					KeyEquivalent = keyEquivalent;
					KeyEquivalentModifierMask = keyEquivalentModifierMask;
				}
			}

			/// <summary>
			/// A colon is always appended here, unlike GetSelector, so the tag must omit it.
			/// </summary>
			private void SetAction(string sel)
			{
				if (!String.IsNullOrEmpty(sel))
				{
					Action = new Selector(sel + ":");
					Target = null!;
				}
			}

			/// <summary>
			/// Items with a submenu retitle the submenu, while leaf items change their own title.
			/// </summary>
			private void UpdateTitle(string? text)
			{
				text = (text ?? string.Empty).RemoveMnemonic();
				if (this.HasSubmenu)
					this.Submenu.Title = text;
				else
					this.Title = text;
			}
		}

		/// <summary>
		/// WinForms message filter that refreshes the menu of a form that activates, or that
		/// receives a key press of LWin, Menu or Control. Forms that are a BorderlessForm are
		/// skipped on activation. Every path returns false, so no message is consumed.
		/// </summary>
		protected class ActivateSniffer : IMessageFilter
		{
			private MenuManager menuManager;

			public ActivateSniffer(MenuManager mm)
			{
				this.menuManager = mm;
			}

			public bool PreFilterMessage(ref Message m)
			{
				// Reacts only to WM_ACTIVATE messages whose wParam equals 1.
				if (m.Msg == (int)WM.ACTIVATE && m.WParam == (IntPtr)1)
				{
					var form = Control.FromHandle(m.HWnd)?.FindForm();
					if (form is BorderlessForm)
						return false;

					return InvokeMenuUpdate(form!);
				}
				else if (m.Msg == (int)WM.KEYDOWN)
				{
					var keyCode = ((Keys)m.WParam.ToInt32()).Code();
					if (keyCode == Keys.LWin || keyCode == Keys.Menu || keyCode == Keys.ControlKey)
					{
						var form = Control.FromHandle(m.HWnd)?.FindForm();
						return InvokeMenuUpdate(form!);
					}
				}

				return false;
			}

			/// <summary>
			/// A message from a handle with no WinForms form gives null and is ignored.
			/// </summary>
			private bool InvokeMenuUpdate(Form form)
			{
				if (form == null)
					return false;
				this.menuManager.UpdateFormMenu(form);
				return false;
			}
		}
	}
}
