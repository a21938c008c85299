/*
 * Abstract type with no members; subclasses add whatever state they need.
 */
namespace Xilium.CefGlue
{
    public abstract unsafe class CefUserData
    {

    }
}
