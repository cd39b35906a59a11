using System.Collections.Generic;
using System.IO;

using GalraLin.Internal;
using GalraLin.SDK;
using Xunit;

namespace GalraLin.Tests
{
    public class SignInTests
    {
        [Fact]
        public void LoginWithDeviceGivesPlayerTokenAndInfodesk()
        {
            Sdk.SignOut();
            var result = Sdk.Wait(cb => NZAuth.Login("device", cb));
            Assert.Equal(200, result.code);
            Assert.True(NZAuth.isAuthorized);
            Assert.StartsWith("p", NZLocalPlayer.currentPlayer.playerId);
            Assert.StartsWith("zat-", NZAuth.accessToken);
            Assert.Equal(NZAccount.NZIdpCode.Device, NZAuth.account.idpCode);
            Assert.Equal(NZInfodesk.NZInfodeskAppServiceStatus.Open, NZInfodesk.currentInfodesk.appServiceStatus);
            Assert.Equal("Welcome", NZInfodesk.currentInfodesk.notices[0].message);
        }
    }
}
