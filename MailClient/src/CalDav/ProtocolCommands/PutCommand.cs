using System;
using System.IO;
using System.Net;
using System.Text;

namespace MailClient.CalDav.ProtocolCommands
{
	#region PutCommand

	/// <summary>
	/// This class represents the PUT method that is sent to the server.
	/// If the put command is used to replace existing resource, the header If-Match is used
	/// where we check the current tag of resource and that tag is sent. If the resource is new
	/// the If-None-Match header is used and value is set to '*' 
	/// </summary>
	internal sealed class PutCommand : ICommand
	{
		#region Constructor
		public PutCommand(Uri path, string versionId, string content, string contentType)
			: this(path, versionId, content, contentType, false) {
		}

		/// <summary>
		/// Writes the event's calendar to the address; its stored ETag, if any, is the precondition.
		/// </summary>
		public PutCommand(string path, MailClient.Storage.Application.Event.EventItem item)
			: this(new Uri(path), item.DataObject.VersionId as string, item.Calendar.Compose(), "text/calendar; charset=utf-8") {
		}

		public PutCommand(Uri path, string versionId, string content, string contentType, bool overwrite) {
			this.uri = path;
			this.versionId = versionId;
			this.content = content;
			this.contentType = contentType;
			this.overwrite = overwrite;
		}
		#endregion

		#region ICommand Members
		public Uri Uri {
			get { return this.uri; }
		}

		/// <summary>
		/// With overwrite set, no precondition header is sent and the server replaces whatever is
		/// there. Otherwise a known version sends If-Match, so the write succeeds only if the
		/// resource is unchanged. No version sends If-None-Match "*", so the write succeeds only if
		/// nothing exists yet.
		/// </summary>
		public HttpWebResponse Execute(HttpWebRequest request) {
			request.Method = "PUT";
			request.ContentType = this.contentType;
			if (!this.overwrite) {
				if (!string.IsNullOrEmpty(this.versionId))
					request.Headers.Add("If-Match", this.versionId);
				else
					request.Headers.Add("If-None-Match", "*");
			}
			string content = this.content;

			// The length is taken from the UTF-8 bytes, not the string, because characters outside
			// ASCII take more than one byte.
			byte[] contentData = Encoding.UTF8.GetBytes(content);
			request.ContentLength = contentData.Length;
			using (Stream s = request.GetRequestStream()) {
				s.Write(contentData, 0, contentData.Length);
			}

			// GetResponse throws WebException for error statuses such as a failed precondition, so
			// callers see those as exceptions rather than as a returned response.
			HttpWebResponse response = request.GetResponse() as HttpWebResponse;
			return response;
		}

		public IResponse CreateResponse(HttpWebResponse response) {
			return new PutResponse(response, this);
		}
		#endregion

		#region Private Fields
		Uri uri;
		string versionId;
		string content;
		string contentType;
		bool overwrite;
		#endregion
	}
	#endregion
}
