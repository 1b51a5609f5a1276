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
        _objClient.GetMessenger().GetMessage += (s, e) => Print("message", e.Status, SipcCodeDefine.getSidFromUri(e.endpoints), e.Message);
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
        }
    }

    static void Print(string p_strKind, params object[] p_objValues)
    {
        lock (typeof(TestDriver))
            Console.WriteLine(p_strKind + " " + string.Join(" ", p_objValues));
    }
}
