// Stand-in for the Mirror networking library: one process, one world. The server, the host's own
// client and remote players' connections live here; a [Command], [ClientRpc] or [TargetRpc] call simply runs,
// and SyncVar hooks fire at the end of each frame for values that changed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    public class ClientRpcAttribute : Attribute
    {
    }

    public class TargetRpcAttribute : Attribute
    {
    }

    public class ServerAttribute : Attribute
    {
    }

    public class ClientAttribute : Attribute
    {
    }

    public class ServerCallbackAttribute : Attribute
    {
    }

    public class ClientCallbackAttribute : Attribute
    {
    }

    public class SceneAttribute : Attribute
    {
    }

    public class SyncList<T> : Collection<T>
    {
    }

    public class NetworkConnection
    {
        public int connectionId;
        public NetworkIdentity identity;
        public bool isReady;

        public void Disconnect() => NetworkServer.Disconnect(this);
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }
        internal bool sceneObject;
        public bool isServer => netId != 0 && NetworkServer.active;
        public bool isClient => netId != 0 && NetworkClient.active;
        public bool hasAuthority => isClient && connectionToClient != null && connectionToClient == NetworkClient.connection;

        void OnDestroy() => NetworkServer.spawned.Remove(netId);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        internal Dictionary<FieldInfo, object> seen;
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public bool isServer => netIdentity && netIdentity.isServer;
        public bool isClient => netIdentity && netIdentity.isClient;
        public bool hasAuthority => netIdentity && netIdentity.hasAuthority;
        public NetworkConnection connectionToClient => netIdentity.connectionToClient;

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartAuthority()
        {
        }

        public virtual void OnStopClient()
        {
        }
    }

    public static class NetworkClient
    {
        public static NetworkConnection connection;
        public static bool active;
    }

    public static class ClientScene
    {
        internal static readonly List<GameObject> prefabs = new List<GameObject>();
        public static void RegisterPrefab(GameObject prefab) => prefabs.Add(prefab);
    }

    public static class NetworkTime
    {
        public static double rtt => 0;
    }

    public static class NetworkServer
    {
        public static bool active;
        public static readonly Dictionary<int, NetworkConnection> connections = new Dictionary<int, NetworkConnection>();
        internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        static uint nextNetId = 1;
        static int nextConnectionId = 1;
        static readonly Dictionary<Type, (FieldInfo field, MethodInfo hook)[]> hooks = new Dictionary<Type, (FieldInfo, MethodInfo)[]>();

        // Stand-in only: tells the host which object was spawned, for what its owner's game sends then.
        public static event Action<NetworkIdentity> Spawned;

        static NetworkServer()
        {
            EngineHost.FrameEnded += RunHooks;
            EngineHost.WorldReset += () =>
            {
                active = NetworkClient.active = false;
                NetworkClient.connection = null;
                NetworkManager.loadingSceneAsync = null;
                connections.Clear();
                spawned.Clear();
                ClientScene.prefabs.Clear();
            };
        }

        static List<NetworkBehaviour> Behaviours(NetworkIdentity identity) => identity.gameObject.GetComponents<NetworkBehaviour>().ToList();

        internal static void Each(NetworkIdentity identity, Action<NetworkBehaviour> call) =>
            Behaviours(identity).ForEach(nb => World.Safe(() => { call(nb); return null; }));

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (!identity)
            {
                Debug.LogError("Spawn: " + obj.name + " has no NetworkIdentity");
                return;
            }
            identity.netId = nextNetId++;
            identity.connectionToClient = ownerConnection;
            spawned[identity.netId] = identity;
            Each(identity, nb => nb.seen = Hooks(nb.GetType()).ToDictionary(h => h.field, h => h.field.GetValue(nb)));
            Each(identity, nb => nb.OnStartServer());
            if (NetworkClient.active)
            {
                Each(identity, nb => nb.OnStartClient());
            }
            if (identity.hasAuthority)
            {
                Each(identity, nb => nb.OnStartAuthority());
            }
            Spawned?.Invoke(identity);
        }

        public static void Destroy(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity && spawned.Remove(identity.netId) && NetworkClient.active)
            {
                Each(identity, nb => nb.OnStopClient());
            }
            UnityEngine.Object.Destroy(obj);
        }

        public static void AddPlayerForConnection(NetworkConnection conn, GameObject player) => ReplacePlayerForConnection(conn, player);

        public static void ReplacePlayerForConnection(NetworkConnection conn, GameObject player, bool keepAuthority = false)
        {
            conn.identity = player.GetComponent<NetworkIdentity>();
            Spawn(player, conn);
        }

        // The transport's accept: refused once the server holds maxConnections, as Mirror does.
        internal static bool Connect(NetworkConnection conn)
        {
            if (!active || connections.Count >= NetworkManager.singleton.maxConnections)
            {
                return false;
            }
            connections[conn.connectionId] = conn;
            NetworkManager.singleton.OnServerConnect(conn);
            return connections.ContainsKey(conn.connectionId);
        }

        internal static void Ready(NetworkConnection conn)
        {
            NetworkManager.singleton.OnServerReady(conn);
            if (conn.identity == null)
            {
                NetworkManager.singleton.OnServerAddPlayer(conn);
            }
        }

        internal static void Disconnect(NetworkConnection conn)
        {
            if (connections.Remove(conn.connectionId))
            {
                NetworkManager.singleton.OnServerDisconnect(conn);
            }
        }

        // Stand-in only: a remote player's client connects, readies and asks for its player; null when refused.
        public static NetworkConnection ConnectRemote()
        {
            var conn = new NetworkConnection { connectionId = nextConnectionId++ };
            if (!Connect(conn))
            {
                return null;
            }
            Ready(conn);
            return conn;
        }

        internal static void DestroyOwnedObjects(NetworkConnection conn)
        {
            foreach (NetworkIdentity identity in spawned.Values.Where(i => i.connectionToClient == conn).ToList())
            {
                Destroy(identity.gameObject);
            }
        }

        internal static void Stop()
        {
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                if (identity.sceneObject)
                {
                    spawned.Remove(identity.netId);
                }
                else
                {
                    Destroy(identity.gameObject);
                }
            }
            connections.Clear();
            active = false;
        }

        static (FieldInfo field, MethodInfo hook)[] Hooks(Type type)
        {
            if (!hooks.TryGetValue(type, out var list))
            {
                list = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Select(f => (f, f.GetCustomAttribute<SyncVarAttribute>()?.hook))
                    .Where(h => h.hook != null)
                    .Select(h => (h.f, type.GetMethod(h.hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
                    .ToArray();
                hooks[type] = list;
            }
            return list;
        }

        // A client's view: each SyncVar whose value changed since last seen calls its hook(old, new).
        static void RunHooks()
        {
            foreach (NetworkIdentity identity in spawned.Values.ToList().Where(i => i))
            {
                foreach (NetworkBehaviour nb in Behaviours(identity))
                {
                    foreach (var (field, hook) in Hooks(nb.GetType()))
                    {
                        object old = nb.seen[field], now = field.GetValue(nb);
                        if (!Equals(old, now))
                        {
                            nb.seen[field] = now;
                            World.Safe(() => hook.Invoke(nb, new[] { old, now }));
                        }
                    }
                }
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public static AsyncOperation loadingSceneAsync;
        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public List<GameObject> spawnPrefabs = new List<GameObject>();

        public int numPlayers => NetworkServer.connections.Values.Count(c => c.identity != null);

        void Awake()
        {
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public void StartServer()
        {
            NetworkServer.active = true;
            OnStartServer();
        }

        public void StartHost()
        {
            StartServer();
            StartClient();
        }

        // Reaches a server in this process at localhost; anything else fails on a later frame, as Mirror does.
        public void StartClient()
        {
            NetworkClient.connection = new NetworkConnection();
            if (!NetworkServer.active || (networkAddress != "localhost" && networkAddress != "127.0.0.1"))
            {
                StartCoroutine(FailConnect());
                return;
            }
            NetworkClient.active = true;
            OnStartClient();
            if (NetworkServer.Connect(NetworkClient.connection))
            {
                // The objects the server already holds spawn on the new client before its own player.
                foreach (NetworkIdentity identity in NetworkServer.spawned.Values.OrderBy(i => i.netId).ToList())
                {
                    NetworkServer.Each(identity, nb => nb.OnStartClient());
                }
                OnClientConnect(NetworkClient.connection);
            }
            else
            {
                NetworkClient.active = false;
                OnClientDisconnect(NetworkClient.connection);
            }
        }

        System.Collections.IEnumerator FailConnect()
        {
            yield return null;
            OnClientDisconnect(NetworkClient.connection);
        }

        public void StopHost()
        {
            NetworkServer.Stop();
            OnStopServer();
            StopClient();
        }

        public void StopClient()
        {
            if (NetworkServer.active)
            {
                NetworkClient.connection.Disconnect();
            }
            NetworkClient.active = false;
            OnClientDisconnect(NetworkClient.connection);
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnClientConnect(NetworkConnection conn) => NetworkServer.Ready(conn);

        public virtual void OnClientDisconnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn)
        {
        }

        public virtual void OnServerDisconnect(NetworkConnection conn) => NetworkServer.DestroyOwnedObjects(conn);

        public virtual void OnServerReady(NetworkConnection conn) => conn.isReady = true;

        public virtual void OnServerSceneChanged(string sceneName)
        {
        }

        // Loads the scene; once loaded, spawns its networked objects and every connection readies again.
        public virtual void ServerChangeScene(string newSceneName)
        {
            foreach (NetworkConnection conn in NetworkServer.connections.Values)
            {
                conn.isReady = false;
            }
            loadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
            loadingSceneAsync.completed += op =>
            {
                if (!NetworkServer.active)
                {
                    return;
                }
                foreach (NetworkIdentity identity in FindObjectsOfIdentity())
                {
                    identity.sceneObject = true;
                    NetworkServer.Spawn(identity.gameObject);
                }
                OnServerSceneChanged(newSceneName);
                foreach (NetworkConnection conn in NetworkServer.connections.Values.OrderBy(c => c.connectionId).ToList())
                {
                    NetworkServer.Ready(conn);
                }
            };
        }

        static List<NetworkIdentity> FindObjectsOfIdentity() => World.Active<NetworkIdentity>().Where(i => i.netId == 0).ToList();
    }
}
