// Stand-in for the game service's room server: a loopback TCP relay that pairs two waiting players and forwards their frames.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GooglePlayGames.BasicApi.Multiplayer
{
    // Address from PLAYGAMES_RELAY (HOST:PORT, loopback only), default 127.0.0.1:47651. The first player
    // to look for a room starts the relay in its own process if nothing listens there.
    // A frame is a 4-byte little-endian length, then a kind byte and its payload.
    internal static class PlayGamesRelay
    {
        public const byte Hello = (byte)'H', Paired = (byte)'P', Data = (byte)'D';
        private const int MaxFrame = 1 << 20, ConnectTimeoutMs = 2000;

        private sealed class Peer
        {
            public TcpClient Client;
            public NetworkStream Stream;
            public string Id;
            public Peer Partner;
        }

        private static readonly object __lock = new object();
        private static Peer __waiting;

        public static IPEndPoint Address()
        {
            string setting = Environment.GetEnvironmentVariable("PLAYGAMES_RELAY");
            IPEndPoint ep = IPEndPoint.Parse(string.IsNullOrEmpty(setting) ? "127.0.0.1:47651" : setting);
            if (!IPAddress.IsLoopback(ep.Address) || ep.Port == 0)
                throw new ArgumentException("PLAYGAMES_RELAY must be a loopback HOST:PORT: " + setting);
            return ep;
        }

        public static TcpClient Connect()
        {
            IPEndPoint ep = Address();
            TcpClient client = TryConnect(ep);
            if (client != null) return client;
            try { Start(ep); }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressAlreadyInUse) { }
            return TryConnect(ep) ?? throw new SocketException((int)SocketError.ConnectionRefused);
        }

        private static TcpClient TryConnect(IPEndPoint ep)
        {
            var client = new TcpClient(ep.AddressFamily) { NoDelay = true };
            try
            {
                if (client.ConnectAsync(ep.Address, ep.Port).Wait(ConnectTimeoutMs)) return client;
            }
            catch (AggregateException) { }
            client.Close();
            return null;
        }

        private static void Start(IPEndPoint ep)
        {
            var listener = new TcpListener(ep);
            listener.Start();
            UnityEngine.Debug.Log("[PlayGames] relay listening on " + ep);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        client.NoDelay = true;
                        new Thread(() => Serve(client)) { IsBackground = true, Name = "relay peer" }.Start();
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true, Name = "relay" }.Start();
        }

        private static void Serve(TcpClient client)
        {
            var peer = new Peer { Client = client, Stream = client.GetStream() };
            try
            {
                byte[] hello = ReadFrame(peer.Stream);
                if (hello == null || hello[0] != Hello) return;
                peer.Id = Encoding.UTF8.GetString(hello, 1, hello.Length - 1);
                lock (__lock)
                {
                    // Pairing is first come, first served: the next two players to say hello share
                    // a room. The real service instead matches players by invitation or by
                    // variant.
                    if (__waiting == null)
                        __waiting = peer;
                    else
                    {
                        Peer other = __waiting;
                        __waiting = null;
                        // Participant ids are the device names, kept distinct within the room.
                        if (peer.Id == other.Id) peer.Id += "-2";
                        peer.Partner = other;
                        other.Partner = peer;
                        Send(other, Paired, Encoding.UTF8.GetBytes(other.Id + "\n" + peer.Id));
                        Send(peer, Paired, Encoding.UTF8.GetBytes(peer.Id + "\n" + other.Id));
                    }
                }
                byte[] frame;
                while ((frame = ReadFrame(peer.Stream)) != null)
                {
                    Peer partner;
                    lock (__lock) partner = peer.Partner;
                    if (frame[0] == Data && partner != null) Send(partner, Data, frame, 1);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            finally
            {
                Peer partner;
                lock (__lock)
                {
                    if (__waiting == peer) __waiting = null;
                    partner = peer.Partner;
                    peer.Partner = null;
                    if (partner != null) partner.Partner = null;
                }
                // Closing the partner's connection tells it that the room is over.
                client.Close();
                partner?.Client.Close();
            }
        }

        private static void Send(Peer to, byte kind, byte[] payload, int offset = 0)
        {
            try { WriteFrame(to.Stream, kind, payload, offset); }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
        }

        public static void WriteFrame(Stream stream, byte kind, byte[] payload, int offset = 0)
        {
            int count = payload.Length - offset;
            byte[] frame = new byte[5 + count];
            BinaryPrimitives.WriteInt32LittleEndian(frame, 1 + count);
            frame[4] = kind;
            Buffer.BlockCopy(payload, offset, frame, 5, count);
            lock (stream) stream.Write(frame, 0, frame.Length);
        }

        // The frame's kind byte and payload, or null at the end of the stream.
        public static byte[] ReadFrame(Stream stream)
        {
            byte[] header = new byte[4];
            if (stream.ReadAtLeast(header, header.Length, false) < header.Length) return null;
            int length = BinaryPrimitives.ReadInt32LittleEndian(header);
            if (length < 1 || length > MaxFrame) throw new IOException("bad relay frame length " + length);
            byte[] frame = new byte[length];
            return stream.ReadAtLeast(frame, length, false) < length ? null : frame;
        }
    }
}
