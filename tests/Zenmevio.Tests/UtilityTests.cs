/*
 * Tests the mobile client's utility layer: ApplicationConfiguration and IOManager persistence,
 * history files, string and number helpers, the Chinese calendar, and the phone and SIM address
 * books. Several saves appear to finish after the call returns, so tests poll with TestEnv.Until
 * before reading files back. The static ToolsUtility state and the files under ApplicationPath are
 * shared across tests, so tests delete their files first or use unique names.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zenmevio.Client.Mobile.Api.Poom;
using Zenmevio.Client.Mobile.Poom;
using Zenmevio.Client.Mobile.Utility;
using Zenmevio.Client.Mobile.Utility.History;

namespace Zenmevio.Tests
{
    public class UtilityTests
    {
        public UtilityTests()
        {
            // xUnit builds a new instance for each test, so the app config is ensured before every
            // test method runs.
            TestEnv.EnsureAppConfig();
        }

        [Fact]
        public void ApplicationConfiguration_WriteThenRead_KeepsPCDebugAndMobileNo()
        {
            var config = new ApplicationConfiguration();
            string path = Path.Combine(ToolsUtility.ApplicationPath2, "ApplicationConfig.xml");
            try
            {
                // Replaces the shared static config so WriteConfig serialises exactly these
                // values.
                ToolsUtility._AppConfig = new ApplicationConfig();
                ToolsUtility._AppConfig.NET = false;
                ToolsUtility._AppConfig.MobileNo = "13900000007";
                config.WriteConfig();

                config.ReadConfig();
                Assert.False(ToolsUtility._AppConfig.NET);
                Assert.Equal("13900000007", ToolsUtility._AppConfig.MobileNo);
                // Environment is never set here, yet it reads back as true.
                Assert.True(ToolsUtility._AppConfig.Environment);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void IOManager_SaveConfigureAndLastSentPhrases_ThenLoadThem()
        {
            var saved = ToolsUtility.ioManager.DefaultConfigure();
            saved.MsgShake = true;
            saved.Extend_Status = "meeting";
            saved._StatuType = StatusType.Busy;
            saved._groupType = GroupType.Statu;
            string file = Path.Combine(ToolsUtility.ApplicationPath, "CacheFile\\Configure.xml");
            // Removing any earlier file means the existence check below can only pass once this
            // save has written.
            File.Delete(file);
            ToolsUtility.ioManager.SaveConfigure(saved);
            Assert.True(TestEnv.Until(() => File.Exists(file) && new FileInfo(file).Length > 0));

            Configure loaded = ToolsUtility.ioManager.LoadConfigure();
            Assert.Equal("meeting", loaded.Extend_Status);
            Assert.True(loaded.MsgShake);
            Assert.Equal(StatusType.Busy, loaded._StatuType);
            Assert.Equal(GroupType.Statu, loaded._groupType);

            // Each phrase sent is saved at the head of the list, back to back: the newest list stays.
            string phrases = Path.Combine(ToolsUtility.ApplicationPath, "CacheFile\\LastSentString.xml");
            var sent = new ArrayList();
            for (int i = 1; i <= 5; i++)
            {
                sent.Insert(0, "p" + i);
                // A copy is passed so that the next Insert cannot change a list already handed to
                // the save.
                ToolsUtility.ioManager.SaveLastSentString(new ArrayList(sent));
            }
            // Five phrases at four bytes each give 20, the size of the file once the full newest
            // list is on disk.
            Assert.True(TestEnv.Until(() => File.Exists(phrases) && new FileInfo(phrases).Length == 5 * 4));
            Thread.Sleep(200); // an older list still on its way would land now
            // The newest list is p5, p4, p3, p2, p1, and it must be what loads.
            Assert.Equal(sent, ToolsUtility.ioManager.LoadLastSentString());
        }

        [Fact]
        public void IOManager_PortraitSavedLoadsInAFreshManager_AndTheDefaultPortraits()
        {
            // A random number in the URI keeps this run from finding a portrait left by an earlier
            // run.
            string uri = "sip:" + new Random().Next(100000, 999999) + "@zenmevio.test;p=1";
            var png = new MemoryStream();
            new Bitmap(5, 5).Save(png, ImageFormat.Png);
            string path = ToolsUtility.ioManager.SavePortrait(uri, "crc42", png.ToArray(), null);
            // The save writes the image bytes plus a ".crc" side file, so the test waits until
            // both are complete.
            Assert.True(TestEnv.Until(() => File.Exists(path) && new FileInfo(path).Length == png.Length && File.Exists(path + ".crc") && new FileInfo(path + ".crc").Length > 0));

            var fresh = new IOManager(); // no portrait in memory: read from disk
            Image portrait = fresh.LoadPortrait(uri, out string crc, out string loaded);
            Assert.Equal(5, portrait.Width);
            Assert.Equal("crc42", crc);
            Assert.Equal(path, loaded);
            // The default portraits are 64 pixels wide, and the mobile buddy portrait is 32.
            Assert.Equal(64, fresh.LoadDefaultPortrait(GenderType.Boy, out string boy).Width);
            Assert.Equal(64, fresh.LoadDefaultPortrait(GenderType.Girl, out string girl).Width);
            Assert.Equal(32, fresh.MobileBuddyPortrait.Width);
        }

        [Fact]
        public void HistoryManager_WriteReadAndDelete()
        {
            // A GUID gives each run its own history file, named sid plus ".txt".
            string sid = "hist" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(ToolsUtility.ApplicationPath, sid + ".txt");
            // Records of one size, sent at times with fractions of a second as DateTime.Now gives.
            var records = new ArrayList();
            for (int i = 0; i < 6; i++)
                records.Add(new HistoryData { _SentTime = new DateTime(2024, 5, 6, 7, 8, 9 + i, 890), _MessageType = i == 0 ? HistoryMessageType.Sms : HistoryMessageType.Message, FromName = "Li", ToName = "Wang", Message = "m" + i, Extra01 = i == 2 ? "x" : null });
            // Writing the first record alone gives the size of the file with one record.
            HistoryManager.WriterHistory(records.GetRange(0, 1), sid, 0);
            Assert.True(TestEnv.Until(() => File.Exists(file) && new FileInfo(file).Length > 0));
            long length = new FileInfo(file).Length;
            // The next ones right after each other, each appending the newest record.
            for (int i = 1; i < records.Count; i++)
                HistoryManager.WriterHistory(records.GetRange(0, i + 1), sid, i);
            // Each record is length minus 3 bytes, and the mark appears once, so six records make
            // 6 × (length − 3) + 3 = 6 × length − 15. This shows each call appended only its
            // newest record.
            Assert.True(TestEnv.Until(() => new FileInfo(file).Length == 6 * length - 5 * 3)); // the file begins with the 3-byte UTF-8 mark

            ArrayList read = HistoryManager.ReadHistoryInfo(0, 10, sid);
            Assert.Equal(new[] { "m0", "m1", "m2", "m3", "m4", "m5" }, read.Cast<HistoryData>().Select(h => h.Message));
            var back = (HistoryData)read[0];
            // The 890 milliseconds are lost on the round trip, so the time reads back to the whole
            // second.
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), back._SentTime);
            Assert.Equal(HistoryMessageType.Sms, back._MessageType);
            // A null Extra01 reads back as a single backslash, while a set value such as "x" comes
            // back unchanged.
            Assert.Equal("\\", back.Extra01);
            Assert.Equal("x", ((HistoryData)read[2]).Extra01);
            // Reading with arguments 1 and 1 returns exactly one record.
            Assert.Single(HistoryManager.ReadHistoryInfo(1, 1, sid));

            HistoryManager.DeleteHistoryInfo(sid);
            // A deleted history reads back as null, not as an empty list.
            Assert.Null(HistoryManager.ReadHistoryInfo(0, 10, sid));
        }

        [Fact]
        public void StringUtilities_SpellWidthAndSuspension()
        {
            // Chinese characters become their initial letters, and other characters pass through
            // unchanged.
            Assert.Equal("ZW", ToolsUtility.getSpells("张伟"));
            Assert.Equal("a1", ToolsUtility.getSpells("a1"));
            // Half-width letters, digits and the space map to their full-width forms, and ToDBC
            // reverses the mapping.
            Assert.Equal("ＡＢ　１", ToolsUtility.ToSBC("AB 1"));
            Assert.Equal("AB 1", ToolsUtility.ToDBC("ＡＢ　１"));
            // InnerParse2 followed by InnerParse must return the original markup-sensitive
            // characters.
            Assert.Equal("<a&\"", ToolsUtility.InnerParse(ToolsUtility.InnerParse2("<a&\"")));

            using (var bmp = new Bitmap(10, 10))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
                Assert.Equal("short", ToolsUtility.FormatSusoensionString(g, "short", 500, font));
                string cut = ToolsUtility.FormatSusoensionString(g, "a rather long line of text\r\nthat will not fit", 80, font);
                Assert.EndsWith("...", cut);
                // The cut text may run up to 10 pixels past the 80 asked for.
                Assert.True(g.MeasureString(cut, font).Width <= 80 + 10);
            }
        }

        [Fact]
        public void MobileNumberChecks()
        {
            // The pattern finds an 11-digit mobile number inside surrounding text.
            Assert.Matches(ToolsUtility.reg, "call 13912345678 now");
            Assert.False(ToolsUtility.IsValidMobileNumber(""));
            Assert.True(Zenmevio.Client.Mobile.Utility.ZenmevioUtil.SmsPhoneUtil.IsSendSmsByUnicode("13912345678"));
            // An 11-digit mobile number uses Unicode sending, while the 5-digit number does not.
            Assert.False(Zenmevio.Client.Mobile.Utility.ZenmevioUtil.SmsPhoneUtil.IsSendSmsByUnicode("10086"));
        }

        [Fact]
        public void CNCalendar_StarSignAndZodiacAnimal()
        {
            var calendar = new CNCalendar(new DateTime(2020, 1, 10));
            // 10 January falls under 摩羯座, and 21 March is the first day counted as 白羊座.
            Assert.Equal("摩羯座", calendar.GetConstellationName());
            Assert.Equal("鼠", calendar.GetLunarAnimal(2020));
            Assert.Equal("白羊座", new CNCalendar(new DateTime(2021, 3, 21)).GetConstellationName());
        }

        [Fact]
        public void PoomLogic_AddFindAndDeletePhoneContact_AndReadASimContact()
        {
            var poom = PoomLogic.GetPoomLogicInstance();
            int before = PoomInterface.ContactsCount;
            CFetionContact contact = poom.AddContactToAddressList("Zhao", "13700000042");
            Assert.NotNull(contact);
            Assert.Equal(before + 1, PoomInterface.ContactsCount);
            Assert.Equal("Zhao", poom.GetAddressListNameByPhoneNumber("13700000042"));

            Assert.True(poom.DeleteContactFromAddressList(contact));
            // After deletion, the lookup returns an empty string, not null.
            Assert.Equal(string.Empty, poom.GetAddressListNameByPhoneNumber("13700000042"));

            // A number with its country code, put on the SIM through the device API.
            IntPtr hSim = IntPtr.Zero;
            SimApi.SimInitialize(0, 0, 0, ref hSim);
            // The entry is written with the raw device API at index 7, so SimInterface must read
            // what it did not write itself.
            SimApi.SimWritePhonebookEntry(hSim, 16, 7, "+8613900000002", "Qian");
            var sim = SimInterface.GetSimInterfaceInstance();
            Assert.True(sim.InitSimHandler());
            AddressListContactBase simContact = sim.GetSimContactByIndex(7);
            Assert.Equal("+8613900000002", simContact.phoneNumber);
            Assert.Equal("Qian", simContact.name);
            // Closed twice, then read again: the next read opens a new handle.
            Assert.True(sim.DisposeSimHandler());
            Assert.True(sim.DisposeSimHandler());
            Assert.Equal("Qian", sim.GetSimContactByIndex(7).name);
            // Deleting index 7 leaves the SIM as it was before the test.
            Assert.True(sim.DeleteSimContact(7));
        }
    }
}
