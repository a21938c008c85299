/*
 * Shows contact items in an editable data grid and turns user actions on them into storage and
 * window operations. The nested ContactItemBehaviour maps each configured column name to a binding
 * path, edit mode and sort field. It also supplies the dropdown rows for the Gender and Category
 * columns and passes grid events (open, select, keys, drag start) back to the owning
 * ControlContacts. The outer control builds one context menu for rows and one for the empty area,
 * and runs delete, print, save, move/copy, clipboard and history actions from them. Delete, print
 * and move/copy act on all selected rows when the focused row is among them, and otherwise on the
 * current row only. Drops of contacts, mails or files are handled in ControlContacts_DragDrop,
 * which pairs IM or e-mail identities, moves or copies contacts, attaches files or imports .vcf
 * files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using MailClient;
using MailClient.Collections;
using MailClient.Contact;
using MailClient.Importers.Vcf;
using MailClient.Mail;
using MailClient.Messages;
using MailClient.Storage.Query;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Account;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Controls.ControlDataGrid;
using MailClient.UI.DragDropData;
using MailClient.UI.Forms;
using MailClient.UI.Forms.PrintingForms;
using MailExceptions;
using MailClient.Categories;
using MailClient.Jabber;
using MailClient.UI.Contacts;
using MailClient.UI.Controls.ToolStripControls;

using ResourcesControls = MailClient.Resources.UI.Controls_base;
using MailClient.Attachments;
using ControlPanel;

namespace MailClient.UI.Controls
{
    /// <summary>
    /// Used as list view for contact items. 
    /// </summary>
    public class ControlContacts : ControlContactsNonGenericParent, ICategoryGroupEditable 
    {
        /// <summary>
        /// Class implements item behaviour for contact items.
        /// </summary>
        protected class ContactItemBehaviour : controlItemList<ContactItem, ContactItemCollection>.ItemBehaviour
        {
            /// <summary>
            /// Pairs a Gender value with the caption shown for it; instances of this class are the
            /// rows of the Gender column's dropdown, which displays their Caption.
            /// </summary>
            public class UIGender
            {
                private Gender gender;
                private string caption;

                public Gender Gender
                {
                    get { return gender; }
                    set { gender = value; }
                }
                public string Caption
                {
                    get { return caption; }
                    set { caption = value; }
                }

                public UIGender(Gender gender, string caption)
                {
                    this.gender = gender;
                    this.caption = caption;
                }
            }

            /// <summary>
            /// Owning control; the behaviour forwards open, select, key and drag handling and
            /// focused-contact lookups to it, so it must be the control this behaviour is installed
            /// on.
            /// </summary>
            private ControlContacts parentControl;
            /// <summary>
            /// Dropdown source for the Gender column, built once per behaviour and handed to the
            /// master-detail grid on every request in OnNeedMasterDetailDataSource.
            /// </summary>
            private BindableList<UIGender> listGenders;
            
            public ContactItemBehaviour(ControlContacts parentControl)
            {
                this.parentControl = parentControl;

                // The order added here is the order shown in the dropdown: unspecified first, then
                // male, then female, with captions from localized resources.
                listGenders = new BindableList<UIGender>();
                listGenders.Add(new UIGender(Gender.Unknown, ResourcesControls.Unspecified));
                listGenders.Add(new UIGender(Gender.Male, ResourcesControls.Male));
                listGenders.Add(new UIGender(Gender.Female, ResourcesControls.Female));
            }

            /// <summary>
            /// Builds the grid column for one configured column. Every column starts as Editable
            /// with the item's name, text and width, and then the switch sets the binding path into
            /// ContactItem and overrides the edit mode where needed. A name not listed falls
            /// through with no binding set here and stays Editable. The names must match those in
            /// GetSortField, or sorting by that column falls back to Caption.
            /// </summary>
            public override DataGridColumn CreateDataGridColumn(ColumnItem columnItem)
            {
                DataGridColumn result = new DataGridColumn(columnItem.Name, columnItem.Text, columnItem.Width);
                result.EditMode = EditModeType.Editable;

                switch (columnItem.Name)
                {
                    // The icon column picks its image from the item's Type through imageBindings:
                    // contacts and organizations get the contact icon, and distribution lists get
                    // their own icon. The column is fixed at 24 pixels, read-only, and does not
                    // paint a highlight background.
                    case "Contact Icon":
                        {
                            result.Image = Properties.Resources.contact.ToBitmap();
                            result.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
                            result.HorizontalAlign = HorizontalAlignment.Center;
                            result.ContentHorizontalAlign = HorizontalAlignment.Center;

                            Dictionary<object, Bitmap> imageBindings = new Dictionary<object, Bitmap>();
                            imageBindings.Add(ContactType.Contact, Properties.Resources.contact.ToBitmap());
                            imageBindings.Add(ContactType.Organization, Properties.Resources.contact.ToBitmap());
                            imageBindings.Add(ContactType.DistributionList, Properties.Resources.distribution_list);

                            result.SetBindingImage("Type", imageBindings);
                            result.UseFixedWidth = true;
                            result.FixedWidth = 24;

                            result.EditMode = EditModeType.ReadOnly;
                            result.DrawBackgroundWhenHighlighted = false;
                            break;
                        }
                    // Shows the attachment icon on rows whose HasAttachments binding is set; like
                    // the icon column it is read-only and image-only.
                    case "Attachment":
                        {
                            result.Image = Properties.Resources.attachment;
                            result.DisplayMode = DataGridColumn.DisplayModeType.ImageOnly;
                            result.HorizontalAlign = HorizontalAlignment.Center;
                            result.ContentHorizontalAlign = HorizontalAlignment.Center;
                            result.SetBindingImage("HasAttachments", Properties.Resources.attachment);
                            result.UseFixedWidth = true;

                            result.EditMode = EditModeType.ReadOnly;
                            result.DrawBackgroundWhenHighlighted = false;
                            break;
                        }
                    case "Full Name": 
                        {
                            // The cell allows selecting text but not editing it.
                            result.Binding = "Name.DisplayName";
                            result.EditMode = EditModeType.ReadOnlyWithSelection;
                            break;
                        }
                    case "Prefix":
                        {
                            result.Binding = "Name.Prefix";
                            break;
                        }
                    case "Given Name":
                        {
                            result.Binding = "Name.FirstName";
                            break;
                        }
                    case "Middle Name":
                        {
                            result.Binding = "Name.MiddleName";
                            break;
                        }
                    case "Surname":
                        {
                            result.Binding = "Name.LastName";
                            break;
                        }
                    case "Suffix":
                        {
                            result.Binding = "Name.Suffix";
                            break;
                        }
                    case "File As":
                        {
                            result.Binding = "FileAs";
                            break;
                        }
                    case "Job Title":
                        {
                            result.Binding = "Title";
                            break;
                        }
                    case "Company":
                        {
                            result.Binding = "Organization";
                            break;
                        }
                    // Categories are an M-to-N relation. The cell edits the contact's Categories
                    // collection through an owner-drawn dropdown whose grid has a 24-pixel color
                    // preview column and a DisplayName column. The dropdown rows come from
                    // OnNeedMasterDetailDataSource.
                    case "Category":
                        {
                            List<DataGridColumn> lstSupport = new List<DataGridColumn>();
                            DataGridColumn colSupport = new DataGridColumn("", 50);
                            colSupport.FixedWidth = 24;
                            colSupport.UseFixedWidth = true;
                            colSupport.EditMode = EditModeType.ReadOnly;
                            colSupport.SetBindingImage("ColorPresetPreview");
                            lstSupport.Add(colSupport);

                            colSupport = new DataGridColumn("Category", 200);
                            colSupport.Binding = "DisplayName";
                            lstSupport.Add(colSupport);

                            result.EditMode = EditModeType.Editable;
                            result.Binding = "Categories";
                            result.SetMToNMasterDetailMode(lstSupport, "");
                            result.MasterDetailComboOwnerDraw = true;
                            break;
                        }
                    case "Mobile Phone":
                        {
                            result.Binding = "MobilePhone";
                            break;
                        }
                    case "Work Phone":
                        {
                            result.Binding = "WorkPhone";
                            break;
                        }
                    case "Work Phone 2":
                        {
                            result.Binding = "WorkPhone2";
                            break;
                        }
                    case "Fax":
                        {
                            result.Binding = "FaxWork";
                            break;
                        }
                    case "Car Phone":
                        {
                            result.Binding = "CarPhone";
                            break;
                        }
                    case "Company Phone":
                        {
                            result.Binding = "CompanyPhone";
                            break;
                        }
                    case "Home Phone":
                        {
                            result.Binding = "HomePhone";
                            break;
                        }
                    case "Home Phone 2":
                        {
                            result.Binding = "HomePhone2";
                            break;
                        }
                    case "Home Fax":
                        {
                            result.Binding = "HomeFax";
                            break;
                        }
                    case "Other Phone":
                        {
                            result.Binding = "OtherPhone";
                            break;
                        }
                    case "E-mail":
                        {
                            result.Binding = "Email1Address";
                            break;
                        }
                    case "E-mail Display As":
                        {
                            result.Binding = "Email1DisplayAs";
                            break;
                        }
                    case "E-mail 2":
                        {
                            result.Binding = "Email2Address";
                            break;
                        }
                    case "E-mail 2 Display As":
                        {
                            result.Binding = "Email2DisplayAs";
                            break;
                        }
                    case "E-mail 3":
                        {
                            result.Binding = "Email3Address";
                            break;
                        }
                    case "E-mail 3 Display As":
                        {
                            result.Binding = "Email3DisplayAs";
                            break;
                        }
                    case "Work Address Mailing Name":
                        {
                            result.Binding = "WorkAddress.MailingName";
                            break;
                        }
                    case "Work Address Street":
                        {
                            result.Binding = "WorkAddress.Street";
                            break;
                        }
                    case "Work Address City":
                        {
                            result.Binding = "WorkAddress.City";
                            break;
                        }
                    case "Work Address Zip":
                        {
                            result.Binding = "WorkAddress.Zip";
                            break;
                        }
                    case "Work Address County":
                        {
                            result.Binding = "WorkAddress.County";
                            break;
                        }
                    case "Work Address Country":
                        {
                            result.Binding = "WorkAddress.Country";
                            break;
                        }
                    case "Home Address Mailing Name":
                        {
                            result.Binding = "HomeAddress.MailingName";
                            break;
                        }
                    case "Home Address Street":
                        {
                            result.Binding = "HomeAddress.Street";
                            break;
                        }
                    case "Home Address City":
                        {
                            result.Binding = "HomeAddress.City";
                            break;
                        }
                    case "Home Address Zip":
                        {
                            result.Binding = "HomeAddress.Zip";
                            break;
                        }
                    case "Home Address County":
                        {
                            result.Binding = "HomeAddress.County";
                            break;
                        }
                    case "Home Address Country":
                        {
                            result.Binding = "HomeAddress.Country";
                            break;
                        }
                    case "Other Address Mailing Name":
                        {
                            result.Binding = "OtherAddress.MailingName";
                            break;
                        }
                    case "Other Address Street":
                        {
                            result.Binding = "OtherAddress.Street";
                            break;
                        }
                    case "Other Address City":
                        {
                            result.Binding = "OtherAddress.City";
                            break;
                        }
                    case "Other Address Zip":
                        {
                            result.Binding = "OtherAddress.Zip";
                            break;
                        }
                    case "Other Address County":
                        {
                            result.Binding = "OtherAddress.County";
                            break;
                        }
                    case "Other Address Country":
                        {
                            result.Binding = "OtherAddress.Country";
                            break;
                        }
                    case "AIM":
                        {
                            result.Binding = "AIM";
                            break;
                        }
                    case "GaduGadu":
                        {
                            result.Binding = "GaduGadu";
                            break;
                        }
                    case "GoogleTalk":
                        {
                            result.Binding = "GoogleTalk";
                            break;
                        }
                    case "ICQ":
                        {
                            result.Binding = "ICQ";
                            break;
                        }
                    case "IRC":
                        {
                            result.Binding = "IRC";
                            break;
                        }
                    case "Jabber":
                        {
                            result.Binding = "Jabber";
                            break;
                        }
                    case "MSN":
                        {
                            result.Binding = "MSN";
                            break;
                        }
                    case "Skype":
                        {
                            result.Binding = "Skype";
                            break;
                        }
                    case "Yahoo":
                        {
                            result.Binding = "Yahoo";
                            break;
                        }
                    case "Other IM":
                        {
                            result.Binding = "OtherIM";
                            break;
                        }
                    case "Comment":
                        {
                            result.Binding = "Comment";
                            break;
                        }
                    case "Languages":
                        {
                            // Languages can be selected in the cell but not edited.
                            result.Binding = "Languages";
                            result.EditMode = EditModeType.ReadOnlyWithSelection;
                            break;
                        }
                    case "Assistant's Name":
                        {
                            result.Binding = "AssistantsName";
                            break;
                        }
                    case "Assistant's Phone":
                        {
                            result.Binding = "AssistantsPhone";
                            break;
                        }
                    case "Referred By":
                        {
                            result.Binding = "ReferredBy";
                            break;
                        }
                    case "Spouse":
                        {
                            result.Binding = "Spouse";
                            break;
                        }
                    case "Children":
                        {
                            result.Binding = "Children";
                            break;
                        }
                    // Birthday and Anniversary show the date only, in the current thread culture's
                    // short date pattern (for example M/d/yyyy under en-US). The pattern string is
                    // read when the column is built, so an existing column keeps it if the culture
                    // changes later.
                    case "Birthday":
                        {
                            result.Binding = "Birthday";
                            result.DateTimeFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                            break;
                        }
                    case "Anniversary":
                        {
                            result.Binding = "Anniversary";
                            result.DateTimeFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern;
                            break;
                        }
                    case "Hobbies":
                        {
                            result.Binding = "Hobbies";
                            break;
                        }
                    case "Department":
                        {
                            result.Binding = "Department";
                            break;
                        }
                    case "Profession":
                        {
                            result.Binding = "Profession";
                            break;
                        }
                    case "Office":
                        {
                            result.Binding = "Office";
                            break;
                        }
                    case "Bank Account":
                        {
                            result.Binding = "BankAccount";
                            break;
                        }
                    case "Salutation":
                        {
                            result.Binding = "Name.Salutation";
                            break;
                        }
                    case "Nickname":
                        {
                            result.Binding = "Name.NickName";
                            break;
                        }
                    // Gender is edited through a single-column dropdown that shows the UIGender
                    // captions from listGenders, while the column itself binds the contact's
                    // Gender value.
                    case "Gender":
                        {
                            List<DataGridColumn> genderMasterDetailSource = new List<DataGridColumn>();
                            DataGridColumn genderMasterDetailColumn = new DataGridColumn("Gender", 200);
                            genderMasterDetailColumn.Binding = "Caption";
                            genderMasterDetailSource.Add(genderMasterDetailColumn);

                            result.EditMode = EditModeType.Editable;
                            result.Binding = "Gender";
                            result.SetMasterDetailMode(genderMasterDetailSource, "Gender");
                            break;
                        }
                    case "Web Page":
                        {
                            result.Binding = "WebPage";
                            break;
                        }
                    case "Web Page 2":
                        {
                            result.Binding = "WebPage2";
                            break;
                        }
                    case "Web Page 3":
                        {
                            result.Binding = "WebPage3";
                            break;
                        }
                    case "Freebusy URL":
                        {
                            result.Binding = "FreeBusyURL";
                            break;
                        }
                    case "Calendar URI":
                        {
                            result.Binding = "CalendarURI";
                            break;
                        }
                    case "Calendar Request URI":
                        {
                            result.Binding = "CalendarRequestURI";
                            break;
                        }
                    // Created and Updated join the short date and short time patterns with a
                    // space; en-US, for example, gives "M/d/yyyy h:mm tt". These timestamps allow
                    // selection only.
                    case "Created":
                        {
                            result.Binding = "Created";
                            result.DateTimeFormat = String.Format("{0} {1}", Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern);
                            result.EditMode = EditModeType.ReadOnlyWithSelection;
                            break;
                        }
                    case "Updated":
                        {
                            result.Binding = "Updated";
                            result.DateTimeFormat = String.Format("{0} {1}", Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern);
                            result.EditMode = EditModeType.ReadOnlyWithSelection;
                            break;
                        }
                    // Folder shows the owning folder's DisplayName and is fully read-only, unlike
                    // the ReadOnlyWithSelection columns.
                    case "Folder":
                        {
                            result.Binding = "Folder.DisplayName";
                            result.EditMode = EditModeType.ReadOnly;
                            break;
                        }
                }
                
                return result;
            }

            /// <summary>
            /// Returns an empty binding, so this behaviour names no property for font selection;
            /// the grid's font color binding is configured in the ControlContacts constructor
            /// instead.
            /// </summary>
            public override string GetFontSelectionBindingProperty()
            {
                return String.Empty;
            }

            public override string GetCellText(int rowIndex, DataGridColumn column, ContactItem contact)
            {
                return String.Empty;
            }

            /// <summary>
            /// Maps a column name to the storage sort field, using the same names as
            /// CreateDataGridColumn. For example, "E-mail 2" gives Email2Address, and "Fax" gives
            /// ContactSort.Fax even though its column binds FaxWork. Any other name, including the
            /// Contact Icon and Attachment columns, sorts by ContactSort.Caption.
            /// </summary>
            public override SortField GetSortField(string columnName)
            {
                switch (columnName)
                {
                    case "Full Name":
                        {
                            return ContactSort.DisplayName;
                        }
                    case "Prefix":
                        {
                            return ContactSort.Prefix;
                        }
                    case "Given Name":
                        {
                            return ContactSort.FirstName;
                        }
                    case "Middle Name":
                        {
                            return ContactSort.MiddleName;
                        }
                    case "Surname":
                        {
                            return ContactSort.LastName;
                        }
                    case "Suffix":
                        {
                            return ContactSort.Suffix;
                        }
                    case "File As":
                        {
                            return ContactSort.FileAs;
                        }
                    case "Job Title":
                        {
                            return ContactSort.Title;
                        }
                    case "Company":
                        {
                            return ContactSort.Organization;
                        }
                    case "Mobile Phone":
                        {
                            return ContactSort.MobilePhone;
                        }
                    case "Work Phone":
                        {
                            return ContactSort.WorkPhone;
                        }
                    case "Work Phone 2":
                        {
                            return ContactSort.WorkPhone2;
                        }
                    case "Fax":
                        {
                            return ContactSort.Fax;
                        }
                    case "Car Phone":
                        {
                            return ContactSort.CarPhone;
                        }
                    case "Company Phone":
                        {
                            return ContactSort.CompanyPhone;
                        }
                    case "Home Phone":
                        {
                            return ContactSort.HomePhone;
                        }
                    case "Home Phone 2":
                        {
                            return ContactSort.HomePhone2;
                        }
                    case "Home Fax":
                        {
                            return ContactSort.HomeFax;
                        }
                    case "Other Phone":
                        {
                            return ContactSort.OtherPhone;
                        }
                    case "E-mail":
                        {
                            return ContactSort.Email1Address;
                        }
                    case "E-mail Display As":
                        {
                            return ContactSort.Email1DisplayAs;
                        }
                    case "E-mail 2":
                        {
                            return ContactSort.Email2Address;
                        }
                    case "E-mail 2 Display As":
                        {
                            return ContactSort.Email2DisplayAs;
                        }
                    case "E-mail 3":
                        {
                            return ContactSort.Email3Address;
                        }
                    case "E-mail 3 Display As":
                        {
                            return ContactSort.Email3DisplayAs;
                        }
                    case "Work Address Mailing Name":
                        {
                            return ContactSort.WorkAddressMailingName;
                        }
                    case "Work Address Street":
                        {
                            return ContactSort.WorkAddressStreet;
                        }
                    case "Work Address City":
                        {
                            return ContactSort.WorkAddressCity;
                        }
                    case "Work Address Zip":
                        {
                            return ContactSort.WorkAddressZip;
                        }
                    case "Work Address County":
                        {
                            return ContactSort.WorkAddressCounty;
                        }
                    case "Work Address Country":
                        {
                            return ContactSort.WorkAddressCountry;
                        }
                    case "Home Address Mailing Name":
                        {
                            return ContactSort.HomeAddressMailingName;
                        }
                    case "Home Address Street":
                        {
                            return ContactSort.HomeAddressStreet;
                        }
                    case "Home Address City":
                        {
                            return ContactSort.HomeAddressCity;
                        }
                    case "Home Address Zip":
                        {
                            return ContactSort.HomeAddressZip;
                        }
                    case "Home Address County":
                        {
                            return ContactSort.HomeAddressCounty;
                        }
                    case "Home Address Country":
                        {
                            return ContactSort.HomeAddressCountry;
                        }
                    case "Other Address Mailing Name":
                        {
                            return ContactSort.OtherAddressMailingName;
                        }
                    case "Other Address Street":
                        {
                            return ContactSort.OtherAddressStreet;
                        }
                    case "Other Address City":
                        {
                            return ContactSort.OtherAddressCity;
                        }
                    case "Other Address Zip":
                        {
                            return ContactSort.OtherAddressZip;
                        }
                    case "Other Address County":
                        {
                            return ContactSort.OtherAddressCounty;
                        }
                    case "Other Address Country":
                        {
                            return ContactSort.OtherAddressCountry;
                        }
                    case "AIM":
                        {
                            return ContactSort.AIM;
                        }
                    case "GaduGadu":
                        {
                            return ContactSort.GaduGadu;
                        }
                    case "GoogleTalk":
                        {
                            return ContactSort.GoogleTalk;
                        }
                    case "ICQ":
                        {
                            return ContactSort.ICQ;
                        }
                    case "IRC":
                        {
                            return ContactSort.IRC;
                        }
                    case "Jabber":
                        {
                            return ContactSort.Jabber;
                        }
                    case "MSN":
                        {
                            return ContactSort.MSN;
                        }
                    case "Skype":
                        {
                            return ContactSort.Skype;
                        }
                    case "Yahoo":
                        {
                            return ContactSort.Yahoo;
                        }
                    case "Other IM":
                        {
                            return ContactSort.OtherIM;
                        }
                    case "Comment":
                        {
                            return ContactSort.Comment;
                        }
                    case "Languages":
                        {
                            return ContactSort.Languages;
                        }
                    case "Assistant's Name":
                        {
                            return ContactSort.AssistantsName;
                        }
                    case "Assistant's Phone":
                        {
                            return ContactSort.AssistantsPhone;
                        }
                    case "Referred By":
                        {
                            return ContactSort.ReferredBy;
                        }
                    case "Spouse":
                        {
                            return ContactSort.Spouse;
                        }
                    case "Children":
                        {
                            return ContactSort.Children;
                        }
                    case "Birthday":
                        {
                            return ContactSort.Birthday;
                        }
                    case "Anniversary":
                        {
                            return ContactSort.Anniversary;
                        }
                    case "Hobbies":
                        {
                            return ContactSort.Hobbies;
                        }
                    case "Department":
                        {
                            return ContactSort.Department;
                        }
                    case "Profession":
                        {
                            return ContactSort.Profession;
                        }
                    case "Office":
                        {
                            return ContactSort.Office;
                        }
                    case "Bank Account":
                        {
                            return ContactSort.BankAccount;
                        }
                    case "Salutation":
                        {
                            return ContactSort.Salutation;
                        }
                    case "Nickname":
                        {
                            return ContactSort.NickName;
                        }
                    case "Gender":
                        {
                            return ContactSort.Gender;
                        }
                    case "Web Page":
                        {
                            return ContactSort.WebPage;
                        }
                    case "Web Page 2":
                        {
                            return ContactSort.WebPage2;
                        }
                    case "Web Page 3":
                        {
                            return ContactSort.WebPage3;
                        }
                    case "Freebusy URL":
                        {
                            return ContactSort.FreeBusyURL;
                        }
                    case "Calendar URI":
                        {
                            return ContactSort.CalendarURI;
                        }
                    case "Calendar Request URI":
                        {
                            return ContactSort.CalendarRequestURI;
                        }
                    case "Created":
                        {
                            return ContactSort.Created;
                        }
                    case "Updated":
                        {
                            return ContactSort.Updated;
                        }
                    case "Folder":
                        {
                            return ContactSort.Folder;
                        }
                    case "Category":
                        {
                            return ContactSort.Category;
                        }
                    default:
                        {
                            return ContactSort.Caption;
                        }
                }
            }

            /// <summary>
            /// Open requests from the grid are delegated to ControlContacts.Open, which either
            /// raises ContactDoubleClicked or shows a form itself.
            /// </summary>
            public override void OnOpen(object sender, EventArgs e)
            {
                parentControl.Open();
            }

            /// <summary>
            /// The base behaviour handles the selection first, and only then is
            /// SelectedContactChanged raised on the owner.
            /// </summary>
            public override void OnSelect(object sender, EventArgs e)
            {
                base.OnSelect(sender, e);
                parentControl.OnSelectedContactChanged(e);
            }

            /// <summary>
            /// Maps keyboard shortcuts. Because &amp;&amp; binds tighter than ||, the branches read
            /// as Ctrl+C or Ctrl+Insert to copy, Ctrl+V or Shift+Insert to paste, and Ctrl+X or
            /// Shift+Delete to cut. Delete is tested first, without Shift, so Shift+Delete reaches
            /// cut instead of delete. Only the delete branch marks the key as handled.
            /// </summary>
            public override void OnKeyDown(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Delete && !e.Shift)
                {
                    parentControl.Delete();
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.C && e.Control || e.KeyCode == Keys.Insert && e.Control)
                {
                    parentControl.CopyToClipboard();
                }
                else if (e.KeyCode == Keys.V && e.Control || e.KeyCode == Keys.Insert && e.Shift)
                {
                    parentControl.PasteFromClipboard();
                }
                else if (e.KeyCode == Keys.X && e.Control || e.KeyCode == Keys.Delete && e.Shift)
                {
                    parentControl.CutToClipboard();
                }
            }

            /// <summary>
            /// Supplies dropdown rows when a master-detail cell opens. Gender gets the fixed
            /// listGenders. Category gets all contact-type categories from CategoriesManager plus
            /// any category on the focused contact that is not already in that list. Other columns
            /// get no data source here.
            /// </summary>
            public override void OnNeedMasterDetailDataSource(object sender, DataGridNeedMasterDetailDataSourceEventArgs e)
            {
                if (e.Column.Name == "Gender")
                {
                    e.MasterDetailDataGrid.SetDataSource<UIGender>(listGenders);
                }
                else if (e.Column.Name == "Category")
                {
                    // A new list is built from the manager's categories, so adding the focused
                    // contact's extra categories below does not change the manager's collection.
                    List<ICategory> categories = new List<ICategory>(CategoriesManager.Instance[CategoryParentTypes.Contact]);

                    IContact focusedContact = parentControl.FocusedContact;
                    if (focusedContact != null)
                    {
                        foreach (ICategory eachCategory in focusedContact.Categories)
                        {
                            // Contains uses the category's equality, so matching entries are not
                            // added twice; for example, manager categories A,B and contact
                            // categories B,C give A,B,C.
                            if (!categories.Contains(eachCategory)) categories.Add(eachCategory);
                        }
                    }
                    
                    BindableList<ICategory> dataSource = new BindableList<ICategory>(categories);
                    e.MasterDetailDataGrid.SetDataSource<ICategory>(dataSource);
                }
            }
            
            /// <summary>
            /// Starts a drag of the selected contacts. The data object also carries a
            /// ReadOnlyCollection&lt;ContactItem&gt; snapshot, which is the type
            /// ControlContacts_DragEnter and ControlContacts_DragDrop test for, so drops onto a
            /// ControlContacts grid are recognized.
            /// </summary>
            public override void BeginDrag(object sender, DataGridItemDragEventArgs e)
            {
                ContactDataObject obj = new ContactDataObject(parentControl.SelectedItems);
                obj.SetData(new List<ContactItem>(parentControl.SelectedItems).AsReadOnly());
                parentControl.DoDragDrop(obj, DragDropEffects.All);
            }
        }
        
        /// <summary>
        /// Container created in InitializeComponent that owns both context menu strips; Dispose
        /// releases it.
        /// </summary>
        private IContainer components;
        private ContextMenuStrip menuStripNoDataLocationContext;
        private ToolStripMenuItem menuItem_NoData_NewContact;
        private ContextMenuStrip menuStripContext;
        private ToolStripMenuItem menuItem_Context_Open;
        private ToolStripMenuItem menuItem_Context_SaveAs;
        private ToolStripMenuItem menuItem_Context_Print;
        private ToolStripSeparator menuItem_Context_Separator1;
        private ToolStripMenuItem menuItem_Context_MoveToFolder;
        private ToolStripMenuItem menuItem_Context_CopyToFolder;
        private ToolStripMenuItem menuItem_Context_Delete;
        private ToolStripSeparator menuItem_Context_Separator2;
        private ToolStripMenuItem menuItem_Context_ShowAsVCard;
        private ToolStripMenuItem menuItem_Context_CommunicationHistory;
        private ToolStripMenuItem menuItem_Context_AttachmentHistory;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuItem_NoData_NewDistributionList;
        private ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Categorize submenu. The constructor binds it to this control as ICategoryGroupEditable,
        /// and its state is refreshed each time the row context menu opens.
        /// </summary>
        private ToolStripCategorize menuItem_Context_Categorize;

        /// <summary>
        /// Dispose all resources
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The container is released only on a managed dispose and only once
            // InitializeComponent has created it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize component.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlContacts));
            this.menuStripNoDataLocationContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItem_NoData_NewContact = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_NoData_NewDistributionList = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStripContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItem_Context_Open = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_SaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Print = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Separator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_MoveToFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_CopyToFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_Categorize = new MailClient.UI.Controls.ToolStripControls.ToolStripCategorize();
            this.menuItem_Context_Separator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_CommunicationHistory = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Context_AttachmentHistory = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Context_ShowAsVCard = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStripNoDataLocationContext.SuspendLayout();
            this.menuStripContext.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStripNoDataLocationContext
            // 
            this.menuStripNoDataLocationContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_NoData_NewContact,
            this.menuItem_NoData_NewDistributionList});
            this.menuStripNoDataLocationContext.Name = "menuStripNoDataLocationContext";
            resources.ApplyResources(this.menuStripNoDataLocationContext, "menuStripNoDataLocationContext");
            // 
            // menuItem_NoData_NewContact
            // 
            this.menuItem_NoData_NewContact.Name = "menuItem_NoData_NewContact";
            resources.ApplyResources(this.menuItem_NoData_NewContact, "menuItem_NoData_NewContact");
            this.menuItem_NoData_NewContact.Click += new System.EventHandler(this.menuItem_NoData_NewContact_Click);
            // 
            // menuItem_NoData_NewDistributionList
            // 
            this.menuItem_NoData_NewDistributionList.Name = "menuItem_NoData_NewDistributionList";
            resources.ApplyResources(this.menuItem_NoData_NewDistributionList, "menuItem_NoData_NewDistributionList");
            this.menuItem_NoData_NewDistributionList.Click += new System.EventHandler(this.menuItem_NoData_NewDistributionList_Click);
            // 
            // menuStripContext
            // 
            this.menuStripContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_Context_Open,
            this.menuItem_Context_SaveAs,
            this.menuItem_Context_Print,
            this.menuItem_Context_Separator1,
            this.menuItem_Context_MoveToFolder,
            this.menuItem_Context_CopyToFolder,
            this.menuItem_Context_Delete,
            this.toolStripSeparator2,
            this.menuItem_Context_Categorize,
            this.menuItem_Context_Separator2,
            this.menuItem_Context_CommunicationHistory,
            this.menuItem_Context_AttachmentHistory,
            this.toolStripSeparator1,
            this.menuItem_Context_ShowAsVCard});
            this.menuStripContext.Name = "contextMenuMessages";
            resources.ApplyResources(this.menuStripContext, "menuStripContext");
            this.menuStripContext.Opening += new System.ComponentModel.CancelEventHandler(this.menuStripContext_Opening);
            // 
            // menuItem_Context_Open
            // 
            this.menuItem_Context_Open.Name = "menuItem_Context_Open";
            resources.ApplyResources(this.menuItem_Context_Open, "menuItem_Context_Open");
            this.menuItem_Context_Open.Click += new System.EventHandler(this.menuItem_Context_Open_Click);
            // 
            // menuItem_Context_SaveAs
            // 
            this.menuItem_Context_SaveAs.Name = "menuItem_Context_SaveAs";
            resources.ApplyResources(this.menuItem_Context_SaveAs, "menuItem_Context_SaveAs");
            this.menuItem_Context_SaveAs.Click += new System.EventHandler(this.menuItem_Context_SaveAs_Click);
            // 
            // menuItem_Context_Print
            // 
            this.menuItem_Context_Print.Name = "menuItem_Context_Print";
            resources.ApplyResources(this.menuItem_Context_Print, "menuItem_Context_Print");
            this.menuItem_Context_Print.Click += new System.EventHandler(this.menuItem_Context_Print_Click);
            // 
            // menuItem_Context_Separator1
            // 
            this.menuItem_Context_Separator1.Name = "menuItem_Context_Separator1";
            resources.ApplyResources(this.menuItem_Context_Separator1, "menuItem_Context_Separator1");
            // 
            // menuItem_Context_MoveToFolder
            // 
            this.menuItem_Context_MoveToFolder.Name = "menuItem_Context_MoveToFolder";
            resources.ApplyResources(this.menuItem_Context_MoveToFolder, "menuItem_Context_MoveToFolder");
            this.menuItem_Context_MoveToFolder.Click += new System.EventHandler(this.menuItem_Context_MoveToFolder_Click);
            // 
            // menuItem_Context_CopyToFolder
            // 
            this.menuItem_Context_CopyToFolder.Name = "menuItem_Context_CopyToFolder";
            resources.ApplyResources(this.menuItem_Context_CopyToFolder, "menuItem_Context_CopyToFolder");
            this.menuItem_Context_CopyToFolder.Click += new System.EventHandler(this.menuItem_Context_CopyToFolder_Click);
            // 
            // menuItem_Context_Delete
            // 
            this.menuItem_Context_Delete.Name = "menuItem_Context_Delete";
            resources.ApplyResources(this.menuItem_Context_Delete, "menuItem_Context_Delete");
            this.menuItem_Context_Delete.Click += new System.EventHandler(this.menuItem_Context_Delete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // menuItem_Context_Categorize
            // 
            this.menuItem_Context_Categorize.CategoryGroupEditable = null;
            this.menuItem_Context_Categorize.Name = "menuItem_Context_Categorize";
            resources.ApplyResources(this.menuItem_Context_Categorize, "menuItem_Context_Categorize");
            this.menuItem_Context_Categorize.UseActiveItems = false;
            // 
            // menuItem_Context_Separator2
            // 
            this.menuItem_Context_Separator2.Name = "menuItem_Context_Separator2";
            resources.ApplyResources(this.menuItem_Context_Separator2, "menuItem_Context_Separator2");
            // 
            // menuItem_Context_CommunicationHistory
            // 
            this.menuItem_Context_CommunicationHistory.Name = "menuItem_Context_CommunicationHistory";
            resources.ApplyResources(this.menuItem_Context_CommunicationHistory, "menuItem_Context_CommunicationHistory");
            this.menuItem_Context_CommunicationHistory.Click += new System.EventHandler(this.menuItem_Context_CommunicationHistory_Click);
            // 
            // menuItem_Context_AttachmentHistory
            // 
            this.menuItem_Context_AttachmentHistory.Name = "menuItem_Context_AttachmentHistory";
            resources.ApplyResources(this.menuItem_Context_AttachmentHistory, "menuItem_Context_AttachmentHistory");
            this.menuItem_Context_AttachmentHistory.Click += new System.EventHandler(this.menuItem_Context_AttachmentHistory_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // menuItem_Context_ShowAsVCard
            // 
            this.menuItem_Context_ShowAsVCard.Name = "menuItem_Context_ShowAsVCard";
            resources.ApplyResources(this.menuItem_Context_ShowAsVCard, "menuItem_Context_ShowAsVCard");
            this.menuItem_Context_ShowAsVCard.Click += new System.EventHandler(this.menuItem_Context_ShowAsVCard_Click);
            // 
            // ControlContacts
            // 
            this.AllowDrop = true;
            this.AutomaticallyResizeColumnsToFit = false;
            this.CacheVisibleItems = true;
            this.ContextMenuStrip = this.menuStripContext;
            resources.ApplyResources(this, "$this");
            this.Name = "ControlContacts";
            this.NoDataContextMenuStrip = this.menuStripNoDataLocationContext;
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.ControlContacts_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.ControlContacts_DragEnter);
            this.menuStripNoDataLocationContext.ResumeLayout(false);
            this.menuStripContext.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Event is called when contact item is double clicked.
        /// </summary>
        public event EventHandler<ContactDoubleClickedEventArgs> ContactDoubleClicked;

        /// <summary>
        /// Event is raised when selected contact is changed.
        /// </summary>
        public event EventHandler<EventArgs> SelectedContactChanged;

        /// <summary>
        /// Backing value for AllowContactsMultiSelect. The setter also pushes the value to
        /// DataGrid.MultiSelect, so the two stay in step only when the value is set through the
        /// property.
        /// </summary>
        private bool allowContactsMultiSelect;

        /// <summary>
        /// Determines whether contact will allow multi-select.
        /// </summary>
        public bool AllowContactsMultiSelect
        {
            get { return allowContactsMultiSelect; }
            set
            {
                allowContactsMultiSelect = value;
                DataGrid.MultiSelect = value;
            }
        }

        /// <summary>
        /// Shows the current contact properties.
        /// </summary>
        public void ShowContactProperties()
        {
            // Opens the contact form for the current row only, however many rows are selected;
            // with no current row nothing happens.
            ContactItem item = CurrentItem;

            if (item != null)
            {
                formContact.ShowContactForm(item);
            }
        }

        /// <summary>
        /// Sends mail to contact.
        /// </summary>
        public void SendMail()
        {
            ContactItem contact = CurrentItem;

            if (contact != null)
            {
                StringBuilder builder = new StringBuilder();
                foreach (ContactItem item in SelectedItems)
                {
                    if (item.PrimaryEmail != null) 
                    {
                        builder.AppendFormat("{0};", item.PrimaryEmail.Email.ToString());
                    }
                }
                string toAdress = builder.Length > 0 ? builder.ToString(0, builder.Length - 1) : String.Empty;
                    
                // The new message window is shown modelessly, so this method returns at once.
                formSendMail newMessage = formSendMail.CreateNew(toAdress);
                newMessage.Show();
            }
        }
        
        /// <summary>
        /// Called when contact changes.
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnSelectedContactChanged(EventArgs e)
        {
            // Called by the behaviour's OnSelect and by OnEnter; the null check skips the call
            // when no handler is attached.
            if (SelectedContactChanged != null) SelectedContactChanged(this, e);
        }

        /// <summary>
        /// Gets the focused contact item.
        /// </summary>
        public IContact FocusedContact
        {
            // The 'as' cast gives null when nothing is focused or the focused item is not an
            // IContact.
            get { return DataGrid.FocusedItem as IContact; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlContacts"/> class.
        /// </summary>
        public ControlContacts():base()
        {
            // Must run first, because it creates menuItem_Context_Categorize, which the last line
            // of this constructor configures.
            InitializeComponent();
 
            this.Editable = true;
            this.ShowGrid = true;
            // The phone-list column layout is the default, and the behaviour built here supplies
            // column definitions, sort fields and event handling for the grid.
            this.columnDefaultConfig = ColumnDefaultConfig.ContactsPhoneList;
            this.behaviourHandler = new ContactItemBehaviour(this);

            // Skipped in the designer so that application settings are not read there. Row font
            // color follows each contact's primary category color unless the
            // UseCategoryColorsForLists setting, which defaults to true, is off.
            if (!UIUtils.DesignMode)
            {
                DataGrid.BindingFontColorSelectionProperty = "Categories.PrimaryCategoryColor";
                DataGrid.UseBindingFontColorSelection = Settings.Settings.Instance.GetBoolValue("UseCategoryColorsForLists", true);
            }
            // Passes this control, as ICategoryGroupEditable, to the Categorize submenu for the
            // contact category type.
            menuItem_Context_Categorize.SetCategoryGroup(this, CategoryParentTypes.Contact, true);
        }

        #region ICategoryGroupEditable Members

        /// <summary>
        /// Gets the collection of active items.
        /// </summary>
        public IEnumerable<ICategoriesItem> ActiveCategoriesItems
        {
            // An iterator, so it is evaluated again on each enumeration. It yields all selected
            // rows when the focused row is part of the selection, otherwise just the current row,
            // or nothing when there is no current row.
            get
            {
                if (IsFocusedItemSelected)
                {
                    foreach (ICategoriesItem eachItem in SelectedItems)
                    {
                        yield return eachItem;
                    }
                }
                else if (CurrentItem != null) yield return CurrentItem;
            }
        }

        /// <summary>
        /// Gets the collection of selected items.
        /// </summary>
        public IEnumerable<ICategoriesItem> SelectedCategoriesItems
        {
            // Yields every selected row, with no fallback to the current row as in
            // ActiveCategoriesItems.
            get
            {
                foreach (ICategoriesItem eachItem in SelectedItems)
                {
                    yield return eachItem;
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles the drop kinds accepted by ControlContacts_DragEnter, checked in this order:
        /// contact collections, file drops, then mail collections. Any OperationException from
        /// these calls is shown in a message box instead of leaving the drag-drop event.
        /// </summary>
        private void ControlContacts_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<ContactItem>)))
                {
                    ReadOnlyCollection<ContactItem> contacts = (ReadOnlyCollection<ContactItem>)e.Data.GetData(typeof(ReadOnlyCollection<ContactItem>));

                    // A single contact from a root folder of a JabberAccount is treated as an IM
                    // contact. It is paired with the contact under the drop point instead of being
                    // moved or copied.
                    if (contacts.Count == 1 && contacts[0].Folder.Type.HasFlag(FolderType.Root) && contacts[0].Folder.Account is JabberAccount)
                    {
                        // Drop coordinates are in screen space, so they are converted to client
                        // coordinates before the grid row under them is looked up.
                        ContactItem target = (ContactItem)DataGrid.GetItem(PointToClient(new Point(e.X, e.Y)));
                        if (target == null)
                        {
                            MessageBox.Show(ResourcesControls.IMContactCantBeMoved, ResourcesControls.UnableToMoveIMContact, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            bool exists = false;
                            IContactIM dragedIM = null;
                            // Only the first instant messenger of the dragged contact is used,
                            // since the loop breaks after one element. When the contact has none,
                            // dragedIM stays null and no prompt appears.
                            foreach (IContactIM eachIM in contacts[0].InstantMessengers)
                            {
                                dragedIM = eachIM;
                                break;
                            }

                            if (dragedIM != null && MessageBox.Show(String.Format(ResourcesControls.DoYouWantToPairMessagingContact, dragedIM.DisplayName, target.Caption), ResourcesControls.PairContacts, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                // The IM is added only when the target has none with the same
                                // SpecificUin, so dropping the same IM twice does not add it
                                // twice.
                                foreach (IContactIM eachIM in target.InstantMessengers)
                                {
                                    if (eachIM.SpecificUin == dragedIM.SpecificUin)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }

                                if (!exists) target.InstantMessengers.Add(dragedIM);
                            }
                        }
                    }
                    else
                    {
                        // Other contact drops go into the ActiveFolder of the control's Folder,
                        // which this branch expects to be a SearchFolder. With no active folder
                        // the drop is ignored. The move or copy runs through the AllItems folder's
                        // ContactItems.
                        Folder folder = Folder.AllItems;
                        Folder activeFolder = ((SearchFolder)Folder).ActiveFolder;

                        if (activeFolder == null) return;

                        // In WinForms drag events, KeyState bit 8 is the Ctrl key. With Ctrl held
                        // the contacts are copied and otherwise moved, matching the effect chosen
                        // in ControlContacts_DragEnter.
                        if ((e.KeyState & 8) > 0)
                        {
                            folder.ContactItems.CopyRange(contacts, activeFolder);
                        }
                        else
                        {
                            folder.ContactItems.MoveRange(contacts, activeFolder);
                        }
                    }
                }
                else if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Counts .vcf files case-insensitively while collecting the paths; every file
                    // goes into filesToAdd whatever its extension.
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    List<string> filesToAdd = new List<string>();
                    int vcfFilesCount = 0;
                    foreach (string eachFile in files)
                    {
                        if (Path.GetExtension(eachFile).Equals(".vcf", StringComparison.InvariantCultureIgnoreCase)) vcfFilesCount++;
                        filesToAdd.Add(eachFile);
                    }

                    // Any non-.vcf file makes the whole drop an attachment drop onto the contact
                    // under the cursor, .vcf files included. Example: three files with two .vcf
                    // give 3 > 2, so all three are attached; two files that are both .vcf give 2 >
                    // 2 false, so they are imported. An empty drop does neither.
                    if (filesToAdd.Count > vcfFilesCount)
                    {
                        ContactItem contact = DataGrid.GetItem(PointToClient(new Point(e.X, e.Y))) as ContactItem;

                        if (contact != null)
                        {
                            // The prompt names the file when there is only one and otherwise gives
                            // the count; if the user declines, nothing is added.
                            string prompt = (filesToAdd.Count == 1) ? String.Format(ResourcesControls.DoYouWantToAddFileAsAttachment, Path.GetFileName(filesToAdd[0]), contact.Caption) : String.Format(ResourcesControls.DoYouWantToAddFilesAsAttachments, filesToAdd.Count, contact.Caption);
                            if (MessageBox.Show(prompt, ResourcesControls.AddAttachment, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                foreach (string eachFile in filesToAdd)
                                {
                                    // Each file becomes an AttachmentComposer of type Local, given
                                    // its file name and the full dropped path.
                                    contact.Attachments.Add(new AttachmentComposer(AttachmentType.Local, Path.GetFileName(eachFile), String.Empty, eachFile, contact));
                                }
                            }
                        }
                    }
                    else if (vcfFilesCount > 0)
                    {
                        // All-.vcf drops import into the search folder's active folder through a
                        // modal progress dialog that runs the importer's worker, and the using
                        // block disposes the dialog once it closes.
                        VcfImport import = new VcfImport(filesToAdd.ToArray(), ((SearchFolder)Folder).ActiveFolder);
                        using (formProgress form = new formProgress(import.Name, import.ImportDataWorker, true))
                        {
                            form.ShowDialog();
                        }
                    }
                }
                else if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<MailItem>)))
                {
                    // A mail drop pairs the sender's address with the contact under the cursor. It
                    // needs a target row and exactly one mail; otherwise nothing happens.
                    ContactItem target = DataGrid.GetItem(PointToClient(new Point(e.X, e.Y))) as ContactItem;
                    ReadOnlyCollection<MailItem> mails = (ReadOnlyCollection<MailItem>)e.Data.GetData(typeof(ReadOnlyCollection<MailItem>));

                    if (target != null && mails.Count == 1)
                    {
                        if (MessageBox.Show(String.Format(ResourcesControls.DoYouWantToPairMailAddress, mails[0].Envelope.From.Address, target.Caption), ResourcesControls.PairEmailWithContact, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            bool exists = false;
                            foreach (IContactEmail eachEmail in target.Emails)
                            {
                                // Addresses are compared with ==, so the duplicate check relies on
                                // the address type's equality, and the new e-mail entry is added
                                // only when nothing matches.
                                if (eachEmail.Email.Address == mails[0].Envelope.From.Address)
                                {
                                    exists = true;
                                    break;
                                }
                            }

                            if (!exists) target.Emails.Add(new MailClient.Contact.ContactEmail((MailClient.Mail.MailAddress)mails[0].Envelope.From.Address, "Email", String.Empty, false));
                        }
                    }
                }
            }
            catch (OperationException exception)
            {
                // The product name is used as the caption of the error box.
                MessageBox.Show(exception.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Chooses the drag effect. Contact or mail collections copy when Ctrl (KeyState bit 8) is
        /// held and move otherwise, file drops always copy, and anything else is refused. For mail
        /// drops the effect does not change what ControlContacts_DragDrop does, since it only pairs
        /// the sender address.
        /// </summary>
        protected void ControlContacts_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ReadOnlyCollection<ContactItem>)) || e.Data.GetDataPresent(typeof(ReadOnlyCollection<MailItem>)))
            {
                e.Effect = (e.KeyState & 8) > 0 ? DragDropEffects.Copy : DragDropEffects.Move;
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// With a ContactDoubleClicked handler attached, the control raises the event instead of
        /// opening forms: once for CurrentItem when the focused row is selected, otherwise once for
        /// each selected row. Without a handler, it opens the current row itself, choosing the
        /// contact form or the distribution list form by Type. Other types, such as Organization,
        /// open nothing.
        /// </summary>
        private void Open()
        {
            if (ContactDoubleClicked != null)
            {
                if (DataGrid.IsFocusedItemSelected)
                    ContactDoubleClicked(this, new ContactDoubleClickedEventArgs(CurrentItem));
                else
                {
                    foreach (ContactItem item in SelectedItems)
                        ContactDoubleClicked(this, new ContactDoubleClickedEventArgs(item));
                }
            }
            else
            {
                ContactItem item = CurrentItem;

                if (item != null)
                {
                    if (item.Type == ContactType.Contact)
                    {
                        formContact.ShowContactForm(item);
                    }
                    else if (item.Type == ContactType.DistributionList)
                    {
                        FormDistributionList.ShowDistributionListForm(item);
                    }
                }
            }
        }

        private void menuItem_Context_Open_Click(object sender, EventArgs e)
        {
            Open();
        }

        /// <summary>
        /// Saves a single contact when the focused row is outside the selection or exactly one row
        /// is selected. When several rows are selected and the focused row is among them, all are
        /// saved together; for example, three selected rows including the focused one take the
        /// SaveAs&lt;ContactItem&gt; branch.
        /// </summary>
        private void menuItem_Context_SaveAs_Click(object sender, EventArgs e)
        {
            if (!IsFocusedItemSelected || SelectedItemsCount == 1)
            {
                IContact contact = CurrentItem;
                if (contact != null)
                {
                    CommonOperations.SaveAs(contact);
                }
            }
            else if (SelectedItemsCount > 1)
            {
                CommonOperations.SaveAs<ContactItem>(SelectedItems);
            }
        }

        /// <summary>
        /// Inside the main window, the new contact is created through formMain; otherwise a contact
        /// form is opened for this control's Folder.
        /// </summary>
        private void menuItem_NoData_NewContact_Click(object sender, EventArgs e)
        {
            if (ParentForm is formMain)
            {
                formMain main = (formMain)ParentForm;
                main.ShowNewContact();
            }
            else
            {
                formContact.ShowContactForm(Folder);
            }
        }

        /// <summary>
        /// The new distribution list form is opened for this control's current Folder.
        /// </summary>
        private void menuItem_NoData_NewDistributionList_Click(object sender, EventArgs e)
        {
            FormDistributionList.ShowDistributionListForm(Folder);
        }

        private void menuItem_Context_MoveToFolder_Click(object sender, EventArgs e)
        {
            // Passing null makes MoveOrCopyToFolder ask the user for a target folder.
            MoveToFolder(null);
        }

        private void menuItem_Context_CopyToFolder_Click(object sender, EventArgs e)
        {
            CopyToFolder(null);
        }

        private void menuItem_Context_Delete_Click(object sender, EventArgs e)
        {
            Delete();
        }

        /// <summary>
        /// Performs item delete.
        /// </summary>
        public void Delete()
        {
            List<ContactItem> contacts;
            // Targets all selected rows when the focused row is among them, otherwise just the
            // current row.
            if (IsFocusedItemSelected)
            {
                contacts = new List<ContactItem>(SelectedItems);
            }
            else
            {
                contacts = new List<ContactItem>();
                if (CurrentItem != null) contacts.Add(CurrentItem);
            }

            if (contacts.Count > 0)
            {
                string singleItemText = null;
                // The confirmation names the contact only when one item is deleted; for several it
                // gets null.
                if (contacts.Count == 1) singleItemText = contacts[0].Name.DisplayName;

                // A declined confirmation returns before any removal or cursor change.
                if (!UIUtils.AllowDelete(UIUtils.ItemTypes.Contact, singleItemText)) return;

                // The wait cursor covers the storage removal and is reset to the arrow afterwards,
                // also when there was nothing to delete.
                Cursor.Current = Cursors.WaitCursor;
                Folder.ContactItems.RemoveRange(contacts);
            }
            Cursor.Current = Cursors.Arrow;
        }

        /// <summary>
        /// Performs item print.
        /// </summary>
        public void Print()
        {
            List<ContactItem> contacts;
            // Uses the same row choice as Delete; the modal preview opens only when at least one
            // contact was gathered.
            if (IsFocusedItemSelected)
            {
                contacts = new List<ContactItem>(SelectedItems);
            }
            else
            {
                contacts = new List<ContactItem>();
                if (CurrentItem != null) contacts.Add(CurrentItem);
            }

            if (contacts.Count > 0)
            {
                new FormContactPrintPreview()
                {
                    Contacts = contacts
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Performs item move to folder.
        /// </summary>
        public void MoveToFolder()
        {
            // Both overloads without a folder pass null, so the user picks the target in a dialog.
            MoveOrCopyToFolder(null, true);
        }

        /// <summary>
        /// Performs item copy to folder.
        /// </summary>
        public void CopyToFolder()
        {
            MoveOrCopyToFolder(null, false);
        }

        /// <summary>
        /// Performs item move to specified folder.
        /// </summary>
        /// <param name="targetFolder"></param>
        public void MoveToFolder(Folder targetFolder)
        {
            MoveOrCopyToFolder(targetFolder, true);
        }

        /// <summary>
        /// Performs item copy to specified folder.
        /// </summary>
        /// <param name="targetFolder"></param>
        public void CopyToFolder(Folder targetFolder)
        {
            MoveOrCopyToFolder(targetFolder, false);
        }

        /// <summary>
        /// Shared by move and copy. The source folder is read before any dialog opens, and items
        /// follow the same rule as Delete. When there are no items, no dialog is shown.
        /// </summary>
        private void MoveOrCopyToFolder(Folder targetFolder, bool move)
        {
            Folder sourceFolder = Folder;

            List<ContactItem> items;
            if (IsFocusedItemSelected)
            {
                items = new List<ContactItem>(SelectedItems);
            }
            else
            {
                items = new List<ContactItem>();
                if (CurrentItem != null) items.Add(CurrentItem);
            }

            if (items.Count == 0) return;

            if (targetFolder == null)
            {
                // Folder picker limited to contact folders and owned by the top-level window.
                // Cancelling or choosing nothing leaves targetFolder null, which ends the method.
                using (formSelectFolder form = new formSelectFolder(null, FolderType.Contact, false, false))
                {
                    if (form.ShowDialog(TopLevelControl) == DialogResult.OK && form.SelectedFolder != null)
                    {
                        targetFolder = form.SelectedFolder;
                    }
                }
            }

            if (targetFolder != null)
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // Storage errors arrive as OperationException and are shown instead of thrown.
                    // The cursor reset after the catch runs both on success and after such an
                    // error.
                    if (move)
                    {
                        sourceFolder.ContactItems.MoveRange(items, targetFolder);
                    }
                    else
                    {
                        sourceFolder.ContactItems.CopyRange(items, targetFolder);
                    }
                }
                catch (OperationException exception)
                {
                    MessageBox.Show(exception.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Cursor.Current = Cursors.Arrow;
            }
        }
        
        /// <summary>
        /// Copies selected items to clipboard
        /// </summary>
        public void CopyToClipboard()
        {
            // Copies every selected row; the false argument here and true in CutToClipboard choose
            // between copy and cut.
            CommonOperations.CopyToClipboard(SelectedItems, false);
        }

        /// <summary>
        /// Paste items from clipboard
        /// </summary>
        public void PasteFromClipboard()
        {
            // Pastes into the folder that GetNonsearchFolder returns for this control's Folder,
            // which can be a search folder.
            Folder targetFolder = Folder.GetNonsearchFolder(Folder);
            CommonOperations.PasteFromClipboard(targetFolder);
        }

        /// <summary>
        /// Copy item to clipboard and remove it
        /// </summary>
        public void CutToClipboard()
        {
            // Cut is skipped when nothing is selected, whereas CopyToClipboard makes no such
            // check.
            if (SelectedItemsCount > 0)
            {
                CommonOperations.CopyToClipboard(SelectedItems, true);
            }
        }

        private void menuItem_Context_Print_Click(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// The vCard view, communication history and attachment history handlers all act on
        /// CurrentItem only and open modeless windows.
        /// </summary>
        private void menuItem_Context_ShowAsVCard_Click(object sender, EventArgs e)
        {
            if (CurrentItem != null)
            {
                formSource formsource = formSource.CreateVCardView(CurrentItem);
                formsource.Show();
            }
        }

        private void menuItem_Context_CommunicationHistory_Click(object sender, EventArgs e)
        {
            if (CurrentItem != null)
            {
                formCommunicationHistory formCommHistory
                    = new formCommunicationHistory(CurrentItem);
                formCommHistory.Show();
            }
        }

        private void menuItem_Context_AttachmentHistory_Click(object sender, EventArgs e)
        {
            if (CurrentItem != null)
            {
                formAttachmentHistory formAttachHistory
                        = new formAttachmentHistory(CurrentItem);
                formAttachHistory.Show();
            }
        }

        /// <summary>
        /// Refreshes the Categorize submenu's state each time the row menu opens, before it is
        /// shown.
        /// </summary>
        private void menuStripContext_Opening(object sender, CancelEventArgs e)
        {
            menuItem_Context_Categorize.RefreshState();
        }

        /// <summary>
        /// Entering the control while a contact is focused raises SelectedContactChanged, so
        /// listeners pick up this grid's contact when focus moves here.
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            base.OnGotFocus(e);
            if (this.FocusedContact != null)
            {
                if (SelectedContactChanged != null)
                    SelectedContactChanged(this, EventArgs.Empty);
            }
        }
    }
}
