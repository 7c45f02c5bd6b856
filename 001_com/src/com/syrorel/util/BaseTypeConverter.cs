/*
 * Casts between int and uint keeping the bits, so -1 gives 4294967295.
 */
namespace com.syrorel.util
{ 
    public static class BaseTypeConverter
    {

        public static uint ByteConvertToUInt32(int i) {
            return (uint)i;
        }

        public static int ByteConvertToInt32(uint i)
        {
            return (int)i;
        }
    }
}
