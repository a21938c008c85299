/*
 * Routes messages through mail filters. The static constructor creates the single instance and
 * calls Register on Filter.Instance and RuleManager.Instance. Received and sent messages are then
 * handed to the ReceivedMessageFilter or SendMessageFilter delegate, so every subscribed handler
 * sees the same MailFilterEventArgs.
 */
using System;
using System.Windows.Forms;

using MailClient.Mail;
using MailClient.UI.Forms;
using MailClient.Utils;

using MailClient.Filters.DeliveryNotification;
using MailClient.Filters.UserRules;

namespace MailClient.Filters
{
	public class MailFilterManager
	{
		static MailFilterManager()
		{
			instance = new MailFilterManager();
			
			// Register filters here :)
			Filter.Instance.Register();
			RuleManager.Instance.Register();
		}
		
		/// <summary>
		/// The body is empty, but calling it still makes the runtime run the static constructor, so
		/// both filters are registered before first use.
		/// </summary>
		public static void Initialize()
		{
			
		}
		
		/// <summary>
		/// Unregisters in the reverse of the registration order used in the static constructor.
		/// </summary>
		public static void Uninitialize()
		{
			RuleManager.Instance.Unregister();
			Filter.Instance.Unregister();
		}
		
		private static readonly MailFilterManager instance;
		public static MailFilterManager Instance
		{
			get { return instance; }
		}
				
		/// <summary>
		/// The user's rules.
		/// </summary>
		public RuleManager UserRules
		{
			get { return RuleManager.Instance; }
		}

		public EventHandler<MailFilterEventArgs> ReceivedMessageFilter;
		public EventHandler<MailFilterEventArgs> SendMessageFilter;
		
		public void OnReceivedMessage(MailFilterEventArgs filterArgs)
		{
			// The delegate is invoked without a null check, so at least one handler must be
			// subscribed first.
			ReceivedMessageFilter(this, filterArgs);
		}
		
		public void OnSendMessage(MailFilterEventArgs filterArgs)
		{
			SendMessageFilter(this, filterArgs);
		}
	}
}
