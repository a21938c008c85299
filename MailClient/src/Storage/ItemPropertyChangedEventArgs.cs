/*
 * Event arguments that add a list of changed property names to the item or items carried by
 * ItemEventArgs. Each constructor copies the given names into its own list, and PropertyNames
 * hands out a read-only view of that list.
 */
using System;
using System.Collections.Generic;

namespace MailClient.Storage
{
    public class ItemPropertyChangedEventArgs<T> : ItemEventArgs<T>
    {
        private List<String> propertyNames;

        public ICollection<String> PropertyNames
        {
            get
            {
                // A read-only wrapper around the list rather than a copy, so callers cannot change
                // it.
                return this.propertyNames.AsReadOnly();
            }
        }

        /// <summary>
        /// Sets no items. FromList uses this constructor and fills the inherited items collection
        /// itself.
        /// </summary>
        protected ItemPropertyChangedEventArgs(IEnumerable<String> propertyNames)
        {
            this.propertyNames = new List<String>(propertyNames);
        }

        public ItemPropertyChangedEventArgs(T item, IEnumerable<String> propertyNames)
            : base(item)
        {
            this.propertyNames = new List<String>(propertyNames);
        }

        public ItemPropertyChangedEventArgs(IEnumerable<T> items, IEnumerable<String> propertyNames)
            : base(items)
        {
            this.propertyNames = new List<String>(propertyNames);
        }

        /// <summary>
        /// The cast is needed: without it, the String[] argument would bind back to this params
        /// constructor instead of the IEnumerable one.
        /// </summary>
        public ItemPropertyChangedEventArgs(T item, params String[] propertyNames)
            : this(item, (IEnumerable<String>)propertyNames)
        {
        }

        public ItemPropertyChangedEventArgs(IEnumerable<T> items, params String[] propertyNames)
            : this(items, (IEnumerable<String>)propertyNames)
        {
        }

        /// <summary>
        /// Lets a sequence of a subtype S serve as items of T by adding each item individually.
        /// </summary>
        public static ItemPropertyChangedEventArgs<T> FromList<S>(IEnumerable<S> items, IEnumerable<string> propertyNames) where S : T
        {
            ItemPropertyChangedEventArgs<T> args = new ItemPropertyChangedEventArgs<T>(propertyNames);
            foreach (S item in items)
            {
                args.items.Add(item);
            }
            return args;
        }

        /// <summary>
        /// Example: "Contact" with ["Name", "Email"] gives ["Contact.Name", "Contact.Email"].
        /// </summary>
        public static ICollection<String> PrependClassName(String className, ICollection<String> propertyNames)
        {
            List<String> result = new List<String>(propertyNames.Count);
            foreach (String prop in propertyNames)
            {
                result.Add(String.Format("{0}.{1}", className, prop));
            }
            return result;
        }
    }
}
