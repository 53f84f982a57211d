/*
 * Derives a row address from the record's Offset minus its first 32-bit value, and cell addresses
 * from 16-bit entries added to that address less 20.
 */
namespace Excel.Core.BinaryFormat
{
    using System.Collections.Generic;
    using Excel.Log;

    /// <summary>
    /// This record contains cell block offsets in the current DATA block.
    /// </summary>
    internal class XlsBiffDbCell : XlsBiffRecord
    {
		internal XlsBiffDbCell(byte[] bytes, uint offset)
			: base(bytes, offset)
        {
        }

        internal XlsBiffDbCell(byte[] bytes)
			: this (bytes, 0) 
		{ 
		}

		public int RowAddress
		{
			get { return this.Offset - this.ReadInt32(0); }
		}

		public uint[] CellAddresses
		{
			get 
			{
				// Example: Offset 1000, first value 300 and an entry of 10 give a RowAddress of
				// 700 and then a cell address of 690.
				int cellAddress = this.RowAddress - 20;
				List<uint> addresses = new List<uint>();
				for (int t = 4; t < this.RecordSize; t += 4)
				{
					addresses.Add((uint)(cellAddress + this.ReadUInt16(t)));
				}
				return addresses.ToArray();
			}
		}
    }
}
