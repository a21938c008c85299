// Stand-in for the store API: the program here runs from a plain folder, never as a store
// package, so it reports not packaged (and so nothing bought through the store).
namespace MailClient.Licensing.MicrosoftStore
{
    public static class MicrosoftStoreAPI
    {
        public static bool IsPackagedApp()
        {
            return false;
        }
    }
}
