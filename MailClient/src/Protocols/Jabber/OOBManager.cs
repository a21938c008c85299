/*
 * OOBManager offers local files to Jabber contacts by serving them from an embedded HTTP server
 * and sending their URLs in jabber:iq:oob set IQs, and it receives such offers by downloading the
 * URL with WebClient. SendFile gives each file a unique escaped short name, registers it in
 * filesToPaths and in the server's mapping, starts listening and sends the IQ. When a peer starts
 * fetching a file, server_OnSendStarted hands the upload to the file transfer manager. Incoming
 * offers are either accepted into the configured folder or raised as transfer requests, and
 * StartReceivingFile and DeclineFile answer by reusing the incoming IQ with To and From swapped.
 */
using System;
using System.Collections.Generic;
using jabber.client;
using jabber.connection;
using jabber.protocol.client;
using jabber.protocol.iq;
using MailClient.Protocols.Jabber.HTTPServer;
using System.Net;
using System.IO;
using MailClient.Storage.Application.Contact;
using MailClient.Contact;
using MailClient.IM;
using jabber;
using System.ComponentModel;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;

namespace MailClient.Protocols.Jabber {
	/// <summary>
	/// Manages Out Of Band communication
	/// </summary>
	public class OOBManager {

		/// <summary>
		/// The server listens on this port, and SendFile also writes it into every advertised URL,
		/// so the two always agree.
		/// </summary>
		private const int port = 1536;

		private HTTPServer.HTTPServer server;
		private JabberClient jabberClient;
		/// <summary>
		/// Keys are lowercased escaped short names and values are full local paths; all access goes
		/// through listLocker.
		/// </summary>
		private Dictionary<string, string> filesToPaths; // dictionary that should fix names for downloading files
		private object listLocker;

		/// <summary>
		/// Creates new instance of the OOBManager class
		/// </summary>
		/// <param name="jabberClient">Jabber client</param>
		public OOBManager(JabberClient jabberClient) {
			this.jabberClient = jabberClient;
			this.jabberClient.OnIQ += new IQHandler(jabberClient_OnIQ);

			this.listLocker = new object();
			this.filesToPaths = new Dictionary<string, string>();
			
			// The server is only created here; SendFile starts it listening the first time a file
			// is offered.
			server = new HTTPServer.HTTPServer(port);
			server.OnError += new EventHandler<HTTPServerErrorEventArgs>(server_OnError);
			server.OnSendStarted += new EventHandler<HTTPServerSendStartedEventArgs>(server_OnSendStarted);
		}

		/// <summary>
		/// The worker delegate subscribes three server handlers and then blocks on evnt until one
		/// of them fires for this file's name. The shared callbackLocker keeps progress, completion
		/// and error handling from running at the same time.
		/// </summary>
		private void server_OnSendStarted(object sender, HTTPServerSendStartedEventArgs e) {
			Exception exception = null;
			object callbackLocker = new object();

			IMManager.Instance.FileTransferManager.StartOutgoingFileTransfer(e.Filename, e.FullPath, 0, delegate(object sender2, DoWorkEventArgs ew) {
				try {
					BackgroundWorker worker = sender2 as BackgroundWorker;
					AutoResetEvent evnt = new AutoResetEvent(false);

					// Progress is scaled to a percentage, for example Transferred 250 of Total
					// 1000 gives 25. If the user cancelled, the server stops sending this file and
					// the waiting worker is released.
					server.OnSendProgressChanged += delegate(object sender3, HTTPServerSendProgressChangedEventArgs ep) {
						Trace.WriteLine("sendprogress-beforelock");

						lock (callbackLocker) {
							Trace.WriteLine("sendprogress-afterlock");
							if (worker.IsBusy) {
								if (e.Filename == ep.Filename) {
									if (worker.CancellationPending) {
										Trace.WriteLine("sendprogress-cancel");
										server.CancelSending(ep.Filename);
										evnt.Set();
									} else {
										Trace.WriteLine("sendprogress-beforereportprogress");
										worker.ReportProgress(((int)(((float)ep.Transferred / (float)ep.Total) * 100)),
											new FileTransferProgressInfo(ep.Transferred, ep.Total, string.Empty));
									}
								}
							}
						}
					};

					server.OnSendCompleted += delegate(object sender3, HTTPServerSendCompletedEventArgs ec) {
						Trace.WriteLine("onsendcompleted-beforelock");
						lock (callbackLocker) {
							Trace.WriteLine("onsendcompleted-afterlock");
							if (worker.IsBusy) {
								if (e.Filename == ec.Filename) {
										Trace.WriteLine("onsendcompleted-beforeset");
										evnt.Set();
								}
							}
						}
					};

					// Unlike the other two handlers, this one matches the file name ignoring case.
					server.OnError += delegate(object sender3, HTTPServerErrorEventArgs er) {
						lock (callbackLocker) {
							if (worker.IsBusy) {
								if (string.Equals(e.Filename, er.Filename, StringComparison.OrdinalIgnoreCase)) {
									evnt.Set();
								}
							}
						}
					};

					// Blocks the worker thread until completion, cancellation or an error for this
					// file.
					evnt.WaitOne();
					if (exception != null)
						throw exception;
				} catch (SystemException ex) {
					exception = ex;
				}

			});
		}

