/*
 * Decides whether to accept a server certificate for a web request. A zero problem code passes at
 * once. Otherwise a saved setting keyed by the certificate hash is used first, then an answer
 * already given in this session, and only then is the user asked in a task dialog shown on the
 * main form. The user's answer is kept only in the per-session dictionary, never in settings, so
 * it lasts as long as this instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using MailClient.Resources;
using System.Threading;
using System.Resources;
using MailClient.UI.TaskDialog;

namespace MailClient.UI
{
	/// <summary>
	/// Call back to check if the system can connect to a certificate.
	/// </summary>
	class CertificatePolicyManager : ICertificatePolicy
	{
		/// <summary>
		/// Certificate problem codes.
		/// </summary>
		public enum CertificateProblem : uint
		{
			/// <summary>
			/// Member names double as resource keys when the problem is described to the user, so
			/// renaming a member loses its localized text.
			/// </summary>
			CertEXPIRED                     = 0x800B0101,
			CertVALIDITYPERIODNESTING       = 0x800B0102,
			CertROLE                        = 0x800B0103,
			CertPATHLENCONST                = 0x800B0104,
			CertCRITICAL                    = 0x800B0105,
			CertPURPOSE                     = 0x800B0106,
			CertISSUERCHAINING              = 0x800B0107,
			CertMALFORMED                   = 0x800B0108,
			CertUNTRUSTEDROOT               = 0x800B0109,
			CertCHAINING                    = 0x800B010A,
			CertREVOKED                     = 0x800B010C,
			CertUNTRUSTEDTESTROOT           = 0x800B010D,
			CertREVOCATION_FAILURE          = 0x800B010E,
			CertCN_NO_MATCH					= 0x800B010F,
			CertWRONG_USAGE					= 0x800B0110,
			CertUNTRUSTEDCA					= 0x800B0112,
		};

		Settings.Settings settings;
		/// <summary>
		/// Maps a certificate hash string to the user's answer for this session, where true means
		/// connect.
		/// </summary>
		Dictionary<string, bool> perSessionPolicy;

		public CertificatePolicyManager(Settings.Settings settings)
		{
			this.settings = settings;
			this.perSessionPolicy = new Dictionary<string, bool>();
		}

		public bool CheckValidationResult(ServicePoint srvPoint,
			X509Certificate certificate, WebRequest request, int certificateProblem)
		{
			// With no certificate there is no hash to key a decision on, so the connection is
			// allowed only when no problem is reported.
			if (certificate == null)
			{
				return certificateProblem == 0;
			}

			X509Certificate2 cert2 = certificate as X509Certificate2;

			if (certificateProblem == 0)
			{
				return true;
			}

			bool result;
			// A saved choice under "CertificatePolicy_" plus the hash takes precedence over any
			// answer given in this session.
			if (settings.TryGetBoolValue("CertificatePolicy_" + certificate.GetCertHashString(), out result))
			{
				return result;
			}

			if (perSessionPolicy.TryGetValue(certificate.GetCertHashString(), out result))
			{
				return result;
			}

			CertificateProblem problem = (CertificateProblem)certificateProblem;

			Form mainForm = UIUtils.FindMainForm();
			// Without a main form no dialog can be shown, so the certificate is refused and
			// nothing is remembered for it.
			if (mainForm == null)
			{
				return false;
			}

			string certProblem;
			ResourceManager mainresourceManager = new ResourceManager(
				"MailClient.Resources.UI.CertificatePolicyManager", typeof(CertificatePolicyManager).Assembly);
			// For a code that matches no member, the enum name is just its digits, so no resource
			// is found and the generic text below is used.
			certProblem = mainresourceManager.GetString(problem.ToString(), Thread.CurrentThread.CurrentUICulture);
			if (String.IsNullOrEmpty(certProblem))
			{
				certProblem = MailClient.Resources.UI.CertificatePolicyManager.CertUNKNOWN;
			}

			int result2 = 2;
			do
			{
				TaskDialog.TaskDialog theDialog = new TaskDialog.TaskDialog();
				theDialog.Buttons = new TaskDialogButton[] {
					new TaskDialogButton((int)DialogResult.OK, MailClient.Resources.UI.CertificatePolicyManager.Connect),
					new TaskDialogButton((int)DialogResult.Cancel, MailClient.Resources.UI.CertificatePolicyManager.DoNotConnet),
					new TaskDialogButton(100, MailClient.Resources.UI.CertificatePolicyManager.ShowCertificate),
				};

				theDialog.MainIcon = MessageBoxIcon.Warning;
				theDialog.WindowTitle = MailClient.Resources.UI.CertificatePolicyManager.VerifyCertificate;
				theDialog.MainInstruction = String.Format(MailClient.Resources.UI.CertificatePolicyManager.CantVerifyIdentity, Application.ProductName, request.RequestUri.Host);
				theDialog.Content = String.Format(MailClient.Resources.UI.CertificatePolicyManager.VerifyCertificateContent, certProblem, request.RequestUri.Host,
								   certificate.Subject, certificate.Issuer, certificate.GetExpirationDateString());

				// 2 equals DialogResult.Cancel, so unless the delegate runs and sets a value, the
				// answer counts as a refusal.
				result2 = 2;
				Marshaling.SafeInvoke(mainForm, new MethodInvoker(delegate {
					result2 = theDialog.Show(mainForm);
				}));

				result = result2 == (int)DialogResult.OK;
				// Button 100 shows the certificate and then loops to show the dialog again; if the
				// certificate is not an X509Certificate2, the dialog simply reappears.
				if (result2 == 100 && cert2 != null)
				{
					Marshaling.SafeInvoke(mainForm, new MethodInvoker(delegate {
						X509Certificate2UI.DisplayCertificate(cert2, mainForm.Handle);
					}));
				}
			} while (result2 == 100);

			// Dictionary.Add throws on a duplicate key, so this check keeps the first answer
			// recorded for a hash.
			if (!perSessionPolicy.ContainsKey(certificate.GetCertHashString()))
			{
				perSessionPolicy.Add(certificate.GetCertHashString(), result);
			}

			return result;
		}
	}
}
