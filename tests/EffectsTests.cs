/*
 * Checks pooled effects and camera helpers. Each FX component under test is added to an inactive
 * owner, and its fxPrefab field is set through reflection. The owner is then activated and either
 * sent the message the component listens for or destroyed. The effect must appear from the
 * LocalGOCache pool at the owner's position, turn itself off after ObjectDisabler's lifetime, and
 * be the same instance the pool hands out next. The camera tests cover shaking and returning,
 * platformer follow with offset, and a background camera added under the main one.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using ZenriRo;
using ZenriRo.Exorcist2;

public class EffectsTests
{
    /// <summary>
    /// Counts only active clones of the fx prefab, so effects sitting inactive in the pool are not
    /// counted.
    /// </summary>
    static GameObject[] LiveFx() { return Engine.AllObjects().Where(g => g.name == "fx(Clone)" && g.activeSelf).ToArray(); }

    [Theory]
    [InlineData(typeof(OnDieFX), "OnDie")]
    [InlineData(typeof(OnCollectedDamageFX), "OnCollectedDamageRecieved")]
    [InlineData(typeof(DeactivateOnDie), "OnDie")]
    [InlineData(typeof(OnDestroyFX), null)]
    public void FxComesFromThePoolAtTheObjectAndGoesBackWhenDisabled(System.Type type, string message)
    {
        TestSetup.FreshEngine();
        var fx = new GameObject("fx");
        // The prefab stays inactive, so its disabler never runs on the prefab itself.
        fx.SetActive(false);
        fx.AddComponent<ObjectDisabler>().liveTime = 1;
        var owner = new GameObject("owner");
        // The owner stays inactive until fxPrefab is set, so the component already has it when it
        // is enabled.
        owner.SetActive(false);
        owner.transform.position = new Vector3(3, 4, 0);
        type.GetField("fxPrefab").SetValue(owner.AddComponent(type), fx);
        owner.SetActive(true);
        // With no message, OnDestroyFX is triggered by the owner being destroyed.
        if (message != null) owner.SendMessage(message); else Object.Destroy(owner);
        Engine.Step(0.1f);

        var shown = LiveFx();
        Assert.Single(shown);
        Assert.Equal(new Vector3(3, 4, 0), shown[0].transform.position);
        if (type == typeof(DeactivateOnDie)) Assert.False(owner.activeSelf);

        // 1.1 seconds passes the 1 second liveTime, so the effect has switched itself off.
        Engine.Run(1.1f);
        Assert.Empty(LiveFx());
        var again = LocalGOCache.Get(fx).ActivateInstance();
        // Getting the same instance back shows the switched-off effect returned to the pool.
        Assert.Same(shown[0], again);
    }

    [Fact]
    public void CameraShakeShakesAndReturnsWhenALauncherStarts()
    {
        TestSetup.FreshEngine();
        var cam = new GameObject("cam");
        cam.transform.position = new Vector3(1, 2, -10);
        cam.AddComponent<CameraShake>();
        Engine.Step(0.05f);

        new GameObject("boom").AddComponent<CameraShakeLauncher>().shakeVal = 1;
        Engine.Step(0.05f);
        Assert.NotEqual(new Vector3(1, 2, -10), cam.transform.position);

        Engine.Run(1.2f);
        // After 1.2 seconds the camera is back exactly at its starting position.
        Assert.Equal(new Vector3(1, 2, -10), cam.transform.position);
    }

    [Fact]
    public void PlatformerCameraFollowsOnUnlockedAxesAndTrailsBeyondTheOffset()
    {
        TestSetup.FreshEngine();
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 1, -10);
        var target = new GameObject("player");
        target.SetActive(false);
        var follow = target.AddComponent<SimplePlatformerCamera>();
        follow.locY = true;
        follow.maxOffset = 2;
        target.SetActive(true);

        target.transform.position = new Vector3(5, 4, 0);
        Engine.Step(0.05f);
        // x follows the target to 5. y moves only as far as keeps the target within maxOffset: 4 -
        // 2 = 2. z stays at -10.
        Assert.Equal(new Vector3(5, 2, -10), cam.transform.position);
    }

    [Fact]
    public void BackgroundCameraDrawsTheBackgroundLayersOneDepthLower()
    {
        TestSetup.FreshEngine();
        var main = new GameObject("Main Camera").AddComponent<Camera>();
        main.depth = 0;
        var bg = new GameObject("bg");
        bg.SetActive(false);
        var c = bg.AddComponent<BackGroundCamera>();
        c.mainCamera = main;
        c.backgroundLayers = 1 << 9;
        bg.SetActive(true);
        Engine.Step(0.05f);

        var added = main.GetComponentsInChildren<Camera>().Single(x => x != main);
        Assert.Equal(1 << 9, added.cullingMask);
        Assert.Equal(0, main.cullingMask & (1 << 9));
        // The added camera draws only layer 9, the main camera stops drawing it, and its depth is
        // 0 - 1 = -1.
        Assert.Equal(-1f, added.depth);
    }
}
