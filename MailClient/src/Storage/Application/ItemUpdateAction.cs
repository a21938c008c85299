using System;
using System.Collections.Generic;

namespace MailClient.Storage.Application
{
	/// <summary>
	/// Holds information about an operation performed over an updated object.
	/// </summary>
	/// <remarks>
	/// Directly passed to objects listening in on updates made to other objects such as
	/// <see cref="IContactItemCollection.ItemUpdated"/> and <see cref="IContactItem.ItemUpdated"/>.
	/// </remarks>
	public class ItemUpdateAction
	{
		/// <summary>
		/// A reference to the object in which the operation updates fields.
		/// </summary>
		public readonly object UpdatedObject;

		/// <summary>
		/// A type of the operation performed.
		/// </summary>
		public readonly ItemUpdateOperation Operation;

		/// <summary>
		/// A list of updated fields.
		/// This list is copied. Further changes to the source can no longer change the list.
		/// </summary>
		public readonly List<string> Fields;

		/// <summary>
		/// Initializes a new instance of <see cref="ItemUpdateAction"/> class.
		/// </summary>
		/// <param name="updatedObject">
		/// A <see cref="Object"/> that is to store a reference to or the updates to fields.
		/// </param>
		/// <param name="operation">
		/// An <see cref="ItemUpdateOperation"/> specifying what operation is being or was performed.
		/// </param>
		/// <param name="fields">
		/// A list of fields to store for read-only operation.
		/// </param>
		public ItemUpdateAction(object updatedObject, ItemUpdateOperation operation,
			IEnumerable<string> fields)
		{
			// The updated object is stored by reference, not copied.
			this.UpdatedObject = updatedObject;
			this.Operation = operation;
			// With null fields, Fields stays null rather than becoming an empty list, so listeners
			// must check for null. Otherwise the list is copied, so later changes to the source do
			// not alter it.
			if (fields != null)
				this.Fields = new List<string>(fields);
		}
	}
}
