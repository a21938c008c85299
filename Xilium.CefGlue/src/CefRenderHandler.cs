/*
 * Abstract type with no members; CefClient.GetRenderHandler returns one, or null by default.
 */
namespace Xilium.CefGlue
{
    public unsafe abstract class CefRenderHandler
    {
    }
}
