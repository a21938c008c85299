/*
 * Declares an empty handler type with no members or behavior.
 */
namespace Xilium.CefGlue;

using System.Collections.Concurrent;
using Xilium.CefGlue.Interop;

public class CefWebDisplayHandler
{
}
