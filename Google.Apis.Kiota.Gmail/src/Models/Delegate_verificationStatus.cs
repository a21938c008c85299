/*
 * Maps each verification state of an account delegate to the string used for it when serialized,
 * given by the member's EnumMember value.
 */
using System.Runtime.Serialization;
namespace Google.Apis.Kiota.Gmail.Models
{
    /// <summary>Indicates whether this address has been verified and can act as a delegate for the account.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public enum Delegate_verificationStatus
    #pragma warning restore CS1591
    {
        /// <summary>
        /// Being first with no explicit number, this member is 0, so an enum field that is never
        /// set reads as this value.
        /// </summary>
        [EnumMember(Value = "verificationStatusUnspecified")]
        #pragma warning disable CS1591
        VerificationStatusUnspecified,
        #pragma warning restore CS1591
        [EnumMember(Value = "accepted")]
        #pragma warning disable CS1591
        Accepted,
        #pragma warning restore CS1591
        [EnumMember(Value = "pending")]
        #pragma warning disable CS1591
        Pending,
        #pragma warning restore CS1591
        [EnumMember(Value = "rejected")]
        #pragma warning disable CS1591
        Rejected,
        #pragma warning restore CS1591
        /// <summary>
        /// The EnumMember string, not the member name, is what gets written and parsed, so only a
        /// change to that string alters the wire form.
        /// </summary>
        [EnumMember(Value = "expired")]
        #pragma warning disable CS1591
        Expired,
        #pragma warning restore CS1591
    }
}
