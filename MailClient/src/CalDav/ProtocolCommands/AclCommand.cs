/*
 * Builds a WebDAV ACL request for one resource. The constructor writes the access control list as
 * the XML request body, and the request is sent to that URI with the ACL method and a Depth 0
 * header. The reply is wrapped in an AclResponse.
 */
using System;
using System.Net;

using MailClient.CalDav.AccessControl;
using MailClient.AccessControl;

namespace MailClient.CalDav.ProtocolCommands
{
	// Note: always uses Depth 0
	internal class AclCommand : XmlRequestCommand
	{
		protected Uri path;

		internal AclCommand (Uri path, AccessControlList acl)
		{
			this.path = path;
			WebDavAcl.Write(this.requestWriter, acl);
		}

		public override Uri Uri
		{
			get { return path; }
		}

		protected override string Method
		{
			get { return "ACL"; }
		}

		public override IResponse CreateResponse(HttpWebResponse response)
		{
			return new AclResponse(response);
		}

		protected override void SetHeaders(HttpWebRequest httpRequest)
		{
			httpRequest.Headers.Add("Depth:0");
		}
	}
}
