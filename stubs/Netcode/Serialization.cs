// Stand-in for Unity.Netcode's serialization (INetworkSerializable, BufferSerializer, FastBufferReader /
// FastBufferWriter): a real byte buffer, read and written in the library's order. Nothing is sent in this
// one process; a struct's NetworkSerialize can still be run through a writer and a reader.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode {
    public interface INetworkSerializable {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter {
        bool IsReader { get; }
        bool IsWriter { get; }
        FastBufferReader GetFastBufferReader();
        FastBufferWriter GetFastBufferWriter();
    }

    public struct BufferSerializerReader : IReaderWriter {
        readonly FastBufferReader reader;
        public BufferSerializerReader(FastBufferReader reader) { this.reader = reader; }
        public bool IsReader => true;
        public bool IsWriter => false;
        public FastBufferReader GetFastBufferReader() => reader;
        public FastBufferWriter GetFastBufferWriter() =>
            throw new InvalidOperationException("Cannot retrieve a FastBufferWriter from a serializer where IsWriter = false");
    }

    public struct BufferSerializerWriter : IReaderWriter {
        readonly FastBufferWriter writer;
        public BufferSerializerWriter(FastBufferWriter writer) { this.writer = writer; }
        public bool IsReader => false;
        public bool IsWriter => true;
        public FastBufferReader GetFastBufferReader() =>
            throw new InvalidOperationException("Cannot retrieve a FastBufferReader from a serializer where IsReader = false");
        public FastBufferWriter GetFastBufferWriter() => writer;
    }

    /// <summary>Reads into or writes from the values it is given, depending on which side it is.</summary>
    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter {
        readonly TReaderWriter impl;

        public BufferSerializer(TReaderWriter impl) { this.impl = impl; }

        public bool IsReader => impl.IsReader;
        public FastBufferReader GetFastBufferReader() => impl.GetFastBufferReader();
        public FastBufferWriter GetFastBufferWriter() => impl.GetFastBufferWriter();

        public void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default)
            where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value); else GetFastBufferWriter().WriteValueSafe(value);
        }

        public void SerializeValue<T>(ref T value, FastBufferWriter.ForEnums unused = default) where T : unmanaged, Enum {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out value); else GetFastBufferWriter().WriteValueSafe(value);
        }

        public void SerializeValue(ref Vector3Int value) {
            SerializeValue(ref value.x);
            SerializeValue(ref value.y);
            SerializeValue(ref value.z);
        }

        public void SerializeValue(ref string s, bool oneByteChars = false) {
            if (IsReader) GetFastBufferReader().ReadValueSafe(out s, oneByteChars); else GetFastBufferWriter().WriteValueSafe(s, oneByteChars);
        }
    }

    public sealed class FastBufferWriter : IDisposable {
        public struct ForPrimitives { }
        public struct ForEnums { }

        readonly MemoryStream stream = new MemoryStream();

        /// <summary>
        /// Size, allocator and maxSize are ignored, so the stream grows without limit and no write
        /// ever overflows; Netcode's writer throws once a write would go past its capacity and
        /// maxSize.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1) { }

        public byte[] ToArray() => stream.ToArray();

        /// <summary>
        /// Frees nothing, whereas Netcode's writer releases its native buffer here and is unusable
        /// afterwards.
        /// </summary>
        public void Dispose() { }

        public void WriteValueSafe<T>(in T value, ForPrimitives unused = default)
            where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> => WriteRaw(value);

        public void WriteValueSafe<T>(in T value, ForEnums unused = default) where T : unmanaged, Enum => WriteRaw(value);

        public void WriteValueSafe(string s, bool oneByteChars = false) {
            WriteRaw((uint)s.Length);
            foreach (char c in s)
                if (oneByteChars) stream.WriteByte((byte)c); else WriteRaw((ushort)c);
        }

        void WriteRaw<T>(T value) where T : unmanaged => stream.Write(MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref value, 1)));
    }

    public sealed class FastBufferReader : IDisposable {
        readonly byte[] buffer;
        int position;

        /// <summary>
        /// copyAllocator is ignored and the bytes are copied into a managed array; Netcode
        /// allocates its copy with that allocator.
        /// </summary>
        public FastBufferReader(byte[] buffer, Allocator copyAllocator, int length = -1, int offset = 0) {
            this.buffer = new byte[length < 0 ? buffer.Length - offset : length];
            Array.Copy(buffer, offset, this.buffer, 0, this.buffer.Length);
        }

        public void Dispose() { }

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForPrimitives unused = default)
            where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> => value = ReadRaw<T>();

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForEnums unused = default) where T : unmanaged, Enum => value = ReadRaw<T>();

        public void ReadValueSafe(out string s, bool oneByteChars = false) {
            int length = (int)ReadRaw<uint>();
            var sb = new StringBuilder(length);
            for (int i = 0; i < length; i++) sb.Append(oneByteChars ? (char)ReadRaw<byte>() : (char)ReadRaw<ushort>());
            s = sb.ToString();
        }

        T ReadRaw<T>() where T : unmanaged {
            int size = System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
            if (position + size > buffer.Length)
                throw new OverflowException("Reading past the end of the buffer");
            var value = MemoryMarshal.Read<T>(buffer.AsSpan(position, size));
            position += size;
            return value;
        }
    }
}
