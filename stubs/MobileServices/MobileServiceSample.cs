// Stand-in for the Azure Mobile Services service data (not the real SDK): seeds a data folder with the shipped sample tables.
using System.IO;
using System.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public static class MobileServiceSample
    {
        /// <summary>
        /// Copies the sample tables from &lt;AppContext.BaseDirectory&gt;/sample into folder (a path or file:// URL)
        /// when it holds no .json file yet. Returns true when it copied.
        /// </summary>
        public static bool CopyTo(string folder)
        {
            string target = TableStore.ResolveFolder(folder);
            string source = Path.Combine(System.AppContext.BaseDirectory, "sample");
            lock (TableStore.Gate)
            {
                if (Directory.Exists(target) && Directory.EnumerateFiles(target, "*.json").Any())
                {
                    return false;
                }
                if (!Directory.Exists(source))
                {
                    throw new DirectoryNotFoundException("The sample tables are missing: " + source);
                }
                Directory.CreateDirectory(target);
                foreach (string file in Directory.GetFiles(source, "*.json"))
                {
                    File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
                }
                return true;
            }
        }
    }
}
