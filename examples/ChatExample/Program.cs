using System;
using System.Net;
using System.Threading;
using Zenmevio.Client.IMCore;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Net.Mcp;

/// <summary>
/// One user of the IM core against the stand-in server: logs in with the number given, prints
/// its contact list and their presence, sends a message to a buddy (by sid or number) and prints
/// the messages it receives until the time limit, then logs out.
/// ChatExample &lt;number&gt; &lt;server http host:port&gt; [--to &lt;sid|number&gt; --say &lt;text&gt;] [--seconds &lt;n&gt;]
/// </summary>
class ChatExample
{
    static void Main(string[] args)
    {
        string strNumber = args[0], strTo = null, strSay = null;
        int intSeconds = 30;
        for (int i = 2; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--to") strTo = args[i + 1];
            else if (args[i] == "--say") strSay = args[i + 1];
            else if (args[i] == "--seconds") intSeconds = int.Parse(args[i + 1]);
        }
        // As ApplicationConfig.xml with PCDebug="true" and the number; the navigation request
        // reaches the stand-in server as the process's HTTP proxy.
        new ApplicationConfiguration().ReadConfig();
        ToolsUtility._AppConfig.MobileNo = strNumber;
        ToolsUtility._AppConfig.NET = false;
        WebRequest.DefaultWebProxy = new WebProxy("http://" + args[1]);

        NetClient objClient = ManagerInstance.IMCoreNetClient;
        RegistrationManager objRegistration = objClient.GetRegistrationManager();
        var objEnded = new ManualResetEvent(false);
        var objContacts = new ManualResetEvent(false);
        objRegistration.RegistrationStageChanged += (s, e) =>
        {
            Console.WriteLine("stage " + e.NextStage + " " + e.RegEvent);
            if (e.NextStage == RegistrationStage.Error || e.RegEvent == RegistrationManagerEvent.ForceExited)
                objEnded.Set();
        };
        objClient.GetContactManager().ContactChanged += (s, e) =>
        {
            if (e.Event != Event.GetContactList || e.Status != 200)
                return;
            foreach (UserInfo u in ContactManager._Contacts.GetUserInfoArray())
                Console.WriteLine("contact " + u.contact._Sid + " " + u.contact.GetNickName + " " + u.contact._statuType);
            objContacts.Set();
        };
        objClient.GetContactManager().PresenceChanged += (s, e) =>
        {
            foreach (UserInfo u in e.TargetUserInfoList)
                Console.WriteLine("presence " + u.contact._Sid + " " + u.contact._statuType);
        };
        objClient.GetMessenger().GetMessage += (s, e) =>
        {
            if (e.Status == MessengerStatus.GetNewMessage || e.Status == MessengerStatus.OfflineMessage)
                Console.WriteLine("message " + SipcCodeDefine.getSidFromUri(e.endpoints) + " " + e.Message);
        };

        objRegistration.Login();
        if (strTo != null && strSay != null && objContacts.WaitOne(intSeconds * 1000, false))
        {
            UserInfo objBuddy = ContactManager._Contacts.GetUserInfoFromSid(strTo);
            foreach (UserInfo u in ContactManager._Contacts.GetUserInfoArray())
                if (u.contact.MobileNo == strTo)
                    objBuddy = u;
            if (objBuddy == null)
                Console.WriteLine("no buddy " + strTo);
            else
                objClient.GetMessenger().GetIMManager(objBuddy.contact._Uri).SendMessage(strSay, false, false);
        }
        objEnded.WaitOne(intSeconds * 1000, false);
        objRegistration.Logout();
        Environment.Exit(0);
    }
}
