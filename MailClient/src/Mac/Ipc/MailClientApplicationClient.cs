using System;
using System.Threading.Tasks;
using Foundation;

namespace MailClient.Interop.MailClientApplication
{
    public class MailClientApplicationClient
    {
        /// <summary>
        /// Every call gets a new client for the instance that has the profile at the database
        /// location open; whether it runs shows on the first call that waits for an answer (Ping).
        /// </summary>
        public static IMailClientApplication ConnectToPreviousInstance(string dbLocation)
        {
            return new DistributedNotificationClient(dbLocation);
        }
    }

    /// <summary>
    /// Reaches the main application through distributed notifications addressed to its bundle
    /// identifier, which <see cref="MailClient.Mac.Ipc.NotificationReceiver"/> turns into calls; the
    /// answers come back as notifications addressed to a key of this client.
    /// </summary>
    public class DistributedNotificationClient : IMailClientApplication
    {
        private const string receiptName = "Receipt";
        private static readonly TimeSpan answerTimeout = TimeSpan.FromSeconds(10);

        private readonly string dbLocation;
        private readonly string receiver = NSBundle.MainBundle.BundleIdentifier.EnsureNotNull();
        private readonly string receiverKey = $"{NSBundle.MainBundle.BundleIdentifier}.{NSProcessInfo.ProcessInfo.ProcessIdentifier}.{Guid.NewGuid():N}";

        public DistributedNotificationClient(string dbLocation)
        {
            this.dbLocation = dbLocation;
        }

        private void Post(string name, string key = null, NSObject value = null, NSMutableDictionary userInfo = null)
        {
            userInfo ??= new NSMutableDictionary();
            if (dbLocation != null)
                userInfo["dbLocation"] = new NSString(dbLocation);
            if (key != null)
                userInfo[key] = value;
            NSDistributedNotificationCenter.DefaultCenter.PostNotificationName(name, receiver, userInfo, deliverImmediately: true);
        }

        private void Post(string name, string key, string value) => Post(name, key, (NSObject)new NSString(value ?? string.Empty));

        /// <summary>
        /// Posts the request and waits for the first answer addressed to this client that is not a
        /// receipt; throws TimeoutException when none comes.
        /// </summary>
        private async Task<NSNotification> Request(string name, NSMutableDictionary userInfo)
        {
            var answer = new TaskCompletionSource<NSNotification>(TaskCreationOptions.RunContinuationsAsynchronously);
            var center = NSDistributedNotificationCenter.DefaultCenter;
            var observer = center.AddObserver(null, n =>
            {
                if (n.Name != receiptName)
                    answer.TrySetResult(n);
            }, new NSString(receiverKey));
            try
            {
                userInfo["receiverKey"] = new NSString(receiverKey);
                Post(name, userInfo: userInfo);
                if (await System.Threading.Tasks.Task.WhenAny(answer.Task, System.Threading.Tasks.Task.Delay(answerTimeout)).ConfigureAwait(false) != answer.Task)
                    throw new TimeoutException($"The running application did not answer {name}.");
                return answer.Task.Result;
            }
            finally
            {
                center.RemoveObserver(observer);
            }
        }

        public void Activate() => Post("Activate");
        public void MapiSendMail(string filename) => Post("MapiSendMail", "filename", filename);
        public void NewMessage(string mailto) => Post("NewMessage", "mailto", mailto);
        public void NewEvent() => Post("NewEvent");
        public void NewTask() => Post("NewTask");
        public void NewContact() => Post("NewContact");
        public void NewNote() => Post("NewNote");
        public void NewChatMessage() => Post("NewChatMessage");
        public void NewFormMain(UIElement uiElement) => Post("NewFormMain", "uiElement", uiElement.ToString());
        public void OpenFile(string filename) => Post("OpenFile", "filename", filename);
        public void OpenFiles(string[] filenames) => Post("OpenFiles", "filenames", NSArray.FromStrings(filenames));
        public void OpenMessage(string filename) => Post("OpenMessage", "filename", filename);
        public void OpenUrl(string url) => Post("OpenUrl", "url", url);
        public void OpenItem(string id) => Post("OpenItem", "id", id);
        public void Subscribe(string url) => Post("Subscribe", "url", url);
        public void StartBackup() => Post("StartBackup");
        public void OpenCustomUrl(string url) => Post("OpenCustomUrl", "url", url);
        public void ProcessToastNotification(string args) => Post("ProcessToastNotification", "args", args);
        public void ApplyTheme(string themeFile) => Post("ApplyTheme", "themeFile", themeFile);

        /// <summary>
        /// The running instance answers with a notification named after its reply.
        /// </summary>
        public string Ping() => Request("Ping", new NSMutableDictionary()).GetAwaiter().GetResult().Name;

        public async Task<string> PickThemeGroup()
        {
            const string resultKey = "result";
            var responseName = "PickThemeGroupResult";
            var answer = await Request("PickThemeGroup", new NSMutableDictionary
            {
                ["responseNotificationName"] = new NSString(responseName),
                ["resultKey"] = new NSString(resultKey),
            });
            return answer.UserInfo?[resultKey]?.ToString();
        }

        public void Dispose()
        {
        }
    }
}
