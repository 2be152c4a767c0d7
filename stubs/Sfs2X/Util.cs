// Replacement for the SmartFoxServer 2X C# client API (Sfs2X): ByteArray, and the wire codec shared with the server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Sfs2X.Entities.Data;

namespace Sfs2X.Util
{
    public class ByteArray
    {
        public ByteArray(byte[] bytes) { Bytes = bytes; }
        public byte[] Bytes { get; private set; }
    }

    // Framing: a 4-byte length, then one SFSObject: entry count, then per entry a key, a type byte and the value.
    // Every message is an SFSObject whose "t" names its kind:
    //   client -> server: login {n name, p password, z zone, [d params]}, ext {c cmd, d params}
    //   server -> client: login {u user}, loginError {e short code, m text}, join {i room id, n name, l {"0": user, ...}},
    //   joinError {e, m}, enter {r room id, u user}, exit {r room id, i user id}, vars {i user id, v {name: value}}, ext {c, d}
    //   where a user is {i id, n name, v {variable name: value}}.
    public static class Protocol
    {
        private enum Kind : byte { Null, Bool, Byte, Short, Int, Long, Float, Text, TextArray, Bytes, Object }

        public static void Write(Stream stream, SFSObject message)
        {
            MemoryStream buffer = new MemoryStream();
            BinaryWriter w = new BinaryWriter(buffer, Encoding.UTF8);
            w.Write(0);
            WriteObject(w, message);
            byte[] frame = buffer.ToArray();
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), frame.Length - 4);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        // Returns null when the stream has ended.
        public static SFSObject Read(Stream stream)
        {
            byte[] head = new byte[4];
            if (!Fill(stream, head)) return null;
            byte[] body = new byte[BitConverter.ToInt32(head, 0)];
            if (!Fill(stream, body)) return null;
            return ReadObject(new BinaryReader(new MemoryStream(body), Encoding.UTF8));
        }

        private static bool Fill(Stream stream, byte[] buffer)
        {
            for (int done = 0, n; done < buffer.Length; done += n)
            {
                if ((n = stream.Read(buffer, done, buffer.Length - done)) <= 0) return false;
            }
            return true;
        }

        private static void WriteObject(BinaryWriter w, SFSObject o)
        {
            w.Write(o.data.Count);
            foreach (KeyValuePair<string, object> e in o.data)
            {
                w.Write(e.Key);
                switch (e.Value)
                {
                    case null: w.Write((byte)Kind.Null); break;
                    case bool v: w.Write((byte)Kind.Bool); w.Write(v); break;
                    case byte v: w.Write((byte)Kind.Byte); w.Write(v); break;
                    case short v: w.Write((byte)Kind.Short); w.Write(v); break;
                    case int v: w.Write((byte)Kind.Int); w.Write(v); break;
                    case long v: w.Write((byte)Kind.Long); w.Write(v); break;
                    case float v: w.Write((byte)Kind.Float); w.Write(v); break;
                    case string v: w.Write((byte)Kind.Text); w.Write(v); break;
                    case string[] v:
                        w.Write((byte)Kind.TextArray);
                        w.Write(v.Length);
                        foreach (string s in v) w.Write(s ?? "");
                        break;
                    case ByteArray v: w.Write((byte)Kind.Bytes); w.Write(v.Bytes.Length); w.Write(v.Bytes); break;
                    case SFSObject v: w.Write((byte)Kind.Object); WriteObject(w, v); break;
                    default: throw new ArgumentException("Unsupported value type " + e.Value.GetType());
                }
            }
        }

        private static SFSObject ReadObject(BinaryReader r)
        {
            SFSObject o = new SFSObject();
            for (int count = r.ReadInt32(); count > 0; count--)
            {
                string key = r.ReadString();
                switch ((Kind)r.ReadByte())
                {
                    case Kind.Null: o.data[key] = null; break;
                    case Kind.Bool: o.data[key] = r.ReadBoolean(); break;
                    case Kind.Byte: o.data[key] = r.ReadByte(); break;
                    case Kind.Short: o.data[key] = r.ReadInt16(); break;
                    case Kind.Int: o.data[key] = r.ReadInt32(); break;
                    case Kind.Long: o.data[key] = r.ReadInt64(); break;
                    case Kind.Float: o.data[key] = r.ReadSingle(); break;
                    case Kind.Text: o.data[key] = r.ReadString(); break;
                    case Kind.TextArray:
                        string[] a = new string[r.ReadInt32()];
                        for (int i = 0; i < a.Length; i++) a[i] = r.ReadString();
                        o.data[key] = a;
                        break;
                    case Kind.Bytes: o.data[key] = new ByteArray(r.ReadBytes(r.ReadInt32())); break;
                    case Kind.Object: o.data[key] = ReadObject(r); break;
                    default: throw new InvalidDataException("Bad value type for " + key);
                }
            }
            return o;
        }
    }
}
