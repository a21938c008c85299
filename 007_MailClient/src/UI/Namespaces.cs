// Namespaces that files of the interface import but that hold nothing here.
namespace MailClient.UI.Actions { }
