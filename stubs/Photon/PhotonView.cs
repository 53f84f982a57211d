// Stand-in for Photon PUN (a game's server: plain): network views, RPCs, the serialize stream,
// Photon.MonoBehaviour and PUN's Hashtable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public partial class PhotonView : UnityEngine.MonoBehaviour
{
    /// <summary>The owner's player ID; 0 for a scene object (owned by the master client).</summary>
    public int ownerId;
    /// <summary>
    /// Finds RPC targets by reflection on [RPC] methods whose parameters fit the arguments, with an
    /// optional trailing PhotonMessageInfo; each frame, it lets the client's own views write to a
    /// stream that nothing reads.
    /// </summary>
    public int viewID;
    public object[] instantiationData;
    /// <summary>The component whose OnPhotonSerializeView is called.</summary>
    public Component observed;
    internal bool instantiated;

    public PhotonPlayer owner { get { return PhotonPlayer.Find(ownerId); } }
    public bool isSceneView { get { return ownerId == 0; } }
    public bool isMine { get { return isSceneView ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID; } }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        Send(PhotonNetwork.player, methodName, target, null, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        Send(PhotonNetwork.player, methodName, PhotonTargets.All, targetPlayer, parameters);
    }

    /// <summary>Delivers an RPC sent by the sender: runs it here when this client is a receiver; remote players record it.</summary>
    internal void Send(PhotonPlayer sender, string methodName, PhotonTargets target, PhotonPlayer to, object[] args)
    {
        var room = PhotonNetwork.room;
        if (room == null)
        {
            Debug.LogWarning("Cannot send RPCs in Lobby! RPC dropped: " + methodName);
            return;
        }
        args = args ?? new object[0];
        var receivers = to != null ? new List<PhotonPlayer> { to } : room.players.Where(p => target == PhotonTargets.All || p != sender).ToList();
        foreach (var p in receivers)
        {
            if (p.isLocal) Execute(sender, methodName, args);
            else p.Receive(methodName, args);
        }
    }

    void Execute(PhotonPlayer sender, string methodName, object[] args)
    {
        if (this == null) return;
        var info = new PhotonMessageInfo(sender, PhotonNetwork.time);
        bool found = false;
        foreach (var mb in GetComponents<UnityEngine.MonoBehaviour>())
        {
            object[] callArgs = null;
            MethodInfo m = null;
            for (var t = mb.GetType(); t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == methodName && Attribute.IsDefined(x, typeof(RPC), true) && (callArgs = Fit(x, args, info)) != null);
            if (m == null) continue;
            found = true;
            try { m.Invoke(mb, callArgs); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [RPC] attribute that takes " + args.Length + " argument(s)");
    }

    static object[] Fit(MethodInfo m, object[] args, PhotonMessageInfo info)
    {
        var ps = m.GetParameters();
        object[] call = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo)
            ? args.Concat(new object[] { info }).ToArray() : args;
        if (ps.Length != call.Length) return null;
        for (int i = 0; i < ps.Length; i++)
            if (call[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(call[i])) return null;
        return call;
    }

    /// <summary>Each frame in a room: own views write their observed component's state (nobody reads it here).</summary>
    internal static void SerializeOwnViews()
    {
        if (PhotonNetwork.room == null) return;
        // A Transform set as the observed component is skipped here, whereas PUN sends its
        // position and rotation itself.
        foreach (var v in FindObjectsOfType<PhotonView>())
            if (v.isMine && v.observed != null && !(v.observed is Transform))
                Engine.Call(v.observed, "OnPhotonSerializeView", new PhotonStream(true, null), new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time));
    }
}

public class PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public PhotonMessageInfo(PhotonPlayer sender, double timestamp)
    {
        this.sender = sender;
        this.timestamp = timestamp;
    }
}

public class PhotonStream
{
    readonly bool write;
    readonly List<object> data;
    int next;

    public PhotonStream(bool write, object[] incomingData)
    {
        this.write = write;
        data = incomingData == null ? new List<object>() : incomingData.ToList();
    }

    public bool isWriting { get { return write; } }

    public void SendNext(object obj)
    {
        if (!write) { Debug.LogError("Error: you cannot write/send to this stream as it's in read-mode"); return; }
        data.Add(obj);
    }

    public object ReceiveNext()
    {
        if (write) { Debug.LogError("Error: you cannot read this stream as it's in write-mode"); return null; }
        return data[next++];
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

namespace ExitGames.Client.Photon
{
    /// <summary>PUN's Hashtable: a dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; TryGetValue(key, out v); return v; }
            set { base[key] = value; }
        }

        /// <summary>Sets the given keys; a null value removes its key (as the server does).</summary>
        internal void Merge(Hashtable other)
        {
            foreach (var kv in other)
                if (kv.Value == null) Remove(kv.Key); else base[kv.Key] = kv.Value;
        }
    }
}
