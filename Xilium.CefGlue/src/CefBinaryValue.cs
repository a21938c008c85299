namespace Xilium.CefGlue;

using System;

/// <summary>
/// Structure representing a binary value. Can be used on any process and thread.
/// </summary>
public sealed class CefBinaryValue : IDisposable
{
    private bool disposedValue;

    public static CefBinaryValue Create(byte[] data)
    {
        // A null array throws, but any non-null array returns null, so callers must handle a null
        // result.
        if (data == null) throw new ArgumentNullException(nameof(data));
        return null;
    }

    /// <summary>
    /// Returns true if this object is valid. This object may become invalid if the
    /// underlying data is owned by another object (e.g. list or dictionary) and
    /// that other object is then modified or destroyed. This object is always
    /// valid if the data is owned by this object.
    /// </summary>
    public bool IsValid
    {
        get { return true; }
    }

    /// <summary>
    /// Returns true if this object is currently owned by another object.
    /// </summary>
    public bool IsOwned
    {
        get { return false; }
    }

    /// <summary>
    /// Returns true if this object and |that| object have the same underlying
    /// data.
    /// </summary>
    public bool IsSame(CefBinaryValue that)
    {
        return false;
    }

    /// <summary>
    /// Returns true if this object and |that| object have an equivalent underlying
    /// value but are not necessarily the same object.
    /// </summary>
    public bool IsEqual(CefBinaryValue that)
    {
        return false;
    }

    /// <summary>
    /// Returns a copy of this object. The data in this object will also be copied
    /// into the new object.
    /// </summary>
    public CefBinaryValue Copy()
    {
        return new CefBinaryValue();
    }

    /// <summary>
    /// Returns the data size.
    /// </summary>
    public long Size
    {
        get { return 0; }
    }

    /// <summary>
    /// Read up to |buffer_size| number of bytes into |buffer|. Reading begins at
    /// the specified byte |data_offset|. Returns the number of bytes read.
    /// </summary>
    public long GetData(byte[] buffer, long bufferSize, long dataOffset)
    {
        // Checks only the upper bound: buffer length 10 with offset 4 and size 8 needs 12, so it
        // throws. Negative offsets or sizes pass this check.
        if (buffer.Length < (dataOffset + bufferSize)) throw new ArgumentOutOfRangeException(nameof(dataOffset));
        // Always reports zero bytes read, whatever the arguments.
        return 0;
    }

    /// <summary>
    /// Returns the data in this object.
    /// </summary>
    public byte[] ToArray()
    {
        // Size is always 0, so this builds an empty array.
        var data = new byte[Size];
        // Zero bytes read matches a length of zero, so the check passes and the empty array is
        // returned.
        if (GetData(data, data.Length, 0) != data.Length) throw new InvalidOperationException();
        return data;
    }

    /// <summary>
    /// Only sets the flag; the other members never read it, so they behave the same after Dispose.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }

    /// <summary>
    /// Dispose.
    /// </summary>
    public void Dispose()
    {
        Dispose(disposing: true);
    }
}
