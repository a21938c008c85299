// Stand-in for the client of the old Facebook REST service, which no longer exists. There is no
// service to ask: the friends it gives are the ones put in Friends (none unless filled).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Facebook.Entity;

namespace Facebook.API
{
    public class FacebookAPI
    {
        /// <summary>
        /// The signed-in user's friends the service holds.
        /// </summary>
        public static readonly List<User> Friends = new List<User>();

        /// <summary>
        /// The profiles of the signed-in user's friends.
        /// </summary>
        public Collection<User> GetFriends()
        {
            lock (Friends)
                return new Collection<User>(new List<User>(Friends));
        }

        /// <summary>
        /// The ids of the signed-in user's friends: none, since there is no service.
        /// </summary>
        public Collection<string> GetFriendIds()
        {
            return new Collection<string>();
        }
    }
}
