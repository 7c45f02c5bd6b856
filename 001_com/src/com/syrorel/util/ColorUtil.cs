/*
 * Parses hex colour text into Color32 and formats Color32 back into hex text.
 */
using System;
using UnityEngine;

namespace com.syrorel.util
{
    public static class ColorUtil
    {
        public static Color32 ToColor32(ReadOnlySpan<char> colorHexString, byte defaultAlpha = 0)
        {
            if (colorHexString.Length < 6) throw new ArgumentOutOfRangeException("colorHexString is too short.");
            // Accepts an optional leading '#' and then needs 6 or 8 digits; 7 throws, and chars
            // after the eighth are not read.
            if (colorHexString[0] == '#') colorHexString = colorHexString.Slice(1);
            if (colorHexString.Length < 6 || colorHexString.Length == 7) throw new ArgumentOutOfRangeException("colorHexString is too short.");
            byte r = ByteUtil.FromHexChar(colorHexString[0], colorHexString[1]);
            byte g = ByteUtil.FromHexChar(colorHexString[2], colorHexString[3]);
            var b = ByteUtil.FromHexChar(colorHexString[4], colorHexString[5]);
            // Without alpha digits, defaultAlpha is used; its default of 0 gives a fully
            // transparent colour. "#FF8000" gives r 255, g 128, b 0.
            if (colorHexString.Length <= 6) return new Color32(r, g, b, defaultAlpha);
            var a = ByteUtil.FromHexChar(colorHexString[6], colorHexString[7]);
            return new Color32(r, g, b, a);
        }

        /// <summary>
        /// Relies on Unity's implicit conversion from Color to Color32.
        /// </summary>
        public static Color32 ToColor32(this Color color) => color;

        /// <summary>
        /// RRGGBB (or RRGGBBAA with alpha) in upper-case hex, with a leading '#' when asked; ToColor32 reads it back.
        /// </summary>
        public static string ToHexColorString(this Color32 color, bool withSharp, bool withAlpha)
        {
            var hex = $"{color.r:X2}{color.g:X2}{color.b:X2}" + (withAlpha ? $"{color.a:X2}" : "");
            return withSharp ? "#" + hex : hex;
        }
    }
}
