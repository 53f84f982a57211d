/*
 * Formats values for UI text. A duration shows the largest unit it reaches plus the next smaller
 * unit, either with unit names from dfLanguageManager or as zero-padded fields separated by
 * colons. Integers are either shortened with K and KK suffixes or grouped by thousands with
 * spaces.
 */
using UnityEngine;

public static class UIUtils
{

	public static string GetStringForSeconds(float seconds, bool local){
		float day = 24 * 3600;
		float hour = 3600;
		float min = 60;
		
		string child = string.Empty;
		string parent = string.Empty;
		if (seconds / day >= 1) {
			int parentValue = Mathf.FloorToInt (seconds / day);
			parent = string.Format("{0:0}{1}", GetTwoSymbols(parentValue, local), local ? dfLanguageManager.Localize("days") : ":");
			int childValue = Mathf.FloorToInt ((seconds - parentValue * day) / hour);
			child = string.Format("{0:0}{1}", GetTwoSymbols(childValue, local), local ? dfLanguageManager.Localize("hours") : string.Empty);
			return string.Format("{0}{1}{2}", parent, local ? " " : string.Empty, child);
		} else if (seconds / hour >= 1) {
			int parentValue = Mathf.FloorToInt (seconds / hour);
			parent = string.Format("{0:0}{1}", GetTwoSymbols(parentValue, local), local ? dfLanguageManager.Localize("hours") : ":");
			int childValue = Mathf.FloorToInt ((seconds - parentValue * hour) / min);
			child = string.Format("{0:0}{1}", GetTwoSymbols(childValue, local), local ? dfLanguageManager.Localize("minutes") : string.Empty);
			return string.Format("{0}{1}{2}", parent, local ? " " : string.Empty, child);
		} else if (seconds / min >= 1) {
			int parentValue = Mathf.FloorToInt(seconds / min);
			parent = string.Format("{0:0}{1}", GetTwoSymbols(parentValue, local), local ? dfLanguageManager.Localize("minutes") : ":");
			int childValue = Mathf.FloorToInt(seconds - parentValue * min);
			child = string.Format("{0:0}{1}", GetTwoSymbols(childValue, local), local ? dfLanguageManager.Localize("seconds") : string.Empty);
			return string.Format("{0}{1}{2}", parent, local ? " " : string.Empty, child);
		} else {
			// Under a minute the plain form still shows two fields, so 45 seconds becomes 00:45.
			if (!local) {
				return string.Format("00:{0}", GetTwoSymbols((int)seconds, local));
			} else {
				return string.Format("{0:0}{1}", Mathf.FloorToInt(seconds), dfLanguageManager.Localize("seconds"));
			}
		}
	}

	public static string GetStringForSeconds(float seconds)
	{
		return GetStringForSeconds (seconds, true);
	}

	/// <summary>
	/// Only the plain form pads with zero; localized text shows 5 as 5.
	/// </summary>
	public static string GetTwoSymbols(int value, bool local){
		return (value < 10 && !local) ? ("0" + (value)) : (value.ToString());
	}

	public static string GetStringForBigValues(int value)
	{
		string result = value.ToString ();
		
		// Values above 10000 round up to thousands, so 12345 gives 13K, while exactly 10000 stays
		// as digits.
		if (value > 10000)
		{
			result = Mathf.CeilToInt(value / 1000f).ToString() + "K";
		}
		
		// Above ten million the thousands result is replaced by millions rounded up, so 12345678
		// gives 13KK.
		if (value > 10000000)
		{
			result = Mathf.CeilToInt(value / 1000000f).ToString() + "KK";
		}
		
		return result;
	}

	public static string GetFormatedStringForBigValues(int value){
		// The commas from N0 grouping become spaces, so 1234567 becomes 1 234 567 when the culture
		// groups with commas.
		string result = value.ToString ("N0");
		result = result.Replace (",", " ");
		return result;
	}

	public static string GetFormatedStringForBigValues(float value){
		// The cast truncates, so 1234.9 is shown as 1 234.
		return GetFormatedStringForBigValues((int)value);
	}
}
