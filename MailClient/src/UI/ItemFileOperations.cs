using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MailClient.UI
{
    /// <summary>
    /// Items (schedule objects, contacts, messages) as files and on the clipboard: what the
    /// CommonOperations of mail, contacts and schedule share. Each caller says how an item is
    /// named and what its file holds.
    /// </summary>
    internal static class ItemFileOperations
    {
        /// <summary>
        /// What the clipboard holds after CopyToClipboard, for a paste in this program.
        /// </summary>
        internal class ClipboardItems<TItem>
        {
            public readonly List<TItem> Items;
            public readonly bool Cut;

            public ClipboardItems(List<TItem> items, bool cut)
            {
                Items = items;
                Cut = cut;
            }
        }

        /// <summary>
        /// Asks where to save the item and saves it there; name gives the file name with its
        /// extension.
        /// </summary>
        public static void SaveAs<TItem>(TItem item, Func<TItem, string> name, Func<TItem, byte[]> content)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.FileName = fileName(name(item));
                dialog.DefaultExt = Path.GetExtension(dialog.FileName);
                dialog.OverwritePrompt = true;
                if (dialog.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                {
                    write(dialog.FileName, delegate { return content(item); });
                }
            }
        }

        /// <summary>
        /// Saves the items into a folder the user picks, one file per item named after it.
        /// </summary>
        public static void SaveAs<TItem>(IEnumerable<TItem> items, Func<TItem, string> name, Func<TItem, byte[]> content)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(Form.ActiveForm) != DialogResult.OK)
                {
                    return;
                }
                foreach (TItem item in items)
                {
                    TItem current = item;
                    write(Path.Combine(dialog.SelectedPath, fileName(name(current))), delegate { return content(current); });
                }
            }
        }

        /// <summary>
        /// The characters a file name cannot hold become underscores; an empty name becomes
        /// "item".
        /// </summary>
        private static string fileName(string name)
        {
            string extension = Path.GetExtension(name);
            string stem = name.Substring(0, name.Length - extension.Length);
            if (stem.Length == 0)
            {
                stem = "item";
            }
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                stem = stem.Replace(c, '_');
            }
            return stem + extension;
        }

        private static void write(string file, Func<byte[]> content)
        {
            try
            {
                File.WriteAllBytes(file, content());
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is UnauthorizedAccessException))
                {
                    throw;
                }
                MessageBox.Show(e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Puts the items on the clipboard: as text (their file contents) for other programs,
        /// and as items for a paste here. A cut moves them on the paste.
        /// </summary>
        public static void CopyToClipboard<TItem>(IEnumerable<TItem> items, bool cut, Func<TItem, byte[]> content)
        {
            List<TItem> list = new List<TItem>(items);
            StringBuilder text = new StringBuilder();
            foreach (TItem item in list)
            {
                text.Append(Encoding.UTF8.GetString(content(item)));
            }

            DataObject data = new DataObject();
            data.SetData(DataFormats.UnicodeText, text.ToString());
            data.SetData(typeof(ClipboardItems<TItem>).FullName, new ClipboardItems<TItem>(list, cut));
            Clipboard.SetDataObject(data, false);
        }

        /// <summary>
        /// The items CopyToClipboard put on the clipboard, or null.
        /// </summary>
        public static ClipboardItems<TItem> GetClipboardItems<TItem>()
        {
            IDataObject data = Clipboard.GetDataObject();
            return data == null ? null : data.GetData(typeof(ClipboardItems<TItem>).FullName) as ClipboardItems<TItem>;
        }
    }
}
