// Stand-in for the Nanolink SDK's NanoBuffers: a little-endian byte writer and reader for messages.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace NanoBuffers;
public class NanoWriter
{
    private readonly List<byte> bytes;

    public NanoWriter(int capacity) { bytes = new List<byte>(capacity); }

    public NanoWriter putInt(byte v) { bytes.Add(v); return this; }

    public NanoWriter putInt(int v)
    {
        for (int i = 0; i < 4; i++)
            bytes.Add((byte)(v >> (8 * i)));
        return this;
    }

    // int32 byte length, then the UTF-8 bytes
    public NanoWriter putString(string s)
    {
        byte[] b = Encoding.UTF8.GetBytes(s ?? "");
        putInt(b.Length);
        bytes.AddRange(b);
        return this;
    }

    public byte[] getBytes() { return bytes.ToArray(); }
}

public class NanoReader
{
    private readonly byte[] data;
    private int pos;

    public NanoReader(byte[] data) { this.data = data; }

    public void getInt(out byte v) { v = data[pos++]; }

    public void getInt(out int v)
    {
        v = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(pos, 4));
        pos += 4;
    }

    public void getString(out string s)
    {
        int n;
        getInt(out n);
        s = Encoding.UTF8.GetString(data, pos, n);
        pos += n;
    }
}
