/*
 * Wraps a continuation record that has no fields of its own beyond the base record.
 */
namespace Excel.Core.BinaryFormat
{
    using Excel.Log;

    internal class XlsBiffContinue : XlsBiffRecord
    {
		internal XlsBiffContinue(byte[] bytes, uint offset)
			: base(bytes, offset)
        {
        
        }

        internal XlsBiffContinue(byte[] bytes)
			: this(bytes, 0) 
		{ 
		}
    }
}
