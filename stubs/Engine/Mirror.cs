// Stand-in for Mirror, plain and without a network: the server and its clients share this one process.
// A [Command] or [ClientRpc] runs where it is called; after each frame a changed [SyncVar] with a hook
// gets the hook called with (old, new), as on a host. Only what the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }

    public static class NetworkServer { public static bool active; }
    public static class NetworkClient { public static bool active; }

    public class NetworkBehaviour : MonoBehaviour
    {
        private List<(FieldInfo field, MethodInfo hook)> hooked;
        private object[] lastValues;

        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isLocalPlayer { get; internal set; }

        public virtual void OnStartLocalPlayer() { }

        internal override void OnAwoken()
        {
            hooked = new List<(FieldInfo, MethodInfo)>();
            for (var t = GetType(); t != typeof(NetworkBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetCustomAttribute<SyncVarAttribute>()?.hook is string hook)
                        hooked.Add((f, t.GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)));
            lastValues = hooked.Select(h => h.field.GetValue(this)).ToArray();
        }

        internal override void AfterFrame()
        {
            for (int i = 0; i < hooked.Count; i++)
            {
                object now = hooked[i].field.GetValue(this), old = lastValues[i];
                if (Equals(now, old)) continue;
                lastValues[i] = now;
                try { hooked[i].hook.Invoke(this, new[] { old, now }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public GameObject playerPrefab;

        public void StartHost()
        {
            NetworkServer.active = NetworkClient.active = true;
            Join();
        }

        /// <summary>
        /// Only sets the flag in this stub; Mirror's StartServer also starts the transport
        /// listening for client connections.
        /// </summary>
        public void StartServer() => NetworkServer.active = true;

        public void StopHost()
        {
            NetworkClient.active = false;
            StopServer();
        }

        public void StopServer()
        {
            if (!NetworkServer.active) return;
            OnStopServer();
            NetworkServer.active = false;
        }

        public virtual void OnStopServer() { }

        /// <summary>Host-facing: one more client joins; its player object is its local player.</summary>
        public GameObject Join()
        {
            var player = Instantiate(playerPrefab);
            foreach (var nb in player.GetComponents<NetworkBehaviour>())
            {
                nb.isLocalPlayer = true;
                try { nb.OnStartLocalPlayer(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return player;
        }

        private void OnDestroy() => NetworkServer.active = NetworkClient.active = false;
    }
}
