using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using AppKit;
using CG.Core;
using Foundation;
using MailClient.Common.UI;
using MailClient.Common.UI.Controls;
using MailClient.Common.UI.Controls.ToolStripMenuItems;
using MailClient.UI.Controls.SettingsControls;

namespace MailClient.UI.Controls;

/// <summary>
/// Combobox specialized on notification sounds.
/// </summary>
public class ComboBoxNotificationSound : ComboBoxControl, ISettingsValueControl
{
	/// <summary>
	/// Filename list of supported system notification sounds.
	/// </summary>
	private static readonly HashSet<string> soundExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
		".aiff",
		".aif",
		".aifc",
		".caf",
		".wav"
	};

	/// <summary>
	/// Menu strip for item selection and browsing.
	/// </summary>
	private readonly ContextMenuStripEx menu = new ContextMenuStripEx();

	/// <summary>
	/// Sound lists categorized by their folders.
	/// </summary>
	private List<List<SoundItem>> soundSections = new List<List<SoundItem>>();

	/// <summary>
	/// Sound file.
	/// </summary>
	private string soundFile = string.Empty;

	/// <summary>
	/// Absolute path of the current sound.
	/// </summary>
	private string soundPath = string.Empty;

	/// <summary>
	/// Indicates whether <see cref="RefreshItems"/> was executed.
	/// </summary>
	private bool soundsLoaded;

	/// <summary>
	/// Minimum sound count required for displaying search box.
	/// </summary>
	private const int MinSoundCountForSearch = 10;

	/// <summary>
	/// Notification sound has been changed.
	/// </summary>
	public event EventHandler? SoundFileChanged;

	/// <summary>
	/// The settings framework subscribes through this interface, so it sees the same notifications
	/// as SoundFileChanged without a second event to raise.
	/// </summary>
	event EventHandler ISettingsValueControl.ValueChanged
	{
		add
		{
			this.SoundFileChanged += value;
		}
		remove
		{
			this.SoundFileChanged -= value;
		}
	}

	/// <summary>
	/// A notification sound has been selected from drop down menu.
	/// </summary>
	public event EventHandler<SoundSelectedEventArgs>? SoundSelected;

	/// <summary>
	/// Initializes new instance of the <see cref="ComboBoxNotificationSound"/> class.
	/// </summary>
	public ComboBoxNotificationSound()
	{
		menu.Closed += Menu_Closed;
	}

	/// <summary>
	/// Gets or sets sound file to set.
	/// </summary>
	/// <value>Sound file to set.</value>
	public string SoundFile
	{
		get
		{
			return soundFile;
		}
		set
		{
			// Null is folded into empty so the equality check below and the Length tests elsewhere
			// never see null.
			value ??= string.Empty;
			if (soundFile == value)
			{
				return;
			}
			soundFile = value;
			// The path must be refreshed before UpdateText, because FindSoundItem matches on
			// soundPath, not on soundFile.
			UpdateSoundPath();
			UpdateText();
			// Raised only on a real change; assigning the same value returns early and stays
			// silent.
			SoundFileChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Disposes resources of this instance.
	/// </summary>
	/// <param name="disposing">Manually disposing.</param>
	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			menu.Closed -= Menu_Closed;
			DisposeMenuItems();
			menu.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <inheritdoc/>
	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		// Loads the list once so the closed combo shows the right display name; ShowDropDown
		// reloads anyway on every normal open.
		if (!soundsLoaded)
		{
			RefreshItems();
		}
	}

	/// <inheritdoc/>
	protected override void ShowDropDown()
	{
		// A second request while the menu is still shown would rebuild the items under the open
		// menu loop.
		if (menu.Visible || !CanShowDropDown())
		{
			// previous menu loop has not been finished yet
			return;
		}
		OnBeforeDropDown();
		// Holding Command alone opens the folder chain of the current sound instead of the sound
		// list, but only when the file exists on disk.
		if (Control.ModifierKeys == Keys.Command && File.Exists(soundPath))
		{
			BuildPathMenu();
		}
		else
		{
			RefreshItems();
			BuildMenu();
		}
		buttonPushed = true;
		Invalidate();
		menu.Show(this, new Point(x: 0, y: base.Height));
	}

	/// <inheritdoc/>
	protected override IEnumerable<string> GetItems()
	{
		// The current text is appended so the preferred width also fits a name that is not among
		// the listed sounds.
		return soundSections.SelectMany(section => section).Select(item => item.DisplayName).Append(Text);
	}

	/// <summary>
	/// Determines whether the specified <paramref name="name"/> matches the <paramref name="filter"/>.
	/// </summary>
	/// <param name="name">Name to test.</param>
	/// <param name="filter">Search text filter.</param>
	/// <returns>True if <paramref name="name"/> matches <paramref name="filter"/>, false otherwise.</returns>
	private static bool Matches(string name, string filter)
	{
		// An empty filter matches everything. Case and diacritics are ignored, so a filter "e"
		// also finds a name containing "é".
		return filter.Length == 0 || CultureInfo.CurrentCulture.CompareInfo.IndexOf(name, filter, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;
	}

	/// <summary>
	/// Updates displayed text.
	/// </summary>
	private void UpdateText()
	{
		SoundItem? soundItem = FindSoundItem(soundSections.SelectMany(section => section));
		// A file missing from every folder still shows its base name, e.g. "Ping.aiff" shows
		// "Ping".
		SetText(soundItem?.DisplayName ?? Path.GetFileNameWithoutExtension(soundFile));
	}

	/// <summary>
	/// Sets <see cref="TuruncatedComboBox.Text"/>, executes <see cref="ComboBoxControl.InvalidateItemsPreferredSizeCache"/>
	/// when updated.
	/// </summary>
	/// <param name="text">New <see cref="TuruncatedComboBox.Text"/>.</param>
	private void SetText(string text)
	{
		if (Text == text)
		{
			return;
		}
		Text = text;
		InvalidateItemsPreferredSizeCache();
	}

	/// <summary>
	/// Updates items from system folders.
	/// </summary>
	private void RefreshItems()
	{
		// Built into a local and assigned only at the end, so the field never holds a half-filled
		// list.
		List<List<SoundItem>> soundSections = CreateFolderSections();
		UpdateSoundPath();
		SoundItem? soundItem = FindSoundItem(soundSections.SelectMany(section => section));
		// A configured sound that no folder contains gets its own first section, so it still shows
		// as current and stays selectable.
		if (soundItem == null && soundFile.Length > 0)
		{
			soundItem = new SoundItem(Path.GetFileNameWithoutExtension(soundFile), soundFile, soundPath);
			soundSections.Insert(0, [soundItem]);
		}
		this.soundSections = soundSections;
		soundsLoaded = true;
		InvalidateItemsPreferredSizeCache();
		// Empty text when no sound is configured, unlike UpdateText, which falls back to the file
		// name.
		SetText(soundItem?.DisplayName ?? string.Empty);
	}

	/// <summary>
	/// Creates sound item for every file in the given <paramref name="folder"/>.
	/// </summary>
	/// <param name="folder">Folder path to search notification sounds.</param>
	/// <param name="knownFileNames">Set of already visited file names.</param>
	/// <returns>List of sound items in the folder.</returns>
	private static List<SoundItem> CreateItemsForFolder(string folder, HashSet<string> knownFileNames)
	{
		string[] files;
		try
		{
			files = Directory.GetFiles(folder);
		}
		catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
		{
			// An unreadable or missing folder just adds no section; it does not abort the whole
			// list.
			return new List<SoundItem>();
		}
		List<string> list = new List<string>();
		foreach (string item2 in files)
		{
			// Names are claimed across folders in call order, so a file name already found in an
			// earlier folder is skipped here. The check is case-insensitive.
			if (soundExtensions.Contains(Path.GetExtension(item2)) && knownFileNames.Add(Path.GetFileName(item2)))
			{
				list.Add(item2);
			}
		}
		// Files sharing a base name get the extension in their label, e.g. "Ping.aiff" and
		// "Ping.wav" become "Ping (aiff)" and "Ping (wav)"; a lone file keeps just "Ping".
		return list.GroupBy(Path.GetFileNameWithoutExtension, StringComparer.OrdinalIgnoreCase).SelectMany(
				(IGrouping<string, string> group) => group.Select((string file) => new SoundItem(GetSoundItemName(file, group.Count() > 1), Path.GetFileName(file), file))
			)
			// force culture-sensitive sorting
			.OrderBy(item => item.DisplayName, StringComparer.CurrentCultureIgnoreCase).ToList();
	}

	/// <summary>
	/// Builds menu with notification sounds.
	/// </summary>
	private void BuildMenu()
	{
		DisposeMenuItems();
		SoundItem? soundItem = FindSoundItem(soundSections.SelectMany(section => section));
		List<ToolStripItem> items = new List<ToolStripItem>();
		// The search box appears only when all sections together hold at least 10 sounds.
		if (soundSections.Sum(section => section.Count) >= MinSoundCountForSearch)
		{
			items.Add(CreateSearchBox());
			items.Add(new ToolStripSeparator());
		}
		foreach (List<SoundItem> soundSection in soundSections)
		{
			// Puts one separator between sections and none directly after the search box's own
			// separator.
			if (items.Count > 0 && items[items.Count - 1] is not ToolStripSeparator)
			{
				items.Add(new ToolStripSeparator());
			}
			foreach (SoundItem item in soundSection)
			{
				items.Add(CreateMenuItem(item, item == soundItem));
			}
		}
		menu.SuspendLayout();
		menu.Items.AddRange(items.ToArray());
		menu.ResumeLayout();
	}

	/// <summary>
	/// Creates a menu item for the given <paramref name="item"/>.
	/// </summary>
	/// <param name="item">Item the menu item represents.</param>
	/// <param name="isCurrent">If set to true, the item is the current sound file.</param>
	/// <returns>Returns menu item ready for insert into the menu.</returns>
	private ToolStripMenuItemEx CreateMenuItem(SoundItem item, bool isCurrent)
	{
		// An ampersand is doubled so it shows literally instead of marking a mnemonic.
		ToolStripMenuItemEx result = new ToolStripMenuItemEx(item.DisplayName.Replace("&", "&&"));
		result.Tag = item;
		result.Checked = isCurrent;
		result.Click += MenuItem_Click;
		return result;
	}

	/// <summary>
	/// Creates menu for traversing the notification sound path through parent folders.
	/// </summary>
	private void BuildPathMenu()
	{
		static bool IsVolume(string folder)
		{
			using NSUrl url = NSUrl.FromFilename(folder);
			if (url.TryGetResource(NSUrl.IsVolumeKey, out NSObject data) && data is NSNumber num)
			{
				return num.BoolValue;
			}
			return false;
		}
		DisposeMenuItems();
		List<ToolStripItem> items = new List<ToolStripItem>();
		string childPath = Path.GetFullPath(soundPath);
		// Walks from the file's folder upward, each item tagged with the child to select, so
		// choosing a folder reveals the path step below it.
		for (string folder = Path.GetDirectoryName(childPath); folder != null; folder = Path.GetDirectoryName(folder))
		{
			items.Add(CreatePathMenuItem(folder, childPath));
			// The volume item is still added before stopping, so the menu ends at the volume root.
			if (IsVolume(folder))
			{
				// do not walk up into mount points
				break;
			}
			childPath = folder;
		}
		menu.SuspendLayout();
		menu.Items.AddRange(items.ToArray());
		menu.ResumeLayout();
	}

	/// <summary>
	/// Creates menu item for the given <paramref name="folder"/>.
	/// </summary>
	/// <param name="folder">Folder path the returned item represents.</param>
	/// <param name="childPath">Child path to highlight in Finder.</param>
	/// <returns>Returns menu item ready for insert into the menu.</returns>
	private FolderMenuItem CreatePathMenuItem(string folder, string childPath)
	{
		Bitmap image = ThumbnailUtility.GenerateIconForFile(folder, 16, 16);
		image.AddResolution(ThumbnailUtility.GenerateIconForFile(folder, 32, 32));
		FolderMenuItem menuItem = new FolderMenuItem(NSFileManager.DefaultManager.DisplayName(folder).Replace("&", "&&"))
		{
			Tag = childPath,
			Image = image
		};
		menuItem.Click += PathMenuItem_Click;
		return menuItem;
	}

	/// <summary>
	/// Creates search box for filtering notification sounds.
	/// </summary>
	/// <returns>Search box item ready for insert into the menu.</returns>
	private ToolStripSearchTextBox CreateSearchBox()
	{
		ToolStripSearchTextBox searchBox = new ToolStripSearchTextBox
		{
			SearchText = Resources.UI.Forms.Search + "\u200c"
		};
		searchBox.TextChanged += SearchBox_TextChanged;
		return searchBox;
	}

	/// <summary>
	/// Filter item in the drop down menu.
	/// </summary>
	/// <param name="sender">Filter search box.</param>
	/// <param name="e">Event arguments.</param>
	private void SearchBox_TextChanged(object? sender, EventArgs e)
	{
		if (sender is not ToolStripSearchTextBox searchBox)
		{
			return;
		}
		// While the placeholder is showing, the filter is empty and every item stays available.
		string filter = searchBox.Text == searchBox.SearchText ? string.Empty : searchBox.Text.Trim();
		menu.SuspendLayout();
		try
		{
			foreach (ToolStripMenuItem item in menu.Items.OfType<ToolStripMenuItem>())
			{
				if (item.Tag is SoundItem soundItem)
				{
					item.Available = Matches(soundItem.DisplayName, filter);
				}
			}
			// restore separator visibility based on current state
			UpdateSeparatorsAvailability();
		}
		finally
		{
			menu.ResumeLayout();
		}
	}

	/// <summary>
	/// Updates separator availability for the current search state.
	/// </summary>
	private void UpdateSeparatorsAvailability()
	{
		// Hides every separator, then shows only the first one after a visible item that is
		// followed by another visible item, so no leading, trailing or doubled separators remain.
		ToolStripSeparator? visibleSeparator = null;
		bool hasVisibleItems = false;
		foreach (ToolStripItem item in menu.Items)
		{
			if (item is ToolStripSeparator separator)
			{
				separator.Available = false;
				if (hasVisibleItems && visibleSeparator is null)
				{
					// constraint: between two items, render one separator
					visibleSeparator = separator;
				}
				continue;
			}
			if (item is ToolStripMenuItem { Available: true } || item is ToolStripSearchTextBox)
			{
				if (visibleSeparator is not null)
				{
					visibleSeparator.Available = true;
				}
				visibleSeparator = null;
				hasVisibleItems = true;
			}
		}
	}

	/// <summary>
	/// Sound selected.
	/// </summary>
	/// <param name="sender">Menu item.</param>
	/// <param name="e">Event arguments.</param>
	private void MenuItem_Click(object sender, EventArgs e)
	{
		if (sender is not ToolStripItem { Tag: SoundItem soundItem })
		{
			return;
		}
		SoundItem? currentSound = FindSoundItem(soundSections.SelectMany(section => section));
		// IsCurrentSound lets handlers tell a click on the current sound apart from a change.
		SoundSelected?.Invoke(this, new SoundSelectedEventArgs(soundItem.SoundFile, soundItem.SoundPath, soundItem == currentSound));
	}

	/// <summary>
	/// Opens parent folder in Finder.
	/// </summary>
	/// <param name="sender">Menu item.</param>
	/// <param name="e">Event arguments.</param>
	private void PathMenuItem_Click(object sender, EventArgs e)
	{
		if (sender is not ToolStripItem { Tag: string childPath })
		{
			return;
		}
		// The Finder reveal is queued on the main thread to run after the click handler returns.
		NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
		{
			using NSUrl url = NSUrl.FromFilename(childPath);
			// SOURCE: https://developer.apple.com/library/archive/qa/qa1485/_index.html#//apple_ref/doc/uid/DTS10003965-CH1-SECNONSANDBOXEDURL1
			NSWorkspace.SharedWorkspace.ActivateFileViewer(new[] { url });
		});
	}

	/// <summary>
	/// Menu is about to close.
	/// </summary>
	/// <param name="sender">Context menu.</param>
	/// <param name="e">Event arguments.</param>
	private void Menu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
	{
		buttonPushed = false;
		Invalidate();
	}

	/// <summary>
	/// Disposes menu items from the menu.
	/// </summary>
	private void DisposeMenuItems()
	{
		// Items are copied first because the collection is cleared before they are disposed.
		ToolStripItem[] items = menu.Items.Cast<ToolStripItem>().ToArray();
		menu.Items.Clear();
		foreach (ToolStripItem item in items)
		{
			if (item is ToolStripSearchTextBox searchBox)
			{
				searchBox.TextChanged -= SearchBox_TextChanged;
			}
			else
			{
				item.Click -= MenuItem_Click;
				item.Click -= PathMenuItem_Click;
			}
			// The image is read before Dispose, then freed, since path items own their generated
			// icons.
			Image image = item.Image;
			item.Dispose();
			image?.Dispose();
		}
	}

	/// <summary>
	/// Updates <see cref="soundPath"/> from <see cref="soundFile"/>.
	/// </summary>
	private void UpdateSoundPath()
	{
		soundPath = soundFile.Length > 0 ? MailClient.UI.Notifications.UINotificationSetting.ExpandSoundPath(soundFile) : string.Empty;
	}

	/// <summary>
	/// Finds the sound item for the current <see cref="soundPath"/> or its equivalent path in normalized form on HFS.
	/// </summary>
	/// <param name="items">Items to search sound item from.</param>
	/// <returns>The matching sound item or null if not found.</returns>
	private SoundItem? FindSoundItem(IEnumerable<SoundItem> items)
	{
		if (soundPath.Length == 0)
		{
			return null;
		}
		// The items are materialized once because they may be enumerated twice below.
		IReadOnlyCollection<SoundItem> soundItems = items as IReadOnlyCollection<SoundItem> ?? items.ToList();
		// It's okay to look up for every match returned from the directory enumeration,
		// because they are usually only 2-3 amount of matches in most cases
		return soundItems.FirstOrDefault(item => string.Equals(item.SoundPath, soundPath, StringComparison.Ordinal)) ?? soundItems.FirstOrDefault(
			item => PathEqualsToNormalizedOnHfs(item.SoundPath, soundPath) && Utils.PathUtils.PointsToSameLocationAs(item.SoundPath, soundPath)
		);
	}

	/// <summary>
	/// Determines whether <paramref name="path"/> normalized in NFC points to the same location as <paramref name="otherPath"/>.
	/// </summary>
	/// <param name="path">The path to test.</param>
	/// <param name="otherPath">The compared path.</param>
	/// <returns>True if <paramref name="path"/> normalized in NFC points to the same location as <paramref name="otherPath"/>. False otherwise.</returns>
	internal static bool PathEqualsToNormalizedOnHfs(string path, string otherPath)
	{
		// Path.GetFileName does not change the form of the path, no need to clone the result string
		return string.Equals(
			Path.GetFileName(path).Normalize(NormalizationForm.FormC),
			Path.GetFileName(otherPath).Normalize(NormalizationForm.FormC),
			StringComparison.OrdinalIgnoreCase
		);
	}

	/// <summary>
	/// Returns the menu item name for the specified <paramref name="file"/>.
	/// </summary>
	/// <param name="file">Absolute path to the file.</param>
	/// <param name="includeExtension">If set to true, extension will be included to the name.</param>
	/// <returns>Name of the menu item for specified <paramref name="file"/>.</returns>
	internal static string GetSoundItemName(string file, bool includeExtension)
	{
		string baseName = Path.GetFileNameWithoutExtension(file);
		if (!includeExtension)
		{
			return baseName;
		}
		// Only the leading dot is stripped, e.g. ".aiff" gives "Ping (aiff)".
		return baseName + " (" + Path.GetExtension(file).TrimStart(new char[1] { '.' }) + ")";
	}

	/// <summary>
	/// Creates sound item lists for each sound folder.
	/// </summary>
	/// <returns>Sound item lists for each sound folder.</returns>
	private static List<List<SoundItem>> CreateFolderSections()
	{
		List<List<SoundItem>> list = new List<List<SoundItem>>();
		// The set is shared by every folder, so a file name wins in the folder order returned by
		// GetNotificationSoundFolders.
		HashSet<string> knownFileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (string notificationSoundFolder in Utils.Integration.GetNotificationSoundFolders())
		{
			List<SoundItem> list2 = CreateItemsForFolder(notificationSoundFolder, knownFileNames);
			// Empty folders add no section, and with it no extra separator.
			if (list2.Count > 0)
			{
				list.Add(list2);
			}
		}
		return list;
	}

	/// <summary>
	/// Provides value of <see cref="SoundSelected"/>.
	/// </summary>
	public sealed class SoundSelectedEventArgs : EventArgs
	{
		/// <summary>
		/// Sound file name.
		/// </summary>
		public string SoundFile { get; }

		/// <summary>
		/// Absolute path of the sound.
		/// </summary>
		public string SoundPath { get; }

		/// <summary>
		/// Indicates whether the selected sound is the current sound path.
		/// </summary>
		public bool IsCurrentSound { get; }

		/// <summary>
		/// Initializes new instance of the <see cref="SoundSelectedEventArgs"/> class.
		/// </summary>
		/// <param name="soundFile">Sound file name.</param>
		/// <param name="soundPath">Absolute path of the sound.</param>
		/// <param name="isCurrentSound">Indicates whether the selected sound is the current sound path.</param>
		public SoundSelectedEventArgs(string soundFile, string soundPath, bool isCurrentSound)
		{
			SoundFile = soundFile;
			SoundPath = soundPath;
			IsCurrentSound = isCurrentSound;
		}
	}

	/// <summary>
	/// Represents a notification sound item.
	/// </summary>
	private sealed class SoundItem
	{
		/// <summary>
		/// Display name of the item.
		/// </summary>
		public string DisplayName { get; }

		/// <summary>
		/// Notification sound file.
		/// </summary>
		public string SoundFile { get; }

		/// <summary>
		/// Absolute path of the sound.
		/// </summary>
		public string SoundPath { get; }

		/// <summary>
		/// Initializes new instance of the <see cref="SoundItem"/> class.
		/// </summary>
		/// <param name="displayName">Display name.</param>
		/// <param name="soundFile">Notification sound file.</param>
		/// <param name="soundPath">Absolute path of the sound.</param>
		public SoundItem(string displayName, string soundFile, string soundPath)
		{
			DisplayName = displayName;
			SoundFile = soundFile;
			SoundPath = soundPath;
		}

		/// <inheritdoc/>
		public override string ToString() => DisplayName;
	}

	/// <summary>
	/// Represents a menu item for a folder.
	/// </summary>
	private sealed class FolderMenuItem : ToolStripMenuItemEx
	{
		/// <summary>
		/// Initializes new instance of the <see cref="FolderMenuItem"/> class.
		/// </summary>
		/// <param name="text">Text that will be displayed on a <see cref="FolderMenuItem"/>.</param>
		public FolderMenuItem(string text) : base(text) { }

		/// <inheritdoc/>
		protected override NSMenuItem ToNSMenuItem()
		{
			NSMenuItem result = base.ToNSMenuItem();
			// The image visibility setting is applied only on macOS 27 or later, so folder icons
			// are forced to show only there.
			if (OperatingSystem.IsMacOSVersionAtLeast(27))
			{
				result.PreferredImageVisibility = NSMenuItemImageVisibility.Always;
			}
			return result;
		}
	}
}
