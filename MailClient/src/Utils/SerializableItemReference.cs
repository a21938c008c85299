namespace MailClient.Utils
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;


	/// <summary>
	/// Hands an object across serialization by key: the object stays in a static table in this
	/// process and only the key is written.
	/// </summary>
	[Serializable]
	public class SerializableItemReference<TItem> : ISerializable
	{
		#region Static storage facility.

		private static Dictionary<string, TItem> storage;
		private static object staticLock = new object();

		/// <summary>
		/// Created lazily under the lock; the table is shared by all references with the same
		/// TItem.
		/// </summary>
		private Dictionary<string, TItem> Storage
		{
			get
			{
				lock (staticLock)
				{
					if (storage == null)
						storage = new Dictionary<string, TItem>();
					return storage;
				}
			}
		}

		#endregion Static storage facility.


		/// <summary>
		/// Объект, для которого создана ссылка.
		/// </summary>
		private TItem item;


		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="SerializableItemReference{TItem}"/>, ссылающийся на
		/// объект <paramref name="item"/>.
		/// </summary>
		public SerializableItemReference(TItem item)
		{
			this.item = item;
		}

		/// <summary>
		/// Десериализирует ссылку на объект.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> to populate with data.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> for this serialization.</param>
		protected SerializableItemReference(SerializationInfo info, StreamingContext context)
		{
			// Each key is consumed once: the entry is removed when read, so deserializing the same
			// data twice throws on the missing key.
			string key = (string)info.GetValue("key", typeof(string));

			lock (staticLock)
			{
				item = this.Storage[key];
				this.Storage.Remove(key);
			}
		}

		/// <summary>
		/// Сериализирует ссылку на объект.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"></see>) for this serialization.</param>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			string key;

			lock (staticLock)
			{
				// Starts from the item's hash code and appends GUIDs until the key is unused, so
				// equal hashes from different items still get distinct keys.
				key = this.item.GetHashCode().ToString();
				while (this.Storage.ContainsKey(key))
				{
					key += Guid.NewGuid().ToString();
				}
				// The entry stays in the table until a matching deserialization removes it.
				this.Storage.Add(key, this.item);
				info.AddValue("key", key);
			}
		}


		/// <summary>
		/// Объект, на который ссылается данный экземпляр.
		/// </summary>
		public TItem Item
		{
			get { return this.item; }
		}
	}
}
