/*
 * Action a wizard takes for a contact: none selected yet, create as new, ignore, or pair with
 * another.
 */
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Event;

namespace MailClient
{
    public enum WizardContactAction : int
    {
        NotSelected = 0,
        CreateAsNew = 1,
        Ignore = 2,
        PairWith = 3,
    }
}
