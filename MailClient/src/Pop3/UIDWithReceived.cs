namespace MailClient.Pop3 {
    using System;

    /// <summary>
    /// Pairs a message UID with its received time.
    /// </summary>
    public struct UIDWithReceived {
        public string UID;
        public DateTime Received;
    }
}
