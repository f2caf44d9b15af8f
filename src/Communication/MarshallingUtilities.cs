/*
 * Converts blittable structs to and from raw bytes and moves them over streams. It also provides
 * reflection helpers for DTO equality. ReadMessage is the receive path: Read<T> pulls exactly one
 * header's worth of bytes through ReadBytes and pins them for ToStruct, then ReadMessage checks
 * the prefix and reads the payload whose length the header gives. Write<T> is the send path
 * through ToBytes<T>. DTO equality is split: CompareNonArrayFields handles the plain fields and
 * HashArrayElements handles the array contents.
 */
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace MultiSensorSetupWizard.Communication;

static public class ComparisonUtilities
{
    /// <summary>
    /// Uses static object.Equals, which treats two nulls as equal and compares boxed values by
    /// their own Equals. It stops at the first mismatch, and a type with no qualifying fields
    /// compares equal.
    /// </summary>
    static public bool CompareNonArrayFields<T>(T lhs, T rhs)
    {
        // Only want to compare public, non-static, non-array fields.
        var fieldsToCompare = typeof(T).GetFields().Where(f => f.IsPublic && !f.IsStatic && !f.FieldType.IsArray);

        foreach( var field in fieldsToCompare )
        {
            object? lhsVal = field.GetValue(lhs);
            object? rhsVal = field.GetValue(rhs);

            if(!Equals(lhsVal, rhsVal)) 
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Hashes the elements of the arrays that a DTO's Equals compares element by element. DTOs
    /// that Equals treats as equal hold equal elements, so they hash alike.
    /// </summary>
    static public int HashArrayElements(params System.Collections.IEnumerable[] arrays)
    {
        var hash = new HashCode();
        foreach (var array in arrays)
        {
            foreach (var element in array)
            {
                hash.Add(element);
            }
        }

        return hash.ToHashCode();
    }
}

static public class MarshallingUtilities
{
    static public NetworkStream GetStream(this TcpClient tcpClient, TimeSpan readTimeout)
    {
        var retVal = tcpClient.GetStream();
        // The cast truncates to whole milliseconds; reads that wait longer than this fail with an
        // IOException.
        retVal.ReadTimeout = (int)readTimeout.TotalMilliseconds;
        return retVal;
    }

    static public byte[] ToBytes(this int value)
    {
        return System.BitConverter.GetBytes(value);
    }

    static public T ToStruct<T>(this byte[] data) where T : struct
    {
        // The array must match the marshalled size exactly, because PtrToStructure reads that many
        // bytes from the pinned address.
        if (data.Length != Marshal.SizeOf<T>())
        {
            throw new ArgumentException($"Size of data {data.Length} does not match expected size of {Marshal.SizeOf<T>()}", nameof(data));
        }

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Marshal.UnsafeAddrOfPinnedArrayElement(Array, Int32)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
        // Pinning stops the GC from moving the array while its address is being read.
        var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
        var retVal = Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
        handle.Free();
        return retVal;
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'Marshal.UnsafeAddrOfPinnedArrayElement(Array, Int32)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
    }

    static public byte[] ToBytes<T>(this T value) where T:struct
    {
        byte[] retVal = new byte[Marshal.SizeOf(value)];
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Marshal.UnsafeAddrOfPinnedArrayElement(Array, Int32)' is unsupported on: 'ios', 'maccatalyst', 'tvos'
        var handle = GCHandle.Alloc(retVal, GCHandleType.Pinned);
        nint pointer = handle.AddrOfPinnedObject();
        // fDeleteOld is false because the buffer is newly allocated and holds no earlier structure
        // to release.
        Marshal.StructureToPtr(value, pointer, false);
        handle.Free();
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'Marshal.UnsafeAddrOfPinnedArrayElement(Array, Int32)' is unsupported on: 'ios', 'maccatalyst', 'tvos'

        return retVal;
    }

    private static byte[] ReadBytes(this Stream stream, int numBytes)
    {
        // A count below 1 throws ArgumentOutOfRangeException.
        ArgumentOutOfRangeException.ThrowIfLessThan(numBytes, 1);
        const int chunkSize = 81920;
        if (numBytes <= chunkSize)
        {
            var bytes = new byte[numBytes];
            stream.ReadExactly(bytes, 0, bytes.Length);
            return bytes;
        }

        // Larger payloads are read in chunks so memory grows only with the data actually received.
        using var buffer = new MemoryStream();
        var chunk = new byte[chunkSize];
        int remaining = numBytes;
        // Example: 200000 bytes are read as 81920, 81920 and then 36160.
        while (remaining > 0)
        {
            int count = Math.Min(remaining, chunk.Length);
            stream.ReadExactly(chunk, 0, count);
            buffer.Write(chunk, 0, count);
            remaining -= count;
        }
        return buffer.ToArray();
    }

    static public MultiSensorMessage ReadMessage(this Stream stream)
    {
        MS_MessageHeader header = stream.Read<MS_MessageHeader>();
        // Any other prefix means the stream is not at the start of a message, and no payload is
        // read.
        if (header.STX != 13536)
        {
            throw new InvalidDataException($"Did not receive expected message prefix {13536}.");
        }

        // LEN also counts the type and version fields already read with the header. A LEN no
        // larger than those two fields gives a length below 1, which ReadBytes rejects.
        int dataLen = header.LEN - (Marshal.SizeOf(header.MSG_Type) + Marshal.SizeOf(header.MSG_Ver));
        byte[] data = stream.ReadBytes(dataLen);
        return new MultiSensorMessage(header, data);
    }

    static public T Read<T>(this Stream stream) where T : struct
    {
        return MarshallingUtilities.ToStruct<T>(stream.ReadBytes(Marshal.SizeOf<T>()));
    }

    static public void Write<T>(this Stream stream, T value) where T : struct
    {
        // An extension method can be called on a null reference, so the check is explicit.
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));
        byte[] bytes = MarshallingUtilities.ToBytes(value);
        stream.Write(bytes, 0, bytes.Length);
    }
}
