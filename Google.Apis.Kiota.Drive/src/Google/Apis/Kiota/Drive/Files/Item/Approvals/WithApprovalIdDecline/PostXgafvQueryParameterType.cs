/*
 * Values of the %24%2Exgafv query parameter for the decline POST, replacing the obsolete string
 * Xgafv property.
 */
using System.Runtime.Serialization;
namespace Google.Apis.Kiota.Drive.Files.Item.Approvals.WithApprovalIdDecline {
    /// <summary>V1 error format.</summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    #pragma warning disable CS1591
    public enum PostXgafvQueryParameterType
    #pragma warning restore CS1591
    {
        /// <summary>
        /// The member names spell out the digits, but the query carries the EnumMember strings 1
        /// and 2.
        /// </summary>
        [EnumMember(Value = "1")]
        #pragma warning disable CS1591
        One,
        #pragma warning restore CS1591
        [EnumMember(Value = "2")]
        #pragma warning disable CS1591
        Two,
        #pragma warning restore CS1591
    }
}
