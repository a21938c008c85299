using System;
using System.Collections.Generic;

namespace InternetProtocol
{
    /// <summary>
    /// The URL schemes the program serves itself, each with the factory of its protocol
    /// objects. A browser control that loads such a URL asks the factory for the protocol.
    /// </summary>
    public static class InternetSessionRegistry
    {
        private static readonly Dictionary<string, IProtocolFactory> factories = new Dictionary<string, IProtocolFactory>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Registers the factory for the scheme; a later registration of the same scheme
        /// replaces the earlier one.
        /// </summary>
        public static void Register(string scheme, IProtocolFactory factory)
        {
            lock (factories)
            {
                factories[scheme] = factory;
            }
        }

        /// <summary>
        /// The factory registered for the scheme, or null.
        /// </summary>
        public static IProtocolFactory GetFactory(string scheme)
        {
            lock (factories)
            {
                IProtocolFactory factory;
                return factories.TryGetValue(scheme, out factory) ? factory : null;
            }
        }
    }
}
