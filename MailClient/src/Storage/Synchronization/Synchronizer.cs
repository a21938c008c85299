/*
 * Exposes SynchronizeQuery, which takes a QueryDefinition and returns without doing anything with
 * it.
 */
using MailClient.Storage.Query;

namespace MailClient.Storage.Synchronization
{
    public class Synchronizer
    {
        #region ==[ Construction ]===========================================

        #endregion

        #region ==[ Public Methods ]=========================================

        public void SynchronizeQuery(QueryDefinition query)
        {
        }
        #endregion

        #region ==[ Events ]=================================================

        #endregion
    }
}
