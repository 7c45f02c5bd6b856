/*
 * Converts hexadecimal digit characters, in either letter case, to byte values: one digit gives 0
 * to 15, and a pair gives one byte with the first digit as the high half.
 */
namespace com.syrorel.util {
    public static class ByteUtil {
        public static byte FromHexChar(char c) {
            if ('0' <= c && c <= '9') {
                return (byte) (c - '0');
            } else if ('A' <= c && c <= 'F') {
                return (byte) (c - 'A' + 10);
            } else if ('a' <= c && c <= 'f') {
                return (byte) (c - 'a' + 10);
            } else {
                throw new System.ArgumentOutOfRangeException(nameof(c));
            }
        }

        public static byte FromHexChar(char c1, char c2) {
            // For example 'A','f' gives (10 << 4) + 15 = 175; any non-hex character throws from
            // the single-digit overload.
            return (byte) ((FromHexChar(c1) << 4) + FromHexChar(c2));
        }
    }
}
