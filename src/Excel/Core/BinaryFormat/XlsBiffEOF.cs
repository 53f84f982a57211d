namespace Excel.Core.BinaryFormat
{
    using Excel.Log;

    // Last record of a global or sheet substream (BIFF5-BIFF8)

    internal class XlsBiffEOF : XlsBiffRecord
    {
		/// <summary>
		/// Carries no data of its own; its position marks where a substream ends.
		/// </summary>
		internal XlsBiffEOF(byte[] bytes, uint offset)
			: base(bytes, offset)
        {
        
        }

        internal XlsBiffEOF(byte[] bytes) : this(bytes, 0)
        { 
        }
    }

}
