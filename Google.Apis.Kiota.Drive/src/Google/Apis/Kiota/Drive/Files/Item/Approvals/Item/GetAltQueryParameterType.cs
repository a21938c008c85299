/*
 * Holds the alt values for WithApprovalItemRequestBuilder, whose AltAsGetAltQueryParameterType
 * property sends the matching EnumMember text as the alt query parameter.
 */
using System.Runtime.Serialization;
namespace Google.Apis.Kiota.Drive.Files.Item.Approvals.Item {
    /// <summary>Data format for the response.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public enum GetAltQueryParameterType
    #pragma warning restore CS1591
    {
        /// <summary>
        /// Json has value 0 here, so a default of this type means Json.
        /// </summary>
        [EnumMember(Value = "json")]
        #pragma warning disable CS1591
        Json,
        #pragma warning restore CS1591
        [EnumMember(Value = "media")]
        #pragma warning disable CS1591
        Media,
        #pragma warning restore CS1591
        [EnumMember(Value = "proto")]
        #pragma warning disable CS1591
        Proto,
        #pragma warning restore CS1591
    }
}
