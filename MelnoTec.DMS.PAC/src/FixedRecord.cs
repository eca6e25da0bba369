/*
 * Converts one record to and from a fixed byte layout. PacHeader handles the start of the buffer,
 * the lock and archive flags sit at bytes 8 and 9, and the sequence is a little-endian UInt64 at
 * bytes 10 to 17. From byte 18 come a 260-character title and then a 128-character description,
 * both UTF-16. Serialize and Deserialize share these offsets, so a change to one must be mirrored
 * in the other. Deserialize reads up to byte 794, so its buffer must be at least that long.
 */
using System;
using System.Linq;
using System.Text;

internal sealed class FixedRecord
{
    public PacHeader Header;
    public bool IsLocked;
    public bool IsArchived;
    public UInt64 Sequence;
    public string Title;
    public string Description;

    public FixedRecord()
    {
        this.Header.Magic = 1480802640u;
        this.Header.BlockSize = 2048;
        this.Header.FormatVersion = 1;
        this.Sequence = 0;
        this.IsLocked = false;
        this.IsArchived = false;
        this.Title = String.Empty;
        this.Description = String.Empty;
    }

    internal static FixedRecord Deserialize(byte[] msg)
    {
        FixedRecord ff = new FixedRecord();
        PacHeader.ReadFrom(ref ff.Header, msg);
        ff.IsLocked = (msg[8] != 0);
        ff.IsArchived = (msg[9] != 0);
        if (BitConverter.IsLittleEndian)
        {
            ff.Sequence = BitConverter.ToUInt64(msg, 10);
        }
        else
        {
            // On big-endian hosts the eight bytes are reversed before conversion, so the stored
            // little-endian value reads the same on any host.
            ff.Sequence = BitConverter.ToUInt64(System.Linq.Enumerable.ToArray<byte>(System.Linq.Enumerable.Reverse<byte>(System.Linq.Enumerable.Take<byte>(System.Linq.Enumerable.Skip<byte>(msg, 10), 8))), 0);
        }

        ff.Title = Encoding.Unicode.GetString(msg, 18, 260 * 2).TrimEnd('\0');
        ff.Description = Encoding.Unicode.GetString(msg, 18 + (260 * 2), 128 * 2).TrimEnd('\0');
        return ff;
    }

    internal void Serialize(byte[] msg)
    {
        // Zeroing first leaves unused string space as zeros, which Deserialize strips with
        // TrimEnd. Strings longer than their field are cut to its byte size.
        for (int i = 0; i < msg.Length; i++)
        {
            msg[i] = 0;
        }
        PacHeader.WriteTo(this.Header, msg);
        msg[8] = (byte)(this.IsLocked ? 1 : 0);
        msg[9] = (byte)(this.IsArchived ? 1 : 0);
        if (BitConverter.IsLittleEndian)
        {
            Array.Copy(BitConverter.GetBytes(this.Sequence), 0, msg, 10, 8);
        }
        else
        {
            Array.Copy(BitConverter.GetBytes(this.Sequence).Reverse().ToArray(), 0, msg, 10, 8);
        }

        int nLen;
        nLen = Encoding.Unicode.GetByteCount(this.Title);
        Array.Copy(Encoding.Unicode.GetBytes(this.Title), 0, msg, 18, Math.Min(nLen, 260 * 2));
        nLen = Encoding.Unicode.GetByteCount(this.Description);
        Array.Copy(Encoding.Unicode.GetBytes(this.Description), 0, msg, 18 + 260 * 2, Math.Min(nLen, 128 * 2));
    }
}
