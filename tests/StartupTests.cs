using ServerStandIn;
using UnityEngine;
using Xunit;
using ZenriRo.MPShooter;

public class StartupTests
{
    [Fact]
    public void FirstRunMakesTheDefaultUserAndReachesTheMenu()
    {
        TestSetup.FreshEngine();
        using (var server = GameServerStandIn.Start())
        {
            TestSetup.BootToMenu(server);
            Assert.Equal(SystemInfo.deviceName, dfHost.Find("NameLabel").GetComponent<dfLabel>().Text);
            Assert.Equal(1000, Env.localUser.inventory.money.softCurrency);
        }
    }
}
