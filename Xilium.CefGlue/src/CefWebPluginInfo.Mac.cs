using System;

namespace Xilium.CefGlue
{
    /// <summary>
    /// Structure representing plugin information.
    /// </summary>
    public sealed class CefWebPluginInfo : IDisposable
    {
        /// <summary>
        /// Returns the plugin name.
        /// </summary>
        public string Name { get { return ""; } }

        /// <summary>
        /// Returns the plugin file path.
        /// </summary>
        public string Path { get { return ""; } }

        /// <summary>
        /// Returns the version of the plugin.
        /// </summary>
        public string Version { get { return ""; } }

        /// <summary>
        /// Returns the description of the plugin.
        /// </summary>
        public string Description { get { return ""; } }

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// The object holds no resources. Dispose only sets a flag, and repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue) {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Support
    }
}
