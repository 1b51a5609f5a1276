using System.IO;
using System.Text;
using Xunit;
using Zenmevio.Client.Mobile.AutoUpdater.Common;

namespace Zenmevio.Tests
{
    public class AutoUpdaterTests
    {
        const string Description =
            "<SP S_I=\"IM\" S_V=\"2.5\" S_U=\"http://127.0.0.1/\" S_S=\"300\" S_CV=\"2.1\" S_A=\"0\">" +
            "<CS><C C_N=\"core.dll\" C_V=\"2.5\" C_P=\"core.dll\" C_U=\"u1\" C_S=\"100\" C_A=\"1\" />" +
            "<C C_N=\"ui.dll\" C_V=\"2.4\" C_P=\"ui.dll\" C_U=\"u2\" C_S=\"200\" C_A=\"0\" /></CS></SP>";

        [Fact]
        public void VersionDescription_RoundTripsThroughToXml()
        {
            var parsed = new VersionDescription(new MemoryStream(Encoding.UTF8.GetBytes(Description)));
            var buffer = new MemoryStream();
            Assert.True(parsed.ToXml(buffer));
            var again = new VersionDescription(new MemoryStream(buffer.ToArray()));

            Assert.Equal(2.5, again.dblVersion);
            Assert.Equal(2.1, again.dblCompatibleVersion);
            Assert.Equal(2, again.objComponents.intCount);
            Assert.Equal("ui.dll", again.objComponents[1].strName);
            Assert.Equal(2.4, again.objComponents[1].dblVersion);
            Assert.Equal(200, again.objComponents[1].dblSize);
        }
    }
}
