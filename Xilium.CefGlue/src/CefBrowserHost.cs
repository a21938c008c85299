/*
 * Provides a browser host API on macOS on top of a WebKit web view reached through CefBrowser, and
 * keeps every created browser in a static list until CloseBrowser removes it. Creation posts the
 * life-span notification and the first URL load to the main thread. Printing and PDF export build
 * an NSPrintOperation from job settings and options. They then temporarily replace the document
 * view's page-border drawing so each printed page also gets a title, date and page-number line.
 * Spell checking, find, zoom and user-agent override run through the web view and short JavaScript
 * snippets.
 */
using AppKit;
using CoreGraphics;
using CoreText;
using Foundation;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Mac;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using WebKit;

namespace Xilium.CefGlue
{
    public sealed class CefBrowserHost : IDisposable
    {
        /// <summary>
        /// Every browser created by CreateBrowser is added here and stays referenced until
        /// CloseBrowser removes it; the list is shared by all hosts.
        /// </summary>
        internal static List<CefBrowser> browsers = new List<CefBrowser>();
        internal CefBrowser browser;
        /// <summary>
        /// Counter behind the ids returned by ExecuteDevToolsMethod; it only grows, one step per
        /// handled call.
        /// </summary>
        internal int devToolsMessageId;
        /// <summary>
        /// Stored and returned by the windowless frame-rate accessors; nothing in this class paces
        /// rendering with it.
        /// </summary>
        internal int frameRate = 25;
        internal bool usePrintDialogInsteadOfSheet = true;
        /// <summary>
        /// Copied from the static default when the host is constructed, so later changes to the
        /// static affect only hosts created afterwards. When true, header and footer text is drawn
        /// even where it overlaps the page's content area.
        /// </summary>
        internal bool printOverlappingHeaderAndFooterComponents = printOverlappingHeaderAndFooterComponentsDefault;
        /// <summary>
        /// When true, DrawHeaderAndFooter outlines the imageable bounds, the parent operation's
        /// bounds, the content area and each text box with coloured strokes.
        /// </summary>
        internal static bool strokeMarginsAndHeaderFooterComponents = false;
        internal static bool printOverlappingHeaderAndFooterComponentsDefault = false;
        /// <summary>
        /// Point size of the system font used for all header and footer text.
        /// </summary>
        internal int headerFontSize = 8;
        /// <summary>
        /// Distance from each paper edge in millimetres; DrawHeaderAndFooter multiplies it by
        /// 72/25.4 points per millimetre, so 5 becomes about 14.17 points.
        /// </summary>
        internal Padding outerMargin = new Padding(5);
        /// <summary>
        /// Print margins in millimetres, used only when no CefPdfPrintSettings are given;
        /// PreparePrintOperation multiplies them by 2.8346457 (72/25.4), so 10 becomes about 28.35
        /// points and 15 about 42.52.
        /// </summary>
        internal Padding contentMargin = new Padding(10, 15, 10, 15);
        /// <summary>
        /// Destinations starting with this prefix, in any letter case, are treated as file paths
        /// and turned into a save job.
        /// </summary>
        private const string filePrefix = "file:";

        /// <summary>
        /// Guards Dispose; it is the only state Dispose changes.
        /// </summary>
        private bool disposedValue;

        public CefBrowserHost()
        {
        }

        // 'client' should not be null for CefBrowser .Net wrapper to work, so we emulate it
        private class DummyClient : CefClient
        {
        }

        /// <summary>
        /// Links a host to an existing browser, so unlike the public constructor it needs no later
        /// assignment of browser.
        /// </summary>
        internal CefBrowserHost(CefBrowser browser)
        {
            this.browser = browser;
        }

