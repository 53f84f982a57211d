using ServerStandIn;
using UnityEngine;
using Xunit;
using ZenriRo;
using ZenriRo.MPShooter;

public class RegionTests
{
    /// <summary>
    /// Adds a flag sprite and waits up to five seconds for it to get a texture, then returns the
    /// sprite so the test can read the texture's name.
    /// </summary>
    static dfTextureSprite Flag()
    {
        var go = new GameObject("RegionFlagSprite");
        var sprite = go.AddComponent<dfTextureSprite>();
        go.AddComponent<FlagTextureSprite>();
        Assert.True(Engine.RunUntil(() => sprite.Texture != null, 5), "no flag shown");
        return sprite;
    }

    [Fact]
    public void RegionIsLookedUpOnceAndTheFlagShowsItsIconOrUnknown()
    {
        TestSetup.FreshEngine();
        new GameObject("SimpleWWWText").AddComponent<SimpleWWWText>();
        using (var server = GameServerStandIn.Start())
        {
            WWW.proxy = server.url;
            Assert.Equal("unknown", Flag().Texture.name); // this machine has no country: XX, no icon
            // The looked-up region has been stored for later use.
            Assert.Equal("XX", PlayerPrefs.GetString("player_region"));
            PlayerPrefs.SetString("player_region", "DE"); // the cached region is used, not looked up again
            // The stored region's icon is named in lower case.
            Assert.Equal("de", Flag().Texture.name);
        }
    }

    [Fact]
    public void ALookUpWithoutACallbackStillCachesTheRegion()
    {
        TestSetup.FreshEngine();
        GetPlayerRegion.GetRegion(null, true);   // no web helper: nothing to look up with
        Assert.False(PlayerPrefs.HasKey("player_region"));
        new GameObject("SimpleWWWText").AddComponent<SimpleWWWText>();
        using (var server = GameServerStandIn.Start())
        {
            WWW.proxy = server.url;
            // A null callback still sends the request and stores its answer.
            GetPlayerRegion.GetRegion(null, true);
            Assert.True(Engine.RunUntil(() => PlayerPrefs.HasKey("player_region"), 5), "the region was not cached");
            Assert.Equal("XX", PlayerPrefs.GetString("player_region"));
        }
    }
}
