// Part of the stand-in for a TK-16L controller (see Program.cs): the controller side of the
// RemoteAdmin frame described at the top of src/RemoteAdmin/Client/ClientCommand.cs.
// RemoteAdminRequest reads the fields of a request in order, RemoteAdminAnswer writes an answer.
using System;
using System.IO;
using System.Text;
using Quarerio.Common.Zlib;
using RemoteAdmin.Protocol;

namespace StandInController
{
    /// <summary>
    /// A request frame: u16 0xFFFF, u16 Command, u32 length, body (little-endian).
    /// </summary>
    public class RemoteAdminRequest
    {
        private readonly BinaryReader _reader;

        public RemoteAdminRequest(byte[] frame)
        {
            if (frame == null || frame.Length < 8)
                throw new InvalidDataException("short frame");
            _reader = new BinaryReader(new MemoryStream(frame), Encoding.UTF8);
            if (_reader.ReadUInt16() != 0xFFFF)
                throw new InvalidDataException("no frame marker");
            Command = (Command)_reader.ReadUInt16();
            uint length = _reader.ReadUInt32();
            if (8L + length != frame.Length)
                throw new InvalidDataException("frame length");
        }

        public Command Command { get; private set; }

        public bool ReadBool() { return _reader.ReadBoolean(); }
        public byte ReadByte() { return _reader.ReadByte(); }
        public ushort ReadUInt16() { return _reader.ReadUInt16(); }
        public int ReadInt32() { return _reader.ReadInt32(); }
        public uint ReadUInt32() { return _reader.ReadUInt32(); }

        public string ReadString()
        {
            ushort length = _reader.ReadUInt16();
            if (length == 0xFFFF)
                return null;
            byte[] bytes = _reader.ReadBytes(length);
            if (bytes.Length != length)
                throw new EndOfStreamException();
            return Encoding.UTF8.GetString(bytes);
        }

        public string[] ReadStrings()
        {
            string[] values = new string[_reader.ReadUInt16()];
            for (int i = 0; i < values.Length; i++)
                values[i] = ReadString();
            return values;
        }

        public byte[] ReadBytes()
        {
            uint length = _reader.ReadUInt32();
            byte[] bytes = _reader.ReadBytes((int)length);
            if (bytes.Length != length)
                throw new EndOfStreamException();
            return bytes;
        }

        /// <summary>Bytes that are a zlib stream when compress is set.</summary>
        public byte[] ReadBytes(bool compress)
        {
            byte[] bytes = ReadBytes();
            if (!compress || bytes.Length == 0)
                return bytes;
            byte[] unpacked;
            if (!Compress.DecompressData(bytes, 0, bytes.Length, false, out unpacked))
                throw new InvalidDataException("zlib");
            return unpacked;
        }

        public DateTime ReadDateTime()
        {
            return new DateTime(_reader.ReadInt64());
        }

        public void ReadValue(out RegistryValueType type, out object value)
        {
            type = (RegistryValueType)_reader.ReadByte();
            value = null;
            switch (type)
            {
                case RegistryValueType.None: break;
                case RegistryValueType.String: value = ReadString(); break;
                case RegistryValueType.UInt32: value = _reader.ReadUInt32(); break;
                case RegistryValueType.UInt64: value = _reader.ReadUInt64(); break;
                case RegistryValueType.Binary: value = ReadBytes(); break;
                case RegistryValueType.MultiString: value = ReadStrings(); break;
                default: throw new InvalidDataException("value type");
            }
        }

        public void ReadName(out RegistryRoot root, out string subKey, out string name)
        {
            root = (RegistryRoot)_reader.ReadByte();
            subKey = ReadString();
            name = ReadString();
        }
    }

    /// <summary>
    /// An answer frame: u16 0xFFFF, u16 0x8000 + command, u32 length, u8 ResultCommand, fields.
    /// </summary>
    public class RemoteAdminAnswer
    {
        private readonly BinaryWriter _writer = new BinaryWriter(new MemoryStream(), Encoding.UTF8);
        private readonly Command _command;

        public RemoteAdminAnswer(Command command, ResultCommand result)
        {
            _command = command;
            _writer.Write(new byte[8]);
            _writer.Write((byte)result);
        }

        public RemoteAdminAnswer Bool(bool value) { _writer.Write(value); return this; }
        public RemoteAdminAnswer UInt16(ushort value) { _writer.Write(value); return this; }
        public RemoteAdminAnswer Int32(int value) { _writer.Write(value); return this; }
        public RemoteAdminAnswer UInt32(uint value) { _writer.Write(value); return this; }

        public RemoteAdminAnswer String(string value)
        {
            if (value == null)
            {
                _writer.Write((ushort)0xFFFF);
                return this;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            _writer.Write((ushort)bytes.Length);
            _writer.Write(bytes);
            return this;
        }

        public RemoteAdminAnswer Strings(string[] values)
        {
            int count = values == null ? 0 : values.Length;
            _writer.Write((ushort)count);
            for (int i = 0; i < count; i++)
                String(values[i]);
            return this;
        }

        public RemoteAdminAnswer Bytes(byte[] data)
        {
            int count = data == null ? 0 : data.Length;
            _writer.Write((uint)count);
            if (count > 0)
                _writer.Write(data);
            return this;
        }

        /// <summary>packed = bool compressed + bytes (a zlib stream when compressed).</summary>
        public RemoteAdminAnswer Packed(byte[] data, bool compress)
        {
            compress = compress && data != null && data.Length > 0;
            Bool(compress);
            return Bytes(compress ? Compress.CompressData(data, 0, data.Length, false) : data);
        }

        public RemoteAdminAnswer DateTime(DateTime? value)
        {
            _writer.Write(value.HasValue ? value.Value.Ticks : 0L);
            return this;
        }

        public RemoteAdminAnswer Value(RegistryValueType type, object value)
        {
            _writer.Write((byte)type);
            switch (type)
            {
                case RegistryValueType.String: String(Convert.ToString(value)); break;
                case RegistryValueType.UInt32: _writer.Write(Convert.ToUInt32(value)); break;
                case RegistryValueType.UInt64: _writer.Write(Convert.ToUInt64(value)); break;
                case RegistryValueType.Binary: Bytes(value as byte[]); break;
                case RegistryValueType.MultiString: Strings(value as string[]); break;
            }
            return this;
        }

        public byte[] ToArray()
        {
            _writer.Flush();
            byte[] data = ((MemoryStream)_writer.BaseStream).ToArray();
            BinaryWriter header = new BinaryWriter(new MemoryStream(data));
            header.Write((ushort)0xFFFF);
            header.Write((ushort)(0x8000 | (int)_command));
            header.Write((uint)(data.Length - 8));
            return data;
        }
    }
}
