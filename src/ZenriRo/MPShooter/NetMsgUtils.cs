namespace ZenriRo.MPShooter
{
	/// <summary>
	/// Packs flags into one int for network messages: flag i is bit i.
	/// </summary>
	public static class NetMsgUtils
	{
		public static int CodeBoolsToInt(bool[] values)
		{
			int result = 0;
			for (int i = 0; i < values.Length; ++i)
			{
				if (values[i])
					result |= 1 << i;
			}
			return result;
		}

		public static bool DecodeBoolFromInt(int value, int idx)
		{
			return (value & (1 << idx)) != 0;
		}
	}
}
