/*
 * Lists the states a forwarded message may be left in. Each member is tied through EnumMember to
 * its camel-case text, which is used in JSON instead of the C# name.
 */
using System.Runtime.Serialization;
namespace Google.Apis.Kiota.Gmail.Models
{
    /// <summary>The state that a message should be left in after it has been forwarded.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public enum AutoForwarding_disposition
    #pragma warning restore CS1591
    {
        /// <summary>
        /// First member, so it holds 0 and is what default(AutoForwarding_disposition) gives.
        /// </summary>
        [EnumMember(Value = "dispositionUnspecified")]
        #pragma warning disable CS1591
        DispositionUnspecified,
        #pragma warning restore CS1591
        [EnumMember(Value = "leaveInInbox")]
        #pragma warning disable CS1591
        LeaveInInbox,
        #pragma warning restore CS1591
        [EnumMember(Value = "archive")]
        #pragma warning disable CS1591
        Archive,
        #pragma warning restore CS1591
        [EnumMember(Value = "trash")]
        #pragma warning disable CS1591
        Trash,
        #pragma warning restore CS1591
        /// <summary>
        /// Declaration order fixes the numbers 0 to 4, so inserting a member shifts later values.
        /// </summary>
        [EnumMember(Value = "markRead")]
        #pragma warning disable CS1591
        MarkRead,
        #pragma warning restore CS1591
    }
}
