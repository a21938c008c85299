/*
 * An event folder as the UI sees it, exposing a colour preset that can be read and set.
 */
using MailClient.Storage;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Event;
using MailClient.Storage.Query;
using MailClient.UI.Themes;
using MailClient.Accounts;
using MailClient.Storage.Application.Event.Occurrence.Filter;
using MailClient.Storage.Application.Task;

namespace MailClient.UI.Event
{
    public interface IUIEventFolder
    {
        ColorPreset Color { get; set; }
    }
}
