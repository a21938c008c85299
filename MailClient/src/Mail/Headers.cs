// Files of other areas name this namespace in a using directive only; it holds no types.
namespace MailClient.Mail.Headers
{
}
