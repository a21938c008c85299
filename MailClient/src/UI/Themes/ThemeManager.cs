using System;

namespace MailClient.UI.Themes
{
    /// <summary>
    /// Represents a manager of current theme and related things.
    /// </summary>
    public class ThemeManager
    {
        #region Singleton

        /// <summary>
        /// Holds singleton instance.
        /// </summary>
        private static ThemeManager instance;

        /// <summary>
        /// Gets singleton instance.
        /// </summary>
        public static ThemeManager Instance
        {
            get
            {
                // Every access takes the lock, so only one instance is ever created, even on first
                // concurrent use.
                lock (typeof(ThemeManager))
                {
                    if(instance == null)
                    {
                        instance = new ThemeManager();
                    }
                    return instance;
                }
            }
        }

        #endregion


        /// <summary>
        /// Gets the active color theme object.
        /// </summary>
        public IColorTheme ActiveTheme
        {
            get { return this.activeColorTheme; }
        }

        /// <summary>
        /// Occurs when theme had been changed.
        /// </summary>
        public event EventHandler ThemeChanged;

        /// <summary>
        /// Raises the <see cref="ThemeChanged"/> event.
        /// </summary>
        /// <param name="e">Eveny arguments.</param>
        private void OnThemeChanged(EventArgs e)
        {
            // With no subscribers the event is null, so it is checked before invoking.
            if (this.ThemeChanged != null)
            {
                this.ThemeChanged(this, e);
            }
        }

        private IColorTheme activeColorTheme;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThemeManager"/> class.
        /// </summary>
        private ThemeManager()
        {
            // Starts with the system colour theme until another is set.
            this.activeColorTheme = new SystemColorTheme();
        }

        /// <summary>
        /// Sets the active color theme.
        /// </summary>
        /// <param name="theme">The theme object.</param>
        public void SetActiveColorTheme(IColorTheme theme)
        {
            // The theme is stored as given and is what ActiveTheme returns from then on.
            this.activeColorTheme = theme;
            this.OnThemeChanged(EventArgs.Empty);
        }
    }
}
