using System;
using HtmlInterop;
using MailClient.Mail;

namespace MailClient.UI.Mail
{
    /// <summary>
    /// Prints the page of a browser control that shows a message, with the subject as the page
    /// header and the page number as the footer.
    /// </summary>
    public static class MailPrinter
    {
        public static void Print(object browser, IMailEnvelope envelope, bool showUi)
        {
            execute(browser, envelope, OLECMDID.OLECMDID_PRINT, showUi ? OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER : OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER);
        }

        public static void PrintPreview(object browser, IMailEnvelope envelope)
        {
            execute(browser, envelope, OLECMDID.OLECMDID_PRINTPREVIEW, OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER);
        }

        private static void execute(object browser, IMailEnvelope envelope, OLECMDID command, OLECMDEXECOPT option)
        {
            // The print commands take the header and the footer as the first two entries of an
            // array; &p and &P stand for the page number and the page count.
            object headerAndFooter = new object[] { envelope.Subject ?? String.Empty, "&p / &P" };
            ((IWebBrowser2)browser).ExecWB(command, option, ref headerAndFooter, IntPtr.Zero);
        }
    }
}
