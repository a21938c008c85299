using System;
using System.Collections.Generic;

namespace MailClient.Imap
{
	/// <summary>
	/// The capabilities a server announced: the extensions the client uses and the SASL
	/// mechanisms of its AUTH= entries.
	/// </summary>
	public sealed class ImapCapabilities
	{
		/// <summary>
		/// The extensions the client acts on.
		/// </summary>
		public enum BasicCapabilities
		{
			Unselect,
			CondStore,
			Idle,
			StartTls,
			SaslIr,
			LoginDisabled,
			Id,
			Namespace,
			UrlAuth
		}

		private static readonly Dictionary<string, BasicCapabilities> names = new Dictionary<string, BasicCapabilities>(StringComparer.OrdinalIgnoreCase)
		{
			{ "UNSELECT", BasicCapabilities.Unselect },
			{ "CONDSTORE", BasicCapabilities.CondStore },
			{ "IDLE", BasicCapabilities.Idle },
			{ "STARTTLS", BasicCapabilities.StartTls },
			{ "SASL-IR", BasicCapabilities.SaslIr },
			{ "LOGINDISABLED", BasicCapabilities.LoginDisabled },
			{ "ID", BasicCapabilities.Id },
			{ "NAMESPACE", BasicCapabilities.Namespace },
			{ "URLAUTH", BasicCapabilities.UrlAuth }
		};

		private readonly HashSet<BasicCapabilities> capabilities = new HashSet<BasicCapabilities>();
		private readonly List<string> authenticationSchemes = new List<string>();

		/// <param name="line">The space-separated capabilities, e.g. "IMAP4rev1 IDLE AUTH=CRAM-MD5".</param>
		public ImapCapabilities(string line)
		{
			foreach (string capability in line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				BasicCapabilities basic;
				if (capability.StartsWith("AUTH=", StringComparison.OrdinalIgnoreCase))
					authenticationSchemes.Add(capability.Substring(5).ToUpperInvariant());
				else if (names.TryGetValue(capability, out basic))
					capabilities.Add(basic);
			}
		}

		public bool HasCapability(BasicCapabilities capability)
		{
			return capabilities.Contains(capability);
		}

		/// <summary>
		/// The SASL mechanisms offered, upper case.
		/// </summary>
		public ICollection<string> AuthenticationSchemes
		{
			get { return authenticationSchemes; }
		}
	}
}
