using System;
using System.Collections.Generic;

namespace MailClient.Collections
{
	/// <summary>
	/// A dictionary that holds its values weakly: a value that nothing else references may be
	/// collected, and its key then reads as absent. Entries of collected values are dropped when
	/// the dictionary has grown to twice the size it had after the last sweep.
	/// </summary>
	public class WeakDictionary<TKey, TValue>
		where TValue : class
	{
		private readonly Dictionary<TKey, WeakReference> dictionary;
		private int sweepThreshold;

		public WeakDictionary(int capacity)
		{
			dictionary = new Dictionary<TKey, WeakReference>(capacity);
			sweepThreshold = Math.Max(capacity, 16);
		}

		/// <summary>
		/// Adds the value, replacing an entry of the same key.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			if (dictionary.Count >= sweepThreshold)
			{
				sweep();
			}
			dictionary[key] = new WeakReference(value);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			WeakReference reference;
			if (dictionary.TryGetValue(key, out reference))
			{
				value = (TValue)reference.Target;
				if (value != null)
				{
					return true;
				}
				dictionary.Remove(key);
			}
			value = null;
			return false;
		}

		public bool Remove(TKey key)
		{
			return dictionary.Remove(key);
		}

		private void sweep()
		{
			List<TKey> dead = new List<TKey>();
			foreach (KeyValuePair<TKey, WeakReference> entry in dictionary)
			{
				if (!entry.Value.IsAlive)
				{
					dead.Add(entry.Key);
				}
			}
			foreach (TKey key in dead)
			{
				dictionary.Remove(key);
			}
			sweepThreshold = Math.Max(sweepThreshold, dictionary.Count * 2);
		}
	}
}
