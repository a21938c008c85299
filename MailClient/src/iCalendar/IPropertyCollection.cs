/*
 * iCalendar properties that can be found, tested and removed by name, and composed to text.
 */
using System.Collections.Generic;

namespace MailClient.iCalendar
{
    public interface IPropertyCollection : ICollection<IProperty>
    {
        IProperty Find(string name);
        bool Contains(string name);
        bool Remove(string name);
        string Compose();
    }
}
