/*
 * Implements IUpdateManager as a no-op: event subscriptions are discarded, action methods return
 * without doing anything, and string queries return empty strings. Its status properties report no
 * pending check and a reached server, so callers see an idle updater with no error.
 */
using System;
using System.Collections.Generic;

namespace MailClient.Updates;

public partial class NullUpdateManager : IUpdateManager
{
    #region Events

    public event Action RemoteSettingsUpdated
    {
        // Handlers added here are never stored, so they are never invoked.
        add { }
        remove { }
    }

    public event EventHandler<UpdateCheckFinishedEventArgs> UpdateCheckFinished
    {
        add { }
        remove { }
    }

    #endregion

    public bool UpdateCheckPending => false;

    public bool UpdateServerReached => true;

    public string UpdateServerError => string.Empty;

    public string LicensingData => string.Empty;

    public string ClientTag => string.Empty;


    public void CheckAsync(bool userInvoked, bool silent, UpdateReason reason)
    {
    }

    public void UpdateByService()
    {
    }

    public string GetUpdateURL()
    {
        return string.Empty;
    }

    public void CleanupUpdateFiles(IEnumerable<UpdateFileItem> files)
    {
    }

    public void RunSetup(IEnumerable<UpdateFileItem> files, bool fullUI, bool exit = true)
    {
    }

    public string Dummy()
    {
        var c = UpdateFinishedEvent;
        return c.ToString() ?? string.Empty;
    }

    public string GetBasicUpdateRequestParams(bool skipFieldsFromDb = false)
    {
        return string.Empty;
    }
}
