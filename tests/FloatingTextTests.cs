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
        Assert.InRange(text.color.a, 0.3f, 0.7f);

        Engine.Run(0.6f);
        Assert.False(text.gameObject.activeSelf);
        SimpleFloatingTextController.SpawnFloatingText(new Vector3(0, 0, 0), "+5", Color.green);
        Assert.True(text.gameObject.activeSelf);
        Assert.Equal("+5", text.text);
    }
}
