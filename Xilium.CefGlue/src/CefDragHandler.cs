namespace Xilium.CefGlue
{
    /// <summary>
    /// Both hooks are abstract, so every subclass must implement drag entry and draggable-region
    /// changes, even if it ignores them.
    /// </summary>
    public abstract unsafe class CefDragHandler
    {
        // Called when the browser is about to start a drag. Return true (1) to
        // cancel the drag.
        protected abstract bool OnDragEnter(CefBrowser browser, CefDragData dragData, CefDragOperationsMask mask);

        // Called whenever draggable regions for the browser window change. These can
        // be specified using the '-webkit-app-region: drag/no-drag' CSS-property. If
        // draggable regions are never defined in a document this function will also
        // never be called. If the last draggable region is removed from a document
        // this function will be called with an NULL vector.
        protected abstract void OnDraggableRegionsChanged(CefBrowser browser, CefDraggableRegion[] regions);
    }
}
