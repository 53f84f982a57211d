// Stand-in for the .xls reader's Excel.Core.BinaryFormat.XlsBiffRecord: one BIFF record (2-byte id, 2-byte size, then data) in a byte buffer.
using System;

namespace Excel.Core.BinaryFormat
{
    public class XlsBiffRecord
    {
        protected readonly byte[] _bytes;
        protected readonly int _dataOffset;

        public XlsBiffRecord(byte[] bytes, uint offset)
        {
            _bytes = bytes;
            _dataOffset = (int)offset + 4;
        }

        /// <summary>Offset of the record's header in the buffer.</summary>
        public int Offset { get { return _dataOffset - 4; } }

        /// <summary>Size of the record's data, after the header.</summary>
        public int RecordSize { get { return BitConverter.ToUInt16(_bytes, Offset + 2); } }

        public byte ReadByte(int offset) { return _bytes[_dataOffset + offset]; }

        public ushort ReadUInt16(int offset) { return BitConverter.ToUInt16(_bytes, _dataOffset + offset); }

        public uint ReadUInt32(int offset) { return BitConverter.ToUInt32(_bytes, _dataOffset + offset); }

        public int ReadInt32(int offset) { return BitConverter.ToInt32(_bytes, _dataOffset + offset); }
    }
}
