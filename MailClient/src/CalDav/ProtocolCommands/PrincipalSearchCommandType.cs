/*
 * Chooses between the match and property-search forms of a principal search.
 */
namespace MailClient.CalDav.ProtocolCommands
{
    internal enum PrincipalSearchCommandType
    {
        Match,
        PropertySearch
    }
}
