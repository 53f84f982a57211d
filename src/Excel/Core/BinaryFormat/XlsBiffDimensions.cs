namespace Excel.Core.BinaryFormat
{
    using Excel.Log;

    // An XlsBiffDimensions record knows the range of cells 
    // that are contained in the worksheet

    internal class XlsBiffDimensions : XlsBiffRecord
    {
		/// <summary>
		/// Defaults to the BIFF8 layout; set it to false before reading to use the older 16-bit
		/// layout.
		/// </summary>
		private bool isV8 = true;

		internal XlsBiffDimensions(byte[] bytes, uint offset)
			: base(bytes, offset)
        {
        
        }

        internal XlsBiffDimensions(byte[] bytes)
			: this(bytes, 0) 
		{ 
		}

		public bool IsV8
		{
			get { return this.isV8; }
			set { this.isV8 = value; }
		}

		public uint FirstRow
		{
			// BIFF8 stores rows as 32-bit values at data offsets 0 and 4 and columns at 8. The
			// older layout packs all four as 16-bit values at 0, 2, 4 and 6.
			get { return this.isV8 ? this.ReadUInt32(0) : this.ReadUInt16(0); }
		}
		
		public uint LastRow
		{
			get { return this.isV8 ? this.ReadUInt32(4) : this.ReadUInt16(2); }
		}
		
		public ushort FirstColumn
		{
			get { return this.isV8 ? this.ReadUInt16(8) : this.ReadUInt16(4); }
		}
		
		public ushort LastColumn
		{
			// According to BIFF8 documentation Last Column is 16 bit size
			// Microsoft give a 24 bit value (16 bit of interest and an 8 bit fixed)
			// so it seems they have made a mistake
			// [9-8] big endean interested bytes = [8-9] :16bit
			get { return this.isV8 ? unchecked((ushort) ((this.ReadUInt16(9) >> 8) +1)): this.ReadUInt16(6); }
		}
    }
}
