// Stand-in for GooglePlayGames' platform and real-time room: never signed in, and a room finds no opponent.
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform __instance;
        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => __instance ?? (__instance = new PlayGamesPlatform());

        public RealTimeMultiplayerClient RealTime { get; } = new RealTimeMultiplayerClient();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { }

        public static PlayGamesPlatform Activate() => Instance;

        public bool IsAuthenticated() => false;
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Participant
    {
        public Participant(string participantId) { ParticipantId = participantId; }

        public string ParticipantId { get; }
    }

    public interface RealTimeMultiplayerListener
    {
        void OnRoomSetupProgress(float percent);

        void OnRoomConnected(bool success);

        void OnLeftRoom();

        void OnParticipantLeft(Participant participant);

        void OnPeersConnected(string[] participantIds);

        void OnPeersDisconnected(string[] participantIds);

        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }

    // The real-time room: no opponent is ever found, so a room never connects.
    public class RealTimeMultiplayerClient
    {
        public void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener) =>
            listener.OnRoomConnected(false);

        public bool IsRoomConnected() => false;

        public Participant GetSelf() => null;

        public List<Participant> GetConnectedParticipants() => new List<Participant>();

        public void SendMessage(bool reliable, string participantId, byte[] data) { }

        // Never in a room, so there is nothing to leave.
        public void LeaveRoom() { }
    }
}
