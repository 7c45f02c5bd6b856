/*
 * Adds typed views to message classes: each _EnumFormat property casts an int field to and from an
 * enum, Transtime is read as Unix seconds, and two static helpers compute game rewards.
 */
using System;
using UnityEngine;

public partial class accessToken
{
    public enum ChannelEnum
    {
        None,
        IosAppStore
    }

    /// <summary>
    /// Casts without checking, so an int with no RuntimePlatform member still comes back as that
    /// number.
    /// </summary>
    public RuntimePlatform Platform_EnumFormat
    {
        get => (RuntimePlatform)Platform;
        set => Platform = (int)value;
    }

    public ChannelEnum Channel_EnumFormat
    {
        get => (ChannelEnum)Channel;
        set => Channel = (int)value;
    }
}

public partial class getBaseDataRet
{
    // game rules: one civilization every SecondsPerCiv; one expand point costs
    // CivPerExpandPointBase + CivPerExpandPointGrowth * expand times
    private const double SecondsPerCiv = 10;
    private const double CivPerExpandPointBase = 5;
    private const double CivPerExpandPointGrowth = 0.5;

    /// <summary>
    /// Transtime is taken as whole Unix seconds; the result has offset zero.
    /// </summary>
    public DateTimeOffset LastTime2CIVStamp => DateTimeOffset.FromUnixTimeSeconds(Transtime);

    /// <summary>
    /// Example: expandTimes 4 gives 5 + 0.5 * 4 = 7.
    /// </summary>
    public static double CalcCivPrizePerExpandPoint(int expandTimes)
    {
        return CivPerExpandPointBase + CivPerExpandPointGrowth * expandTimes;
    }

    public static TimeSpan CalcTimePrizeForCIVReward(double civ)
    {
        // Example: 3 civ gives 30 seconds.
        return TimeSpan.FromSeconds(SecondsPerCiv * civ);
    }
}

public partial class points
{
    public enum FlagEnum
    {
        None,
        Normal,
        Capital
    }

    public FlagEnum Flag_EnumFormat
    {
        get => (FlagEnum)Flag;
        set => Flag = (int)value;
    }
}

public partial class tookPoint
{
    public enum CapitalEnum
    {
        Normal,
        IsCapital
    }

    public CapitalEnum Capital_EnumFormat
    {
        get => (CapitalEnum)Capital;
        set => Capital = (int)value;
    }
}

public partial class tookPointRet
{
    public DateTimeOffset LastTime2CIVStamp => DateTimeOffset.FromUnixTimeSeconds(Transtime);
}
