/*
 * Wraps several multiplayer backends behind one static front end: an in-process AI opponent,
 * Unity's matchmaker and transport, a native iOS plugin, and Google Play Games real-time rooms.
 * StartNetwork must run first; it creates the two helper MonoBehaviours, then builds one messaging
 * service and one match-maker platform for the chosen backend. Hosting, searching, connecting and
 * sending each fan out over those lists, so before StartNetwork they do nothing. Most incoming
 * events are turned into Message objects and queued on MessagingBehaviour, which hands them to the
 * registered listeners from its Update. Messaging also keeps a receipt table for resending
 * messages until they are acknowledged.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;

namespace JaldaFen.ZALRETRO
{
    public static class ZALRETRO
    {
        /// <summary>
        /// True when any platform in MatchMaker's list reports hosting; false before StartNetwork,
        /// since the list is then empty.
        /// </summary>
        public static bool IsHosting { get { return MatchMaker.IsHosting; } }
        public static bool IsJoined { get { return MatchMaker.IsJoined; } }
        /// <summary>
        /// Passed as the listing data to every platform's StartHosting. Nothing in this class
        /// assigns it, so callers set it before StartHosting.
        /// </summary>
        public static PeerInfo LocalInfo;

        /// <summary>
        /// Called once per platform from its Init. For the Android backend it may arrive later,
        /// after sign-in finishes.
        /// </summary>
        public delegate void ZALRETRODelegate(NetworkingPlatforms platform, bool success);
        /// <summary>
        /// PeerInfoType names the PeerInfo subclass the platform deals in. foundPlayers may be null
        /// when a search fails or finds nothing, and the AI backend passes an empty array.
        /// </summary>
        public delegate void FoundPlayersDelegate(bool success, PeerInfo[] foundPlayers, Type PeerInfoType);
        public delegate void ConnectedDelegate(PeerInfo opponentData);
        public delegate void CancelledDelegate();
        public delegate void DisconnectedDelegate();

        public enum NetworkingPlatforms
        {
            None,
            AI,
            Unity,
            iOS,
            Android
        }

        /// <summary>
        /// Each value is a distinct power of two. The Unity transport sends these as int, and the
        /// iOS callback casts a raw native int straight back to this enum.
        /// </summary>
        public enum MessageType
        {
            Connection      = 1,
            Disconnection   = 2,
            Receipt         = 4,
            Game            = 8,
            Turn            = 16,
            World           = 32,
            Cancel          = 64
        }

        /// <summary>
        /// Order matters: the helper objects must exist before anything queues or starts a
        /// coroutine. Messaging.Init has to precede MatchMaker.Init, because the Unity platform's
        /// Init looks up MessagingServiceUnity through Messaging. Calling this again replaces both
        /// lists, dropping earlier platforms without stopping their connections.
        /// </summary>
        public static void StartNetwork(NetworkingPlatforms platform, ZALRETRODelegate success)
        {
            MessagingBehaviour.Instance.Init();
            MatchMakerBehaviour.Instance.Init();
            Messaging.Init(platform);
            MatchMaker.Init(platform, success);
        }

        public static void StopNetwork()
        {
            // The repeating player search ends with the network; the next search starts it again.
            if (null != MatchMaker.searchRoutine)
                MatchMaker.behaviour.StopCoroutine(MatchMaker.searchRoutine);
            // Cleared so a later FindPlayers does not try to stop a coroutine that has already
            // been stopped.
            MatchMaker.searchRoutine = null;
            // Connections are torn down while the messaging services still exist. StopMessaging
            // then empties them, so sends are dropped until StartNetwork runs again.
            MatchMaker.StopConnection();
            Messaging.StopMessaging();
        }

        public static void StartHosting(ConnectedDelegate connectedDelegate, CancelledDelegate cancelledDelegate, DisconnectedDelegate disconnectedDelegate)
        {
            MatchMaker.StartHosting(LocalInfo, connectedDelegate, cancelledDelegate, disconnectedDelegate);
        }

        public static void GetAvailablePeers(FoundPlayersDelegate foundPeersDelegate)
        {
            MatchMaker.FindPlayers(foundPeersDelegate);
        }

        public static void ConnectToPeer(PeerInfo peer)
        {
            MatchMaker.ConnectToPlayer(peer);
        }

        public static void DisconnectFromPeer()
        {
            MatchMaker.StopConnection();
        }

        public delegate void ReceivedMessageDelegate(Message message);
        public static void AddReceivedMessageDelegate(ReceivedMessageDelegate receivedMessageDelegate)
        {
            // Once per listener: a second online search would otherwise replay every message twice.
            Messaging.RemoveReceivedMessageDelegate(receivedMessageDelegate);
            Messaging.AddReceivedMessageDelegate(receivedMessageDelegate);
        }

        /// <summary>
        /// Sends to no particular target (null). With aiMessage set, only the AI service acts: it
        /// loops the message back locally, while the Android and Unity services ignore it.
        /// </summary>
        public static void SendMessage(Message message, bool aiMessage = false)
        {
            Messaging.SendMessage(null, message, aiMessage);
        }

        /// <summary>
        /// Carries the name that ahead-of-time Unity builds look for on static methods that native
        /// code calls back. The stored type is only assigned here, never read.
        /// </summary>
        public class MonoPInvokeCallbackAttribute : Attribute
        {
            private Type type;

            public MonoPInvokeCallbackAttribute(Type t)
            {
                type = t;
            }
        }

        /// <summary>
        /// Thin bridge to functions linked into the app itself ("__Internal"). Outgoing calls go
        /// straight to native code. Native callbacks come back through the static _Receive methods,
        /// which only queue messages.
        /// </summary>
        public static class iOSPluginWrapper
        {
            // Receive from iOS
            public delegate void ReceiveCallback(int messageID, int messageType, IntPtr messageData, int bufferSize);
            public delegate void ConnectedCallback();
            public delegate void DisconnectedCallback();
            public delegate void CancelledCallback();

            /// <summary>
            /// Filled by SetDetails. The wrapper stores these delegates but never invokes them;
            /// native events reach the game as queued messages instead.
            /// </summary>
            public static ConnectedDelegate _connectedDelegate;
            public static DisconnectedDelegate _disconnectDelegate;
            public static CancelledDelegate _cancelledDelegate;

            public static PeerInfo _listingData;
            public static string _uniqueIdentifier;
            
            // Send to iOS
            [DllImport("__Internal")]
            static extern void SendDataMessage(int messageID, int messageType, byte[] messageData, int bufferSize);

            /// <summary>
            /// Each managed callback is marshalled as a raw function pointer. Only static methods
            /// carrying MonoPInvokeCallback are passed here.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("__Internal")]
            static extern void SetCallbacks(
                [System.Runtime.InteropServices.MarshalAs(
                 System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]ReceiveCallback messageCallback,
                [System.Runtime.InteropServices.MarshalAs(
                 System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]ConnectedCallback connectedCallback,
                [System.Runtime.InteropServices.MarshalAs(
                 System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]DisconnectedCallback disconnectedCallback,
                [System.Runtime.InteropServices.MarshalAs(
                 System.Runtime.InteropServices.UnmanagedType.FunctionPtr)]CancelledCallback cancelledCallback);

            [DllImport("__Internal")]
            static extern void StartGameKit();

            [DllImport("__Internal")]
            static extern void StartMultiPeer();

            [DllImport("__Internal")]
            static extern void Stop();

            [DllImport("__Internal")]
            static extern bool IsConnected();

            [DllImport("__Internal")]
            static extern int GetPreferredLanguageCode();

            [DllImport("__Internal")]
            static extern bool PreviouslyPaidApp();

            /// <summary>
            /// Copies bufferSize bytes from the native pointer into a new managed array, so the
            /// queued Message owns its data. With bufferSize 0 the pointer is never read and the
            /// content is an empty array.
            /// </summary>
            [MonoPInvokeCallback(typeof(ReceiveCallback))]
            public static void _ReceiveMessage(int messageID, int messageType, IntPtr messageData, int bufferSize)
            {
                byte[] byteData = new byte[bufferSize];
                if (bufferSize > 0)
                {
                    System.Runtime.InteropServices.Marshal.Copy(messageData, byteData, 0, bufferSize);
                }
                // The native integer is cast without a range check, so an unknown number passes
                // through as an unnamed MessageType. Queuing instead of dispatching means
                // listeners run inside MessagingBehaviour.Update.
                MessagingBehaviour.Instance.RecievedMessage(new Message((MessageType)messageType, byteData, messageID));
            }
            
            [MonoPInvokeCallback(typeof(ConnectedCallback))]
            public static void _ReceiveConnection()
            {
                // Connection, disconnection and cancel events carry no content and use id 0.
                MessagingBehaviour.Instance.RecievedMessage(new Message(MessageType.Connection, null, 0));
            }

            [MonoPInvokeCallback(typeof(DisconnectedCallback))]
            public static void _ReceiveDisconnection()
            {
                MessagingBehaviour.Instance.RecievedMessage(new Message(MessageType.Disconnection, null, 0));
            }

            [MonoPInvokeCallback(typeof(CancelledCallback))]
            public static void _ReceiveCancelled()
            {
                MessagingBehaviour.Instance.RecievedMessage(new Message(MessageType.Cancel, null, 0));
            }

            public static bool IsJoined()
            {
                return IsConnected();
            }

            /// <summary>
            /// Stores the hosting details and registers the four callbacks with native code.
            /// MatchMakerPlatformiOS calls this before InitMultiPeer, so callbacks exist before the
            /// session starts.
            /// </summary>
            public static void SetDetails(PeerInfo listingData, string uniqueIdentifier, ConnectedDelegate connectedDelegate, CancelledDelegate cancelledDelegate, DisconnectedDelegate disconnectedDelegate)
            {
                _connectedDelegate = connectedDelegate;
                _cancelledDelegate = cancelledDelegate;
                _disconnectDelegate = disconnectedDelegate;
                _listingData = listingData;
                _uniqueIdentifier = uniqueIdentifier;
                SetCallbacks(_ReceiveMessage, _ReceiveConnection, _ReceiveDisconnection, _ReceiveCancelled);
            }

            public static void InitGameKit()
            {
                StartGameKit();
            }

            public static void InitMultiPeer()
            {
                StartMultiPeer();
            }

            public static void Disconnect()
            {
                Stop();
            }

            public static int LanguageCode()
            {
                return GetPreferredLanguageCode();
            }

            public static bool PaidApp()
            {
                return PreviouslyPaidApp();
            }
        }

        /// <summary>
        /// Holds the active platforms and forwards each matchmaking call to every one of them. Init
        /// adds at most one platform, and with an empty list every forwarding method is a no-op.
        /// </summary>
        private static class MatchMaker
        {
            /// <summary>
            /// The device name, which need not be unique. The Unity search therefore also compares
            /// the device's unique id before treating a match as its own.
            /// </summary>
            public static string UniqueIdentifier { get { return SystemInfo.deviceName; } }
            /// <summary>
            /// True when any active platform is hosting.
            /// </summary>
            public static bool IsHosting
            {
                get
                {
                    foreach (MatchMakerPlatform platform in _platforms)
                    {
                        if (platform.IsHosting) return true;
                    }
                    return false;
                }
            }

            public static bool IsJoined
            {
                get
                {
                    foreach (MatchMakerPlatform platform in _platforms)
                    {
                        if (platform.IsJoined) return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// The one RepeatSearch coroutine currently running, if any. FindPlayers and
            /// StopNetwork both stop it before replacing or clearing it.
            /// </summary>
            public static Coroutine searchRoutine = null;
            public static MatchMakerBehaviour behaviour = null;

            public static List<MatchMakerPlatform> _platforms = new List<MatchMakerPlatform>();
            
            
            /// <summary>
            /// Rebuilds the platform list from scratch and initialises the single matching
            /// platform. For NetworkingPlatforms.None nothing is added, so success is called
            /// immediately with false. The other platforms may call success synchronously or, for
            /// Android sign-in, later.
            /// </summary>
            public static void Init(NetworkingPlatforms platform, ZALRETRODelegate success)
            {
                behaviour = MatchMakerBehaviour.Instance;
                _platforms = new List<MatchMakerPlatform>();
                if (platform == NetworkingPlatforms.AI)
                    _platforms.Add(new MatchMakerPlatformAI());
                if (platform == NetworkingPlatforms.Unity)
                    _platforms.Add(new MatchMakerPlatformUnity());
                if (platform == NetworkingPlatforms.iOS)
                    _platforms.Add(new MatchMakerPlatformiOS());
                if (platform == NetworkingPlatforms.Android)
                    _platforms.Add(new MatchMakerPlatformAndroid());
                if (0 < _platforms.Count)
                {
                    foreach (MatchMakerPlatform p in _platforms)
                    {
                        p.Init(success);
                    }
                }
                else
                    success(platform, false);
            }

            public static void StartHosting(PeerInfo listingData, ConnectedDelegate connectedDelegate, CancelledDelegate cancelledDelegate, DisconnectedDelegate disconnectedDelegate)
            {
                foreach(MatchMakerPlatform platform in _platforms)
                {
                    platform.StartHosting(listingData, connectedDelegate, cancelledDelegate, disconnectedDelegate);
                }
            }

            /// <summary>
            /// Queries each platform, then restarts the one-second repeat. RepeatSearch calls this
            /// method again, which starts a fresh RepeatSearch, so a search at t=0 repeats at about
            /// t=1, t=2 and so on until StopNetwork. Stopping the old coroutine first keeps only
            /// one such loop alive.
            /// </summary>
            public static void FindPlayers(FoundPlayersDelegate foundPlayersDelegate)
            {
                foreach (MatchMakerPlatform platform in _platforms)
                {
                    platform.FindPlayers(foundPlayersDelegate);
                }
                if (null != searchRoutine)
                    behaviour.StopCoroutine(searchRoutine);
                searchRoutine = behaviour.StartCoroutine(behaviour.RepeatSearch(foundPlayersDelegate));
            }

            public static void ConnectToPlayer(PeerInfo opponentData)
            {
                foreach (MatchMakerPlatform platform in _platforms)
                {
                    platform.ConnectToPlayer(opponentData);
                }
            }

            public static void StopConnection()
            {
                foreach (MatchMakerPlatform platform in _platforms)
                {
                    platform.StopConnection();
                }
            }
        }

        /// <summary>
        /// Lazily created GameObject used to run coroutines and receive application quit events. It
        /// is not kept across scene loads; once destroyed, Unity's null check makes Instance build
        /// a new one.
        /// </summary>
        private class MatchMakerBehaviour : MonoBehaviour
        {
            private static MatchMakerBehaviour _instance;
            public static MatchMakerBehaviour Instance
            {
                get
                {
                    if (null == _instance)
                    {
                        GameObject go = new GameObject("MatchMakerBehaviour");
                        _instance = go.AddComponent<MatchMakerBehaviour>();
                    }
                    return _instance;
                }
            }

            /// <summary>
            /// Does nothing itself; calling it through Instance is what forces the helper object to
            /// exist.
            /// </summary>
            public void Init()
            {
            }

            /// <summary>
            /// Waits one second and searches once. Repetition comes from FindPlayers starting this
            /// coroutine again, not from a loop here.
            /// </summary>
            public IEnumerator RepeatSearch(FoundPlayersDelegate foundPlayersDelegate)
            {
                yield return new WaitForSeconds(1);
                MatchMaker.FindPlayers(foundPlayersDelegate);
            }

            /// <summary>
            /// Waits a quarter second, then runs one receipt pass. UpdateReceipts schedules this
            /// coroutine again, so passes continue about four times a second.
            /// </summary>
            public IEnumerator RepeatReceipts()
            {
                yield return new WaitForSeconds(.25f);
                Messaging.UpdateReceipts();
            }

            void OnApplicationPause(bool paused)
            {
                if (false == Application.isEditor && Application.isMobilePlatform)
                {
                    if (false == paused)
                    {
                        
                    }
                    else if (paused)
                    {
                    }
                }
            }

            /// <summary>
            /// While any platform is hosting or joined, the quit is cancelled and the connection is
            /// torn down first. DelayedQuit is started by name, so renaming that method would
            /// silently stop the delayed quit.
            /// </summary>
            void OnApplicationQuit()
            {
                if (MatchMaker.IsHosting || MatchMaker.IsJoined)
                {
                    Application.CancelQuit();
                    MatchMaker.StopConnection();

                    StartCoroutine("DelayedQuit");
                }
            }

            IEnumerator DelayedQuit()
            {
                // WaitWhile re-checks both flags every frame. Application.Quit then raises
                // OnApplicationQuit again, but with both flags now false it no longer cancels.
                yield return new WaitWhile(() => MatchMaker.IsHosting || MatchMaker.IsJoined);
                Application.Quit();
            }
        }

        /// <summary>
        /// Base for each backend. The hosting and joined flags default to false for platforms that
        /// do not track them.
        /// </summary>
        public abstract class MatchMakerPlatform
        {
            public virtual bool IsHosting { get { return false; } }
            public virtual bool IsJoined { get { return false; } }
            public abstract NetworkingPlatforms Platform { get; }

            public abstract void Init(ZALRETRODelegate success);
            public abstract void StartHosting(PeerInfo listingData, ConnectedDelegate connectedDelegate, CancelledDelegate cancelledDelegate, DisconnectedDelegate disconnectedDelegate);
            public abstract void FindPlayers(FoundPlayersDelegate foundPlayersDelegate);
            public abstract void ConnectToPlayer(PeerInfo opponentData);
            public abstract void StopConnection();
        }

        /// <summary>
        /// Offline opponent: Init always succeeds, and a search returns an empty array typed as
        /// PeerInfoAI. Connecting to a PeerInfoAI reports the connection at once through the
        /// delegate stored by StartHosting.
        /// </summary>
        private class MatchMakerPlatformAI : MatchMakerPlatform
        {
            public override NetworkingPlatforms Platform { get { return NetworkingPlatforms.AI; } }
            private ConnectedDelegate _connectedDelegate;

            public override void Init(ZALRETRODelegate success)
            {
                success(Platform, true);
            }
            public override void StartHosting(PeerInfo listingData, ConnectedDelegate connectedDelegate, CancelledDelegate cancelledDelegate, DisconnectedDelegate disconnectedDelegate)
            {
                // A null delegate keeps the earlier one rather than clearing it.
                if (null != connectedDelegate)
                    _connectedDelegate = connectedDelegate;
            }

            public override void FindPlayers(FoundPlayersDelegate foundPlayersDelegate)
            {
                List<PeerInfo> foundPlayers = new List<PeerInfo>();
                foundPlayersDelegate(true, foundPlayers.ToArray(), typeof(PeerInfoAI));
            }

            public override void ConnectToPlayer(PeerInfo opponentData)
            {
                // The type must be exactly PeerInfoAI, since subclasses fail this comparison.
                // StartHosting must already have stored a delegate, because it is invoked without
                // a null check.
                if (opponentData.GetType() == typeof(PeerInfoAI))
                {
                    _connectedDelegate(opponentData);
                }
            }

            public override void StopConnection()
            {
                // Nothing to do really
            }
        }

        /// <summary>
        /// Google Play Games real-time room backend. There is no search or direct connect; a room
        /// is set up through the invitation screen. The listener callbacks translate room events
        /// into queued Connection, Cancel and Disconnection messages.
        /// </summary>
        private class MatchMakerPlatformAndroid : MatchMakerPlatform, RealTimeMultiplayerListener
        {
            public override NetworkingPlatforms Platform { get { return NetworkingPlatforms.Android; } }
            /// <summary>
            /// Joined only while signed in and the real-time room reports itself connected.
            /// </summary>
            public override bool IsJoined { get { return PlayGamesPlatform.Instance.IsAuthenticated() && PlayGamesPlatform.Instance.RealTime.IsRoomConnected(); } }
            // A room has no host, so the participant whose id sorts first takes the host's part in the dice tie-break.
            public override bool IsHosting { get { return IsJoined && null != _playerID && 0 < _opponentIDs.Count && string.CompareOrdinal(_playerID, _opponentIDs[0]) < 0; } }
            
            /// <summary>
            /// The most recently constructed platform; MessagingServiceAndroid reads PlayerID and
            /// OpponentIDs from it. The getters return null when no instance is set.
            /// </summary>
            static MatchMakerPlatformAndroid __instance = null;
            public static string PlayerID { get { return null != __instance ? __instance._playerID : null; } }
            public static List<string> OpponentIDs { get { return null != __instance ? __instance._opponentIDs : null; } }

            /// <summary>
            /// Static, so the Play Games client is configured and activated only once per process,
            /// however often StartNetwork runs.
            /// </summary>
            static bool __initialised = false;

            private ZALRETRODelegate _delegate;
            private string _playerID;
            private List<string> _opponentIDs = new List<string>();

            public MatchMakerPlatformAndroid()
            {
                __instance = this;
            }
            ~MatchMakerPlatformAndroid()
            {
                // A later StartNetwork's platform may already be the instance.
                if (__instance == this) __instance = null;
            }

            /// <summary>
            /// If the user is already signed in, success fires synchronously. Otherwise the
            /// delegate is parked in _delegate and sign-in runs through Social.localUser, which
            /// Activate pointed at Play Games; the callback reports the result once and clears
            /// _delegate.
            /// </summary>
            public override void Init(ZALRETRODelegate success)
            {
                if (false == __initialised)
                {
                    PlayGamesClientConfiguration.Builder builder = new PlayGamesClientConfiguration.Builder();
                    PlayGamesClientConfiguration config = builder.Build();
                    PlayGamesPlatform.InitializeInstance(config);
                    PlayGamesPlatform.DebugLogEnabled = true;

                    PlayGamesPlatform.Activate();

                    __initialised = true;
                }
                if (PlayGamesPlatform.Instance.IsAuthenticated())
                {
                    success(Platform, true);
                }
                else
                {
                    _delegate = success;
                    Social.localUser.Authenticate((bool _success) =>
                    {
                        if (_success)
                        {
                            _delegate(Platform, true);
                            _delegate = null;
                        }
                        else
                        {
                            _delegate(Platform, false);
                            _delegate = null;
                        }
                    });
                }
            }

            /// <summary>
            /// Forgets the ids from any earlier room, then opens the invitation screen for exactly
            /// one opponent with variant 0. The delegates passed in are not kept; the outcome
            /// arrives later as a Connection or Cancel message from OnRoomConnected.
            /// </summary>
            public override void StartHosting(PeerInfo listingData, ConnectedDelegate connectedDelegate, CancelledDelegate cancelledDelegate, DisconnectedDelegate disconnectedDelegate)
            {
                _playerID = null;
                _opponentIDs.Clear();

                PlayGamesPlatform.Instance.RealTime.CreateWithInvitationScreen(1, 1, 0, this);
            }

            public override void FindPlayers(FoundPlayersDelegate foundPlayersDelegate)
            {
                // No real way to find people, so forget it!
            }

            public override void ConnectToPlayer(PeerInfo opponentData)
            {
                // No real way to search for people, so forget it!
            }

            /// <summary>
            /// Leaving the room leads to OnLeftRoom, which queues a Disconnection. Clearing the ids
            /// at once makes IsHosting false and stops MessagingServiceAndroid from sending.
            /// </summary>
            public override void StopConnection()
            {
                PlayGamesPlatform.Instance.RealTime.LeaveRoom();
                _playerID = null;
                _opponentIDs.Clear();
            }

            // RealTimeMultiplayerListener
            // ---------------------------
            public void OnRoomSetupProgress(float percent)
            {
                //Nothing to do
            }
            
            /// <summary>
            /// On success it records the local participant id and each other connected participant
            /// once. A Connection is queued if any opponent is recorded, otherwise a Cancel. After
            /// StartHosting has cleared the list, a failed setup always ends in Cancel.
            /// </summary>
            public void OnRoomConnected(bool success)
            {
                if (success)
                {
                    Participant self = PlayGamesPlatform.Instance.RealTime.GetSelf();
                    _playerID = self.ParticipantId;
                    List<Participant> participants = PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();
                    foreach(Participant participant in participants)
                    {
                        if (participant.ParticipantId != _playerID && false == _opponentIDs.Contains(participant.ParticipantId))
                            _opponentIDs.Add(participant.ParticipantId);
                    }
                }
                if (0 < _opponentIDs.Count)
                    MessagingBehaviour.Instance.RecievedMessage(new Message(MessageType.Connection, null, 0));
                else
                    MessagingBehaviour.Instance.RecievedMessage(new Message(MessageType.Cancel, null, 0));
            }

            /// <summary>
            /// Passes through Messaging.ReceiveMessage, where a Disconnection clears the messaging
            /// services after listeners have seen it.
            /// </summary>
            public void OnLeftRoom()
            {
                MessagingBehaviour.Instance.RecievedMessage(new Message(MessageType.Disconnection, null, 0));
            }

            /// <summary>
            /// Reported as Cancel rather than Disconnection, so the messaging services are left in
            /// place.
            /// </summary>
            public void OnParticipantLeft(Participant participant)
            {
                MessagingBehaviour.Instance.RecievedMessage(new Message(MessageType.Cancel, null, 0));
            }

            public void OnPeersConnected(string[] participantIds)
            {
                //Nothing to do
            }

            /// <summary>
            /// Any disconnected peer, whatever its id, produces one Disconnection, which also stops
            /// messaging.
            /// </summary>
            public void OnPeersDisconnected(string[] participantIds)
            {
                MessagingBehaviour.Instance.RecievedMessage(new Message(MessageType.Disconnection, null, 0));
            }

            /// <summary>
            /// Drops data that arrives before the local id is known, and data marked as sent by
            /// this participant. Everything else is rebuilt with Message.UnSerialize and queued.
            /// </summary>
            public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
            {
                if(null != _playerID && senderId != _playerID)
                {
                    Message message = Message.UnSerialize(data);
                    MessagingBehaviour.Instance.RecievedMessage(message);
                }
            }

            /// <summary>
            /// Hex text without separators, for example bytes 0x0A, 0xFF give "0AFF".
            /// </summary>
            private static string ByteArrayToString(byte[] ba)
            {
                return BitConverter.ToString(ba).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Defers everything to the native plugin. Init always reports success, and searching and
        /// connecting are no-ops. IsHosting keeps the base default of false, and IsJoined asks
        /// native code.
        /// </summary>
        private class MatchMakerPlatformiOS : MatchMakerPlatform
        {
            public override NetworkingPlatforms Platform { get { return NetworkingPlatforms.iOS; } }
            public override bool IsJoined { get { return iOSPluginWrapper.IsJoined(); } }
            
            public override void Init(ZALRETRODelegate success)
            {
                success(Platform, true);
            }

            public override void StartHosting(PeerInfo listingData, ConnectedDelegate connectedDelegate, CancelledDelegate cancelledDelegate, DisconnectedDelegate disconnectedDelegate) 
            {
                // Registers the callbacks first, so native events have somewhere to go once the
                // session starts.
                iOSPluginWrapper.SetDetails(listingData, MatchMaker.UniqueIdentifier, connectedDelegate, cancelledDelegate, disconnectedDelegate);
                iOSPluginWrapper.InitMultiPeer();
            }

            public override void FindPlayers(FoundPlayersDelegate foundPlayersDelegate) 
            {
                //There is no finding players, so do nothing !
            }

            public override void ConnectToPlayer(PeerInfo opponentData)
            {
                //There is no connecting players, so do nothing !
            }

            public override void StopConnection()
            {
                iOSPluginWrapper.Disconnect();
            }
        }

        /// <summary>
        /// Unity matchmaker backend. A host lists a match tagged with its device name and unique
        /// id, and searchers list matches, skip their own and join one. Once the transport
        /// connects, the client sends its peer info, which raises the host's connected delegate,
        /// while the client raises its own. _SetState guards the steps against overlapping
        /// requests.
        /// </summary>
        private class MatchMakerPlatformUnity : MatchMakerPlatform
        {
            public override NetworkingPlatforms Platform { get { return NetworkingPlatforms.Unity; } }
            /// <summary>
            /// Reflects the most recent successful match listing, not the server: it turns true
            /// only once a listing containing this device's own match has arrived, and false when a
            /// later listing lacks it.
            /// </summary>
            public override bool IsHosting { get { return null != _currentMatchList.FirstOrDefault(x => x.networkId == _localID); } }
            public override bool IsJoined { get { return null != _joinedMatchInfo; } }

            /// <summary>
            /// Used both as the advertised match size and as the transport's connection limit.
            /// </summary>
            private const int MAX_CONNECTIONS = 3;
            /// <summary>
            /// Port for the join path's NetworkServer.Listen; the hosting path listens on 9000
            /// instead.
            /// </summary>
            private int _socketPort = 8888;

            private UnityMatchMakingState _state = UnityMatchMakingState.Disconnected;

            /// <summary>
            /// The numeric order matters, because _SetState compares states with &lt;=. Joining,
            /// Joined, Connecting and Connected are the values at or above Joining.
            /// </summary>
            public enum UnityMatchMakingState
            {
                Disconnected        = 0,
                Disconnecting       = 1,
                StartingHost        = 2,
                Hosting             = 3,
                Joining             = 5,
                Joined              = 6,
                Connecting          = 7,
                Connected           = 8
            }

            private NetworkManager _networkManager;
            private NetworkClient _localClient;
            private NetworkID _localID;
            private List<MatchInfoSnapshot> _currentMatchList;
            private MatchInfo _joinedMatchInfo = null;

            private PeerInfo _connectedOpponent;
            private ConnectionConfig _connectionConfig;
            private HostTopology _hostTopology;
            private byte _reliableChannel;
            private FoundPlayersDelegate _foundPlayersDelegate;
            private ConnectedDelegate _connectedDelegate;
            private string deviceUniqueIdentifier { get { return SystemInfo.deviceUniqueIdentifier; } }

            /// <summary>
            /// Created on first use on the MatchMakerBehaviour object, which also starts its
            /// matchmaker. The inner use of the property does not recurse, since the field is
            /// already set by then.
            /// </summary>
            private NetworkManager networkManager
            {
                get
                {
                    if (null == _networkManager)
                    {
                        _networkManager = MatchMaker.behaviour.gameObject.AddComponent<NetworkManager>();
                        networkManager.StartMatchMaker();
                    }
                    return _networkManager;
                }
            }
            private NetworkMatch UMM { get { return networkManager.matchMaker; } }

            #region UnityMessaging

            /// <summary>
            /// Carries the one string produced by NetworkUtils.PackPeerInfoData from client to
            /// host.
            /// </summary>
            private class UnityPeerInfoDataMessage : MessageBase
            {
                public string uniqueIdentifier = string.Empty;

                public override void Serialize(NetworkWriter writer)
                {
                    writer.Write(uniqueIdentifier);
                }

                public override void Deserialize(NetworkReader reader)
                {
                    uniqueIdentifier = reader.ReadString();
                }
            }

            /// <summary>
            /// Registered only on the server. It must stay distinct from ZALRETRO_MESSAGE_ID (108)
            /// so the two handlers do not collide.
            /// </summary>
            public const int ZALRETRO_PEER_INFO_ID = 109;
            #endregion

            /// <summary>
            /// Builds the transport settings once: player objects are not auto-created, and connect
            /// attempts use a 100 ms timeout with up to 50 tries. A single reliable, sequenced
            /// channel is used for everything. Its index is handed to MessagingServiceUnity, which
            /// must already exist, so Messaging.Init has to run first.
            /// </summary>
            public override void Init(ZALRETRODelegate success)
            {
                // Starts empty so IsHosting has a list to scan before any search.
                _currentMatchList = new List<MatchInfoSnapshot>();

                networkManager.autoCreatePlayer = false;
                _connectionConfig = new ConnectionConfig();
                _connectionConfig.ConnectTimeout = 100;
                _connectionConfig.MaxConnectionAttempt = 50;
                _reliableChannel = _connectionConfig.AddChannel(QosType.ReliableSequenced);
                _hostTopology = new HostTopology(_connectionConfig, MAX_CONNECTIONS);

                ((MessagingServiceUnity)Messaging.GetService(typeof(MessagingServiceUnity))).SetConnectionDetails(_reliableChannel);

                success(Platform, true);
            }

            /// <summary>
            /// Returns false when the state is unchanged or the move is refused. StartingHost and
            /// Joining are refused while a host is starting or the state is Joining or later;
            /// Connecting is allowed only from Joined; all other targets are accepted from
            /// anywhere. Example: from Joined (6), StartingHost fails because 5 &lt;= 6, while from
            /// Hosting (3) Joining succeeds.
            /// </summary>
            private bool _SetState(UnityMatchMakingState state)
            {
                if (state == _state)
                    return false;

                switch (state)
                {
                    case UnityMatchMakingState.StartingHost:
                    case UnityMatchMakingState.Joining:
                        if (UnityMatchMakingState.StartingHost == _state || (UnityMatchMakingState.Joining <= _state)) return false;
                        break;
                    case UnityMatchMakingState.Connecting:
                        if (UnityMatchMakingState.Joined != _state) return false;
                        break;
                    default:
                        break;
                }

                _state = state;
                return true;
            }

            /// <summary>
            /// With no client, handlers go on the server, including the peer-info handler, which
            /// therefore only the host has. With a client, the same events are registered without
            /// peer info.
            /// </summary>
            private void _RegisterHandlers(NetworkClient networkClient = null)
            {
                if (null == networkClient)
                {
                    NetworkServer.RegisterHandler(MsgType.Connect, OnPlayerConnected);
                    NetworkServer.RegisterHandler(MsgType.Disconnect, OnPlayerDisconnected);
                    NetworkServer.RegisterHandler(MsgType.Error, OnError);
                    NetworkServer.RegisterHandler(MessagingServiceUnity.ZALRETRO_MESSAGE_ID, ((MessagingServiceUnity)Messaging.GetService(typeof(MessagingServiceUnity))).ReceiveMessage);
                    NetworkServer.RegisterHandler(ZALRETRO_PEER_INFO_ID, _ReceiveCharacterData);
                }
                else
                {
                    networkClient.RegisterHandler(MsgType.Connect, OnConnected);
                    networkClient.RegisterHandler(MsgType.Disconnect, OnDisconnected);
                    networkClient.RegisterHandler(MsgType.Error, OnError);
                    networkClient.RegisterHandler(MessagingServiceUnity.ZALRETRO_MESSAGE_ID, ((MessagingServiceUnity)Messaging.GetService(typeof(MessagingServiceUnity))).ReceiveMessage);
                }
            }

            /// <summary>
            /// Only proceeds if a host may start now. The device name is packed with value 1 and
            /// the unique id with value 2, so a search can recognise this device's own match. The
            /// match is advertised, with no password, empty addresses, and zero ELO score and
            /// domain.
            /// </summary>
            public override void StartHosting(PeerInfo listingData, ConnectedDelegate connectedDelegate, CancelledDelegate cancelledDelegate, DisconnectedDelegate disconnectedDelegate)
            {
                if (_SetState(UnityMatchMakingState.StartingHost))
                {
                    if (null != connectedDelegate)
                        _connectedDelegate = connectedDelegate;

                    List<KeyValuePair<string, long>> requestData = new List<KeyValuePair<string, long>>();
                    requestData.Add(new KeyValuePair<string, long>(MatchMaker.UniqueIdentifier, 1));
                    requestData.Add(new KeyValuePair<string, long>(deviceUniqueIdentifier, 2));

                    UMM.CreateMatch(NetworkUtils.PackMatchRequest("JaldaFenMatch", requestData), MAX_CONNECTIONS, true, String.Empty, String.Empty, String.Empty, 0, 0, OnMatchCreate);
                }
            }

            /// <summary>
            /// Reached once the matchmaker answers. On success it moves to Hosting, sets the
            /// network access token, configures and opens a listener on port 9000, registers server
            /// handlers, remembers the match id, and starts the local host. If the state is already
            /// Hosting, nothing happens.
            /// </summary>
            private void OnMatchCreate(bool success, string extendedInfo, MatchInfo hostInfo)
            {
                if (success)
                {
                    if (_SetState(UnityMatchMakingState.Hosting))
                    {
                        Utility.SetAccessTokenForNetwork(hostInfo.networkId, hostInfo.accessToken);
                        NetworkServer.Configure(_hostTopology);
                        if (NetworkServer.Listen(hostInfo, 9000))
                        {
                            _RegisterHandlers();
                            _localID = hostInfo.networkId;
                            _localClient = networkManager.StartHost(hostInfo);
                        }
                        else
                        {
                            // The listed match has no server behind it, so it is taken down, and
                            // the caller is told as a failed room setup is (see Android).
                            UMM.DestroyMatch(hostInfo.networkId, 0, _OnMatchDestroyed);
                            MessagingBehaviour.Instance.RecievedMessage(new Message(MessageType.Cancel, null, 0));
                        }
                    }
                }
                else
                {
                    // No match was made: hosting or joining may be tried again, and the caller is
                    // told as a failed room setup is (see Android).
                    _SetState(UnityMatchMakingState.Disconnected);
                    MessagingBehaviour.Instance.RecievedMessage(new Message(MessageType.Cancel, null, 0));
                }
            }

            /// <summary>
            /// Only the latest delegate is kept. Each call lists page 0, up to 20 matches, with no
            /// name filter.
            /// </summary>
            public override void FindPlayers(FoundPlayersDelegate foundPlayersDelegate)
            {
                _foundPlayersDelegate = foundPlayersDelegate;
                UMM.ListMatches(0, 20, String.Empty, false, 0, 0, OnMatchList);
            }

            /// <summary>
            /// Caches the listing, which also drives IsHosting. A failed or empty listing reports
            /// null peers. When matches exist but all of them are this device's own, the delegate
            /// is not called at all. Example: a listing with this device's match and one other
            /// reports a one-element array.
            /// </summary>
            private void OnMatchList(bool success,string extendedInfo, List<MatchInfoSnapshot> matches)
            {
                if (success)
                {
                    _currentMatchList = matches;

                    if (matches.Count > 0)
                    {
                        // Create the list of peers that have been found
                        List<PeerInfo> foundPeers = new List<PeerInfo>();

                        foreach (var networkMatch in matches)
                        {
                            Dictionary<string, long> uniqueIdentifiers = NetworkUtils.UnpackMatchInfo(networkMatch);

                            // Reverse lookup by attribute value. If the value is missing,
                            // FirstOrDefault yields a default pair whose Key is null.
                            string deviceName = uniqueIdentifiers.FirstOrDefault(x => x.Value == 1).Key;
                            string deviceId = uniqueIdentifiers.FirstOrDefault(x => x.Value == 2).Key;

                            // no point listing your own server as your are already connnected; another
                            // device may carry the same name (such as a default one), so both must match
                            if (networkMatch.networkId != _localID 
                                && (MatchMaker.UniqueIdentifier != deviceName 
                                || deviceUniqueIdentifier != deviceId))
                            {
                                PeerInfoUnity peerInfo = new PeerInfoUnity();
                                peerInfo.networkID = networkMatch.networkId;
                                foundPeers.Add(peerInfo);
                            }
                        }

                        if (foundPeers.Count > 0)
                        {
                            _foundPlayersDelegate(success, foundPeers.ToArray(), typeof(PeerInfoUnity));
                        }
                    }
                    else
                    {
                        _foundPlayersDelegate(success, null, typeof(PeerInfoUnity));
                    }
                }
                else
                {
                    _foundPlayersDelegate(success, null, typeof(PeerInfoUnity));
                }
            }

            public override void ConnectToPlayer(PeerInfo opponentData)
            {
                // The type must be exactly PeerInfoUnity; anything else is ignored.
                if (opponentData.GetType() == typeof(PeerInfoUnity))
                {
                   //Disconnect any and all connections we may have
                   StopConnection();

                   //Wait till we are Disconnected (very important for Android)
                   MatchMaker.behaviour.StartCoroutine(_WaitForFreeConnection(opponentData));
                }
            }

            /// <summary>
            /// Waits until the cached listing no longer shows this device as host. That relies on a
            /// later search refreshing the list. Joining starts only if _SetState allows it, and
            /// resets the retry counter.
            /// </summary>
            IEnumerator _WaitForFreeConnection(PeerInfo opponentData)
            {
                yield return new WaitWhile(() => IsHosting);

                PeerInfoUnity opponentDataUnity = opponentData as PeerInfoUnity;
                if (null != opponentDataUnity)
                {
                    if (_SetState(UnityMatchMakingState.Joining))
                    {
                        _recconectionAttemptNumber = 0;
                        _connectedOpponent = opponentData;
                        UMM.JoinMatch(opponentDataUnity.networkID, String.Empty, String.Empty, String.Empty, 0, 0, _OnJoinedMatch);
                    }
                }
            }

            /// <summary>
            /// Also reused by OnDisconnected to retry with the stored match info. It steps Joined
            /// then Connecting, listens on _socketPort, starts and configures the client, registers
            /// client handlers, hands the client to the messaging service and connects. On failure
            /// the state stays Joining, so later host or join requests are refused until
            /// StopConnection moves it on.
            /// </summary>
            private void _OnJoinedMatch(bool success, string extendedInfo, MatchInfo matchInfo)
            {
                if (success)
                {
                    if (_SetState(UnityMatchMakingState.Joined))
                    {
                        _joinedMatchInfo = matchInfo;
                        if (_SetState(UnityMatchMakingState.Connecting))
                        {
                            Utility.SetAccessTokenForNetwork(matchInfo.networkId, matchInfo.accessToken);
                            
                            if (NetworkServer.Listen(matchInfo, _socketPort))
                            {
                                _localClient = networkManager.StartClient(matchInfo,_connectionConfig);
                                _localClient.Configure(_hostTopology);
                                _RegisterHandlers(_localClient);
                                ((MessagingServiceUnity)Messaging.GetService(typeof(MessagingServiceUnity))).SetConnectionDetails(_reliableChannel, _localClient);
                                _localClient.Connect(matchInfo);
                            }
                            else
                            {
                                // Without a listener the match info is dropped, making IsJoined
                                // false. The state is left at Connecting.
                                _joinedMatchInfo = null;
                            }
                        }
                    }
                }
                else
                {
                }
            }

            /// <summary>
            /// Sets Disconnecting first, then removes the matchmaker entry: a listed host destroys
            /// its match, otherwise a joined client drops its node. It then shuts down any active
            /// server and clients and clears local references. Disconnected is reached later
            /// through _OnMatchDestroyed or the disconnect handlers; Disconnecting still allows a
            /// new host or join.
            /// </summary>
            public override void StopConnection()
            {
                _connectedOpponent = null;

                _SetState(UnityMatchMakingState.Disconnecting);
                
                if (IsHosting)
                {
                    UMM.DestroyMatch(_localID, 0, _OnMatchDestroyed);
                }
                else if (IsJoined)
                {
                    // Uses the match info before it is cleared a few lines below; the drop
                    // callback clears it again.
                    UMM.DropConnection(_joinedMatchInfo.networkId, _joinedMatchInfo.nodeId, 0, _OnMatchDisconnected);
                }
                if (NetworkServer.active)
                {
                    NetworkServer.DisconnectAll();
                    NetworkServer.Shutdown();
                    NetworkServer.Reset();
                }

                if (NetworkClient.active)
                {
                    NetworkClient.ShutdownAll();
                }

                _localClient = null;

                _joinedMatchInfo = null;
                _connectedOpponent = null;
                
            }

            /// <summary>
            /// A host sends to all connections and a joined client sends to its server. Otherwise
            /// the info is dropped.
            /// </summary>
            private void _SendPeerInfoData(PeerInfo peerInfoData)
            {
                UnityPeerInfoDataMessage msg = new UnityPeerInfoDataMessage();
                msg.uniqueIdentifier = NetworkUtils.PackPeerInfoData(peerInfoData, MatchMaker.UniqueIdentifier);
                if (MatchMaker.IsHosting)
                {
                    NetworkServer.SendByChannelToAll(ZALRETRO_PEER_INFO_ID, msg, _reliableChannel);
                }
                else if (MatchMaker.IsJoined && null != _localClient)
                {
                    _localClient.SendByChannel(ZALRETRO_PEER_INFO_ID, msg, _reliableChannel);
                }
            }

            /// <summary>
            /// Server-only handler: unpacks the client's info into a new PeerInfoUnity and hands it
            /// to the delegate stored by StartHosting, which must be set.
            /// </summary>
            private void _ReceiveCharacterData(NetworkMessage networkMessage)
            {
                UnityPeerInfoDataMessage msg = networkMessage.ReadMessage<UnityPeerInfoDataMessage>();
                _connectedDelegate(NetworkUtils.UnpackPeerInfoData(msg.uniqueIdentifier, new PeerInfoUnity()));
            }

            /// <summary>
            /// Stops every platform and finishes once neither flag is set; it starts nothing
            /// itself.
            /// </summary>
            private IEnumerator _RestartHosting()
            {
                MatchMaker.StopConnection();
                yield return new WaitWhile(() => IsHosting || IsJoined);
            }

            /// <summary>
            /// The error message is read but its content is not inspected; any server or client
            /// error stops all connections.
            /// </summary>
            private void OnError(NetworkMessage msg)
            {
                UnityEngine.Networking.NetworkSystem.ErrorMessage errorMsg = msg.ReadMessage<UnityEngine.Networking.NetworkSystem.ErrorMessage>();

                MatchMaker.behaviour.StartCoroutine(_RestartHosting());
            }

            public void OnClientSceneChanged(NetworkConnection conn)
            {

            }

            private void OnConnected(NetworkMessage msg)
            {
                _SetState(UnityMatchMakingState.Connected);
                // The host's connected callback fires when our peer info arrives there.
                _SendPeerInfoData(NetworkUtils.UnpackPeerInfoData(MatchMaker.UniqueIdentifier, new PeerInfoUnity()));
                // The client's own connected delegate receives the opponent chosen in
                // ConnectToPlayer. It is the same field StartHosting fills, so it must have been
                // set there.
                _connectedDelegate(_connectedOpponent);
            }

            /// <summary>
            /// Reset to 0 each time a join starts.
            /// </summary>
            private int _recconectionAttemptNumber;

            /// <summary>
            /// Retries the join up to three times with the stored match info. Example: counts go
            /// 0→1, 1→2, 2→3 on the first three drops, and the fourth drop, seeing 3, stops
            /// everything instead. With no stored match info it stops at once.
            /// </summary>
            private void OnDisconnected(NetworkMessage msg)
            {
                _SetState(UnityMatchMakingState.Disconnected);
                // We lost connection, restart or try again
                if (null == _joinedMatchInfo || _recconectionAttemptNumber >= 3)
                {
                    MatchMaker.behaviour.StartCoroutine(_RestartHosting());
                }
                else
                {
                    ++_recconectionAttemptNumber;
                    _OnJoinedMatch(true, string.Empty, _joinedMatchInfo);
                }
            }

            /// <summary>
            /// Host side: a client connection only updates the state; the connected delegate waits
            /// for the peer info.
            /// </summary>
            private void OnPlayerConnected(NetworkMessage msg)
            {
                _SetState(UnityMatchMakingState.Connected);
            }

            private void OnPlayerDisconnected(NetworkMessage msg)
            {
                // it happens, but we need to restart the match making
                _SetState(UnityMatchMakingState.Disconnected);
                MatchMaker.behaviour.StartCoroutine(_RestartHosting());
            }

            private void _OnMatchDisconnected(bool success, string extendedInfo)
            {
                _joinedMatchInfo = null;
            }

            /// <summary>
            /// Only a successful destroy reaches Disconnected; a failed one leaves the state at
            /// Disconnecting.
            /// </summary>
            private void _OnMatchDestroyed(bool success, string extendedInfo)
            {
                if (success)
                {
                    _SetState(UnityMatchMakingState.Disconnected);
                }
            }
        }

        /// <summary>
        /// Keeps the active messaging services, the chain of listeners and a table of messages
        /// awaiting receipts. Services are rebuilt by Init and emptied by StopMessaging, while the
        /// listeners survive both.
        /// </summary>
        private static class Messaging
        {
            /// <summary>
            /// Resends allowed for most messages; Turn messages get 100 instead.
            /// </summary>
            private const int RETRY_LIMIT = 5;

            private static List<MessagingService> _services = new List<MessagingService>();
            /// <summary>
            /// Maps each message awaiting a receipt to the resends it has left, keyed by the
            /// Message object itself.
            /// </summary>
            private static Dictionary<Message, int> _receiptRequests = new Dictionary<Message, int>();
            private static List<Message> _recievedMessages = new List<Message>();
            /// <summary>
            /// Replaces all collections, so pending receipts from an earlier session are dropped.
            /// Only the service matching the platform is added.
            /// </summary>
            public static void Init(NetworkingPlatforms platform)
            {
                _services = new List<MessagingService>();
                _receiptRequests = new Dictionary<Message, int>();
                _recievedMessages = new List<Message>();

                if (platform == NetworkingPlatforms.AI)
                    _services.Add(new MessagingServiceAI());
                if (platform == NetworkingPlatforms.Unity)
                    _services.Add(new MessagingServiceUnity());
                if (platform == NetworkingPlatforms.iOS)
                    _services.Add(new MessagingServiceiOS());
                if (platform == NetworkingPlatforms.Android)
                    _services.Add(new MessagingServiceAndroid());
            }

            private static ReceivedMessageDelegate _receivedMessageDelegate = null;

            /// <summary>
            /// Multicast add. Removing a delegate that is not in the chain is a no-op, which
            /// ZALRETRO.AddReceivedMessageDelegate relies on to avoid duplicates.
            /// </summary>
            public static void AddReceivedMessageDelegate(ReceivedMessageDelegate receivedMessageDelegate)
            {
                _receivedMessageDelegate += receivedMessageDelegate;
            }

            public static void RemoveReceivedMessageDelegate(ReceivedMessageDelegate receivedMessageDelegate)
            {
                _receivedMessageDelegate -= receivedMessageDelegate;
            }

            public static void SendMessage(PeerInfo target, Message message, bool aiMessage = false)
            {
                foreach (MessagingService service in _services)
                {
                    service.SendMessage(target, message, aiMessage);
                }
            }
            private static string ByteArrayToString(byte[] ba)
            {
                return BitConverter.ToString(ba).Replace("-", string.Empty);
            }

            /// <summary>
            /// Listeners run first, so they see a Disconnection before the services are cleared. A
            /// listener that throws stops the rest of the chain and skips the StopMessaging step.
            /// </summary>
            public static void ReceiveMessage(Message message)
            {
                if (null != _receivedMessageDelegate)
                {
                    _receivedMessageDelegate(message);
                }

                if (MessageType.Disconnection == message.type)
                {
                    // Host has disconnected so stop messaging now
                    StopMessaging();
                }
            }

            /// <summary>
            /// Drops every pending request whose id matches the receipt. Keys are copied first
            /// because removing entries while enumerating the live key collection would throw.
            /// </summary>
            private static void ReceiptReceived(Message message)
            {
                Message[] keys = new Message[_receiptRequests.Keys.Count];
                _receiptRequests.Keys.CopyTo(keys, 0);
                for (int i = 0; i < keys.Length; ++i)
                {
                    if (message.id == keys[i].id)
                    {
                        _receiptRequests.Remove(keys[i]);
                    }
                }
            }

            /// <summary>
            /// A message already pending keeps its remaining count; it is not reset.
            /// </summary>
            private static void RequestReadReceipt(Message message)
            {
                if (false == _receiptRequests.ContainsKey(message))
                {
                    _receiptRequests.Add(message, message.type == MessageType.Turn ? 100 : RETRY_LIMIT);
                }
            }

            /// <summary>
            /// Receipts and Game messages are never acknowledged; this keeps receipts from
            /// triggering receipts. The receipt carries the original id and no content.
            /// </summary>
            private static void SendReadReceipt(Message message)
            {
                if (MessageType.Receipt != message.type && MessageType.Game != message.type)
                {
                    SendMessage(null, new Message(MessageType.Receipt, null, message.id));
                }
            }

            /// <summary>
            /// Each pass resends every pending message that has resends left and decrements its
            /// count; at zero it removes it. Example: a non-Turn message starts at 5, is resent on
            /// five passes and removed on the sixth, about 1.5 s in at 0.25 s per pass. The pass
            /// then schedules the next one, so each outside call starts another endless loop.
            /// </summary>
            public static void UpdateReceipts()
            {
                Message[] keys = new Message[_receiptRequests.Keys.Count];
                _receiptRequests.Keys.CopyTo(keys, 0);
                for (int i = 0; i < keys.Length; ++i)
                {
                    if (_receiptRequests[keys[i]] > 0)
                    {
                        // Repeat request
                        SendMessage(null, keys[i]);
                        _receiptRequests[keys[i]]--;
                    }
                    else
                    {
                        _receiptRequests.Remove(keys[i]);
                    }
                }

                MatchMakerBehaviour.Instance.StartCoroutine(MatchMakerBehaviour.Instance.RepeatReceipts());
            }

            /// <summary>
            /// Exact type match only; returns null when no such service is active.
            /// </summary>
            public static MessagingService GetService(Type type)
            {
                foreach (MessagingService service in _services)
                {
                    if (type == service.GetType())
                        return service;
                }
                return null;
            }

            /// <summary>
            /// With no services, SendMessage sends nothing until Init runs again. Listener
            /// delegates are kept.
            /// </summary>
            public static void StopMessaging()
            {
                _services.Clear();
                _recievedMessages.Clear();
                _receiptRequests.Clear();
            }
        }

        /// <summary>
        /// Queue that holds incoming messages until Update, so listeners run during a frame. Its
        /// static instance is rebuilt the same way as MatchMakerBehaviour's.
        /// </summary>
        private class MessagingBehaviour : MonoBehaviour
        {
            private static MessagingBehaviour _instance;
            private Queue<Message> _recievedMessages = new Queue<Message>();
            public static MessagingBehaviour Instance
            {
                get
                {
                    if (null == _instance)
                    {
                        GameObject go = new GameObject("MessagingBehaviour");
                        _instance = go.AddComponent<MessagingBehaviour>();
                    }
                    return _instance;
                }
            }

            public void Init()
            {
                // StartNetwork calls it first, so messages left from an earlier session are
                // dropped; a helper made anew (after a scene change) starts with an empty queue.
                _recievedMessages = new Queue<Message>();
            }

            public void RecievedMessage(Message message)
            {
                _recievedMessages.Enqueue(message);
            }

            /// <summary>
            /// The count is checked again after each message, so messages queued by a listener
            /// during the drain are handled in the same frame.
            /// </summary>
            private void Update()
            {
                while (0 < _recievedMessages.Count)
                {
                    Message message = _recievedMessages.Dequeue();
                    Messaging.ReceiveMessage(message);
                }
            }
        }

        /// <summary>
        /// One transport's send path. Each implementation decides what to do with aiMessage and
        /// ignores target in the shown services.
        /// </summary>
        public abstract class MessagingService
        {
            public abstract void SendMessage(PeerInfo target, Message message, bool aiMessage);
        }

        /// <summary>
        /// With aiMessage the message goes straight back to the listeners, bypassing the queue.
        /// Otherwise the "opponent" answers at once with a Receipt for every message except Receipt
        /// and Game.
        /// </summary>
        private class MessagingServiceAI : MessagingService
        {
            public override void SendMessage(PeerInfo target, Message message, bool aiMessage)
            {
                if (aiMessage)
                {
                    Messaging.ReceiveMessage(message);
                }
                else
                {
                    // Acknowledge any message sent
                    if (MessageType.Receipt != message.type && MessageType.Game != message.type)
                        Messaging.ReceiveMessage(new Message(MessageType.Receipt, null, message.id));
                }
            }
        }

        /// <summary>
        /// Sends each non-AI message reliably to every recorded opponent. Nothing is sent before a
        /// room is connected or after the ids are cleared.
        /// </summary>
        public class MessagingServiceAndroid : MessagingService
        {
            public override void SendMessage(PeerInfo target, Message message, bool aiMessage)
            {
                if (false == aiMessage)
                {
                    List<string> opponentIDs = MatchMakerPlatformAndroid.OpponentIDs;
                    if (null != opponentIDs && 0 < opponentIDs.Count)
                    {
                        byte[] data = message.Serialize();
                        foreach (string recipientID in opponentIDs)
                        {
                            PlayGamesPlatform.Instance.RealTime.SendMessage(true, recipientID, data);
                        }
                    }
                }
            }

            private static string ByteArrayToString(byte[] ba)
            {
                return BitConverter.ToString(ba).Replace("-", string.Empty);
            }
        }

        private class MessagingServiceiOS : MessagingService
        {
            public override void SendMessage(PeerInfo target, Message message, bool aiMessage)
            {

            }
        }

        /// <summary>
        /// Carries Message objects over the Unity transport under message id 108, using the
        /// reliable channel set by SetConnectionDetails.
        /// </summary>
        private class MessagingServiceUnity : MessagingService
        {
            public const int ZALRETRO_MESSAGE_ID = 108;

            /// <summary>
            /// Wire layout: id, type and contentSize as three Int32 values, then contentSize bytes
            /// when content is present. Example: id 7, Turn, 3 bytes gives 12 header bytes plus 3.
            /// </summary>
            private class UnityMessage : MessageBase
            {
                private Message _message;
                /// <summary>
                /// Needed because ReadMessage&lt;T&gt; constructs the message before calling
                /// Deserialize.
                /// </summary>
                public UnityMessage() { }
                public UnityMessage(Message message)
                {
                    _message = message;
                }

                public Message Message { get { return _message; } }

                public override void Serialize(NetworkWriter writer)
                {
                    writer.Write(_message.id);
                    writer.Write((int)_message.type);
                    writer.Write(_message.contentSize);
                    if (0 < _message.contentSize && null != _message.content)
                    {
                        writer.Write(_message.content, _message.contentSize);
                    }
                }

                public override void Deserialize(NetworkReader reader)
                {
                    int id = reader.ReadInt32();
                    MessageType type = (MessageType)reader.ReadInt32();
                    int contentSize = reader.ReadInt32();
                    // Rejects a size larger than the bytes left before reading any content. A zero
                    // or negative size yields null content.
                    if ((long)contentSize > (long)reader.Length - (long)reader.Position)
                        throw new IndexOutOfRangeException("Message content size exceeds the received data");
                    byte[] content = (0 < contentSize) ? reader.ReadBytes(contentSize) : null;

                    _message = new Message(type, content, id);
                }
            }

            private NetworkClient _networkClient;
            private byte _reliableChannel;
            /// <summary>
            /// Init calls this with no client (the host path). _OnJoinedMatch calls it again with
            /// the joined client.
            /// </summary>
            public void SetConnectionDetails(byte reliableChannel, NetworkClient networkClient = null)
            {
                _reliableChannel = reliableChannel;
                _networkClient = networkClient;
            }

            /// <summary>
            /// When no platform is joined, the message is broadcast through NetworkServer, as a
            /// host does. A joined client sends to its server, provided it has been given a client.
            /// </summary>
            public override void SendMessage(PeerInfo target, Message message, bool aiMessage)
            {
                if (false == aiMessage)
                {
                    if (false == MatchMaker.IsJoined)
                    {
                        NetworkServer.SendByChannelToAll(ZALRETRO_MESSAGE_ID, new UnityMessage(message), _reliableChannel);
                    }
                    else if(MatchMaker.IsJoined && null != _networkClient)
                    {
                        _networkClient.SendByChannel(ZALRETRO_MESSAGE_ID, new UnityMessage(message), _reliableChannel);
                    }
                }
            }

            /// <summary>
            /// Registered on both server and client. It passes the message straight to Messaging,
            /// bypassing the MessagingBehaviour queue.
            /// </summary>
            public void ReceiveMessage(NetworkMessage networkMessage)
            {
                UnityMessage message = networkMessage.ReadMessage<UnityMessage>();
                Messaging.ReceiveMessage(message.Message);
            }
        }
    }
}
