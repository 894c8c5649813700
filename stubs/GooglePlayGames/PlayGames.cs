// Stand-in for GooglePlayGames' platform and real-time rooms: signed in once activated; a room pairs two players through a loopback relay.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using UnityEngine;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform __instance;
        private bool _signedIn;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => __instance ?? (__instance = new PlayGamesPlatform());

        public RealTimeMultiplayerClient RealTime { get; } = new RealTimeMultiplayerClient();

        /// <summary>
        /// The configuration is ignored here, whereas the plugin keeps it for the instance it
        /// creates.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { }

        // There is one local user and no sign-in screen, so activating signs in.
        public static PlayGamesPlatform Activate()
        {
            Instance._signedIn = true;
            return Instance;
        }

        public bool IsAuthenticated() => _signedIn;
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
        void OnRoomConnected(bool success);

        void OnLeftRoom();

        void OnPeersDisconnected(string[] participantIds);

        void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
    }

    // A two-player room held by a relay connection. The socket thread only queues events;
    // the listener is called from a hidden helper object's Update, on the game thread.
    public class RealTimeMultiplayerClient
    {
        private sealed class Room
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public string SelfId, OtherId;
            public bool Connected;
        }

        private sealed class EventPump : MonoBehaviour
        {
            public ConcurrentQueue<Action> Events;

            private void Update()
            {
                while (Events.TryDequeue(out Action action)) action();
            }
        }

        private readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();
        private EventPump _pump;
        private RealTimeMultiplayerListener _listener;
        private Room _room;

        /// <summary>
        /// The opponent counts and the variant are ignored, and no invitation screen appears,
        /// unlike the plugin. The room always holds exactly two players: this one and whoever next
        /// connects to the relay.
        /// </summary>
        public void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
        {
            if (_pump == null)
            {
                _pump = new GameObject("GameServiceHelper").AddComponent<EventPump>();
                _pump.Events = _events;
            }
            Close(_room);
            _listener = listener;
            var room = _room = new Room();
            try
            {
                room.Client = PlayGamesRelay.Connect();
                room.Stream = room.Client.GetStream();
                PlayGamesRelay.WriteFrame(room.Stream, PlayGamesRelay.Hello, System.Text.Encoding.UTF8.GetBytes(SystemInfo.deviceName ?? ""));
            }
            catch (Exception e) when (e is SocketException || e is System.IO.IOException || e is ArgumentException || e is FormatException)
            {
                Debug.Log("[PlayGames] no relay: " + e.Message);
                _room = null;
                Close(room);
                _events.Enqueue(() => listener.OnRoomConnected(false));
                return;
            }
            new Thread(() => Receive(room, listener)) { IsBackground = true, Name = "PlayGames room" }.Start();
        }

        public bool IsRoomConnected() => _room != null && _room.Connected;

        public Participant GetSelf() => IsRoomConnected() ? new Participant(_room.SelfId) : null;

        public List<Participant> GetConnectedParticipants()
        {
            var list = new List<Participant>();
            if (IsRoomConnected())
            {
                list.Add(new Participant(_room.SelfId));
                list.Add(new Participant(_room.OtherId));
                list.Sort((a, b) => string.CompareOrdinal(a.ParticipantId, b.ParticipantId));
            }
            return list;
        }

        public void SendMessage(bool reliable, string participantId, byte[] data)
        {
            // The reliable flag is ignored. Every message goes over the relay's TCP stream, so
            // even those sent as unreliable arrive, and in order, which the real service does not
            // promise.
            if (!IsRoomConnected() || participantId != _room.OtherId) return;
            try { PlayGamesRelay.WriteFrame(_room.Stream, PlayGamesRelay.Data, data); }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException) { }
        }

        // Leaving a joined room reports OnLeftRoom; leaving while still waiting cancels the setup.
        public void LeaveRoom()
        {
            Room room = _room;
            if (room == null) return;
            _room = null;
            Close(room);
            RealTimeMultiplayerListener listener = _listener;
            if (room.Connected) _events.Enqueue(listener.OnLeftRoom);
            else _events.Enqueue(() => listener.OnRoomConnected(false));
        }

        // Socket thread: reads the relay's frames until the room ends.
        private void Receive(Room room, RealTimeMultiplayerListener listener)
        {
            while (true)
            {
                byte[] frame;
                try { frame = PlayGamesRelay.ReadFrame(room.Stream); }
                catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException) { frame = null; }

                if (frame != null && frame[0] == PlayGamesRelay.Paired)
                {
                    string[] ids = System.Text.Encoding.UTF8.GetString(frame, 1, frame.Length - 1).Split('\n');
                    _events.Enqueue(() =>
                    {
                        if (_room != room) return;
                        room.SelfId = ids[0];
                        room.OtherId = ids[1];
                        room.Connected = true;
                        listener.OnRoomConnected(true);
                    });
                }
                else if (frame != null && frame[0] == PlayGamesRelay.Data)
                {
                    byte[] data = new byte[frame.Length - 1];
                    Buffer.BlockCopy(frame, 1, data, 0, data.Length);
                    _events.Enqueue(() =>
                    {
                        // Messages are always reported as reliable, whatever flag the sender used.
                        if (_room == room && room.Connected) listener.OnRealTimeMessageReceived(true, room.OtherId, data);
                    });
                }
                else
                {
                    // The other player left or the relay went away: the two-player room is over.
                    _events.Enqueue(() =>
                    {
                        if (_room != room) return;
                        _room = null;
                        Close(room);
                        if (room.Connected) listener.OnPeersDisconnected(new[] { room.OtherId });
                        else listener.OnRoomConnected(false);
                    });
                    return;
                }
            }
        }

        private static void Close(Room room) => room?.Client?.Close();
    }
}
