/*
 * Internal contract for folder access control. It checks for an ACL, reads the ACL with its
 * privilege map and restrictions through out parameters, searches principals, and writes the ACL
 * back.
 */
using System.Collections.Generic;
using MailClient.Accounts;
using MailClient.Storage.Application;
using MailClient.Contact;
using MailClient.Attachments;
using MailClient.AccessControl;

namespace MailClient.Storage.Synchronization
{
	internal interface IAccessControlSynchronizer
	{
		bool HasAcl(Folder folder);

		void GetAcl(Folder folder, out PrivilegeMap privilegeMap, out Restrictions restrictions, out AccessControlList acl);

		void GetPrincipals(Folder folder, string searchString, out IList<PrincipalReference> principals);

		void SetAcl(Folder folder, AccessControlList acl);
	}
}
