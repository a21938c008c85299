/*
 * Marks already visited links in web pages by injecting JavaScript. Setup copies the C# set of
 * visited URLs into a lookup table in the page. It also installs a debounced DOM observer that
 * adds a CSS class to each anchor whose href is in that table. AddLink records a URL and pushes it
 * into the main frame of every open browser, and UpdateVisitedStyle sets that class's style rules.
 * The script that AddLink sends calls the table and functions that Setup defines, so Setup must
 * already have run in that page.
 */
using System;
using System.Collections.Generic;
using Foundation;
using MacApi;
using MailClient;

namespace Xilium.CefGlue
{
    internal class CefVisitedLinks
    {
        const string prefix = "__cef_";
        const string styleId = prefix + "visited";

        /// <summary>
        /// Grows for the life of the instance; Setup copies the whole set, so a page set up later
        /// still receives earlier links.
        /// </summary>
        HashSet<string> visited = new HashSet<string>();
        public string visitedClass = styleId;

        public CefVisitedLinks()
        {
        }

        /// <summary>
        /// Backslashes are doubled first so the backslashes added by the later replacements are not
        /// doubled again; e.g. a'b becomes a\'b, and null stays null.
        /// </summary>
        static string EscapeJs(string text)
        {
            return text?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        virtual public void Setup(CefBrowser browser, CefFrame frame, int delayInSeconds = 1, bool callNow = true)
        {
            var links = new System.Text.StringBuilder();
            foreach (var url in visited) {
                // Each entry ends with a comma, which a JavaScript object literal accepts after
                // its last member.
                links.Append($"'{EscapeJs(url)}': true,");
            }
            // Every DOM mutation clears the pending timer, so updateLinks runs once,
            // delayInSeconds after the last change; with the default of 1 that is 1000 ms of
            // quiet.
            string js = $@"
				{prefix}visitedLinks = {{ {links} }};

				function {prefix}documentChangedWithDelay(callback, delayInSeconds) {{
					var timeout;

					var target = document.querySelector('body');
					var observer = new MutationObserver(function(mutations) {{
						clearTimeout(timeout);
						timeout = setTimeout(function() {{
							callback();
						}}, delayInSeconds * 1000);
					}});

					var config = {{ childList: true, subtree: true }};
					observer.observe(target, config);
				}}

				function {prefix}updateLinks() {{
					{prefix}updateDocLinks(document);
					for (var i = 0; i < window.frames.length; i++) {{
						if (window.frames[i].document)
							{prefix}updateDocLinks(window.frames[i].document);
					}}
				}}

				function {prefix}updateDocLinks(doc) {{
					// Not querySelectorAll: WebKit caches its result in the document, the list holds the links and
					// the links hold the document, so the document is never released.
					var links = doc.getElementsByTagName('a');
					for (var i = 0; i < links.length; i++) {{
						var link = links[i];
						if (!link.classList.contains('{visitedClass}')) {{
							if ({prefix}visitedLinks[link.href]) {{
								link.classList.add('{visitedClass}');
							}}
						}}
					}}
				}}

				setTimeout(function() {{
					{prefix}documentChangedWithDelay({prefix}updateLinks, {delayInSeconds});
					if ({(callNow ? 1 : 0)})
						{prefix}updateLinks();
				}}, 0);
			";
            frame.ExecuteJavaScript(js, frame.Url, 0);
        }

        virtual public void AddLink(string url)
        {
            if (!visited.Contains(url))
                visited.Add(url);

            foreach (var browser in CefBrowserHost.browsers)
                AddLink(browser.GetMainFrame(), url);
        }

        virtual protected void AddLink(CefFrame frame, string url)
        {
            visited.Add(url);
            string js = $@"
				var url = '{EscapeJs(url)}';
				if (url.endsWith('/'))
					{prefix}visitedLinks[url.slice(0,-1)] = 1;
				{prefix}visitedLinks[url] = 1;
				{prefix}updateLinks();
				";
            frame.ExecuteJavaScript(js, frame.Url, 0);
        }

        virtual public void UpdateVisitedStyle(CefFrame frame, string content)
        {
            // Only rewrites a style element whose data-id equals the class name; if the page has
            // none, nothing changes.
            string js = $@"
				var style = document.querySelector('style[data-id=""{styleId}""]');
				if (style) {{
				 	style.innerHTML = '.{visitedClass} {{ {EscapeJs(content)} }}';
				}}
			";
            frame.ExecuteJavaScript(js, frame.Url, 0);
        }

        public static readonly CefVisitedLinks Instance = new CefVisitedLinks();
    }

}
