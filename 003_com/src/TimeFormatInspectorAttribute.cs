/*
 * Attribute holding a set of date and time units as EntryEnum flags, with Day and Hour as the
 * default.
 */
using System;

[Obsolete("有bug")]
public sealed class TimeFormatInspectorAttribute : Attribute
{
	public EntryEnum Flags;
	public EntryEnum TotalFlags;
	public EntryEnum IntFlags;

	public int FlagsCount
	{
		get
		{
			// Counts set bits by clearing the lowest one on each pass: DH is 12 (binary 1100), so
			// two passes give 2, and All gives 6.
			var count = 0;
			var bits = (uint)Flags;
			while (bits != 0u)
			{
				bits &= bits - 1u;
				count++;
			}
			return count;
		}
	}

	public TimeFormatInspectorAttribute(EntryEnum flags)
	{
		Flags = flags;
	}

	public TimeFormatInspectorAttribute() : this(EntryEnum.DH)
	{
	}

	[Flags]
	public enum EntryEnum
	{
		None = 0,
		Year = 1,
		Month = 2,
		Day = 4,
		Hour = 8,
		Minute = 16,
		Second = 32,
		YMD = Year | Month | Day,
		DH = Day | Hour,
		HM = Hour | Minute,
		MS = Minute | Second,
		All = YMD | Hour | MS,
	}
}
