using System;

namespace MailClient.Filters.UserRules
{
    /// <summary>
    /// A composed rule uses a condition or action that the rules of a server cannot express. The
    /// message is the rule's composer XML.
    /// </summary>
    [Serializable]
    public class UnsupportedConversionException : Exception
    {
        public UnsupportedConversionException(string composeRuleXml)
            : base(composeRuleXml) { }

        protected UnsupportedConversionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
