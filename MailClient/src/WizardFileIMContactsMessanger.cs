/*
 * Mutable holder for one instant-messaging contact in a wizard: its nickname, the chosen action,
 * an optional contact to pair with, and a tag supplied by the caller.
 */
using System;
using MailClient.Storage.Application.Contact;

namespace MailClient
{
    public class WizardFileIMContactsMessanger
    {
        private string _nickName;
        /// <summary>
        /// Holds the constructor's action as a nullable int; the separate WizardContactAction
        /// property is not set by the constructor and keeps the enum default until assigned.
        /// </summary>
        private int? _rAction;
        /// <summary>
        /// Stays null until a caller sets it; PairWith is likewise null until assigned.
        /// </summary>
        private int? _rPairWith;
        private object _tag;

        private ContactItem _pairWith;
        private WizardContactAction _wizardContactAction;

        public WizardFileIMContactsMessanger(string NickName, WizardContactAction Action, object Tag)
        {
            _nickName = NickName;
            _rAction = (int)Action;
            _tag = Tag;
        }

        public string NickName
        {
            get { return _nickName; }
            set { _nickName = value; }
        }

        public int? RAction
        {
            get { return _rAction; }
            set { _rAction = value; }
        }

        public int? RPairWith
        {
            get { return _rPairWith; }
            set { _rPairWith = value; }
        }

        public ContactItem PairWith
        {
            get { return _pairWith; }
            set { _pairWith = value; }
        }

        public WizardContactAction WizardContactAction
        {
            get { return _wizardContactAction; }
            set { _wizardContactAction = value; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
    }
}