        /// <summary>
        /// Builds the host and browser pair synchronously and returns before any page loads. A null
        /// client is replaced with an empty DummyClient, so browser.client is never null
        /// afterwards. The browser is registered in the static list. HandleAfterCreated and the URL
        /// load are then each posted to the main thread, queued in that order.
        /// </summary>
        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefDictionaryValue extraInfo, CefRequestContext requestContext)
        {
            var host = new CefBrowserHost();
            client = client ?? new DummyClient();
            var browser = new CefBrowser(host, client, windowInfo, settings, requestContext);
            host.browser = browser;
            browsers.Add(browser);

            var lifeSpanHandler = client.LifeSpanHandler;
            if (lifeSpanHandler != null)
            {
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    lifeSpanHandler.HandleAfterCreated(browser);
                });
            }

            // Overloads without a URL pass string.Empty, which passes this null check, so a load
            // of an empty string is still queued; only an explicit null skips loading.
            if (url != null)
            {
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    browser.GetMainFrame().LoadUrl(url);
                });
            }
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url)
        {
            CreateBrowser(windowInfo, client, settings, url, null, null);
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url, CefRequestContext requestContext)
        {
            // Uri.ToString supplies the URL text; a null Uri throws here before anything is
            // created.
            CreateBrowser(windowInfo, client, settings, url.ToString(), null, requestContext);
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url)
        {
            CreateBrowser(windowInfo, client, settings, url, null);
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, CefRequestContext requestContext)
        {
            CreateBrowser(windowInfo, client, settings, string.Empty, null, requestContext);
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings)
        {
            CreateBrowser(windowInfo, client, settings, string.Empty, null, null);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url, CefRequestContext requestContext)
        {
            return null;
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url)
        {
            return CreateBrowserSync(windowInfo, client, settings, url, null);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url, CefRequestContext requestContext)
        {
            return CreateBrowserSync(windowInfo, client, settings, url.ToString(), requestContext);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, Uri url)
        {
            return CreateBrowserSync(windowInfo, client, settings, url, null);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, CefRequestContext requestContext)
        {
            return CreateBrowserSync(windowInfo, client, settings, string.Empty, requestContext);
        }

        public static CefBrowser CreateBrowserSync(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings)
        {
            return CreateBrowserSync(windowInfo, client, settings, string.Empty);
        }

        public CefBrowser GetBrowser()
        {
            return browser;
        }

        /// <summary>
        /// Calls HandleBeforeClose and then HandleDoClose, detaches the web view from its superview
        /// and drops the browser from the static list. Clearing browser makes a second call return
        /// early. Members that read browser without a null check need it set, so they must be used
        /// before closing.
        /// </summary>
        public void CloseBrowser(bool forceClose = false)
        {
            if (browser == null)
            {
                return;
            }
            var lifeSpanHandler = browser.client.LifeSpanHandler;
            if (lifeSpanHandler != null)
            {
                lifeSpanHandler.HandleBeforeClose(browser);
                lifeSpanHandler.HandleDoClose(browser);
            }
            browser.webView?.RemoveFromSuperview();
            browsers.Remove(browser);
            browser = null;
        }

        public void SetFocus(bool focus)
        {
        }

        public void SetWindowVisibility(bool visible)
        {
        }

        public nint GetWindowHandle()
        {
            return IntPtr.Zero;
        }

        public nint GetOpenerWindowHandle()
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns the client given at creation, which is a DummyClient when null was passed.
        /// </summary>
        public CefClient GetClient()
        {
            return browser.client;
        }

        public CefRequestContext GetRequestContext()
        {
            return browser.requestContext;
        }

        /// <summary>
        /// Reads the inline CSS zoom of the body and converts it back to a level with log base 1.2,
        /// the inverse of SetZoomLevel, so a zoom of 1.44 gives level 2. An empty, unparseable or
        /// non-positive value, or a missing web view, returns 1.
        /// </summary>
        public double GetZoomLevel()
        {
            var script = "document.body.style.zoom";
            var result = browser.webView?.StringByEvaluatingJavaScriptFromString(script);
            if (!string.IsNullOrEmpty(result))
            {
                if (double.TryParse(result, NumberStyles.Float, CultureInfo.InvariantCulture, out var zoom))
                {
                    if (zoom > 0)
                    {
                        return Math.Log(zoom, 1.2);
                    }
                }
            }
            return 1;
        }

        /// <summary>
        /// The level is turned into a scale as 1.2 to the power of the level, so 0 gives 1, 1 gives
        /// 1.2 and -1 gives about 0.833. Invariant formatting keeps a dot as the decimal separator;
        /// a locale comma would break the JavaScript statement.
        /// </summary>
        public void SetZoomLevel(double value)
        {
            var scale = Math.Pow(1.2, value);
            var script = "document.body.style.zoom = " + scale.ToString(CultureInfo.InvariantCulture) + ";";
            browser.webView?.StringByEvaluatingJavaScriptFromString(script);
        }

        public void RunFileDialog(CefFileDialogMode mode, string title, string defaultFilePath, string[] acceptFilters, int selectedAcceptFilter, CefRunFileDialogCallback callback)
        {
        }

        public void StartDownload(string url)
        {
        }

        /// <summary>
        /// Prints with an empty job dictionary and no callback, so the panel is shown with one
        /// uncollated copy and no named destination.
        /// </summary>
        public void Print()
        {
            PrintWithSettings(CefDictionaryValue.Create(), default);
        }

        /// <summary>
        /// Reads deviceName, copies, collate and silent from jobSettings, with defaults null, 1,
        /// false and false; the print panel is shown unless silent is present and true. The
        /// document view's drawPageBorderWithSize: is replaced only while RunOperation runs, so
        /// each page border call also draws the header and footer. Any exception leaves success
        /// false, and success is passed to the callback after the operation either way.
        /// </summary>
        public void PrintWithSettings(CefDictionaryValue jobSettings, CefPrintCallback callback)
    {
            var success = false;
            Swizzle<DrawPageBorderDelegate> drawPageBorder = null;
            try
            {
                var showPreviewOnWindows = !jobSettings.HasKey("silent") || !jobSettings.GetBool("silent");
                // PDF settings and extra options come from the callback; with no callback,
                // settings is null, so margins fall back to contentMargin, and options is empty.
                CefPdfPrintSettings settings =  callback?.GetSettings();
                var options = callback?.GetOptions()??new Dictionary<string, object>();
                var op = PreparePrintOperation(jobSettings.HasKey("deviceName") ?jobSettings.GetString("deviceName"):null,
                    jobSettings.HasKey("copies") ? jobSettings.GetInt("copies") : 1, 
                    jobSettings.HasKey("collate") ? jobSettings.GetBool("collate") : false, settings, options,
                    showPreviewOnWindows);

                var view = browser.GetMainFrame().frame.FrameView.DocumentView;
                // Runs for each page. It calls the original border drawing obtained from
                // drawPageBorder.Restore inside a using block, then draws the header and footer
                // over it. The lambda captures drawPageBorder, which the using statement below
                // assigns before RunOperation can invoke it.
                DrawPageBorderDelegate drawPageBorderDelegate = (instance, selector, size) =>
                {
                    using (var unswizzle = drawPageBorder.Restore())
                    {
                        unswizzle.Delegate(instance, selector, size);
                    }
                    DrawHeaderAndFooter(view, size);
                };

                // The using scope limits the replacement to this one operation.
                using (drawPageBorder = new Swizzle<DrawPageBorderDelegate>(view, "drawPageBorderWithSize:", drawPageBorderDelegate, false))
                {
                    success = op.RunOperation();
                }
            }
            catch (Exception ex)
            {
            }
            callback?.BeginInvoke(success);
        }

        private delegate void DrawPageBorderDelegate(nint instance, nint selector, CGSize size);

        /// <summary>
        /// Writes the main frame to path as a save job, with no panel and one uncollated copy. If
        /// options contain a string PrinterName, a second operation is prepared for that printer
        /// only as a layout reference. It is stored under PrintOperation and so reaches the print
        /// info, where DrawHeaderAndFooter aligns the header and footer with that printer's
        /// imageable area. The callback receives path and success on the main thread, and success
        /// is false after any exception.
        /// </summary>
        public void PrintToPdf(string path, CefPdfPrintSettings settings, CefPdfPrintCallback callback)
        {
            var success = false;
            try
            {
                var options = callback?.GetOptions() ?? new Dictionary<string, object>();
                if (options.TryGetValue("PrinterName", out var printerName))
                {
                    if (printerName is string s)
                    {
                        options["PrintOperation"] = PreparePrintOperation(s, 1, false, settings, options, false);
                    }
                }
                // Prefixing with filePrefix makes PreparePrintOperation set the save disposition
                // and URL, so "file:" + "/tmp/a.pdf" saves to /tmp/a.pdf.
                var op = PreparePrintOperation(filePrefix + path, 1, false, settings, options, false);
                var view = browser.GetMainFrame().frame.FrameView.DocumentView;
                Swizzle<DrawPageBorderDelegate> drawPageBorder = null;
                DrawPageBorderDelegate drawPageBorderDelegate = (instance, selector, size) =>
                {
                    using (var unswizzle = drawPageBorder.Restore())
                    {
                        unswizzle.Delegate(instance, selector, size);
                    }
                    DrawHeaderAndFooter(view, size);
                };

                using (drawPageBorder = new Swizzle<DrawPageBorderDelegate>(view, "drawPageBorderWithSize:", drawPageBorderDelegate, false))
                {
                    success = op.RunOperation();
                }
            }
            catch (Exception ex)
            {
            }
            if (callback != null)
            {
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    callback.HandlePdfPrintFinished(path, success);
                });
            }
        }
        /// <summary>
        /// Turns the destination, copies, collate flag, PDF settings and options into an
        /// NSPrintInfo, then asks the main frame's view for a print operation. The Copies and
        /// Collate options override the copies and collate arguments. The PrintHeadersAndFooters
        /// and PrintBackgrounds options override the values that settings put in the print info.
        /// When showPanel is true, the panel gets paper size, orientation and selection controls
        /// plus the accessory checkboxes.
        /// </summary>
        private NSPrintOperation PreparePrintOperation(string destination, int copies, bool collate, CefPdfPrintSettings settings, Dictionary<string, object> options, bool showPanel)
        {
            var dict = new NSMutableDictionary();

            // A file: destination becomes a save job to the path after the prefix; the prefix
            // check ignores case, so FILE:/x is accepted too.
            if (destination != null)
            {
                if (destination.StartsWith(filePrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    dict["NSJobDisposition"] = (NSString)"NSPrintSaveJob";
                    dict["NSJobSavingURL"] = new NSUrl(destination.Substring(filePrefix.Length), false);
                }
            }

            #region PageRanges and Options
            // Page ranges are 1-based and comma separated, and each becomes a 0-based NSRange:
            // "2-4" gives location 1 and length 3, and "5" gives location 4 and length 1. Entries
            // whose numbers do not parse, such as "a-3" or "-3", are skipped.
            if (!string.IsNullOrEmpty(settings?.PageRanges))
            {
                var pageRanges = new NSMutableArray();
                foreach (var pageRange in settings.PageRanges.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    var index = pageRange.IndexOf('-');
                    if (index >= 0)
                    {
                        if (int.TryParse(pageRange.Substring(0, index), out var start) && int.TryParse(pageRange.Substring(index + 1), out var end))
                        {
                            pageRanges.Add(NSValue.FromRange(new NSRange(start - 1, end - start + 1)));
                        }
                    }
                    else
                    {
                        if (int.TryParse(pageRange, out var p))
                        {
                            pageRanges.Add(NSValue.FromRange(new NSRange(p - 1, 1)));
                        }
                    }


                }
                dict["PMPageRangesKey"] = pageRanges;
            }
            // Zero or negative copy counts are raised to 1, both for the argument and for the
            // Copies option.
            dict["NSCopies"] = NSNumber.FromInt32(Math.Max(1, copies));
            if (options.TryGet<int>("Copies", out var printerCopies))
            {
                dict["NSCopies"] = NSNumber.FromInt32(Math.Max(1, printerCopies));
            }
            dict["NSMustCollate"] = NSNumber.FromBoolean(collate);
            if (options.TryGet<bool>("Collate", out var printerCollate))
            { 
                dict["NSMustCollate"] = NSNumber.FromBoolean(printerCollate); 
            }

            // An operation prepared for another printer travels in the dictionary so
            // DrawHeaderAndFooter can read its imageable bounds.
            if (options.TryGet<NSPrintOperation>("PrintOperation", out var po))
            {
                dict["RENRILIOProvisionalPrintOperation"] = po;
            }

            #endregion
            var info = new NSPrintInfo(dict);

            // A destination that names a known printer switches the job to spooling on that
            // printer. A file: destination goes through this lookup too; if it finds no printer,
            // the save disposition set above stays.
            if (destination != null)
            {
                var printer = NSPrinter.PrinterWithName(destination);
                if (printer != null)
                {
                    info.JobDisposition = (NSString)"NSPrintSpoolJob";
                    info.Printer = printer;
                }
            }

            if (settings != null)
            {
                settings.LoadDefaults(NSPrintInfo.SharedPrintInfo);

                info.Orientation = settings.Landscape ? NSPrintingOrientation.Landscape : NSPrintingOrientation.Portrait;

                // Margins and paper size from settings are multiplied by 100: a MarginTop of 0.4
                // becomes 40, and a PaperWidth of 8.27 becomes 827 after rounding.
                info.TopMargin = (float)settings.MarginTop * 100;
                info.BottomMargin = (float)settings.MarginBottom * 100;
                info.LeftMargin = (float)settings.MarginLeft * 100;
                info.RightMargin = (float)settings.MarginRight * 100;

                info.PaperSize = new CGSize(Math.Round(settings.PaperWidth * 100), Math.Round(settings.PaperHeight * 100));

                info.Dictionary.SetBool("PrintHeadersAndFooters", settings.DisplayHeaderFooter);
                info.Dictionary.SetBool("PrintBackgrounds", settings.PrintBackground);
                // The background flag also goes to the web view's preferences, which are placed in
                // the print info below so the accessory panel can toggle them.
                browser.webView.Preferences.ShouldPrintBackgrounds = settings.PrintBackground;
            }
            else
            {
                // No settings: the millimetre contentMargin values are converted to points with
                // 72/25.4.
                info.LeftMargin = contentMargin.Left * 2.8346457f;
                info.TopMargin = contentMargin.Top * 2.8346457f;
                info.RightMargin = contentMargin.Right * 2.8346457f;
                info.BottomMargin = contentMargin.Bottom * 2.8346457f;
            }
            info.Dictionary["WebPreferences"] = browser.webView.Preferences;
            // On macOS 26.2 and later, the html element width is set to the printable width before
            // the operation is created.
            if (OperatingSystem.IsMacOSVersionAtLeast(26, 2, 0))
            {
                SetHtmlElementWidth(browser.webView, info);
            }

            // The option value is cast to bool, so a value of another type throws, and the
            // exception is caught by PrintWithSettings or PrintToPdf.
            if (options.TryGetValue(PrintKeys.PrintHeadersAndFooters, out var printHeadersAndFooters))
            {
                info.Dictionary.SetBool(PrintKeys.PrintHeadersAndFooters, (bool)printHeadersAndFooters);
            }
            if (options.TryGetValue(PrintKeys.PrintBackgrounds, out var printBackgrounds))
            {
                info.Dictionary.SetBool(PrintKeys.PrintBackgrounds, (bool)printBackgrounds);
            }


            var frame = browser.GetMainFrame().frame;
            var op = frame.FrameView.GetPrintOperation(info);

            op.ShowsPrintPanel = showPanel;
            if (showPanel)
            {
                var panel = op.PrintPanel;
                panel.Options |= NSPrintPanelOptions.ShowsPaperSize | NSPrintPanelOptions.ShowsOrientation | NSPrintPanelOptions.ShowsPrintSelection;
                // The accessory reads its initial checkbox states from the same options
                // dictionary.
                var pageview = new AccessoryViewController(options);
                panel.AddAccessoryController(pageview);
                // The delayed double toggle makes the preview refresh once the panel is up.
                pageview.ForceUpdatePrintedViewAfter(1000);
            }
            return op;
        }

        /// <summary>
        /// Converts the paper width and the sum of the left and right margins from points to
        /// millimetres, then sets the difference as the html element width, truncated to whole
        /// millimetres. A 595.28-point paper with 28.35-point margins on each side gives 210 - 20 =
        /// 190mm. The script is evaluated against the main frame's URL.
        /// </summary>
        private void SetHtmlElementWidth(CefWebView webView, NSPrintInfo info)
        {
            var w = (info.PaperSize.Width) / 2.8346457f;
            var h = (info.LeftMargin + info.RightMargin) / 2.8346457f;
            var fw = w - h;

            var script = $"document.getElementsByTagName('html')[0].style.width='{(int)fw}mm';";
            webView.MainFrame.JavaScriptContext.EvaluateScript(script, new NSUrl(browser.GetMainFrame().Url));
        }

        /// <summary>
        /// Called from the replaced page border drawing for every page of the current print
        /// operation. It draws nothing when the print info's PrintHeadersAndFooters is false or
        /// there is no graphics context; a missing key counts as true. It draws the frame title at
        /// the right and the short date at the left of one line, and the page counter at the right
        /// of the other line, with the graphics state saved and restored around all of it.
        /// </summary>
        private void DrawHeaderAndFooter(NSView view, CGSize size)
        {
            var op = NSPrintOperation.CurrentOperation;

            var printHeadersAndFooters = ((NSDictionary)op.PrintInfo.Dictionary).GetBool("PrintHeadersAndFooters", true);
            var context = op.Context ?? NSGraphicsContext.CurrentContext;
            var cc = context?.CGContext;
            if (printHeadersAndFooters && cc != null)
            {
                cc.SaveState();

                // Present when PrintToPdf was given a PrinterName; otherwise the current
                // operation's own imageable bounds are used.
                var parentOp = op.PrintInfo.Dictionary.TryGetValue(new NSString("RENRILIOProvisionalPrintOperation"), out var n) ? n as NSPrintOperation : null;
                // Drawing relative to the imageable area of the parent print operation so the header and footers remain the same even the page size changes
                var rect = (parentOp?.PrintInfo?.ImageablePageBounds) ?? op.PrintInfo.ImageablePageBounds;
                // Points per millimetre, about 2.8346, which makes the outerMargin values
                // millimetres.
                var cmPt = 72 / 25.4f;
                var ps = op.PrintInfo.PaperSize;
                // We let a margin of 0.5cm from the paper edge 
                var margins = CGRect.FromLTRB(outerMargin.Left * cmPt, outerMargin.Top * cmPt, ps.Width - outerMargin.Right * cmPt, ps.Height - outerMargin.Bottom * cmPt);
                // The printing margins of the current operation should befor outside the imageable area of the parent(print dialog) operation
                rect.Intersect(margins);

                // In an unflipped view the CTM is mirrored vertically and shifted by the paper
                // height: user point (x, y) lands at device (x, height - y), so y grows downward
                // from the top edge of the paper.
                if (!view.IsFlipped)
                {
                    cc.ScaleCTM(1, -1);
                    cc.TranslateCTM(0, -ps.Height);
                }

                // A mutable copy, so the alignment can be changed between the drawn strings.
                var textStyle = (NSParagraphStyle)NSParagraphStyle.Default.MutableCopy();
                // This font fits nicely in the top and bottom margin
                var font = NSFont.SystemFontOfSize(headerFontSize);
                using (var attrs = new NSDictionary(NSStringAttributeKey.ParagraphStyle, textStyle,
                        NSStringAttributeKey.Font, font))
                {
                    var printInfo = op.PrintInfo;
                    // The content area inside the print margins; text whose box intersects it is
                    // skipped unless overlapping is allowed.
                    var pageBounds = CGRect.FromLTRB(printInfo.LeftMargin, printInfo.BottomMargin, ps.Width - printInfo.RightMargin, ps.Height - printInfo.TopMargin);
                    if (strokeMarginsAndHeaderFooterComponents)
                    {
                        cc.SetStrokeColor(new CGColor(0, 0, 1));
                        cc.StrokeRect(op.PrintInfo.ImageablePageBounds);

                        cc.SetStrokeColor(new CGColor(0, 1, 1));
                        if (parentOp?.PrintInfo?.ImageablePageBounds is CGRect inner)
                        {
                            cc.StrokeRect(inner);
                        }

                        cc.SetStrokeColor(new CGColor(0, 1, 0));
                        cc.StrokeRect(pageBounds);

                        cc.SetStrokeColor(new CGColor(1, 0, 0));
                    }

                    // Draw header

                    // the x and y does not relate to the margins
                    var headerText = new CTLine(new NSAttributedString(browser.webView.MainFrameTitle ?? string.Empty, attrs));
                    // The typographic width right-aligns the title by placing it at rect.Right
                    // minus that width; hd receives the descent.
                    var headerw = headerText.GetTypographicBounds(out var ha, out var hd, out var hl);
                    var headerHeight = font.BoundingRectForFont.Height;
                    // Baseline of the title and date line: one font bounding-box height inside
                    // rect.Bottom, moved back by the descent.
                    var y = rect.Bottom - headerHeight + hd;
                    // draw right
                    textStyle.Alignment = NSTextAlignment.Right;
                    cc.TextPosition = new CGPoint(rect.Right - headerw, y);

                    var pRectSp = headerText.GetBounds(CTLineBoundsOptions.UseOpticalBounds).Move(cc.TextPosition.X, cc.TextPosition.Y);
                    if (strokeMarginsAndHeaderFooterComponents)
                    {
                        cc.StrokeRect(pRectSp);
                    }
                    // A component is drawn when overlap is allowed or when its optical bounds,
                    // moved to the text position, stay outside pageBounds.
                    if (printOverlappingHeaderAndFooterComponents || !pRectSp.IntersectsWith(pageBounds))
                    {
                        headerText.Draw(cc);
                    }
                    
                    // draw left
                    var dateTimeString = new NSDateFormatter() { DateStyle = NSDateFormatterStyle.Short, TimeStyle = NSDateFormatterStyle.None }.ToString(NSDate.Now);
                    textStyle.Alignment = NSTextAlignment.Left;
                    cc.TextPosition = new CGPoint(rect.Left, y);

                    // The date uses the short date style with no time part, placed at rect.Left on
                    // the same baseline as the title.
                    var dateText = new CTLine(new NSAttributedString(dateTimeString, attrs));

                    var pRect = dateText.GetBounds(CTLineBoundsOptions.UseOpticalBounds).Move(cc.TextPosition.X, cc.TextPosition.Y);
                    if (strokeMarginsAndHeaderFooterComponents)
                    {
                        cc.StrokeRect(pRect);
                    }
                    if (printOverlappingHeaderAndFooterComponents || !pRect.IntersectsWith(pageBounds))
                    {
                        dateText.Draw(cc);
                    }

                    // Draw footer
                    var footerText = new CTLine(new NSAttributedString($"{op.CurrentPage}/{op.PageRange.Location + op.PageRange.Length - 1}", attrs));
                    // The footer shows the current page over the last page of the range, so a
                    // PageRange at location 1 with length 3 reads "2/3" on page 2.
                    var footerw = footerText.GetTypographicBounds(out _, out _, out _);

                    // draw right
                    textStyle.Alignment = NSTextAlignment.Right;
                    // The footer baseline sits one font height past rect.Top and is right-aligned
                    // like the title.
                    cc.TextPosition = new CGPoint(rect.Right - footerw, rect.Top + headerHeight);

                    var foldrRectSp = footerText.GetBounds(CTLineBoundsOptions.UseOpticalBounds).Move(cc.TextPosition.X, cc.TextPosition.Y);
                    if (strokeMarginsAndHeaderFooterComponents)
                    {
                        cc.StrokeRect(foldrRectSp);
                    }
                    if (printOverlappingHeaderAndFooterComponents || !foldrRectSp.IntersectsWith(pageBounds))
                    {
                        footerText.Draw(cc);
                    }

                    cc.RestoreState();
                }
            }
        }

        /// <summary>
        /// Runs Print inside a try block and discards any exception it throws.
        /// </summary>
        public void PrintWithSettings(string printerName, CefRange[] ranges)
        {
            try
            {
                Print();
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// When findNext is false, the selection is cleared first so the search does not continue
        /// from the previous match's selection. Null search text is searched as an empty string.
        /// </summary>
        public void Find(string searchText, bool forward, bool matchCase, bool findNext)
        {
            if (!findNext)
            {
                ClearSelection();
            }
            browser.webView.Search(searchText ?? "", forward, matchCase, true);
        }

        public void StopFinding(bool clearSelection)
        {
            if (clearSelection)
            {
                ClearSelection();
            }
        }

        public void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt)
        {
        }

        public void CloseDevTools()
        {
        }

        public void GetNavigationEntries(CefNavigationEntryVisitor visitor, bool currentOnly)
        {
        }

        public void SetMouseCursorChangeDisabled(bool disabled)
        {
        }

        public bool IsMouseCursorChangeDisabled
        {
            get
            {
                return false;
            }
        }

        public void ReplaceMisspelling(string word)
        {
        }

        public void AddWordToDictionary(string word)
        {
        }

        public void RecheckSpelling()
        {
        }

        /// <summary>
        /// Returns true only when the script reports non-empty body text; a non-numeric result, a
        /// missing body or any exception returns false.
        /// </summary>
        private static bool HasText(WebView view)
        {
            try
            {
                // https://forums.developer.apple.com/thread/25761
                var script = $"(function() {{ return document.getElementsByTagName('body').item(0).innerText.length > 0; }})()";
                if (view.WindowScriptObject.EvaluateWebScript(script) is NSNumber v)
                {
                    return v.BoolValue;
                }
            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Walks the misspellings one main-thread task at a time. Each CheckSpelling call selects
        /// the next misspelling, and the first selected range is remembered. The walk stops when
        /// the selection returns to that range's start container and offset, when nothing is
        /// selected or when the page has no text. completionHandler runs once, at whichever stop is
        /// reached, and posting each step separately returns control to the main loop between
        /// steps.
        /// </summary>
        private void RecheckAsync(Action completionHandler = null, DomRange firstRange = null)
        {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                if (!HasText(browser.webView))
                {
                    completionHandler?.Invoke();
                    return;
                }

                browser.webView.CheckSpelling(browser.webView);
                var range = browser.webView.SelectedDomRange;
                if (range == null)
                {
                    completionHandler?.Invoke();
                    return;
                }
                if (firstRange == null)
                {
                    firstRange = range;
                    RecheckAsync(completionHandler, firstRange);
                }
                else
                {
                    // The selection has wrapped back to the first misspelling, so every one has
                    // been visited.
                    if (firstRange.StartContainer == range.StartContainer && firstRange.StartOffset == range.StartOffset)
                    {
                        completionHandler?.Invoke();
                    }
                    else
                    {
                        RecheckAsync(completionHandler, firstRange);
                    }
                }
            });
        }

        /// <summary>
        /// Selects only the next misspelling, once, and only when a document with text is loaded.
        /// </summary>
        public void MarkNextMisspelling()
        {
            if (browser?.webView?.MainFrameDocument != null)
            {
                if (HasText(browser.webView))
                {
                    browser.webView.CheckSpelling(browser.webView);
                }
            }
        }

        /// <summary>
        /// Switching continuous spell checking off and then on leaves it enabled for the walk,
        /// whatever its earlier value. The user's selection is saved in a script variable first
        /// because RecheckAsync moves it. Both the selection and the original continuous setting
        /// are restored when the walk finishes.
        /// </summary>
        public void MarkAllMisspellings()
        {
            var webView = browser.webView;
            bool continuous = webView.ContinuousSpellCheckingEnabled;
            webView.ContinuousSpellCheckingEnabled = false;
            webView.ContinuousSpellCheckingEnabled = true;
            SaveSelection();
            RecheckAsync(() =>
            {
                webView.ContinuousSpellCheckingEnabled = continuous;
                RestoreSelection();
            });
        }

        /// <summary>
        /// Stores the first selection range in the page global sel_mark_all_misspelling, or null
        /// when nothing is selected; RestoreSelection reads the same name.
        /// </summary>
        private void SaveSelection()
        {
            browser.webView.WindowScriptObject?.EvaluateWebScript("sel_mark_all_misspelling = document.getSelection().rangeCount === 0 ? null : document.getSelection().getRangeAt(0);");
        }

        /// <summary>
        /// Replaces the current selection with the saved range only when a range was stored.
        /// </summary>
        private void RestoreSelection()
        {
            browser.webView.WindowScriptObject?.EvaluateWebScript("if (sel_mark_all_misspelling) { document.getSelection().removeAllRanges(); document.getSelection().addRange(sel_mark_all_misspelling); }");
        }

        public int GetMisspelledCount()
        {
            return 0;
        }

        public bool IsWindowRenderingDisabled => false;

        public void WasResized()
        {
        }

        public void WasHidden(bool hidden)
        {
        }

        public void NotifyScreenInfoChanged()
        {
        }

        public void Invalidate(CefPaintElementType type)
        {
        }

        public void SendKeyEvent(CefKeyEvent keyEvent)
        {
        }

        public void SendMouseClickEvent(CefMouseEvent @event, CefMouseButtonType type, bool mouseUp, int clickCount)
        {
        }

        public void SendMouseMoveEvent(CefMouseEvent @event, bool mouseLeave)
        {
        }

        public void SendMouseWheelEvent(CefMouseEvent @event, int deltaX, int deltaY)
        {
        }

        public void SendFocusEvent(bool setFocus)
        {
        }

        public void SendCaptureLostEvent()
        {
        }

        public void NotifyMoveOrResizeStarted()
        {
        }

        public int GetWindowlessFrameRate()
        {
            return frameRate;
        }

        public void SetWindowlessFrameRate(int frameRate)
        {
            this.frameRate = frameRate;
        }

        public nint GetNSTextInputContext()
        {
            return IntPtr.Zero;
        }

        public void HandleKeyEventBeforeTextInputClient(nint keyEvent)
        {
        }

        public void HandleKeyEventAfterTextInputClient(nint keyEvent)
        {
        }

        public void DragTargetDragEnter(CefDragData dragData, CefMouseEvent mouseEvent, CefDragOperationsMask allowedOps)
        {
        }

        public void DragTargetDragOver(CefMouseEvent mouseEvent, CefDragOperationsMask allowedOps)
        {
        }

        public void DragTargetDragLeave()
        {
        }

        public void DragTargetDrop(CefMouseEvent mouseEvent)
        {
        }

        public void DragSourceEndedAt(int x, int y, CefDragOperationsMask op)
        {
        }

        public void DragSourceSystemDragEnded()
        {
        }

        /// <summary>
        /// Links are recorded in the shared CefVisitedLinks instance, not per browser.
        /// </summary>
        public void AddVisitedUrl(string url)
        {
            CefVisitedLinks.Instance.AddLink(url);
        }

        public CefWebView GetWebView()
        {
            return browser.webView;
        }

        /// <summary>
        /// Sends setSelectedDOMRange:affinity: directly with a nil range and zero affinity, which
        /// clears the web view's selection.
        /// </summary>
        internal void ClearSelection()
        {
            var handle = ObjCRuntime.Selector.GetHandle("setSelectedDOMRange:affinity:");
            Messaging.IntPtr_objc_msgSend_IntPtr_IntPtr(browser.webView.Handle, handle, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Handles only Emulation.setUserAgentOverride: its userAgent parameter becomes the web
        /// view's custom user agent, and the return value is the next counter value, 1 for the
        /// first handled call. Any other method, or a missing web view, returns 0.
        /// </summary>
        public int ExecuteDevToolsMethod(int messageId, string method, CefDictionaryValue parameters)
        {
            if (method == "Emulation.setUserAgentOverride")
            {
                var ua = parameters.GetString("userAgent");
                var wv = GetWebView();
                if (wv != null)
                {
                    wv.CustomUserAgent = ua;
                    return ++devToolsMessageId;
                }
            }
            return 0;
        }


        /// <summary>
        /// Objective-C target for the print completion selector. The static list keeps each
        /// instance referenced from construction until PrintDidRunWithContext runs, so the managed
        /// object is not collected while it waits.
        /// </summary>
        internal class PrintDelegate : NSObject
        {
            private static List<PrintDelegate> instances = new List<PrintDelegate>();

            private CefPrintCallback callback;
            private Action completionHandler;

            public const string CallbackSelector = "printOperationDidRun:success:contextInfo:";

            public PrintDelegate(CefPrintCallback callback, System.Action completionHandler)
            {
                this.callback = callback;
                this.completionHandler = completionHandler;
                instances.Add(this);
            }

            /// <summary>
            /// The exported name must match CallbackSelector for the runtime to find this method.
            /// On completion it reports success, removes the instance from the list and then runs
            /// completionHandler.
            /// </summary>
            [Export (CallbackSelector)]
	        public void PrintDidRunWithContext(IntPtr printOperation, bool success, IntPtr contextInfo)
            {
                callback?.HandlePrintFinished(success);
                instances.Remove(this);
                completionHandler?.Invoke();
            }
        }

        /// <summary>
        /// Print panel accessory with two checkboxes. Its bindable properties read and write the
        /// dictionary of the NSPrintInfo held as RepresentedObject. The change notifications from
        /// its setters, together with KeyPathsForValuesAffectingPreview, make the panel redraw its
        /// preview.
        /// </summary>
        private class AccessoryViewController : NSViewController, INSPrintPanelAccessorizing
        {
            private Dictionary<string, object> options;
            private NSButton headers;
            private NSButton backgrounds;

            private static readonly CGSize defaultViewSize = new CGSize(200, 80);
            const string printBackgroundsDidChangeSel = "printBackgroundsDidChange:";
            const string printHeadersAndFootersDidChangeSel = "printHeadersAndFootersDidChange:";
            const string printHeadersAndFootersSel = "printHeadersAndFooters";
            const string printBackgroundsSel = "printBackgrounds";

            /// <summary>
            /// With no NSPrintInfo represented, every access returns a new empty dictionary, so
            /// reads fall back to their defaults.
            /// </summary>
            NSDictionary d => (RepresentedObject as NSPrintInfo)?.Dictionary ?? new NSMutableDictionary();

            public AccessoryViewController(NSCoder coder) : base(coder)
            {
            }

            public AccessoryViewController(Dictionary<string, object> options) : base((string)null, null)
            {
                // The panel tab title is the app's bundle name.
                this.Title = (NSBundle.MainBundle?.InfoDictionary["CFBundleName"] as NSString).ToString();
                this.options = options;
            }


            /// <summary>
            /// Builds a vertical stack of two switch buttons. Their initial states come from
            /// options and are checked when a key is absent, and each button targets a change
            /// handler on this controller.
            /// </summary>
            public override void LoadView()
            {
                var stack = new NSStackView(new CGRect(CGPoint.Empty, defaultViewSize))
                {
                    Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                    Alignment = NSLayoutAttribute.Leading,
                    Distribution = NSStackViewDistribution.GravityAreas
                };

                var c = new NSButton
                {
                    Title = options.GetString("PrintHeadersAndFootersLocalizedLabel", "Print Headers and Footers"),
                    State = options.GetBool(PrintKeys.PrintHeadersAndFooters, true) ? NSCellStateValue.On : NSCellStateValue.Off,
                    Action = new ObjCRuntime.Selector(printHeadersAndFootersDidChangeSel),
                    Target = this
                };
                c.SetButtonType( NSButtonType.Switch);
                stack.AddView(headers = c, NSStackViewGravity.Leading);

                c = new NSButton
                {
                    Title = options.GetString("PrintBackgroundsLocalizedLabel", "Print Backgrounds"),
                    State = options.GetBool(PrintKeys.PrintBackgrounds, true) ? NSCellStateValue.On : NSCellStateValue.Off,
                    Action = new ObjCRuntime.Selector(printBackgroundsDidChangeSel),
                    Target = this,
                };
                c.SetButtonType(NSButtonType.Switch);
                stack.AddView(backgrounds = c, NSStackViewGravity.Leading);

                View = stack;
            }

            // Force update of the NSPrintOperation
            public void ForceUpdatePrintedViewAfter(int delay)
            {
                // Waits on a thread-pool timer, then ForceUpdatePrintedViewSafe moves back to the
                // main thread for the UI change.
                Task.Delay(delay).ContinueWith(_ => ForceUpdatePrintedViewSafe());

            }

            private void ForceUpdatePrintedViewSafe()
            {
                // Toggling the property twice leaves its value unchanged but sends two change
                // notifications, which is what refreshes the preview.
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    PrintHeadersAndFooters = !PrintHeadersAndFooters;
                    PrintHeadersAndFooters = !PrintHeadersAndFooters;
                });
            }

            public NSDictionary[] LocalizedSummaryItems() => new NSDictionary[0];

            /// <summary>
            /// The panel observes these key paths, so a change to either property refreshes the
            /// preview.
            /// </summary>
            [Export ("keyPathsForValuesAffectingPreview")]
            public NSSet KeyPathsForValuesAffectingPreview() => new NSSet<NSString>(
                    (NSString)printHeadersAndFootersSel,
                    (NSString)printBackgroundsSel);

            [Export (printBackgroundsDidChangeSel)]
	        public void PrintBackgroundsDidChange(NSObject sender)
            {
                PrintBackgrounds = backgrounds.State == NSCellStateValue.On;
            }

            [Export (printHeadersAndFootersDidChangeSel)]
            public void PrintHeadersAndFootersDidChange(NSObject sender)
            {
                PrintHeadersAndFooters = headers.State == NSCellStateValue.On;
            }

            [Export (printHeadersAndFootersSel)]
            public virtual bool PrintHeadersAndFooters
            {
                get
                {

                    // This getter defaults to true, like the checkbox and DrawHeaderAndFooter
                    // when the key is missing.
                    return d.GetBool(PrintKeys.PrintHeadersAndFooters, true);
                }
                set
                {
                    // WillChangeValue and DidChangeValue bracket the write so observers, including
                    // the print panel, are notified.
                    WillChangeValue(printHeadersAndFootersSel);
                    d.SetBool(PrintKeys.PrintHeadersAndFooters, value);
                    DidChangeValue(printHeadersAndFootersSel);
                }
            }

            [Export (printBackgroundsSel)]
            public virtual bool PrintBackgrounds
            {
                get
                {
                    // Background printing lives on the WebPreferences object stored in the print
                    // info. Without it, the getter reports false and the setter changes nothing
                    // beyond sending its notifications.
                    return d.TryGetValue((NSString)PrintKeys.WebPreferences, out var o) && o is WebPreferences p ? p.ShouldPrintBackgrounds : false;
                }
                set
                {
                    WillChangeValue(printBackgroundsSel);
                    if (d.TryGetValue((NSString)PrintKeys.WebPreferences, out var o) && o is WebPreferences p)
                    {
                        p.ShouldPrintBackgrounds = value;
                    }
                    DidChangeValue(printBackgroundsSel);
                }
            }
        }

        /// <summary>
        /// Keys shared by the options dictionaries and the print info dictionary.
        /// </summary>
        internal static class PrintKeys
        {
            public const string WebPreferences = "WebPreferences";

            public const string PrintBackgrounds = "PrintBackgrounds";

            public const string PrintHeadersAndFooters = "PrintHeadersAndFooters";
        }

        #region IDisposable Support
        /// <summary>
        /// Only sets disposedValue; closing the browser is left to CloseBrowser.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
