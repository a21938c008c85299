namespace MailClient.XContact
{
    /// <summary>
    /// The differnet types of contacts.
    /// </summary>
    public enum ContactType
    {
        /// <summary>
        /// Represents a normal contact.
        /// </summary>
        Contact,
        /// <summary>
        /// Represents a distribution list.
        /// </summary>
        DistributionList,
        /// <summary>
        /// Represents a mailling list.
        /// </summary>
        MailingList,
    }
}
