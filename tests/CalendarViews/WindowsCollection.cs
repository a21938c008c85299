using Xunit;

namespace MailClient.Tests.CalendarViews
{
    /// <summary>
    /// Tests that show and draw windows: none runs beside another test, as libgdiplus measures and
    /// draws text through fontconfig, which aborts the process when two threads use it at once.
    /// </summary>
    [CollectionDefinition("Windows", DisableParallelization = true)]
    public class WindowsCollection
    {
    }
}
