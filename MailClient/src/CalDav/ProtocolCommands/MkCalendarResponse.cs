/*
 * Wraps the reply to a calendar-creation request. Only 201 Created counts as success. A 207 reply
 * is handed to a MultiStatusResponse for its body, and any other status closes the response at
 * once. ParseResponse reads nothing and returns true.
 */
using System.Net;
using MailClient.Resources.Protocols;

namespace MailClient.CalDav.ProtocolCommands
{
    internal sealed class MkCalendarResponse : XmlResponse
    {
		/// <summary>
		/// 207 is the WebDAV multi-status code, cast from its number.
		/// </summary>
		private const HttpStatusCode MultiStatusCode = (HttpStatusCode)207;

		private string statusMessage = null;
		/// <summary>
		/// Holds 0 until the constructor copies the real status.
		/// </summary>
		private HttpStatusCode statusCode = new HttpStatusCode();
		private MultiStatusResponse multiStatusResponse;

		public override bool Success
		{
			get { return this.statusCode == HttpStatusCode.Created; }
		}

		public override string StatusMessage
		{
			get { return this.statusMessage; }
		}

		public override System.Net.HttpStatusCode StatusCode
		{
			get { return this.statusCode; }
		}

        public MkCalendarResponse(HttpWebResponse response) : base(response)
        {
            this.statusCode = response.StatusCode;
            this.statusMessage = response.StatusDescription;

            if (this.statusCode == MultiStatusCode)
            {
                this.multiStatusResponse = new MultiStatusResponse(response);
            }
            else
            {
                response.Close();
            }
        }

		protected override bool ParseResponse(HttpWebResponse response)
		{
			return true; 
		}
	}
}
