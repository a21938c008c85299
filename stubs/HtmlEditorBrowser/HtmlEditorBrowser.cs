// Stand-in for the Chromium (CEF) based HTML view of the HTML editor, which is not available
// here. It draws nothing: it keeps the page it is given (the body set with SetInnerHtml and the
// style sheets added by title) and gives it back, and a link is followed with Navigate, which
// asks BeforeBrowse as a click in the page would.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Xilium.CefGlue.WindowsForms;

namespace Microsoft.ConsultingServices.HtmlEditor
{
	public class HtmlEditorBrowser : Control
	{
		private readonly BrowserView browser;
		private readonly Dictionary<string, string> styles = new Dictionary<string, string>();
		private string innerHtml = String.Empty;

		public HtmlEditorBrowser()
		{
			this.browser = new BrowserView();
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

		public void SetInnerHtml(StringBuilder html)
		{
			this.innerHtml = html.ToString();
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
