// Stand-in for UnityEngine.Networking's manager, server, client and settings: nothing is ever reached, so nothing connects and nothing arrives.
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking
{
    public enum QosType { Unreliable, UnreliableFragmented, UnreliableSequenced, Reliable, ReliableFragmented, ReliableSequenced, StateUpdate, ReliableStateUpdate, AllCostDelivery }

    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Error = 34;
    }

    public class ConnectionConfig
    {
        private byte _channels;

        public uint ConnectTimeout { get; set; } = 2000;

        public byte MaxConnectionAttempt { get; set; } = 10;

        // The new channel's index.
        public byte AddChannel(QosType value) => _channels++;
    }

    public class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections) { }
    }

    public class NetworkConnection { }

    public static class Utility
    {
        // There is no relay to authenticate with.
        public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken) { }
    }

    public static class NetworkServer
    {
        // Listening always fails, so the server is never active.
        public static bool active => false;

        public static bool Configure(HostTopology topology) => true;

        // No relay or socket is reachable, so listening always fails.
        public static bool Listen(MatchInfo matchInfo, int listenPort) => false;

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { }

        // With no connections, a send to all reaches nobody.
        public static bool SendByChannelToAll(short msgType, MessageBase msg, int channelId) => false;

        public static void DisconnectAll() { }

        public static void Shutdown() { }

        public static void Reset() { }
    }

    public class NetworkClient
    {
        // Nothing is reachable, so no client is ever active.
        public static bool active => false;

        public bool Configure(HostTopology topology) => true;

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { }

        // Never connected, so nothing is sent.
        public bool SendByChannel(short msgType, MessageBase msg, int channelId) => false;

        // Nothing is reachable, so no connection is made.
        public void Connect(MatchInfo matchInfo) { }

        public static void ShutdownAll() { }
    }

    public class NetworkManager : MonoBehaviour
    {
        public bool autoCreatePlayer = true;

        public NetworkMatch matchMaker;

        public void StartMatchMaker() => matchMaker = gameObject.AddComponent<NetworkMatch>();

        public NetworkClient StartHost(MatchInfo info) => new NetworkClient();

        public NetworkClient StartClient(MatchInfo info, ConnectionConfig config) => new NetworkClient();
    }
}
