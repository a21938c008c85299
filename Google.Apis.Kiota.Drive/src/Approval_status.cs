/*
 * Lists the states an approval can be in, each tied by EnumMember to the exact uppercase text that
 * is serialized or matched on the wire.
 */
using System.Runtime.Serialization;
namespace Google.Apis.Kiota.Drive.Models {
    /// <summary>The current status of the approval</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public enum Approval_status
    #pragma warning restore CS1591
    {
        /// <summary>
        /// Being declared first, this member has numeric value 0, so a default or unset
        /// Approval_status reads as STATUS_UNSPECIFIED.
        /// </summary>
        [EnumMember(Value = "STATUS_UNSPECIFIED")]
        #pragma warning disable CS1591
        STATUS_UNSPECIFIED,
        #pragma warning restore CS1591
        [EnumMember(Value = "IN_PROGRESS")]
        #pragma warning disable CS1591
        IN_PROGRESS,
        #pragma warning restore CS1591
        [EnumMember(Value = "APPROVED")]
        #pragma warning disable CS1591
        APPROVED,
        #pragma warning restore CS1591
        [EnumMember(Value = "CANCELLED")]
        #pragma warning disable CS1591
        CANCELLED,
        #pragma warning restore CS1591
        /// <summary>
        /// Renaming a member keeps its wire text, but editing a Value string changes what is parsed
        /// and sent.
        /// </summary>
        [EnumMember(Value = "DECLINED")]
        #pragma warning disable CS1591
        DECLINED,
        #pragma warning restore CS1591
    }
}
