// Stand-in for the client of the old Facebook REST service, which no longer exists. There is no
// service to ask, so the friend list is empty; the importer is handed the users to import.
using System.Collections.ObjectModel;

namespace Facebook.API
{
    public class FacebookAPI
    {
        /// <summary>
        /// The ids of the signed-in user's friends: none, since there is no service.
        /// </summary>
        public Collection<string> GetFriendIds()
        {
            return new Collection<string>();
        }
    }
}
