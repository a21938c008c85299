using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MailClient.Storage.Application;

namespace MailClient.UI
{
    /// <summary>
    /// The column configurations of the folders' item lists, kept in the settings. A folder has
    /// one configuration id; under it each kind of item the folder holds (tasks, contacts, ...)
    /// has its columns with their widths, and the column it is sorted by. New folders start with
    /// the default columns of their kinds (ColumnDefaultConfig).
    /// </summary>
    public static class ColumnConfig
    {
        private const string LastIdKey = "ColumnConfig.LastId";

        private static readonly FolderType[] kinds = { FolderType.Mail, FolderType.Contact, FolderType.Event, FolderType.Task };

        /// <summary>
        /// Stores the default columns of each kind the folder holds under a new id.
        /// </summary>
        public static long CreateDefaultConfig(Folder folder)
        {
            long id = newId();
            CreateMissingDefaultConfigs(folder, id);
            return id;
        }

        /// <summary>
        /// Stores a copy of the folder's configuration under a new id (for a copied folder).
        /// </summary>
        public static long CreateDuplicateConfig(Folder folder)
        {
            long id = newId();
            long sourceId = folder.ColumnConfigId;
            foreach (FolderType kind in kinds)
            {
                string value = Settings.Settings.Instance.GetValue(key(sourceId, kind), null);
                if (value != null)
                {
                    Settings.Settings.Instance.SetValue(key(id, kind), value);
                }
            }
            CreateMissingDefaultConfigs(folder, id);
            return id;
        }

        /// <summary>
        /// Stores the default columns of the kinds the folder holds that the configuration does
        /// not have yet.
        /// </summary>
        public static void CreateMissingDefaultConfigs(Folder folder, long id)
        {
            foreach (FolderType kind in kinds)
            {
                ColumnDefaultConfig defaults = ColumnDefaultConfig.GetDefault(kind);
                if ((folder.Type & kind) != 0 && defaults != null && Settings.Settings.Instance.GetValue(key(id, kind), null) == null)
                {
                    Save(id, kind, defaults);
                }
            }
        }

        /// <summary>
        /// Removes the configuration of a deleted folder.
        /// </summary>
        public static void DeleteConfiguration(Folder folder)
        {
            long id = folder.ColumnConfigId;
            foreach (FolderType kind in kinds)
            {
                Settings.Settings.Instance.SetValue(key(id, kind), null);
            }
        }

        /// <summary>
        /// The columns of one kind of item under the id, or null when none are stored.
        /// </summary>
        public static ColumnDefaultConfig Load(long id, FolderType kind)
        {
            string value = Settings.Settings.Instance.GetValue(key(id, kind), null);
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }

            // name:width;name:width|sort column|sort
            string[] parts = value.Split('|');
            List<ColumnItem> columns = new List<ColumnItem>();
            ColumnDefaultConfig defaults = ColumnDefaultConfig.GetDefault(kind);
            foreach (string column in parts[0].Split(';'))
            {
                int colon = column.LastIndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                string name = Uri.UnescapeDataString(column.Substring(0, colon));
                int width = Int32.Parse(column.Substring(colon + 1), CultureInfo.InvariantCulture);
                columns.Add(new ColumnItem(name, headerText(defaults, name), width));
            }
            string sortColumn = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : null;
            ColumnSort sort = parts.Length > 2 ? (ColumnSort)Int32.Parse(parts[2], CultureInfo.InvariantCulture) : ColumnSort.SortAscending;
            return new ColumnDefaultConfig(kind, columns, sortColumn, sort);
        }

        /// <summary>
        /// Stores the columns of one kind of item under the id.
        /// </summary>
        public static void Save(long id, FolderType kind, ColumnDefaultConfig config)
        {
            StringBuilder value = new StringBuilder();
            foreach (ColumnItem column in config.Columns)
            {
                if (value.Length > 0)
                {
                    value.Append(';');
                }
                value.Append(Uri.EscapeDataString(column.Name)).Append(':').Append(column.Width.ToString(CultureInfo.InvariantCulture));
            }
            value.Append('|').Append(Uri.EscapeDataString(config.SortColumn ?? String.Empty));
            value.Append('|').Append(((int)config.Sort).ToString(CultureInfo.InvariantCulture));
            Settings.Settings.Instance.SetValue(key(id, kind), value.ToString());
        }

        /// <summary>
        /// Header texts follow the language of the interface, so they come from the defaults.
        /// </summary>
        private static string headerText(ColumnDefaultConfig defaults, string name)
        {
            if (defaults != null)
            {
                foreach (ColumnItem column in defaults.Columns)
                {
                    if (column.Name == name)
                    {
                        return column.Text;
                    }
                }
            }
            return name;
        }

        private static string key(long id, FolderType kind)
        {
            return "ColumnConfig." + id.ToString(CultureInfo.InvariantCulture) + "." + kind;
        }

        private static long newId()
        {
            lock (kinds)
            {
                long id = Settings.Settings.Instance.GetIntValue(LastIdKey, 0) + 1;
                Settings.Settings.Instance.SetIntValue(LastIdKey, (int)id);
                return id;
            }
        }
    }
}
