// Stand-in for Xbox LIVE network sessions (Microsoft.Xna.Framework.Net): a plain stand-in inside the
// process, with no network and no server. Each NetworkSession object is one console's view of a
// session; PlayerMatch sessions created in this process are what Find lists. SendData queues the
// bytes for every other gamer of the session (a packet from a gamer who has left since comes with
// no sender); GamerJoined and GamerLeft are raised from each view's next Update(); its gamer
// collections change at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType { Local, SystemLink, PlayerMatch, Ranked }

    public enum SendDataOptions { None, Reliable, InOrder, ReliableInOrder, Chat }

    public class NetworkSessionJoinException : Exception
    {
        public NetworkSessionJoinException(string message) : base(message) { }
    }

    public class NetworkSessionProperties
    {
        private readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get => values[index];
            set => values[index] = value;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        internal byte[] Take()
        {
            var stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        internal void Load(byte[] data)
        {
            var stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(SignedInGamer member) { Member = member; Gamertag = member.Gamertag; }
        internal SignedInGamer Member { get; }
        public virtual bool IsLocal => false;
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly NetworkSession session;
        internal readonly Queue<(byte[] data, SignedInGamer sender)> Inbox = new Queue<(byte[], SignedInGamer)>();

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer member) : base(member) { this.session = session; }

        public override bool IsLocal => true;
        public bool IsDataAvailable => Inbox.Count > 0;

        /// <summary>
        /// The options argument is ignored: each packet is queued for every other local gamer of
        /// every view and always arrives whole and in send order. In XNA, sends with None or
        /// InOrder may be lost.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options) => session.Send(Member, data.Take());

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            var (bytes, from) = Inbox.Dequeue();
            data.Load(bytes);
            sender = session.Core.Members.Contains(from) ? session.GamerFor(from) : null;
            return bytes.Length;
        }
    }

    public class GamerCollection<T> : IEnumerable<T> where T : NetworkGamer
    {
        internal readonly List<T> Items = new List<T>();
        public int Count => Items.Count;
        public T this[int index] => Items[index];
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer) { Gamer = gamer; }
        public NetworkGamer Gamer { get; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public bool IsCurrentSession { get; }
    }

    /// <summary>What every console's view of one session shares.</summary>
    internal class SessionCore
    {
        public static readonly List<SessionCore> All = new List<SessionCore>();
        public NetworkSessionType Type;
        public int MaxGamers;
        public NetworkSessionProperties Properties;
        public readonly List<NetworkSession> Views = new List<NetworkSession>();
        public IEnumerable<SignedInGamer> Members => Views.SelectMany(v => v.Locals);
        public bool Ended => Views.Count == 0;
    }

    public class AvailableNetworkSession
    {
        internal SessionCore Core;
        internal SignedInGamer[] Finders;
        public string HostGamertag { get; internal set; }
        public int CurrentGamerCount { get; internal set; }
        public int OpenPublicGamerSlots { get; internal set; }
    }

    public class AvailableNetworkSessionCollection : IEnumerable<AvailableNetworkSession>, IDisposable
    {
        private readonly List<AvailableNetworkSession> items;
        internal AvailableNetworkSessionCollection(List<AvailableNetworkSession> items) { this.items = items; }
        public int Count => items.Count;
        public AvailableNetworkSession this[int index] => items[index];
        public IEnumerator<AvailableNetworkSession> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class NetworkSession : IDisposable
    {
        /// <summary>
        /// This stub never raises the event. XNA raises it when a gamer accepts an invitation
        /// through the Guide.
        /// </summary>
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        private readonly SessionCore core;
        internal SessionCore Core => core;
        internal readonly List<SignedInGamer> Locals;
        private readonly Dictionary<SignedInGamer, NetworkGamer> gamers = new Dictionary<SignedInGamer, NetworkGamer>();
        private readonly Queue<(NetworkGamer gamer, bool joined)> pending = new Queue<(NetworkGamer, bool)>();

        private NetworkSession(SessionCore core, IEnumerable<SignedInGamer> locals)
        {
            this.core = core;
            Locals = locals.ToList();
            foreach (SignedInGamer member in core.Members.Concat(Locals))
                Arrive(member);
            foreach (NetworkSession other in core.Views)
                foreach (SignedInGamer member in Locals)
                    other.Arrive(member);
            core.Views.Add(this);
        }

        /// <summary>A gamer is in this view's collections at once; its GamerJoined waits for Update().</summary>
        private void Arrive(SignedInGamer member)
        {
            NetworkGamer gamer = GamerFor(member);
            if (gamer is LocalNetworkGamer local)
                LocalGamers.Items.Add(local);
            else
                RemoteGamers.Items.Add(gamer);
            pending.Enqueue((gamer, true));
        }

        public bool AllowHostMigration { get; set; }
        public bool AllowJoinInProgress { get; set; }
        public bool IsDisposed { get; private set; }
        public NetworkSessionProperties SessionProperties => core.Properties;
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; } = new GamerCollection<LocalNetworkGamer>();
        public GamerCollection<NetworkGamer> RemoteGamers { get; } = new GamerCollection<NetworkGamer>();

        private static IEnumerable<SignedInGamer> FreeGamers(int maxLocalGamers)
            => Gamer.SignedInGamers.Where(g => !SessionCore.All.Any(c => c.Members.Contains(g))).Take(maxLocalGamers);

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
            => Create(sessionType, FreeGamers(maxLocalGamers), maxGamers, privateGamerSlots, sessionProperties);

        /// <summary>
        /// privateGamerSlots is ignored, so no slot is held back and OpenPublicGamerSlots counts
        /// every free slot. XNA keeps private slots for invited gamers.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            var core = new SessionCore { Type = sessionType, MaxGamers = maxGamers, Properties = sessionProperties ?? new NetworkSessionProperties() };
            SessionCore.All.Add(core);
            return new NetworkSession(core, localGamers);
        }

        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
            => Find(sessionType, FreeGamers(maxLocalGamers), searchProperties);

        /// <summary>
        /// searchProperties is ignored, so every live session of the type is listed whatever its
        /// properties hold. XNA lists only sessions whose properties match each value set in the
        /// search.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties)
        {
            SignedInGamer[] finders = localGamers.ToArray();
            return new AvailableNetworkSessionCollection(SessionCore.All
                .Where(c => c.Type == sessionType && sessionType != NetworkSessionType.Local && !c.Ended)
                .Select(c => new AvailableNetworkSession
                {
                    Core = c,
                    Finders = finders,
                    HostGamertag = c.Members.First().Gamertag,
                    CurrentGamerCount = c.Members.Count(),
                    OpenPublicGamerSlots = c.MaxGamers - c.Members.Count()
                }).ToList());
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            SessionCore core = availableSession.Core;
            if (core.Ended)
                throw new NetworkSessionJoinException("The session has ended.");
            if (core.Members.Count() + availableSession.Finders.Length > core.MaxGamers)
                throw new NetworkSessionJoinException("The session is full.");
            return new NetworkSession(core, availableSession.Finders);
        }

        /// <summary>
        /// Does nothing in this stub, which keeps no session state. In XNA it moves the session
        /// from the lobby to the playing state.
        /// </summary>
        public void StartGame() { }

        internal NetworkGamer GamerFor(SignedInGamer member)
        {
            if (!gamers.TryGetValue(member, out NetworkGamer gamer))
                gamers[member] = gamer = Locals.Contains(member) ? new LocalNetworkGamer(this, member) : new NetworkGamer(member);
            return gamer;
        }

        internal void Send(SignedInGamer sender, byte[] data)
        {
            foreach (NetworkSession view in core.Views)
                foreach (SignedInGamer member in view.Locals)
                    if (member != sender)
                        ((LocalNetworkGamer)view.GamerFor(member)).Inbox.Enqueue((data, sender));
        }

        public void Update()
        {
            while (pending.Count > 0)
            {
                var (gamer, joined) = pending.Dequeue();
                if (joined)
                    GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer));
                else
                    GamerLeft?.Invoke(this, new GamerLeftEventArgs(gamer));
            }
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            core.Views.Remove(this);
            foreach (NetworkSession other in core.Views)
                foreach (SignedInGamer member in Locals)
                {
                    NetworkGamer gamer = other.GamerFor(member);
                    other.RemoteGamers.Items.Remove(gamer);
                    other.pending.Enqueue((gamer, false));
                }
            if (core.Ended)
                SessionCore.All.Remove(core);
        }
    }
}