		/// <summary>
		/// Sends the file via OOB
		/// </summary>
		/// <param name="to">Recipient</param>
		/// <param name="fullFileName">Path to the file</param>
		/// <param name="description">Description of the file</param>
		public void SendFile(JID to, string fullFileName, string description) {
			OobIQ oobiq = new OobIQ(jabberClient.Document);
			OOB oob = oobiq.Instruction;
			oob.Desc = description;
			
			// Nothing is offered unless the host name resolves to at least one address.
			if (Dns.GetHostEntry(Dns.GetHostName()).AddressList.Length > 0) {
				int port = OOBManager.port;

				// Try to find IPAddress; the "OOBAddress" setting names the one address to listen
				// on and to give out instead.
				string ipAddress = Settings.Settings.Instance.GetValue("OOBAddress", string.Empty);
				// When OOBAddress is set, the server binds to that address and the loop below is
				// skipped. Otherwise the first IPv4 address of the host is used, and if there is
				// none, ipAddress stays empty and no offer is sent.
				if (ipAddress != string.Empty)
					server.LocalAddress = IPAddress.Parse(ipAddress);
				foreach (IPAddress ip in ipAddress != string.Empty ? new IPAddress[0] : Dns.GetHostEntry(Dns.GetHostName()).AddressList) {
					if (ip.AddressFamily == AddressFamily.InterNetwork) {
						ipAddress = ip.ToString();
						break;
					}
				}

				if (ipAddress != string.Empty) {
					string shortFileName;

					lock (listLocker) {
						shortFileName = Uri.EscapeUriString(Path.GetFileName(fullFileName));
						// Name clashes are checked in lowercase. For example, if "report.pdf" is
						// already offered, a name such as "report-1a2b3.pdf" is built from the
						// first five characters of a new GUID, retrying until the name is free.
						while (filesToPaths.ContainsKey(shortFileName.ToLower())) {
							shortFileName = Uri.EscapeUriString(string.Format("{0}-{1}{2}",
								Path.GetFileNameWithoutExtension(fullFileName), Guid.NewGuid().ToString().Substring(0, 5), Path.GetExtension(fullFileName)));
						}

						// The URL is built from the chosen address, the port and the escaped short
						// name, and it is what the recipient later downloads.
						oob.Url = string.Format("http://{0}:{1}/{2}", ipAddress, port, shortFileName);

						oobiq.Type = IQType.set;
						oobiq.From = jabberClient.JID;
						oobiq.To = to;

						filesToPaths.Add(shortFileName.ToLower(), fullFileName);
						server.AddFileMapping(shortFileName, fullFileName);

						IMManager.Instance.FileTransferManager.AddNewOutgoingFileTransfer(shortFileName, fullFileName, (int)new FileInfo(fullFileName).Length);
					}

					// Listening starts lazily, and the server may have been closed after earlier
					// offers were removed.
					if (!server.Listening)
						server.Listen();

					// Send it to the Jabber Channel

					jabberClient.Tracker.BeginIQ(oobiq, new IqCB(OnSetOOB), jabberClient.JID);
				}
			}
		}

		/// <summary>
		/// When the server reports an error for a file, the offer is forgotten, and the server is
		/// closed once no offers remain. The lookup uses e.Filename as given, while the keys are
		/// stored lowercased.
		/// </summary>
		private void server_OnError(object sender, HTTPServerErrorEventArgs e) {
			lock (listLocker) {
				if (filesToPaths.ContainsKey(e.Filename)) {
					filesToPaths.Remove(e.Filename);

					if ((filesToPaths.Count == 0) && server.Listening)
						server.Close();
				}
			}
		}

