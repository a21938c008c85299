/*
 * Composes a list of iCalendar values as comma-separated text and compares lists element by
 * element.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MailClient.iCalendar
{
    /// <summary>
    /// Represents a list of values
    /// </summary>
    public class ValueCollection : List<IValue>, IValueCollection
    {
        public string Compose()
        {
            StringBuilder builder = new StringBuilder();

            foreach (var item in this)
            {
                // Each value is followed by a comma and the last comma is then removed, so values
                // "1", "2", "3" give "1,2,3", and an empty list gives an empty string.
                builder.AppendFormat("{0},", item.Compose());
            }

            if (builder.Length > 0)
                builder.Remove(builder.Length - 1, 1);

            return builder.ToString();
        }

        public override bool Equals(object obj)
        {
            IValueCollection col = obj as IValueCollection;
            if (col != null)
            {
                // Equality depends on order: the counts must match and each pair at the same
                // position must be equal.
                if (col.Count != this.Count)
                    return false;

                using (IEnumerator<IValue> enum1 = GetEnumerator())
                using (IEnumerator<IValue> enum2 = col.GetEnumerator())
                {
                    while (enum1.MoveNext())
                    {                        
                        enum2.MoveNext();
                        if (!enum1.Current.Equals(enum2.Current))
                            return false;
                    }                    
                }         
                return true;
            }                
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // The count is used as the hash, which is consistent with Equals because equal
            // collections always have the same count.
            return this.Count;
        }            
    }
}
