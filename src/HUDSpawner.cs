using ZenriRo.MPShooter;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// When added to an object, shows the battle HUD on start.
/// </summary>
public class HUDSpawner : MonoBehaviour
{
    /// <summary>
    /// Shows the battle HUD as soon as the object starts.
    /// </summary>
    void Start()
    {
        Env.gui.battleHUD.Show();
    }
}
