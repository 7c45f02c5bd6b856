// A caller of the tag-string library: for each tag string given, prints its tags and content, writes it back and
// removes the tag named by --remove.
using System;
using com.syrorel.tagstring;

namespace tagstring.example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string remove = null;
            var first = 0;
            if (args.Length > 1 && args[0] == "--remove") (remove, first) = (args[1], 2);
            if (first >= args.Length)
            {
                Console.Error.WriteLine("usage: example [--remove TAG] TAGSTRING...   e.g. \"[info:hello][warn:w]some text\"");
                return 1;
            }

            for (var i = first; i < args.Length; i++)
            {
                var tagString = TagString.Load(args[i]);
                foreach (var kv in tagString) Console.WriteLine($"{kv.Key}: {kv.Value}");
                Console.WriteLine("written back: " + tagString);
                if (remove != null) Console.WriteLine($"without {remove}: " + TagString.RemoveTag(remove, args[i]));
            }

            return 0;
        }
    }
}
