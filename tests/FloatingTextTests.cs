/*
 * Checks two floating text systems. SimpleFloatingTextController spawns a world-space TextMesh
 * that rises and fades over its lifetime and is reused from a pool once inactive.
 * UIFloatingTextController shows dfLabel texts on the UI root that UIScene loads, at most ten at a
 * time, each with a FloatingTextEffectType that changes opacity, offset or scale over its effect
 * time. UITexts keys each live text by its label, so the texts shown at once must differ.
 * TestSpawner spawns a popping text every period within a radius.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FloatingTextTests
{
    [Fact]
    public void PooledTextRisesFadesAndIsReused()
    {
        TestSetup.FreshEngine();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

        SimpleFloatingTextController.SpawnFloatingText(new Vector3(1, 1, 0), "+10", Color.yellow, 1f);
        var text = Object.FindObjectsOfType<TextMesh>().Single();
        Assert.Equal("+10", text.text);
        Engine.Run(0.5f);
        Assert.True(text.transform.position.y > 1.1f);
        // Halfway through the 1 second lifetime, the alpha is roughly halfway down.
        Assert.InRange(text.color.a, 0.3f, 0.7f);

        Engine.Run(0.6f);
        // By 1.1 seconds the text is inactive; the next spawn reuses this same object with its new
        // text.
        Assert.False(text.gameObject.activeSelf);
        SimpleFloatingTextController.SpawnFloatingText(new Vector3(0, 0, 0), "+5", Color.green);
        Assert.True(text.gameObject.activeSelf);
        Assert.Equal("+5", text.text);
    }

    static void UIScene()
    {
        TestSetup.FreshEngine();
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>().transform.position = new Vector3(0, 0, -10);
        Object.Instantiate(Resources.Load("UI/UIRoot"));
    }

    static Dictionary<string, dfLabel> UITexts() { return Object.FindObjectsOfType<FloatingText>().ToDictionary(t => t.GetComponent<dfLabel>().Text, t => t.GetComponent<dfLabel>()); }

    [Fact]
    public void UITextsShowAtMostTenEachWithItsEffectAndFreeTheSlotWhenGone()
    {
        UIScene();
        // One text per effect type, named after the type. The ten types fill every slot, so the
        // eleventh text is not shown.
        foreach (FloatingText.FloatingTextEffectType e in System.Enum.GetValues(typeof(FloatingText.FloatingTextEffectType)))
            UIFloatingTextController.ShowRegularText(Vector3.zero, e.ToString(), 1f, Color.red, 1f, e, 1f, 2f);
        UIFloatingTextController.ShowRegularText(Vector3.zero, "eleventh");
        var t = UITexts();
        Assert.Equal(10, t.Count);
        Assert.Equal(Color.red, t["None"].Color);

        Engine.Run(0.25f);                                  // a quarter of each effect
        // Offsets are measured from the None text, so each difference is that effect's own
        // movement.
        float y0 = t["None"].RelativePosition.y;
        Assert.Equal(0.25f, t["FadeIn"].Opacity, 2);
        Assert.Equal(0.75f, t["FadeOut"].Opacity, 2);
        Assert.Equal(0.5f, t["FadeWave"].Opacity, 2);
        Assert.Equal(0.75f, t["Standart"].Opacity, 2);
        Assert.Equal(-5f, t["Standart"].RelativePosition.y - y0, 1);
        Assert.Equal(-0.5f, t["Flow"].RelativePosition.y - y0, 1);
        Assert.Equal(-1f, t["Jump"].RelativePosition.y - y0, 1);
        Assert.Equal(0.5f, t["ScaleUp"].transform.localScale.x, 2);
        Assert.Equal(1.5f, t["ScaleDown"].transform.localScale.x, 2);
        Assert.Equal(1f, t["Pop"].transform.localScale.x, 2);

        Engine.Run(0.8f);
        // By 1.05 seconds every text is gone and its slot is free, so a new text can be shown.
        Assert.Empty(UITexts());
        UIFloatingTextController.ShowRegularText(Vector3.zero, "again");
        Assert.Equal("again", UITexts().Keys.Single());
    }

    [Fact]
    public void UITextLivesItsWholeLifetimeKeepingItsEffectsLastOffset()
    {
        UIScene();
        foreach (var e in new[] { FloatingText.FloatingTextEffectType.None, FloatingText.FloatingTextEffectType.Flow, FloatingText.FloatingTextEffectType.Standart })
            UIFloatingTextController.ShowRegularText(Vector3.zero, e.ToString(), 2f, Color.red, 1f, e, 0.5f, 2f);

        Engine.Run(1.5f);                                   // the effects are over, the texts live on
        var t = UITexts();
        Assert.Equal(3, t.Count);
        float y0 = t["None"].RelativePosition.y;
        // Flow and Standart keep the offset they reached when their 0.5 second effect ended: -2
        // and -20.
        Assert.Equal(-2f, t["Flow"].RelativePosition.y - y0, 1);
        Assert.Equal(-20f, t["Standart"].RelativePosition.y - y0, 1);

        // By 2.1 seconds all three texts are gone.
        Engine.Run(0.6f);
        Assert.Empty(UITexts());
    }

    [Fact]
    public void TestSpawnerShowsAPoppingTextEveryPeriodWithinItsRadius()
    {
        UIScene();
        var spawner = new GameObject("spawner").AddComponent<TestSpawner>();
        spawner.timeBetweenSpawn = 0.3f;
        spawner.radius = 2;
        // With a 0.3 second period there is one text at 0.5 seconds and two at 0.65 seconds, which
        // fits a first spawn after one full period.
        Engine.Run(0.5f);
        var text = Object.FindObjectsOfType<FloatingText>().Single();
        Assert.Equal("test text", text.GetComponent<dfLabel>().Text);
        Assert.Equal(Color.green, text.GetComponent<dfLabel>().Color);
        // The start position lies within radius 2 of the spawner at the origin.
        Assert.InRange(text.startPosition.magnitude, 0f, 2f);
        float scale = text.transform.localScale.x;
        Engine.Run(0.15f);
        Assert.True(text.transform.localScale.x > scale);   // it pops
        Assert.Equal(2, Object.FindObjectsOfType<FloatingText>().Length);
    }
}
