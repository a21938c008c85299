using System;
using System.Collections.Generic;
using Sasl.Mechanisms;

namespace Sasl
{
	/// <summary>
	/// Picks the mechanism to log in with from the names a server offers.
	/// </summary>
	public static class SaslFactory
	{
		/// <summary>
		/// The mechanisms that log a user in with a password, strongest first. ANONYMOUS,
		/// EXTERNAL and OTP are not chosen here: they need no password or a one-time one.
		/// </summary>
		private static readonly Func<ISaslMechanism>[] mechanisms = new Func<ISaslMechanism>[]
		{
			() => new CramMD5(),
			() => new DigestMD5(),
			() => new Mechanisms.Ntlm(),
			() => new Login()
		};

		/// <summary>
		/// Returns the strongest mechanism that the server offers and that is implemented here,
		/// or null if there is none. Names are compared without regard to case.
		/// </summary>
		/// <param name="offered">Mechanism names from the server (IMAP AUTH= capabilities, the
		/// SMTP AUTH line).</param>
		public static ISaslMechanism GetMechanism(IEnumerable<string> offered)
		{
			HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string name in offered)
			{
				if (!string.IsNullOrEmpty(name))
					names.Add(name.Trim());
			}

			foreach (Func<ISaslMechanism> create in mechanisms)
			{
				ISaslMechanism mechanism = create();
				if (names.Contains(mechanism.Name))
					return mechanism;
			}
			return null;
		}
	}
}
