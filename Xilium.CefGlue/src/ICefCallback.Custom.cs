namespace Xilium.CefGlue
{
    partial interface ICefCallback
    {

    }
}
