using System;

namespace System.Buffers;

/// <summary>
/// Holds its own copy of sensitive data (a password, a key). The data is only handed out on request,
/// as a copy or inside a callback, and is wiped on Dispose; after that every read throws.
/// </summary>
public sealed class Secret<T> : IDisposable
    where T : unmanaged
{
    private T[]? _value;

    public Secret(ReadOnlySpan<T> value)
    {
        _value = value.ToArray();
    }

    public int GetLength() => Value.Length;

    public T[] RevealToArray() => (T[])Value.Clone();

    /// <summary>
    /// Copies the data into destination and returns the number of elements written; a destination
    /// too small for the whole secret receives nothing and 0 is returned.
    /// </summary>
    public int RevealInto(Span<T> destination)
    {
        T[] value = Value;
        if (destination.Length < value.Length)
            return 0;

        value.CopyTo(destination);
        return value.Length;
    }

    /// <summary>
    /// Hands the data to action as a read-only span, so no copy outlives the call.
    /// </summary>
    public void RevealAndUse<TState>(TState state, SecretAction<T, TState> action)
    {
        ArgumentNullException.ThrowIfNull(action);
        action(Value, state);
    }

    public void Dispose()
    {
        if (_value == null)
            return;

        Array.Clear(_value, 0, _value.Length);
        _value = null;
    }

    public override string ToString()
    {
        return "<protected data>";
    }

    private T[] Value => _value ?? throw new ObjectDisposedException(nameof(Secret<T>));
}

public delegate void SecretAction<T, in TState>(ReadOnlySpan<T> secret, TState state);
