/*
 * Reads a blank cell's row, column and format index as 16-bit values at offsets 0, 2 and 4 through
 * the base record's readers.
 */
namespace Excel.Core.BinaryFormat
{
    using Excel.Log;

    internal class XlsBiffBlankCell : XlsBiffRecord
    {
		internal XlsBiffBlankCell(byte[] bytes, uint offset)
			: base(bytes, offset)
		{
		
		}
		
		internal XlsBiffBlankCell(byte[] bytes)
			: this(bytes, 0)
		{
		}

		public ushort RowIndex
		{
			get { return this.ReadUInt16(0); }
		}
		
		public ushort ColumnIndex
		{
			get { return this.ReadUInt16(2); }
		}
		
		public ushort XFormat
		{
			get { return this.ReadUInt16(4); }
		}
    }
}
