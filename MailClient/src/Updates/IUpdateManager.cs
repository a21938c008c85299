/*
 * Declares the update service that the rest of the program reaches through UpdateManager.Instance.
 * That property returns one NullUpdateManager, created once in a static readonly field, so every
 * caller shares the same object.
 */
using System;
using System.Collections.Generic;

namespace MailClient.Updates;

/// <summary>
/// Checks for, downloads and installs new versions of the program.
/// </summary>
public interface IUpdateManager
{
    event Action RemoteSettingsUpdated;

    event EventHandler<UpdateCheckFinishedEventArgs> UpdateCheckFinished;

    bool UpdateCheckPending { get; }

    bool UpdateServerReached { get; }

    string UpdateServerError { get; }

    string LicensingData { get; }

    string ClientTag { get; }

    void CheckAsync(bool userInvoked, bool silent, UpdateReason reason);

    void UpdateByService();

    string GetUpdateURL();

    void CleanupUpdateFiles(IEnumerable<UpdateFileItem> files);

    /// <summary>
    /// A caller that leaves out exit passes true.
    /// </summary>
    void RunSetup(IEnumerable<UpdateFileItem> files, bool fullUI, bool exit = true);

    string GetBasicUpdateRequestParams(bool skipFieldsFromDb = false);
}
