/*
 * Signs the player up with the game server when the scene starts, unless already signed in, after
 * the player's region has been looked up. The nickname is the device name when
 * useSystemNameForNickName is set, and defaultName otherwise.
 */
using UnityEngine;
using ZenriRo.MPShooter;
using ZenriRo.MPShooter.Server;

public class SignUpOnStart : MonoBehaviour
{
    public string defaultName = "Player";
    public string defaultLogin = "user@example.com";
    public bool useSystemNameForNickName = true;

    // Use this for initialization
    void Start()
    {
        string name = defaultName;
        if (useSystemNameForNickName)
            name = SystemInfo.deviceName;

        if (!GameServer.isSignedIn)
            GetPlayerRegion.GetRegion(region => GameServer.SignUp(name, defaultLogin, System.Guid.NewGuid().ToString("N"), region, null, null), true);
    }
}
