// Stand-in for Photon PUN (a game's server: plain): remote players in the room. Their clients are not
// simulated; the host's `join NAME` or a test acts for them: they join, set properties, own objects,
// send RPCs and leave. RPCs sent to them are only recorded.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class PhotonPlayer
{
    /// <summary>RPCs that reached this remote player's client (method name and arguments).</summary>
    public readonly List<KeyValuePair<string, object[]>> receivedRPCs = new List<KeyValuePair<string, object[]>>();

    internal void Receive(string methodName, object[] args)
    {
        receivedRPCs.Add(new KeyValuePair<string, object[]>(methodName, args));
    }
}

public static partial class PhotonNetwork
{
    /// <summary>A remote player enters the current room; OnPhotonPlayerConnected follows on a later frame.</summary>
    public static PhotonPlayer AddRemotePlayer(string name)
    {
        if (room == null)
        {
            Debug.LogError("AddRemotePlayer: the client is not in a room");
            return null;
        }
        var p = new PhotonPlayer(false, room.nextActorId++, name);
        room.players.Add(p);
        PhotonHandler.Post(() => Engine.Broadcast("OnPhotonPlayerConnected", p));
        return p;
    }

    /// <summary>Instantiates a Resources prefab owned by the remote player (not mine here); player null: a scene object, as a remote master client makes.</summary>
    public static GameObject InstantiateAs(PhotonPlayer player, string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        return Spawn(player, prefabName, position, rotation, data);
    }
}

public partial class PhotonView
{
    /// <summary>An RPC sent by a remote player: runs here when this client is among the targets.</summary>
    public void RPCAs(PhotonPlayer sender, string methodName, PhotonTargets target, params object[] parameters)
    {
        Send(sender, methodName, target, null, parameters);
    }
}
