using System;
using System.Net;

namespace MailClient.CalDav.ProtocolCommands
{
	#region DeleteCommand

	/// <summary>
	/// This class is used to delete item on the server
	/// If the etag is set, the If-Match header is used
	/// </summary>
	internal sealed class DeleteCommand : ICommand
	{
		#region Constructor
		public DeleteCommand(Uri uri, string etag) {
			this.uri = uri;
			this.etag = etag;
		}

		public DeleteCommand(MailClient.Storage.Data.IScheduleRepositoryItem item)
			: this(new Uri((string)item.UniqueId), item.VersionId as string) {
		}
		#endregion

		#region ICommand Members
		public Uri Uri {
			get { return this.uri; }
		}

		/// <summary>
		/// Without an etag the delete is unconditional. With one, the server deletes only if the
		/// item still has that version.
		/// </summary>
		public HttpWebResponse Execute(HttpWebRequest request) {
			request.Method = "DELETE";
			if (!string.IsNullOrEmpty(this.etag))
				request.Headers.Add("If-Match", etag);
			var response = request.GetResponse() as HttpWebResponse;
			return response;
		}

		public IResponse CreateResponse(HttpWebResponse response) {
			return new DeleteResponse(response);
		}
		#endregion

		#region Private Fields
		Uri uri;
		string etag;
		#endregion
	}
	#endregion
}
