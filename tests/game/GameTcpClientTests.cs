using System;
using com.game.network;
using Google.Protobuf;
using Xunit;
using static com.game.network.NetByteRaw;

namespace tests.game {
	public class GameTcpClientTests : GameTest {
		[Fact]
		public void RequestAsyncGetsTheReplyOfItsOwnSession() {
			var (client, peer) = Connect();
			peer.Reply = raw => {
				peer.Send(Peer.Answer(raw, new getMapRet { Ver = 1 }, sessionDelta: 1));
				peer.Send(new ProtocolContract<getMapRet>(ProtocolTypeEnum.Response, raw.Session, new getMapRet { Ver = 2 }, 0, CRC16("getBaseData")).ToNetBytes());
				peer.Send(new ProtocolContract<getMapRet>(ProtocolTypeEnum.Request, raw.Session, new getMapRet { Ver = 3 }, null, raw.RawCRC16).ToNetBytes());
				return Peer.Answer(raw, new getMapRet { Ver = 4 });
			};
			var first = Run(client.RequestAsync<getMap, getMapRet>(new getMap { Mid = 5 }));
			var second = Run(client.RequestAsync<getMap, getMapRet>(new getMap { Mid = 6 }));
			Assert.Equal((4, 4), (first.Ver, second.Ver));
			var (r1, r2) = (peer.Next(), peer.Next());
			Assert.Equal((ProtocolTypeEnum.Request, CRC16("getMap"), 5), (r1.ProtocolType, r1.RawCRC16, r1.ToProtocolContract<getMap>().GoogleProtobuf.Mid));
			Assert.True(r1.Session > 0);
			Assert.Equal(r1.Session + 1, r2.Session);
		}

		[Fact]
		public void RequestAsyncFailsOnAnErrorCode() {
			var (client, peer) = Connect();
			peer.Reply = raw => Peer.Answer(raw, new getMapRet(), error: 7);
			var task = client.RequestAsync<getMap, getMapRet>(new getMap(), timeoutSec: 2);
			var e = Assert.ThrowsAny<Exception>(() => Run(task));
			Assert.Equal("7", e.Message);
			var seen = new System.Collections.Generic.List<string>();
			client.Request<getMap, getMapRet>(new getMap(), r => seen.Add("ret"), ex => seen.Add(ex.Message));
			UnityEngine.FrameLoop.RunUntil(() => seen.Count > 0, 5);
			UnityEngine.FrameLoop.RunFrames(3);
			Assert.Equal(new[] { "7" }, seen);
		}

		[Fact]
		public void RequestAsyncTimesOut() {
			var (client, _) = Connect();
			Assert.Throws<TimeoutException>(() => Run(client.RequestAsync<getMap, getMapRet>(new getMap(), timeoutSec: 0.3f)));
		}

		[Fact]
		public void ResponseAnswersThePeersRequests() {
			var (client, peer) = Connect();
			using var _ = client.Response<auth, authRet>(req => (3, new authRet { Response = req.Request, Uid = 8 }));
			peer.Send(new ProtocolContract<auth>(new auth { Request = ByteString.CopyFromUtf8("push") }).ToNetBytes());
			peer.Send(new ProtocolContract<auth>(ProtocolTypeEnum.Request, 9, new auth { Request = ByteString.CopyFromUtf8("abc") }, null, CRC16("auth")).ToNetBytes());
			UnityEngine.FrameLoop.RunUntil(() => peer.Received.Count > 0, 5);
			var ret = peer.Next();
			Assert.Equal((ProtocolTypeEnum.Response, (ushort)9, (ushort?)3, CRC16("auth")), (ret.ProtocolType, ret.Session, ret.ErrorCode, ret.RawCRC16));
			Assert.Equal(new authRet { Response = ByteString.CopyFromUtf8("abc"), Uid = 8 }, ret.ConvertProtocolDataRefToProtocolBufInstance());
			UnityEngine.FrameLoop.RunFrames(5);
			Assert.Equal(0, peer.Received.Count);
		}

		[Fact]
		public void RequestWithNoReplySendsSessionZero() {
			var (client, peer) = Connect();
			client.Request(new tookPoint { Mid = 2 });
			var raw = peer.Next();
			Assert.Equal((ProtocolTypeEnum.Request, (ushort)0, CRC16("tookPoint"), 2), (raw.ProtocolType, raw.Session, raw.RawCRC16, raw.ToProtocolContract<tookPoint>().GoogleProtobuf.Mid));
			Assert.False(raw.NeedToRespon);
		}
	}
}
