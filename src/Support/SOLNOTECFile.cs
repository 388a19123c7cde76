using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// File helpers over a folder and a file name.
    /// </summary>
    public static class SOLNOTECFile
    {
        public static void EnsureDirectory(string folder)
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>Names (without folder) of the files in folder that match pattern.</summary>
        public static IEnumerable<string> List(string folder, string pattern)
        {
            return Directory.GetFiles(folder, pattern).Select(Path.GetFileName).ToList();
        }

        public static bool Exists(string folder, string name)
        {
            return File.Exists(Path.Combine(folder ?? string.Empty, name ?? string.Empty));
        }

        /// <summary>Writes a temporary file beside the target and moves it over the target, so readers never see a partial file.</summary>
        public static void WriteAtomic(string folder, string name, string content)
        {
            var path = Path.Combine(folder, name);
            var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllText(temp, content ?? string.Empty);
                File.Move(temp, path, true);
            }
            finally
            {
                if (File.Exists(temp)) File.Delete(temp);
            }
        }

        public static void Delete(string folder, string name)
        {
            File.Delete(Path.Combine(folder, name));
        }

        /// <summary>Creates (on) or deletes (off) an empty flag file.</summary>
        public static void SetFlag(string folder, string name, bool on)
        {
            if (!on) { Delete(folder, name); return; }
            EnsureDirectory(folder);
            if (!Exists(folder, name)) WriteAtomic(folder, name, string.Empty);
        }
    }
}
