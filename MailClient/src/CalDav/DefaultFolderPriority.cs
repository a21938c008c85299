/*
 * Orders the ways a default folder gets chosen; UserSet lies far above the rest.
 */
namespace MailClient.CalDav
{
    public enum DefaultFolderPriority
    {
        NotSet = 0,
        MatchByType = 1,
        MatchByUserAndName = 2,
        MatchByName = 3,
        UserSet = 100
    }
}
