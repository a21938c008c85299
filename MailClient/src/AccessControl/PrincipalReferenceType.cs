/*
 * Lists the principals an access rule can target, with explicit numeric values that are not in
 * declaration order.
 */
namespace MailClient.AccessControl
{
    using System;

    public enum PrincipalReferenceType
    {
        All = 0,
        Authenticated = 1,
        Uri = 6,
        Owner = 3,
        Group = 4,
        Self = 5,
        Unauthenticated = 2
    }
}
