namespace MailClient.iCalendar
{
	using System;

	/// <summary>
	/// Represents the value of an iCalendar <see cref="Property"/> as raw <see cref="String"/>.
	/// </summary>
	public class Value : IValue, ICloneable
	{
		/// <summary>
		/// The value.
		/// </summary>
		protected string data;

		/// <summary>
		/// Creates an empty value. Used internally.
		/// </summary>
		protected Value()
		{
		}

		/// <summary>
		/// Create a new value from a <see cref="String"/> value.
		/// </summary>
		/// <param name="data">The value.</param>
		public Value(string data)
		{
			this.data = data;
			// A derived CacheValue override runs here before the derived constructor body, so it
			// may rely only on data.
			this.CacheValue();
		}

		#region properties
		/// <summary>
		/// Sets or gets the value data.
		/// </summary>
		public virtual string Data
		{
			get { return data; }
			set
			{
				data = value;
				// Every assignment refreshes the cache so derived decoded forms stay in step with
				// the string.
				CacheValue();
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// Gets the value as raw <see cref="String"/>. (calls <see cref="Data"/>).
		/// </summary>
		/// <returns>Value as <see cref="String"/> value.</returns>
		public virtual string Compose()
		{
			return data;
		}

		/// <summary>
		/// This method caches additional information about the property value. Normally this method will not perform any action.
		/// But sometimes it might be useful to cache some information to achieve a better performance.
		/// Because caching information may requires some time it won't be done in the <see cref="Data"/> accessor method.
		/// It should be called before serializing.
		/// </summary>
		protected virtual void CacheValue()
		{
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Clones the value to other value.
		/// </summary>
		/// <returns>Cloned value.</returns>
		public virtual object Clone()
		{
			// Building the copy through the constructor re-runs CacheValue.
			return new Value(data);
		}
		#endregion

		public override bool Equals(object obj)
		{
			Value comp = obj as Value;

			// Values are equal when their Data strings match. An object that is not a Value falls
			// back to reference equality.
			return (comp != null) ? comp.Data == Data : base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// The hash comes from Data, consistent with Equals.
			return Data.GetHashCode();
		}
	}
}