		/// <summary>
		/// Performs the same bookkeeping as server_OnError, for a completed send.
		/// </summary>
		private void handleSendCompleted(HTTPServerSendCompletedEventArgs e) {
			lock (listLocker) {
				if (filesToPaths.ContainsKey(e.Filename)) {
					filesToPaths.Remove(e.Filename);

					if ((filesToPaths.Count == 0) && server.Listening)
						server.Close();
				}
			}

			OobIQ oobiq = new OobIQ(jabberClient.Document);
			OOB oob = oobiq.Instruction;
		}

		/// <summary>
		/// Tracker callbacks for IQs this class sends; the replies are not processed.
		/// </summary>
		private void OnSetOOB(object sender, IQ iq, object data) {

		}

		private void OnResultOOB(object sender, IQ iq, object data) {

		}

		/// <summary>
		/// Only jabber:iq:oob IQs of type set or result are claimed. Results and offers without a
		/// URL are marked handled and then dropped.
		/// </summary>
		private void jabberClient_OnIQ(object sender, IQ iq) {
			// do not answer IQ set's which are not oo
			if (((iq.Query == null) || (iq.Query.NamespaceURI != "jabber:iq:oob")) || ((iq.Type != IQType.set) && (iq.Type != IQType.result)))
				return;

			iq.Handled = true;

			OOB oob = (OOB)iq.Query;
			if (string.IsNullOrEmpty(oob.Url))
				return;

			// only the requests
			if (iq.Type == IQType.set) {
				// The file name is the URL's last segment, unescaped, with any query string cut
				// off. GetFileName then drops any directory parts left in it, so
				// "a/my%20file.jpg?d=x" becomes "my file.jpg".
				string[] urlParts = oob.Url.Split('/');
				string filename = Uri.UnescapeDataString(urlParts[urlParts.Length - 1]);
				if (filename.Contains("?")) // for URLs like this: http://10.108.38.130:1536/111111101.jpg?d=754AA93F910F8948037D8A42022CA2C6
					filename = filename.Substring(0, filename.IndexOf("?"));
				filename = Path.GetFileName(filename);

				// Without the setting, files go to a "Downloaded Files" folder under the user's
				// Personal folder.
				string directory = Settings.Settings.Instance.GetValue("IncomingFilesDir", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Downloaded Files"));

				// automatically accepts / rejects files
				if (Settings.Settings.Instance.GetBoolValue("AutoAcceptIncomingFiles", false) && !string.IsNullOrEmpty(directory)) {
					// we're being nice -> accept the file
					StartReceivingFile(filename, Path.Combine(directory, filename), iq);
				} else {
					IContactIM requestor = null;
					// The first stored contact whose identifier matches the sender's bare JID
					// becomes the requestor. Otherwise a contact object is built from the JID
					// alone.
					List<MailClient.Storage.Application.Contact.ContactIM> find = new List<MailClient.Storage.Application.Contact.ContactIM>(ContactItem.FindContactIMBySpecificUin(iq.From.Bare));

					foreach (MailClient.Storage.Application.Contact.ContactIM cim in find) {
						requestor = cim;
						break;
					}

					if (requestor == null)
						requestor = new MailClient.Contact.ContactIM(MailClient.IM.Common.GetDisplayName(iq.From), MailClient.IM.Common.GuessIMType(iq.From), iq.From.Bare, string.Empty, iq.From.Bare, MailClient.IM.Common.GetSuitableIMAccount(jabberClient), OnlineStatus.Online, string.Empty, string.Empty, null);

					IMManager.Instance.FileTransferManager.OnIncomingTransferRequested(new FileTransferRequestEventArgs(requestor, FileTransferType.OutOfBand, filename, oob.Desc, iq));
				}
			}
		}

		/// <summary>
		/// Sends a request to receive the file
		/// </summary>
		/// <param name="fileName">Full path to the file</param>
		/// <param name="iq">Incoming iq</param>
		public void StartReceivingFile(string originalName, string fileName, IQ iq) {
			// These locals are shared with the worker delegate and the WebClient event handlers,
			// which set them.
			bool canceledInTheMiddle = false;
			bool error = false;
			Exception exception = null;
			OOB oobQuery = (OOB)iq.Query;

			// The transfer manager receives a lowercased path, but the download itself is written
			// to fileName unchanged.
			IMManager.Instance.FileTransferManager.StartIncomingFileTransfer(originalName, fileName.ToLower(), 0, delegate(object sender2, DoWorkEventArgs e) {
				BackgroundWorker worker = sender2 as BackgroundWorker;

				try {
					Uri uri = new Uri(oobQuery.Url);

					// Missing target folders are created so the download does not fail on a new
					// path.
					if (!Directory.Exists(Path.GetDirectoryName(fileName)))
						Directory.CreateDirectory(Path.GetDirectoryName(fileName));
					
					WebClient client = new WebClient();
					AutoResetEvent evnt = new AutoResetEvent(false);

					// Completion records the error and cancel state before releasing the worker,
					// so the checks after WaitOne see them.
					client.DownloadFileCompleted += delegate(object token, AsyncCompletedEventArgs ea) {
						exception = ea.Error;
						canceledInTheMiddle = ea.Cancelled;
						evnt.Set();
					};

					// support for cancelling downloads
					client.DownloadProgressChanged += delegate(object token, DownloadProgressChangedEventArgs ea) {
						// CancelAsync ends the download through DownloadFileCompleted, which then
						// releases the wait.
						if (worker.CancellationPending) {
							client.CancelAsync();
							canceledInTheMiddle = true;
						} else
							worker.ReportProgress(ea.ProgressPercentage,
								new FileTransferProgressInfo(ea.BytesReceived, ea.TotalBytesToReceive, string.Empty));
					};

					client.DownloadFileAsync(uri, fileName);
					// Blocks the worker until the download finishes, fails or is cancelled.
					evnt.WaitOne();

					// Rethrowing routes download failures into the catch below, which sets error.
					if (exception != null)
						throw exception;

					// A successful download is acknowledged by turning the incoming IQ into a
					// result addressed back to the sender.
					iq.To = iq.From;
					iq.From = jabberClient.JID;
					iq.Type = IQType.result;

					jabberClient.Tracker.BeginIQ(iq, new IqCB(OnResultOOB), jabberClient.JID);
				} catch (SystemException ex) {
					error = true;
					exception = ex;
				} finally {
					// On failure or cancellation, the sender gets a 404 item-not-found error of
					// type cancel, built on the same IQ.
					if (error || canceledInTheMiddle) {
						iq.To = iq.From;
						iq.From = jabberClient.JID;
						iq.Type = IQType.error;
						iq.Error.Code = 404; // not found
						iq.Error.SetAttribute("type", "cancel");

						System.Xml.XmlElement notacc = iq.OwnerDocument.CreateElement("item-not-found", "urn:ietf:params:xml:ns:xmpp-stanzas");
						iq.Error.AppendChild(notacc);

						jabberClient.Tracker.BeginIQ(iq, new IqCB(OnResultOOB), jabberClient.JID);

						// if there was an error, this method is finished.
						worker.CancelAsync();

						// Error results in dowork method of background worker throwing exception
						// The following cancellation allows us to complete the work without exception
						if (error) {
							worker.CancelAsync();
						}
					}
				}
			});
		}

		/// <summary>
		/// Sends a refusal to the given IQ request
		/// </summary>
		/// <param name="iq">Incoming iq</param>
		public void DeclineFile(IQ iq) {
			// The refusal is a 406 not-acceptable error of type modify. The query is copied before
			// the type change and put back afterwards, so the reply still carries the original oob
			// element. The condition element is then appended to a copy of the error, and that
			// copy replaces the error.
			iq.To = iq.From;
			iq.From = jabberClient.JID;

			System.Xml.XmlNode query = iq.Query.Clone();
			iq.Type = IQType.error;
			iq.Error.Code = 406; // not acceptable
			iq.Error.SetAttribute("type", "modify");
			System.Xml.XmlNode errorChildren = iq.Error.Clone();

			iq.Query = (System.Xml.XmlElement)query;
			System.Xml.XmlElement notacc = iq.OwnerDocument.CreateElement("not-acceptable", "urn:ietf:params:xml:ns:xmpp-stanzas");
			errorChildren.AppendChild(notacc);

			iq.Error = (Error)errorChildren;

			jabberClient.Tracker.BeginIQ(iq, new IqCB(OnResultOOB), jabberClient.JID);
		}
	}
}
