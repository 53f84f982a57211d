/*
 * Adds to the blank-cell layout a byte at offset 6 that reads true only when it equals 1.
 */
namespace Excel.Core.BinaryFormat
{
    using Excel.Log;

    internal class XlsBiffBoolErr : XlsBiffBlankCell
    {
		internal XlsBiffBoolErr(byte[] bytes)
			: this(bytes, 0)
		{
		}
		
		internal XlsBiffBoolErr(byte[] bytes, uint offset)
			: base(bytes, offset)
		{
		}

		public bool BoolValue
		{
			get { return this.ReadByte(6) == 1 ? true : false; }
		}
    }
}
