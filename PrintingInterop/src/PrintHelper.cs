/*
 * Declares a public class with no fields and a constructor that does nothing.
 */
namespace PrintingInterop
{
    public class PrintHelper
    {
        public PrintHelper()
        {
        }
    }
}
