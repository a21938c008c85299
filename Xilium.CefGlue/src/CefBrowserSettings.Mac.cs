namespace Xilium.CefGlue
{
    using WebKit;

    /// <summary>
    /// Font values are stored properties seeded from the WebKit standard preferences. The
    /// properties in the ignored region report fixed values instead.
    /// </summary>
    public sealed class CefBrowserSettings
    {
        /// <summary>
        /// The standard preferences are copied once, at construction; later changes on either side
        /// do not propagate.
        /// </summary>
        public CefBrowserSettings()
        {
            WebPreferences preferences = WebPreferences.StandardPreferences;
            StandardFontFamily = preferences.StandardFontFamily;
            DefaultFontSize = preferences.DefaultFontSize;
            FixedFontFamily = preferences.FixedFontFamily;
            DefaultFixedFontSize = preferences.DefaultFixedFontSize;
            SerifFontFamily = preferences.SerifFontFamily;
            SansSerifFontFamily = preferences.SansSerifFontFamily;
            CursiveFontFamily = preferences.CursiveFontFamily;
            FantasyFontFamily = preferences.FantasyFontFamily;
            MinimumFontSize = preferences.MinimumFontSize;
            MinimumLogicalFontSize = preferences.MinimumLogicalFontSize;
        }

        /// <summary>
        /// Frame rate for windowless rendering.
        /// </summary>
        public int WindowlessFrameRate { get; set; }

        /// <summary>
        /// Font family names.
        /// </summary>
        public string StandardFontFamily { get; set; }

        /// <summary>
        /// Font and character set information.
        /// </summary>
        public int DefaultFontSize { get; set; }

        public string FixedFontFamily { get; set; }

        /// <summary>
        /// Default fixed font size.
        /// </summary>
        public int DefaultFixedFontSize { get; set; }

        /// <summary>
        /// Set to UTF-8 by default and not read from the preferences.
        /// </summary>
        public string DefaultEncoding { get; set; } = "UTF-8";

        public string SerifFontFamily { get; set; }

        public string SansSerifFontFamily { get; set; }

        public string CursiveFontFamily { get; set; }

        public string FantasyFontFamily { get; set; }

        /// <summary>
        /// Default minimum font size in pixels.
        /// </summary>
        public int MinimumFontSize { get; set; }

        /// <summary>
        /// Default minimum logical font size in pixels.
        /// </summary>
        public int MinimumLogicalFontSize { get; set; }

        #region ignored properties

        /// <summary>
        /// Controls the loading of fonts from remote sources. Also configurable using
        /// the "disable-remote-fonts" command-line switch.
        /// </summary>
        public CefState RemoteFonts { get { return CefState.Default; } set { } }

        /// <summary>
        /// Controls whether JavaScript can be executed.
        /// </summary>
        public CefState JavaScript { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether JavaScript can be used for opening windows.
        /// </summary>
        public CefState JavaScriptOpenWindows { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether JavaScript can be used to close windows that were not
        /// opened via JavaScript.
        /// </summary>
        public CefState JavaScriptCloseWindows { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether JavaScript can access the clipboard.
        /// </summary>
        public CefState JavaScriptAccessClipboard { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether DOM pasting is supported in the editor via
        /// execCommand("paste").
        /// </summary>
        public CefState JavaScriptDomPaste { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Like every property in this region, the getter returns a fixed state and the setter
        /// discards the value, so assignments never take effect. BackgroundColor is always opaque
        /// white and AcceptLanguageList is always empty.
        /// </summary>
        public CefState CaretBrowsing { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether the Java plugin will be loaded.
        /// </summary>
        public CefState Java { get { return CefState.Disabled; } set { } }

        /// <summary>
        /// Controls whether the plugins will be loaded. Also configurable using the
        /// "disable-plugins" command-line switch.
        /// </summary>
        public CefState Plugins { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether file URLs will have access to all URLs.
        /// </summary>
        public CefState UniversalAccessFromFileUrls { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether the user can access file: URLs via XMLHttpRequest.
        /// </summary>
        public CefState FileAccessFromFileUrls { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether web security restrictions (same-origin policy) will be
        /// enforced. Also configurable using the "disable-web-security" command-line
        /// switch.
        /// </summary>
        public CefState WebSecurity { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether image URLs will be loaded from the network. Cached images
        /// will still be loaded.
        /// </summary>
        public CefState ImageLoading { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether standalone images will be shrunk to fit the page.
        /// </summary>
        public CefState ImageShrinkStandaloneToFit { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether text areas can be resized.
        /// </summary>
        public CefState TextAreaResize { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether the tab key can advance focus to links.
        /// </summary>
        public CefState TabToLinks { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether local storage can be used.
        /// </summary>
        public CefState LocalStorage { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether databases can be used.
        /// </summary>
        public CefState Databases { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether application cache can be used.
        /// </summary>
        public CefState ApplicationCache { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Controls whether WebGL can be used.
        /// </summary>
        public CefState WebGL { get { return CefState.Enabled; } set { } }

        /// <summary>
        /// Background color used for the browser before a document is loaded and when
        /// no document color is specified.
        /// </summary>
        public CefColor BackgroundColor { get { return new CefColor(255, 255, 255, 255); } set { } }

        /// <summary>
        /// Comma delimited ordered list of language codes without any whitespace that
        /// will be used in the "Accept-Language" HTTP header.
        /// </summary>
        public string AcceptLanguageList { get { return ""; } set { } }

        #endregion
    }
}
