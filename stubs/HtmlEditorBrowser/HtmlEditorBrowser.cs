// Stand-in for the Chromium (CEF) based HTML view of the HTML editor, which is not available
// here. It keeps the page it is given (the body set with SetInnerHtml and the style sheets added
// by title) and gives it back, and shows the body's text, a <br> as a line break and each <a href>
// as a link (no other HTML is drawn). A click on a link, like Navigate, asks BeforeBrowse.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xilium.CefGlue.WindowsForms;

namespace Microsoft.ConsultingServices.HtmlEditor
{
	public class HtmlEditorBrowser : Control
	{
		private readonly BrowserView browser;
		private readonly Dictionary<string, string> styles = new Dictionary<string, string>();
		private readonly LinkLabel page = new LinkLabel { Dock = DockStyle.Fill, BackColor = SystemColors.Window };
		private string innerHtml = String.Empty;

		/// <summary>
		/// A link (its address and text), a line break, or any other tag.
		/// </summary>
		private static readonly Regex markup = new Regex("<a\\s+href=\"([^\"]*)\"[^>]*>(.*?)</a>|<(br)\\s*/?>|<[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		public HtmlEditorBrowser()
		{
			this.browser = new BrowserView();
			this.page.LinkClicked += (sender, e) => this.Navigate((string)e.Link.LinkData);
			this.Controls.Add(this.page);
		}

		/// <summary>
		/// Asked before a page or link is opened; setting Cancel keeps the page.
		/// </summary>
		public event EventHandler<BeforeBrowseEventArgs> BeforeBrowse;

		/// <summary>
		/// Raised once a page has loaded. The page here is there from the start, so this is not
		/// raised.
		/// </summary>
		public event EventHandler<LoadEndEventArgs> LoadEnd
		{
			add { }
			remove { }
		}

		/// <summary>
		/// The page, there from the start.
		/// </summary>
		[Browsable(false)]
		public BrowserView Browser
		{
			get { return this.browser; }
		}

		/// <summary>
		/// The control that shows the page: this one.
		/// </summary>
		[Browsable(false)]
		public HtmlEditorBrowser WebBrowser
		{
			get { return this; }
		}

		public new Color DefaultBackColor { get; set; }

		public bool ReadOnly { get; set; }

		public bool ShowLinkToolTip { get; set; }

		/// <summary>
		/// The body of the page.
		/// </summary>
		[Browsable(false)]
		public string InnerHtml
		{
			get { return this.innerHtml; }
		}

		/// <summary>
		/// The whole page: the style sheets, then the body.
		/// </summary>
		[Browsable(false)]
		public string DocumentHtml
		{
			get
			{
				StringBuilder html = new StringBuilder("<html><head>");
				foreach (KeyValuePair<string, string> style in this.styles)
					html.Append("<style title=\"").Append(style.Key).Append("\">").Append(style.Value).Append("</style>");
				return html.Append("</head><body>").Append(this.innerHtml).Append("</body></html>").ToString();
			}
		}

		/// <summary>
		/// Keeps the body and shows its text with its links.
		/// </summary>
		public void SetInnerHtml(StringBuilder html)
		{
			this.innerHtml = html.ToString();
			StringBuilder text = new StringBuilder();
			List<LinkLabel.Link> links = new List<LinkLabel.Link>();
			int end = 0;
			foreach (Match match in markup.Matches(this.innerHtml))
			{
				string plain = WebUtility.HtmlDecode(this.innerHtml.Substring(end, match.Index - end));
				// As in a page, a line starts with no white space.
				text.Append(text.Length == 0 || text[text.Length - 1] == '\n' ? plain.TrimStart() : plain);
				if (match.Groups[1].Success)
				{
					string linkText = WebUtility.HtmlDecode(Regex.Replace(match.Groups[2].Value, "<[^>]*>", String.Empty));
					links.Add(new LinkLabel.Link(text.Length, linkText.Length, WebUtility.HtmlDecode(match.Groups[1].Value)));
					text.Append(linkText);
				}
				else if (match.Groups[3].Success)
					text.Append('\n');
				end = match.Index + match.Length;
			}
			this.page.Text = text.Append(WebUtility.HtmlDecode(this.innerHtml.Substring(end))).ToString();
			this.page.Links.Clear();
			foreach (LinkLabel.Link link in links)
				this.page.Links.Add(link);
		}

		public void AppendStyle(string css, string title, BrowserFrame frame)
		{
			this.styles[title] = css;
		}

		public void RemoveStyleWithTitle(string title)
		{
			this.styles.Remove(title);
		}

		/// <summary>
		/// Opens the address as a click on a link would; false when BeforeBrowse cancelled.
		/// </summary>
		public bool Navigate(string url)
		{
			BeforeBrowseEventArgs e = new BeforeBrowseEventArgs(new BrowseRequest(url));
			this.BeforeBrowse?.Invoke(this, e);
			return !e.Cancel;
		}
	}

	/// <summary>
	/// The page of the view.
	/// </summary>
	public class BrowserView
	{
		private readonly BrowserFrame mainFrame = new BrowserFrame();

		public BrowserFrame GetMainFrame()
		{
			return this.mainFrame;
		}
	}

	public class BrowserFrame
	{
	}

	public class BrowseRequest
	{
		public BrowseRequest(string url)
		{
			this.Url = url;
		}

		public string Url { get; private set; }
	}

	public class BeforeBrowseEventArgs : CancelEventArgs
	{
		public BeforeBrowseEventArgs(BrowseRequest request)
		{
			this.Request = request;
		}

		public BrowseRequest Request { get; private set; }
	}
}

namespace Xilium.CefGlue.WindowsForms
{
	public class LoadEndEventArgs : EventArgs
	{
	}
}
