// Replacement for the SmartFoxServer 2X C# client API (Sfs2X): SFSObject, the typed key/value message body.
using System.Collections.Generic;
using Sfs2X.Util;

namespace Sfs2X.Entities.Data
{
    /// <summary>
    /// The interface declares only PutByte, unlike the library's ISFSObject, which carries all the
    /// getters and putters, so callers here cast to SFSObject.
    /// </summary>
    public interface ISFSObject
    {
        void PutByte(string key, byte value);
    }

    // Keys are case-sensitive; a missing key throws KeyNotFoundException; a value is read back with the type it was put with.
    public class SFSObject : ISFSObject
    {
        internal readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public bool ContainsKey(string key) { return data.ContainsKey(key); }
        public int Size() { return data.Count; }
        public string[] GetKeys() { return new List<string>(data.Keys).ToArray(); }

        public bool GetBool(string key) { return (bool)data[key]; }
        public byte GetByte(string key) { return (byte)data[key]; }
        public short GetShort(string key) { return (short)data[key]; }
        public int GetInt(string key) { return (int)data[key]; }
        public long GetLong(string key) { return (long)data[key]; }
        public float GetFloat(string key) { return (float)data[key]; }
        public string GetUtfString(string key) { return (string)data[key]; }
        public string[] GetUtfStringArray(string key) { return (string[])data[key]; }
        public ByteArray GetByteArray(string key) { return (ByteArray)data[key]; }
        public ISFSObject GetSFSObject(string key) { return (ISFSObject)data[key]; }

        public void PutBool(string key, bool value) { data[key] = value; }
        public void PutByte(string key, byte value) { data[key] = value; }
        public void PutShort(string key, short value) { data[key] = value; }
        public void PutInt(string key, int value) { data[key] = value; }
        public void PutLong(string key, long value) { data[key] = value; }
        public void PutFloat(string key, float value) { data[key] = value; }
        public void PutUtfString(string key, string value) { data[key] = value; }
        public void PutUtfStringArray(string key, string[] value) { data[key] = value; }
        public void PutByteArray(string key, ByteArray value) { data[key] = value; }
        public void PutSFSObject(string key, ISFSObject value) { data[key] = value; }
    }
}
