/*
 * Names the enablement states of a key pair. EnumMember ties each one to the exact text used in
 * JSON.
 */
using System.Runtime.Serialization;
namespace Google.Apis.Kiota.Gmail.Models
{
    /// <summary>The current state of the key pair.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public enum CseKeyPair_enablementState
    #pragma warning restore CS1591
    {
        /// <summary>
        /// Holds 0, so an unset value of this type reads as StateUnspecified.
        /// </summary>
        [EnumMember(Value = "stateUnspecified")]
        #pragma warning disable CS1591
        StateUnspecified,
        #pragma warning restore CS1591
        [EnumMember(Value = "enabled")]
        #pragma warning disable CS1591
        Enabled,
        #pragma warning restore CS1591
        /// <summary>
        /// Renaming a member keeps its EnumMember text, so the JSON form stays the same.
        /// </summary>
        [EnumMember(Value = "disabled")]
        #pragma warning disable CS1591
        Disabled,
        #pragma warning restore CS1591
    }
}
