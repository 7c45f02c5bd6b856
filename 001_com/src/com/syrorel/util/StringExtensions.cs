/*
 * Extension shortcuts over Encoding.ASCII and Path.Combine, so they can be called on a string.
 */
using System.IO;
using System.Text;

namespace com.syrorel.util
{
    public static class StringExtensions
    {
        public static byte[] ToASCIIBytes(this string str) => Encoding.ASCII.GetBytes(str);

        public static string PathCombine(this string path1, string path2) => Path.Combine(path1, path2);
    }
}
