/*
 * Kind of category link, with Default as 0 and one bit each for label and category.
 */
namespace MailClient.Storage
{
    using System;

    [Serializable]
    [Flags]
    public enum CategoryRelationshipFlags
    {
        Default = 0x00000000,

        Label = 0x00000001,
        Category = 0x00000002
    }
}
