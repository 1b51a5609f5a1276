using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Xunit;
using Zenmevio.Client.Mobile.Poom;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Mobile.Utility.History;

namespace Zenmevio.Tests
{
    public class UtilityTests
    {
        public UtilityTests()
        {
            TestEnv.EnsureAppConfig();
        }

        [Fact]
        public void ApplicationConfiguration_WriteThenRead_KeepsPCDebugAndMobileNo()
        {
            var config = new ApplicationConfiguration();
            string path = Path.Combine(ToolsUtility.ApplicationPath2, "ApplicationConfig.xml");
            try
            {
                ToolsUtility._AppConfig = new ApplicationConfig();
                ToolsUtility._AppConfig.NET = false;
                ToolsUtility._AppConfig.MobileNo = "13900000007";
                config.WriteConfig();

                config.ReadConfig();
                Assert.False(ToolsUtility._AppConfig.NET);
                Assert.Equal("13900000007", ToolsUtility._AppConfig.MobileNo);
                Assert.True(ToolsUtility._AppConfig.Environment);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void IOManager_SaveConfigure_ThenLoadConfigure()
        {
            var saved = ToolsUtility.ioManager.DefaultConfigure();
            saved.MsgShake = true;
            saved.Extend_Status = "meeting";
            saved._StatuType = StatusType.Busy;
            saved._groupType = GroupType.Statu;
            string file = Path.Combine(ToolsUtility.ApplicationPath, "CacheFile\\Configure.xml");
            File.Delete(file);
            ToolsUtility.ioManager.SaveConfigure(saved);
            Assert.True(TestEnv.Until(() => File.Exists(file) && new FileInfo(file).Length > 0));

            Configure loaded = ToolsUtility.ioManager.LoadConfigure();
            Assert.Equal("meeting", loaded.Extend_Status);
            Assert.True(loaded.MsgShake);
            Assert.Equal(StatusType.Busy, loaded._StatuType);
            Assert.Equal(GroupType.Statu, loaded._groupType);
        }

        [Fact]
        public void HistoryManager_WriteReadAndDelete()
        {
            string sid = "hist" + Guid.NewGuid().ToString("N");
            var first = new HistoryData { _SentTime = new DateTime(2024, 5, 6, 7, 8, 9), _MessageType = HistoryMessageType.Sms, FromName = "Li", ToName = "Wang", Message = "hello" };
            var second = new HistoryData { _SentTime = new DateTime(2024, 5, 6, 10, 0, 0), _MessageType = HistoryMessageType.Message, FromName = "Wang", ToName = "Li", Message = "hi", Extra01 = "x" };
            string file = Path.Combine(ToolsUtility.ApplicationPath, sid + ".txt");
            HistoryManager.WriterHistory(new ArrayList { first }, sid, 0);
            Assert.True(TestEnv.Until(() => File.Exists(file)));
            long length = new FileInfo(file).Length;
            HistoryManager.WriterHistory(new ArrayList { first, second }, sid, 1);
            Assert.True(TestEnv.Until(() => new FileInfo(file).Length > length));

            ArrayList read = HistoryManager.ReadHistoryInfo(0, 10, sid);
            Assert.Equal(2, read.Count);
            var back = (HistoryData)read[0];
            Assert.Equal(first._SentTime, back._SentTime);
            Assert.Equal(HistoryMessageType.Sms, back._MessageType);
            Assert.Equal("hello", back.Message);
            Assert.Equal("\\", back.Extra01);
            Assert.Equal("x", ((HistoryData)read[1]).Extra01);
            Assert.Single(HistoryManager.ReadHistoryInfo(1, 1, sid));

            HistoryManager.DeleteHistoryInfo(sid);
            Assert.Null(HistoryManager.ReadHistoryInfo(0, 10, sid));
        }

        [Fact]
        public void StringUtilities_SpellWidthAndSuspension()
        {
            Assert.Equal("ZW", ToolsUtility.getSpells("张伟"));
            Assert.Equal("a1", ToolsUtility.getSpells("a1"));
            Assert.Equal("ＡＢ　１", ToolsUtility.ToSBC("AB 1"));
            Assert.Equal("AB 1", ToolsUtility.ToDBC("ＡＢ　１"));
            Assert.Equal("<a&\"", ToolsUtility.InnerParse(ToolsUtility.InnerParse2("<a&\"")));

            using (var bmp = new Bitmap(10, 10))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
                Assert.Equal("short", ToolsUtility.FormatSusoensionString(g, "short", 500, font));
                string cut = ToolsUtility.FormatSusoensionString(g, "a rather long line of text\r\nthat will not fit", 80, font);
                Assert.EndsWith("...", cut);
                Assert.True(g.MeasureString(cut, font).Width <= 80 + 10);
            }
        }

        [Fact]
        public void MobileNumberChecks()
        {
            Assert.Matches(ToolsUtility.reg, "call 13912345678 now");
            Assert.False(ToolsUtility.IsValidMobileNumber(""));
            Assert.True(Zenmevio.Client.Mobile.Utility.ZenmevioUtil.SmsPhoneUtil.IsSendSmsByUnicode("13912345678"));
            Assert.False(Zenmevio.Client.Mobile.Utility.ZenmevioUtil.SmsPhoneUtil.IsSendSmsByUnicode("10086"));
        }

        [Fact]
        public void CNCalendar_StarSignAndZodiacAnimal()
        {
            var calendar = new CNCalendar(new DateTime(2020, 1, 10));
            Assert.Equal("摩羯座", calendar.GetConstellationName());
            Assert.Equal("鼠", calendar.GetLunarAnimal(2020));
            Assert.Equal("白羊座", new CNCalendar(new DateTime(2021, 3, 21)).GetConstellationName());
        }

        [Fact]
        public void PoomLogic_AddFindAndDeletePhoneContact()
        {
            var poom = PoomLogic.GetPoomLogicInstance();
            int before = PoomInterface.ContactsCount;
            CFetionContact contact = poom.AddContactToAddressList("Zhao", "13700000042");
            Assert.NotNull(contact);
            Assert.Equal(before + 1, PoomInterface.ContactsCount);
            Assert.Equal("Zhao", poom.GetAddressListNameByPhoneNumber("13700000042"));

            Assert.True(poom.DeleteContactFromAddressList(contact));
            Assert.Equal(string.Empty, poom.GetAddressListNameByPhoneNumber("13700000042"));
        }
    }
}
