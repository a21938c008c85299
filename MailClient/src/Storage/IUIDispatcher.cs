/*
 * Dispatch hands a delegate and its arguments to the UI side; CheckAccess reports whether the
 * caller may act directly.
 */
namespace MailClient.Storage
{
    using System;

    public interface IUIDispatcher
    {
        void Dispatch(Delegate methodDelegate, params object[] parameters);
        bool CheckAccess();
    }
}
