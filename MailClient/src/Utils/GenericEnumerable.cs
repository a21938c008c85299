using System;
using System.Collections.Generic;
using System.Collections;

namespace MailClient.Utils
{
    /// <summary>
    /// Wraps a <see cref="T:System.Collections.Generic.IEnumerable`1"/> whose type 
    /// inherits from the generic type parameter.
    /// </summary>
    /// <typeparam name="T">The type to wrap.</typeparam>
    /// <typeparam name="S">The base type that T inherits from.</typeparam>
    public class GenericEnumerable<T, S> : IEnumerable<S> where T : S
    {

        #region Nested Classes
        /// <summary>
        /// Wraps an enumerator whose type inherits from the generic type parameter.
        /// </summary>
        public class GenericEnumerator : IEnumerator<S>
        {
            #region Fields
            private IEnumerator<T> baseEnum;
            #endregion

            #region Constructors
			public GenericEnumerator(IEnumerator<T> enumerator)
			{
				this.baseEnum = enumerator;
			}
			#endregion

			#region IEnumerator<S> Members

			public S Current
			{
				// Since T derives from S, the base element converts implicitly, and no cast can
				// fail at run time.
				get { return this.baseEnum.Current; }
			}

			#endregion

			#region IEnumerator Members

			public void Reset()
			{
				// Forwards to the wrapped enumerator. An enumerator from a C# iterator block
				// throws NotSupportedException here.
				this.baseEnum.Reset();
			}

			object System.Collections.IEnumerator.Current
			{
				get { return this.baseEnum.Current; }
			}

			public bool MoveNext()
			{
				return this.baseEnum.MoveNext();
			}

			#endregion

			#region IDisposable Members

			public void Dispose()
			{
				baseEnum.Dispose();
			}

			#endregion
		}
		#endregion

		#region Fields
		/// <summary>
		/// The wrapped enumerable. Every GetEnumerator call wraps a new enumerator of it, so each
		/// loop keeps its own position.
		/// </summary>
		private IEnumerable<T> enumerable;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a GenericEnumerable.
        /// </summary>
        /// <param name="enumerable">The wrapped enumerable.</param>
        public GenericEnumerable(IEnumerable<T> enumerable)
		{
			this.enumerable = enumerable;
		}
		#endregion

		#region IEnumerable<S> Members

		public IEnumerator<S> GetEnumerator()
		{
			return new GenericEnumerable<T, S>.GenericEnumerator(this.enumerable.GetEnumerator());
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion
	}
}
