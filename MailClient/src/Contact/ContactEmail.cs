/*
 * Holds one email address of a contact along with its purpose, a description and a primary flag.
 * The main constructor and every setter reject null for the address, purpose and description, so
 * those fields never hold null. The primary flag accepts any value.
 */
using System;
using MailClient.Db;
using MailClient.Data;
using MailClient.Mail;

namespace MailClient.Contact
{
	public sealed class ContactEmail : IContactEmail
	{
		private MailAddress email;

		private string purpose;

		private string description;

		private bool isPrimary;

		public ContactEmail( MailAddress email, string purpose, string description, bool isPrimary )
		{
			if ( email == null )
				throw new ArgumentNullException( "email" );
			if ( purpose == null )
				throw new ArgumentNullException( "purpose" );
			if ( description == null )
				throw new ArgumentNullException( "description" );

			
			this.email = email;
			this.purpose = purpose;
			this.description = description;
			this.isPrimary = isPrimary;
		}

		/// <summary>
		/// Copies all four values from another IContactEmail through the checking constructor. A
		/// null item throws NullReferenceException while its members are read, before any argument
		/// check runs.
		/// </summary>
		public ContactEmail( IContactEmail item )
			: this( item.Email, item.Purpose, item.Description, item.IsPrimary )
		{
		}

		#region IContactEmail Members

		public MailAddress Email
		{
			get {return this.email;}
			set
			{
				if ( value == null )
					throw new ArgumentNullException( "value" );

				this.email = value;
			}
		}

		public string Purpose
		{
			get {return this.purpose;}
			set
			{
				if ( value == null )
					throw new ArgumentNullException( "value" );

				this.purpose = value;
			}
		}

		public string Description
		{
			get {return this.description;}
			set
			{
				if ( value == null )
					throw new ArgumentNullException( "value" );

				this.description = value;
			}
		}

		public bool IsPrimary
		{
			get {return this.isPrimary;}
			set {this.isPrimary = value;}
		}

		#endregion
	}
}
