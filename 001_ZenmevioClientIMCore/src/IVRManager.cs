/*
 * Tracks the participants of one voice-chat session and drives its signalling through SipcApp. The
 * starter builds one WAITING entry per invited URI and sends the invitations. The invited side
 * holds a single CONFIRMED entry built from the incoming call id and sequence number, and answers
 * with Accept or Decline. Start then cancels anyone still waiting and starts the chat with the
 * SIDs of the confirmed users.
 */
using System;
using System.Timers;
using System.Collections;

using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.App;

namespace Zenmevio.Client.IMCore
{
    /// <summary>
    /// One participant: its URI, its invitation state, and the call id and sequence number used to
    /// address it.
    /// </summary>
    public class IVRUserClass
    {
        public string uri;
        public RelationStatus status;
        public long callid;
        public int cseq;
    }

    public class IVRManager
    {
        public ArrayList uri_list = new ArrayList();
        public long _ID;
        public RelationStatus Status;
        public bool isStarter = false;
        public DateTime _StartTime;
        private SipcApp _app;
        private bool _isAlreadyStart = false;

        /// <summary>
        /// Each invitee gets its own call id, separate from the session id stored in _ID.
        /// </summary>
        internal IVRManager(SipcApp app, string[] user_list)
        {
            this.isStarter = true;
            this._app = app;
            this._ID = Common.GetCallID();
            this._StartTime = DateTime.Now;
            IVRUserClass iu;
            foreach (string u in user_list)
            {
                iu = new IVRUserClass();
                iu.uri = u;
                iu.status = RelationStatus.WAITING;
                iu.callid = Common.GetCallID();
                this.uri_list.Add(iu);
            }
        }

        internal IVRManager(long callid, int cseq, SipcApp app, string uri)
        {
            this.isStarter = false;
            this._app = app;
            this._ID = Common.GetCallID();
            this._StartTime = DateTime.Now;
            IVRUserClass iu = new IVRUserClass();
            iu.uri = uri;
            iu.status = RelationStatus.CONFIRMED;
            iu.callid = callid;
            iu.cseq = cseq;
            this.uri_list.Add(iu);
        }

        /// <summary>
        /// Returns the URI only when the session has exactly one participant; otherwise returns
        /// null.
        /// </summary>
        internal string GetIVRSessionUri()
        {
            if (uri_list == null) return null;
            if (uri_list.Count != 1) return null;
            IVRUserClass iu = uri_list[0] as IVRUserClass;
            if (iu != null) return iu.uri;
            else return null;
        }

        /// <summary>
        /// Sends the ACK under the participant's own URI and call id, using the sequence number the
        /// caller passes in.
        /// </summary>
        internal void ACKResponse(IVRUserClass ivruser, int nSeq)
        {
            _app.ACK_IM_UAC(ivruser.uri, ivruser.callid, nSeq);
        }

        /// <summary>
        /// Every invitee receives the full participant list, each under its own call id.
        /// </summary>
        public void Invite()
        {
            string[] userlist = new string[uri_list.Count];
            for (int n = 0; n < uri_list.Count; n++)
            {
                IVRUserClass iu = uri_list[n] as IVRUserClass;
                if (iu != null)
                    userlist[n] = iu.uri;
            }
            foreach (IVRUserClass iu in uri_list)
            {
                _app.INVITE_IM(iu.uri, userlist, iu.callid, 0, SipcApp.SessionType.VECHAT);
            }
        }

        public void Cancel()
        {
            foreach (IVRUserClass iu in uri_list)
            {
                _app.CANCEL_IM(iu.uri, iu.callid, 0);
            }
        }

        /// <summary>
        /// Only the invited side answers, and only for its single entry. Decline sends 504 where
        /// Accept sends 200.
        /// </summary>
        public void Accept()
        {
            if (isStarter)
                return;
            if (uri_list.Count != 1)
                return;
            IVRUserClass iu = uri_list[0] as IVRUserClass;
            _app.INVITE_RSP(200, iu.uri, iu.callid, iu.cseq, SipcApp.SessionType.VECHAT);
        }

        public void Decline()
        {
            if (isStarter)
                return;
            if (uri_list.Count != 1)
                return;
            IVRUserClass iu = uri_list[0] as IVRUserClass;
            _app.INVITE_RSP(504, iu.uri, iu.callid, iu.cseq, SipcApp.SessionType.VECHAT);
        }

        /// <summary>
        /// Runs once: a second call returns 1 without doing anything. Returns 0 when nobody
        /// confirmed; otherwise returns the number of confirmed users passed to StartVoiceChat.
        /// Example: two CONFIRMED and one WAITING entry cancel one invitation and return 2.
        /// </summary>
        public int Start()
        {
            if (_isAlreadyStart)
                return 1;

            _isAlreadyStart = true;

            // 收集好有状态的通讯录条目
            ArrayList cf_uri_list = new ArrayList();
            foreach (IVRUserClass iu in uri_list)
            {
                if (iu.status == RelationStatus.CONFIRMED) cf_uri_list.Add(SipcCodeDefine.getSidFromUri(iu.uri));
                if (iu.status == RelationStatus.WAITING) _app.CANCEL_IM(iu.uri, iu.callid, 0);
            }
            if (cf_uri_list.Count == 0)
                return 0;
            string[] users = new string[cf_uri_list.Count];
            cf_uri_list.CopyTo(users);

            _app.StartVoiceChat(_ID, DateTime.Now, users);

            return cf_uri_list.Count;
        }
    }
}
