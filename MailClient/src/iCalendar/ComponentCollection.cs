using System;
using System.Collections.Generic;
using System.Text;

namespace MailClient.iCalendar
{
    /// <summary>
    /// A list of iCalendar components whose name lookups ignore case.
    /// </summary>
    public class ComponentCollection : List<Component>
    {
        /// <summary>
        /// Generates the complete component for use in this section, separated by CRLF's
        /// </summary>
        /// <returns></returns>
        public string Compose()
        {
            // Components are joined as they are; any CRLF separators come from each Component's
            // own Compose.
            StringBuilder str = new StringBuilder();
            foreach (Component item in this)
            {
                str.Append(item.Compose());
            }
            return str.ToString();
        }

        /// <summary>
        /// Finds the first component with the name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Component Find(string name)
        {
            return base.Find(delegate(Component item)
            {
                // The name match ignores case, so "VEVENT" and "vevent" both match.
                if (item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) return true;
                else return false;
            });
        }

        /// <summary>
        /// Finds all the components with that name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public List<Component> FindAll(string name)
        {
            return base.FindAll(delegate(Component item)
            {
                if (item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) return true;
                else return false;
            });
        }

        /// <summary>
        /// Removes the first component with the name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public new bool Remove(string name)
        {
            // When no component has the name, Find yields null and nothing is removed.
            return base.Remove(Find(name));
        }

        /// <summary>
        /// Determines whether a component with the name exists
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Contains(string name)
        {
            // True when at least one component has the name.
            return Find(name) == null ? false : true;
        }
    }
}
