/*
 * Ordered iCalendar parameters, with lookup by name and composition to text.
 */
using System.Collections.Generic;

namespace MailClient.iCalendar
{
    public interface IParameterCollection : IList<IParameter>
    {
        IParameter Find(string name);
        string Compose();
    }
}
