// Stand-in for UnityEngine.Networking's match service (NetworkMatch, MatchInfo, MatchInfoSnapshot, NetworkID, NodeID): no service is reachable, so every request fails.
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong { }

    public enum NodeID : ushort { }

    public class NetworkAccessToken { }
}

namespace UnityEngine.Networking.Match
{
    public delegate void BasicResponseDelegate(bool success, string extendedInfo);

    public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

    public class MatchInfo
    {
        public NetworkID networkId { get; set; }

        public NodeID nodeId { get; set; }

        public NetworkAccessToken accessToken { get; set; }
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId { get; set; }

        public string name { get; set; }

        public Dictionary<string, long> matchAttributes { get; set; }
    }

    public class NetworkMatch : MonoBehaviour
    {
        private const string Unreachable = "No match service is reachable";

        /// <summary>
        /// Every request here, this one included, calls back with failure before it returns.
        /// Unity's NetworkMatch answers later, once its web request completes.
        /// </summary>
        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress,
            string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback) =>
            callback(false, Unreachable, null);

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults,
            int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback) =>
            callback(false, Unreachable, null);

        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress,
            int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback) =>
            callback(false, Unreachable, null);

        public void DestroyMatch(NetworkID netId, int requestDomain, BasicResponseDelegate callback) => callback(false, Unreachable);

        public void DropConnection(NetworkID netId, NodeID dropNodeId, int requestDomain, BasicResponseDelegate callback) => callback(false, Unreachable);
    }
}
