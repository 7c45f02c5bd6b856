// Stand-in for the game's server (login server and lord server): not the real server. It speaks the game's own
// framing (NetByteRaw/ProtocolContract, the game's Crypt) on 127.0.0.1 and keeps its state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using com.game.network;
using com.game.pixelmap;
using DefaultNamespace;
using Google.Protobuf;
using icom.src.clientnet.tcp;
using log4net;

namespace GameServer
{
    public sealed class User
    {
        public string Name;
        public int Uid;
        public byte[] Secret;
        public int Camp;
        public int ExpandPoint;
        public int ExpandTimes;
        public double Civilization;
        public DateTimeOffset LastTime2CIVStamp;
        public int LastMapId;
        public (int mid, int index)? Capital;
    }

    public sealed class Cell
    {
        public int Color;
        public int Owner;
        public bool Capital;
        public int Ver;
    }

    /// <summary>a map: cells u∈[U0,U1), v∈[V0,V1) of the server's 8000×4000 grid; index = u + v * 8000</summary>
    public sealed class MapState
    {
        public readonly int Id;
        public readonly string Nick;
        public readonly int U0, V0, U1, V1;
        /// <summary>bumped by each tookPoint; a cell's Ver is the version that last changed it (the change log)</summary>
        public int Version = 1;
        public readonly Dictionary<int, Cell> Cells = new();

        public MapState(int id, string nick, int u0, int v0, int u1, int v1)
        {
            (Id, Nick, U0, V0, U1, V1) = (id, nick, u0, v0, u1, v1);
        }

        public bool Contains(int index)
        {
            if (index < 0) return false;
            var (u, v) = MapSummary.IndexToUV(index, false);
            return u >= U0 && u < U1 && v >= V0 && v < V1;
        }

        public mapDef ToMapDef() => new mapDef
        {
            Mid = Id, Nick = Nick, BottomLeft = new pos { X = U0, Y = V0 }, TopRight = new pos { X = U1, Y = V1 }
        };
    }

    public sealed class StandInServer : IDisposable
    {
        public const string Host = "127.0.0.1";
        public const ushort ErrorUnknown = 1, ErrorOutsideMap = 2, ErrorNoExpandPoint = 3;

        private static readonly ILog Log = LogManager.GetLogger(typeof(StandInServer));

        public string Version = "1.0.0";
        public string Notice = "Welcome to the stand-in server.";
        public int InitialExpandPoints = 10;

        /// <summary>lock it to read the state while clients are served</summary>
        public readonly object Gate = new();
        public readonly Dictionary<string, User> Users = new();
        public readonly List<MapState> Maps = new()
        {
            new MapState(1, "Plain", 3950, 1970, 4050, 2030),
            new MapState(2, "Island", 3980, 1985, 4020, 2015),
            new MapState(3, "Ridge", 3900, 1950, 4100, 2050),
        };

        public int LoginPort { get; private set; }
        public int LordPort { get; private set; }

        private TcpListener login, lord;
        private readonly List<Conn> conns = new();

        private sealed class Conn
        {
            public TcpClient Tcp;
            public bool IsLord;
            public byte[] Secret;
            public ushort AuthSession;
            public byte[] AuthRequest;
            public User User;
        }

        public void Start(int loginPort = 0, int lordPort = 0)
        {
            login = new TcpListener(IPAddress.Loopback, loginPort);
            lord = new TcpListener(IPAddress.Loopback, lordPort);
            login.Start();
            lord.Start();
            LoginPort = ((IPEndPoint)login.LocalEndpoint).Port;
            LordPort = ((IPEndPoint)lord.LocalEndpoint).Port;
            var (l1, l2) = (login, lord);
            Task.Run(() => AcceptLoop(l1, false));
            Task.Run(() => AcceptLoop(l2, true));
        }

        /// <summary>closes every client connection; users and maps stay</summary>
        public void DropClients()
        {
            Conn[] all;
            lock (conns)
            {
                all = conns.ToArray();
                conns.Clear();
            }

            foreach (var c in all) c.Tcp.Close();
        }

        public void Stop()
        {
            login?.Stop();
            lord?.Stop();
            DropClients();
        }

        public void Dispose() => Stop();

