// Stands in for Forge Networking (a small working replacement): framing and value encoding on the wire.
// A frame is a 4-byte length and a body whose first byte is the message kind.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace BeardedManStudios.Network
{
	internal enum Msg : byte { Hello = 1, Welcome, Refuse, Bye, Instantiate, InstantiateRequest, Rpc, Sync, Transform, Destroy, Owner, CacheRequest, CacheReply, PlayerListRequest, PlayerList, SetName, Ping, Pong, ReplayDone, Ready }

	internal static class Wire
	{
		public static byte[] Build(Msg kind, Action<BinaryWriter> body)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write((byte)kind);
			if (body != null) body(w);
			w.Flush();
			return ms.ToArray();
		}

		public static void WriteValue(BinaryWriter w, object v)
		{
			if (v == null) { w.Write((byte)0); return; }
			switch (v)
			{
				case bool b: w.Write((byte)1); w.Write(b); break;
				case byte b: w.Write((byte)2); w.Write(b); break;
				case int i: w.Write((byte)3); w.Write(i); break;
				case uint i: w.Write((byte)4); w.Write(i); break;
				case ushort i: w.Write((byte)5); w.Write(i); break;
				case long i: w.Write((byte)6); w.Write(i); break;
				case ulong i: w.Write((byte)7); w.Write(i); break;
				case float f: w.Write((byte)8); w.Write(f); break;
				case string s: w.Write((byte)9); w.Write(s); break;
				case byte[] a: w.Write((byte)10); w.Write(a.Length); w.Write(a); break;
				case Vector3 p: w.Write((byte)11); w.Write(p.x); w.Write(p.y); w.Write(p.z); break;
				case Quaternion q: w.Write((byte)12); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
				case double d: w.Write((byte)13); w.Write(d); break;
				case short i: w.Write((byte)14); w.Write(i); break;
				default: throw new NetworkException("Type " + v.GetType() + " can't be sent over the network");
			}
		}

		public static object ReadValue(BinaryReader r)
		{
			switch (r.ReadByte())
			{
				case 1: return r.ReadBoolean();
				case 2: return r.ReadByte();
				case 3: return r.ReadInt32();
				case 4: return r.ReadUInt32();
				case 5: return r.ReadUInt16();
				case 6: return r.ReadInt64();
				case 7: return r.ReadUInt64();
				case 8: return r.ReadSingle();
				case 9: return r.ReadString();
				case 10: return r.ReadBytes(r.ReadInt32());
				case 11: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case 12: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case 13: return r.ReadDouble();
				case 14: return r.ReadInt16();
				default: return null;
			}
		}

		// Converts a received value to the declared parameter or field type (e.g. an int literal sent for a ulong).
		public static object Convert(object v, Type t)
		{
			if (v == null || t.IsInstanceOfType(v)) return v;
			if (t.IsEnum) return Enum.ToObject(t, v);
			return System.Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	/// <summary>One TCP connection; a background thread reads frames and hands them to the owner.</summary>
	internal class Conn
	{
		readonly TcpClient client;
		readonly NetworkStream stream;
		public readonly string Address;
		public NetworkingPlayer Player;
		public volatile bool Closed;

		public Conn(TcpClient client)
		{
			this.client = client;
			client.NoDelay = true;
			stream = client.GetStream();
			System.Net.IPEndPoint ep = client.Client.RemoteEndPoint as System.Net.IPEndPoint;
			Address = ep != null ? ep.Address.ToString() : string.Empty;
		}

		public void Send(byte[] body)
		{
			if (Closed) return;
			try
			{
				lock (stream)
				{
					stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
					stream.Write(body, 0, body.Length);
				}
			}
			catch (Exception) { Close(); }
		}

		/// <summary>Reads one frame, blocking; null when the connection ends.</summary>
		public byte[] Read()
		{
			try
			{
				byte[] head = ReadExact(4);
				return head == null ? null : ReadExact(BitConverter.ToInt32(head, 0));
			}
			catch (Exception) { return null; }
		}

		byte[] ReadExact(int n)
		{
			byte[] buf = new byte[n];
			for (int got = 0; got < n; )
			{
				int k = stream.Read(buf, got, n - got);
				if (k <= 0) return null;
				got += k;
			}
			return buf;
		}

		/// <summary>Starts the reader thread; every frame (and a final null when closed) goes to onFrame.</summary>
		public void StartReading(Action<Conn, byte[]> onFrame)
		{
			Thread t = new Thread(() => {
				byte[] frame;
				while ((frame = Read()) != null) onFrame(this, frame);
				Close();
				onFrame(this, null);
			});
			t.IsBackground = true;
			t.Name = "Forge reader " + Address;
			t.Start();
		}

		public void Close()
		{
			Closed = true;
			try { client.Close(); } catch (Exception) { }
		}
	}
}
