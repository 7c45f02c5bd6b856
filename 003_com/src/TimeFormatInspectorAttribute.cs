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
		Day = 3,
		Hour = 4,
		Minute = 5,
		Second = 6,
		YMD = 3,
		DH = 7,
		HM = 5,
		MS = 7,
		All = 7,
	}
}
