namespace MailClient.Storage.Application
{
}