        private async Task AcceptLoop(TcpListener listener, bool isLord)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var c = new Conn { Tcp = tcp, IsLord = isLord };
                lock (conns) conns.Add(c);
                _ = Task.Run(() => Serve(c));
            }
        }

        private async Task Serve(Conn c)
        {
            try
            {
                var stream = c.Tcp.GetStream();
                if (c.IsLord) SendAuth(c);
                var buf = new byte[65536];
                var mem = new MemoryStream();
                while (true)
                {
                    var n = await stream.ReadAsync(buf);
                    if (n == 0) break;
                    mem.Write(buf, 0, n);
                    while (NetByteRaw.TryGetNetByteRaw(new ArraySegment<byte>(mem.GetBuffer(), 0, (int)mem.Length),
                               out var raw, out var rest))
                    {
                        var frame = raw.Clone();
                        var left = rest.Count == 0 ? Array.Empty<byte>() : rest.ToArray();
                        mem.SetLength(0);
                        mem.Write(left);
                        Handle(c, frame);
                    }
                }
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException)
            {
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                Close(c);
            }
        }

        private void Close(Conn c)
        {
            lock (conns) conns.Remove(c);
            c.Tcp.Close();
        }

        private static ushort Crc<T>() => NetByteRaw.CRC16(typeof(T));

        private static T Body<T>(NetByteRaw raw) where T : IMessage<T>, new() =>
            raw.ToProtocolContract<T>().GoogleProtobuf ?? new T();

        private static void Send<T>(Conn c, ProtocolContract<T> contract) where T : IMessage<T>
        {
            var bytes = contract.ToNetBytes();
            lock (c) c.Tcp.GetStream().Write(bytes);
        }

        private static void Reply<T>(Conn c, NetByteRaw request, (ushort error, T msg) reply) where T : IMessage<T>, new()
        {
            if (request.Session == 0) return;
            Send(c, new ProtocolContract<T>(NetByteRaw.ProtocolTypeEnum.Response, request.Session, reply.msg ?? new T(),
                reply.error, request.RawCRC16));
        }

        private void Handle(Conn c, NetByteRaw raw)
        {
            var crc = raw.RawCRC16;
            if (raw.ProtocolType == NetByteRaw.ProtocolTypeEnum.Response)
            {
                if (c.IsLord && crc == Crc<auth>() && raw.Session == c.AuthSession) Auth(c, Body<authRet>(raw));
                return;
            }

            if (!c.IsLord)
            {
                if (crc == Crc<handshake>()) Reply(c, raw, Handshake(c, Body<handshake>(raw)));
                else if (crc == Crc<accessToken>()) Reply(c, raw, AccessToken(c, Body<accessToken>(raw)));
                return;
            }

            if (c.User == null) return;
            lock (Gate)
            {
                if (crc == Crc<getBaseData>()) Reply(c, raw, ((ushort)0, BaseData(c.User)));
                else if (crc == Crc<getMap>()) Reply(c, raw, GetMap(c.User, Body<getMap>(raw)));
                else if (crc == Crc<tookPoint>()) Reply(c, raw, TookPoint(c.User, Body<tookPoint>(raw)));
            }
        }

        #region login server

        private (ushort, handshakeRet) Handshake(Conn c, handshake h)
        {
            using var crypt = new Crypt();
            var key = crypt.Randomkey();
            c.Secret = crypt.DHSecret(h.Clientkey.ToByteArray(), key);
            return (0, new handshakeRet
            {
                Serverkey = ByteString.CopyFrom(crypt.DHExchange(key)), Version = Version, Notice = Notice
            });
        }

        private (ushort, accessTokenRet) AccessToken(Conn c, accessToken a)
        {
            var name = DecryptName(c.Secret, a.Token.ToByteArray());
            if (name == null) return (ErrorUnknown, null);
            lock (Gate)
            {
                if (!Users.TryGetValue(name, out var user))
                {
                    var uid = Users.Count + 1;
                    Users[name] = user = new User
                    {
                        Name = name, Uid = uid, Camp = (uid - 1) % 3 + 1, ExpandPoint = InitialExpandPoints,
                        LastTime2CIVStamp = DateTimeOffset.FromUnixTimeSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds()),
                        LastMapId = Maps[0].Id
                    };
                }

                user.Secret = c.Secret;
                return (0, new accessTokenRet { Uid = user.Uid, Ip = Host, Port = LordPort });
            }
        }

        /// <summary>the token is DES-ECB-PKCS7 (as Crypt.Desencode) of the user name's ASCII bytes</summary>
        private static string DecryptName(byte[] secret, byte[] token)
        {
            if (secret == null || token.Length == 0) return null;
            try
            {
                using var des = DES.Create();
                des.Key = secret;
                var name = Encoding.ASCII.GetString(des.DecryptEcb(token, PaddingMode.PKCS7));
                return name.Length > 0 && name.All(ch => ch >= ' ' && ch <= '~') ? name : null;
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        #endregion

        #region lord server

        private static void SendAuth(Conn c)
        {
            c.AuthSession = (ushort)Random.Shared.Next(1, short.MaxValue);
            c.AuthRequest = RandomNumberGenerator.GetBytes(8);
            Send(c, new ProtocolContract<auth>(NetByteRaw.ProtocolTypeEnum.Request, c.AuthSession,
                new auth { Request = ByteString.CopyFrom(c.AuthRequest) }, null, Crc<auth>()));
        }

        private void Auth(Conn c, authRet r)
        {
            lock (Gate)
            {
                var user = Users.Values.FirstOrDefault(u => u.Uid == r.Uid);
                if (user?.Secret != null)
                {
                    using var crypt = new Crypt();
                    if (crypt.Desencode(user.Secret, c.AuthRequest).AsSpan().SequenceEqual(r.Response.Span))
                    {
                        c.User = user;
                        return;
                    }
                }
            }

            Log.Warn($"auth failed for uid {r.Uid}");
            Close(c);
        }

        /// <summary>the game's rule: civilization grows with time, and turns into expand points</summary>
        private static void Recalc(User user) =>
            (user.LastTime2CIVStamp, user.Civilization, user.ExpandPoint) =
            GameRoom.Recalc(user.LastTime2CIVStamp, user.Civilization, user.ExpandPoint, user.ExpandTimes);

        private getBaseDataRet BaseData(User user)
        {
            Recalc(user);
            return new getBaseDataRet
            {
                LastMapid = user.LastMapId, Maplist = { Maps.Select(m => m.ToMapDef()) }, Camp = user.Camp,
                Nickname = user.Name, Expandtimes = user.ExpandTimes, Civilization = (int)user.Civilization,
                ExpandPoint = user.ExpandPoint, Transtime = (int)user.LastTime2CIVStamp.ToUnixTimeSeconds()
            };
        }

        /// <summary>the cells changed since the asker's version, as runs of consecutive cells (Offset = index + 1)</summary>
        private (ushort, getMapRet) GetMap(User user, getMap g)
        {
            var map = Maps.FirstOrDefault(m => m.Id == g.Mid);
            if (map == null) return (ErrorUnknown, null);
            var ret = new getMapRet { Ver = map.Version };
            points run = null;
            var next = -1;
            foreach (var (index, cell) in map.Cells.Where(kv => kv.Value.Ver > g.Ver).OrderBy(kv => kv.Key))
            {
                var flag = cell.Owner != user.Uid ? points.FlagEnum.None
                    : cell.Capital ? points.FlagEnum.Capital : points.FlagEnum.Normal;
                if (run == null || index != next || flag != run.Flag_EnumFormat || flag == points.FlagEnum.Capital)
                {
                    run = new points { Offset = index + 1, Flag_EnumFormat = flag };
                    ret.Point.Add(run);
                }

                run.Color.Add(cell.Color);
                next = index + 1;
            }

            return (0, ret);
        }

        private (ushort, tookPointRet) TookPoint(User user, tookPoint t)
        {
            var map = Maps.FirstOrDefault(m => m.Id == t.Mid);
            if (map == null || t.Point == null || t.Point.Color.Count == 0) return (ErrorUnknown, null);
            var first = t.Point.Offset - 1;
            var count = t.Point.Color.Count;
            if (Enumerable.Range(first, count).Any(i => !map.Contains(i))) return (ErrorOutsideMap, null);
            Recalc(user);
            if (user.ExpandPoint < count) return (ErrorNoExpandPoint, null);

            map.Version++;
            for (var i = 0; i < count; i++)
            {
                if (!map.Cells.TryGetValue(first + i, out var cell)) map.Cells[first + i] = cell = new Cell();
                if (cell.Capital) Users.Values.First(u => u.Uid == cell.Owner).Capital = null;
                (cell.Color, cell.Owner, cell.Capital, cell.Ver) = (t.Point.Color[i], user.Uid, false, map.Version);
            }

            if (t.Capital_EnumFormat == tookPoint.CapitalEnum.IsCapital)
            {
                if (user.Capital is var (mid, index) && Maps.FirstOrDefault(m => m.Id == mid) is { } old)
                    (old.Cells[index].Capital, old.Cells[index].Ver) = (false, ++old.Version);
                (map.Cells[first].Capital, user.Capital) = (true, (map.Id, first));
            }

            user.ExpandPoint -= count;
            user.ExpandTimes += count;
            user.LastMapId = map.Id;
            return (0, new tookPointRet
            {
                Civilization = (int)user.Civilization, Expandtimes = user.ExpandTimes,
                Transtime = (int)user.LastTime2CIVStamp.ToUnixTimeSeconds(), Ver = map.Version,
                ExpandPoint = user.ExpandPoint
            });
        }

        #endregion
    }
}
