using System;

namespace MailClient
{
	/// <summary>
    /// Handles contact queries.
    /// </summary>
	internal class ContactManager
	{		
		#region Singleton

		/// <summary>
		/// The single instance of the class.
		/// </summary>
		private static readonly ContactManager instance = 
			new ContactManager();

		/// <summary>
		/// True if the instance is initialized.
		/// </summary>
		private static bool initialized = false;

		/// <summary>
		/// The lock to support multithreading.
		/// </summary>
		private static Object instanceLock = new Object();

		/// <summary>
		/// Reference to the single instance.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">If the instance is
		/// not initialized.</exception>
		public static ContactManager Instance
		{
			// Throws until Initialize has run once. The lock keeps reads of the initialized flag
			// consistent across threads.
			get
			{
				lock(instanceLock)
				{
					if(!initialized)
						throw new InvalidOperationException("ContactManager hasn't been initialized.");
					else
						return instance;
				}
			}
		}

		#endregion

		#region Initialization
		/// <summary>
		/// Initialize the ContactManager
		/// </summary>
		public static void Initialize()
		{
			lock(instanceLock)
			{
				// Repeated calls do nothing, so the local list is created once and never replaced.
				if (initialized) return;
				// The list is assigned before the flag is set, all under the lock, so no caller
				// can get an initialized instance whose LocalList is null.
				instance.localList = new DBContactList(0); //Contact list of local contacts
				initialized = true;
			}
		}
		#endregion

		#region InstanceProperties
		private DBContactList localList;

		/// <summary>
		/// Gets the local list of contacts
		/// </summary>
		public DBContactList LocalList
		{
			get { return localList; }
		}
		#endregion
	}
}
