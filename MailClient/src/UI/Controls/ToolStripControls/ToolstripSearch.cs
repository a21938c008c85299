/*
 * A toolstrip combo box that shows grey italic hint ("clue") text while it is empty.
 * isClueDisplayed records whether the text shown is the hint; while it is, Text reports an empty
 * string and text-update handling is suppressed. Entering the control hides the clue and leaving
 * it shows it again, and setting Text or ClueText switches the clue on or off to match. ShowClue
 * saves the current font and colour so HideClue can restore them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace MailClient.UI.Controls.ToolStripControls
{
    public class ToolStripSearch : ToolStripComboBox
    {
        #region Data members

        private Font clueFont;

        private Font savedFont;
        private Color savedForeColor;
        private string clueText;

        private bool isClueDisplayed;
        #endregion

        public ToolStripSearch()
        {
            // Made once from the font at construction, so later font changes do not reach the clue
            // style.
            clueFont = new Font(Font, FontStyle.Italic);
        }

        #region Public Propeties

        /// <summary>
        /// Gets or sets the default Clue Text.
        /// </summary>
        public string ClueText
        {
            get
            {
                return clueText;
            }
            set
            {
                clueText = value;
                // An empty clue hides the hint. If the hint is already showing, only its text is
                // replaced; otherwise it is shown only while Selected is false.
                if (String.IsNullOrEmpty(value))
                {
                    HideClue();
                }
                else
                {
                    if (isClueDisplayed)
                    {
                        ComboBox.Text = clueText;
                    }
                    else
                    {
                        if (!Selected)
                        {
                            ShowClue();
                        }
                    }
                }
            }
        }

        public override string Text
        {
            get
            {
                // Returns an empty string while the hint is shown, so callers never read the hint
                // as search text.
                if (isClueDisplayed)
                {
                    return String.Empty;
                }
                else
                {
                    return base.Text;
                }
            }
            set
            {
                if (isClueDisplayed)
                {
                    // A non-empty value hides the hint first, so the normal font and colour are
                    // back before the real text is set.
                    if (!String.IsNullOrEmpty(value))
                    {
                        HideClue();
                    }

                    base.Text = value;
                }
                else
                {
                    base.Text = value;

                    // Clearing the text while not selected brings the hint back.
                    if (String.IsNullOrEmpty(value) && !Selected)
                    {
                        ShowClue();
                    }
                }
            }

        }

        #endregion
        #region Protected Methods
       
        /// <summary>
        /// Displays Clue within Smart search box
       /// </summary>
        private void ShowClue()
        {
            // Reads the overridden Text property, so nothing happens when real text is present or
            // when no clue is set.
            if (String.IsNullOrEmpty(Text) && !String.IsNullOrEmpty(ClueText))
            {
                isClueDisplayed = true;

                // Saved here so HideClue can put them back on the inner ComboBox.
                savedForeColor = ForeColor;
                savedFont = Font;

                ComboBox.ForeColor = SystemColors.GrayText;
                ComboBox.Font = clueFont;

                ComboBox.Text = ClueText;

            }
        }

        /// <summary>
        /// Hides Clue from Smart search box
        /// </summary>
        private void HideClue()
        {
            if (isClueDisplayed)
            {
                ComboBox.Font = savedFont;
                ComboBox.ForeColor = savedForeColor;

                ComboBox.Text = String.Empty;

                isClueDisplayed = false;
            }
        }

        protected override void OnEnter(EventArgs e)
        {
            // The hint is removed before the base handler runs, so Enter handlers see the real,
            // empty text.
            HideClue();
            base.OnEnter(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            // The base handler runs first; the hint appears only if the box is still empty
            // afterwards.
            base.OnLeave(e);
            ShowClue();
        }

        protected override void OnTextUpdate(EventArgs e)
        {
            // Do not execute normal OnTextUpdate while Clue is displayed 
            // to allow typeahead functionality without passing hint text to DoTextChanged
            if (!isClueDisplayed)
            {
                base.OnTextUpdate(e); 
            }
        }

        #endregion
    }
}
