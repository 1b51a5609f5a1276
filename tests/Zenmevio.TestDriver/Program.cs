using System;
using System.Net;
using System.Threading;
using Zenmevio.Client.IMCore;
using Zenmevio.Client.Mobile.Utility;

/// <summary>
/// The second user of a test: logs in through the IM core with the number given, prints what its
/// managers raise, one line an event, and carries out the commands it reads, one a line.
/// Zenmevio.TestDriver &lt;number&gt; &lt;server http host:port&gt;
/// </summary>
static class TestDriver
{
    static NetClient _objClient;
    /// <summary>The voice-call invitation not yet answered, and the last share-content offer.</summary>
    static long _lngIvrId;
    static ShareContentEventArgs _objOffer;

    static void Main(string[] args)
    {
        ThreadPool.SetMinThreads(32, 32);
        new ApplicationConfiguration().ReadConfig();
        ToolsUtility._AppConfig.MobileNo = args[0];
        ToolsUtility._AppConfig.NET = false;
        WebRequest.DefaultWebProxy = new WebProxy("http://" + args[1]);
        _objClient = ManagerInstance.IMCoreNetClient;
        _objClient.GetRegistrationManager().RegistrationStageChanged += (s, e) => Print("stage", e.NextStage, e.RegEvent);
        _objClient.GetContactManager().ContactChanged += (s, e) => Print("contact", e.Event, e.Status);
        _objClient.GetContactManager().PresenceChanged += (s, e) =>
        {
            foreach (UserInfo u in e.TargetUserInfoList)
                Print("presence", u.contact._Sid, u.contact._statuType);
        };
        _objClient.GetContactManager().ContactNotified += (s, e) =>
        {
            foreach (AddBuddyApplicationClass a in e.UserInfos.AddBuddyApplication)
                Print("apply", a.uri);
        };
        _objClient.GetMessenger().GetMessage += (s, e) =>
        {
            if (e.Status == MessengerStatus.GetIVRInvite)
                _lngIvrId = e.IVRID;
            Print("message", e.Status, SipcCodeDefine.getSidFromUri(e.endpoints), e.Message);
        };
        // share <status> <type> <file name> <the bytes downloaded, in Base64> <url>
        _objClient.GetMessenger().ShareContentChanged += (s, e) =>
        {
            if (e.StatusType == ShareContentEventType.Request)
                _objOffer = e;
            Print("share", e.StatusType, e.type, e.filename, e.filestream == null ? "" : Convert.ToBase64String(e.filestream), e.url);
        };
        _objClient.GetHttpManager().PortraitChanged += (s, e) => Print("portrait", e.StatusType, e.type, SipcCodeDefine.getSidFromUri(e.uri));
        _objClient.GetPGGroupManager().GroupsChanged += (s, e) =>
        {
            if (e.PGGroupArr != null)
                foreach (PGGroup g in e.PGGroupArr.Values)
                    Print("pggroup", e.Action, g.Uri, g.MemberUri);
        };
        _objClient.GetRegistrationManager().Login();
        for (string strLine; (strLine = Console.ReadLine()) != null && strLine != "quit"; )
        {
            try
            {
                Run(strLine.Split(' '));
            }
            catch (Exception ex)
            {
                Print("error", strLine, ex.Message);
            }
        }
        _objClient.GetRegistrationManager().Logout();
        Environment.Exit(0);
    }

    /// <summary>Carries out one command: its name, then its arguments.</summary>
    static void Run(string[] p_strArgs)
    {
        switch (p_strArgs[0])
        {
            case "say":
                UserInfo objBuddy = ContactManager._Contacts.GetUserInfoFromSid(p_strArgs[1]);
                _objClient.GetMessenger().GetIMManager(objBuddy.contact._Uri).SendMessage(string.Join(" ", p_strArgs, 2, p_strArgs.Length - 2), false, false);
                break;
            case "answer":
                // answer <uri> 1|0: accepts or declines that user's add-buddy request.
                UserInfo objRequester = new UserInfo();
                objRequester.contact._Uri = p_strArgs[1];
                objRequester.contact._relation_status = p_strArgs[2] == "1" ? RelationStatus.WE_AGREED : RelationStatus.WE_REJETCED;
                _objClient.GetContactManager().HandleContactRequest(objRequester);
                break;
            case "ivr": // ivr accept|decline: answers the next voice-call invitation, waiting for it
                while (_lngIvrId == 0)
                    Thread.Sleep(50);
                IVRManager objIvr = (IVRManager)Messenger.IVRManagerList[_lngIvrId.ToString()];
                _lngIvrId = 0;
                if (p_strArgs[1] == "accept")
                    objIvr.Accept();
                else
                    objIvr.Decline();
                break;
            case "download": // downloads the last share-content offer, a file or a voice clip
                if (_objOffer.type == SendItemType.DownLoadVoiceClipFile)
                    _objClient.GetHttpManager().DownloadVoiceClipFile(_objOffer.ID, _objOffer.filename, _objOffer.url, _objOffer.uri, _objOffer.fileid);
                else
                    _objClient.GetHttpManager().DownloadFile(_objOffer.ID, _objOffer.filename, _objOffer.url, _objOffer.uri, _objOffer.fileid);
                break;
            case "freeze": // stops this process (SIGSTOP), which answers nothing from then on; says "frozen"
                System.Diagnostics.Process.Start("sh", "-c \"kill -STOP " + System.Diagnostics.Process.GetCurrentProcess().Id + "; echo frozen\"");
                break;
            case "reject": // turns down the last share-content offer
                _objClient.GetMessenger().GetIMManager(_objOffer.uri).CancelFile(_objOffer.fileid, _objOffer.url);
                break;
        }
    }

    static void Print(string p_strKind, params object[] p_objValues)
    {
        lock (typeof(TestDriver))
            Console.WriteLine(p_strKind + " " + string.Join(" ", p_objValues));
    }
}
