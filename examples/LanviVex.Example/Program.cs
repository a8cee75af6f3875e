using System;
using System.IO;
using HttpSysManager.Native;
using LanviVex.Resource;
using LanviVex.Resource.Attributes;
using LanviVex.Resource.LifeTime.Common;

namespace LanviVex.Example
{
    /// <summary>
    /// Hands out a copy of the file or folder named on the command line as a transient resource,
    /// prints it, then cleans the copy away; then loads the trust list file named next, if any, and
    /// prints its identifier, friendly name and entry count
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: LanviVex.Example.exe <file or folder> [trust list file]");
                return 1;
            }

            var attribute = new ItemAttribute("item", args[0], typeof(TransientLifeTime));
            IResourceLifeTimeManager lifeTime = attribute.CreateLifeTime();
            lifeTime.Keep(attribute.CreateResourceCreator());

            var copy = lifeTime.Get<string>();
            Console.WriteLine("copy: " + copy);
            if (File.Exists(copy))
            {
                Console.WriteLine(File.ReadAllText(copy));
            }
            else
            {
                foreach (var entry in Directory.GetFileSystemEntries(copy, "*", SearchOption.AllDirectories))
                {
                    Console.WriteLine("  " + entry.Substring(copy.Length + 1));
                }
            }

            lifeTime.Clean();
            Console.WriteLine("cleaned: " + !(File.Exists(copy) || Directory.Exists(copy)));

            if (args.Length > 1)
            {
                using (var trustList = CTLContext.Load(File.ReadAllBytes(args[1])))
                {
                    Console.WriteLine("trust list: " + trustList.CTLInfo.ListIdentifier);
                    Console.WriteLine("friendly name: " + trustList.FriendlyName);
                    Console.WriteLine("entries: " + trustList.CTLInfo.Entries.Count);
                }
            }
            return 0;
        }
    }
}
