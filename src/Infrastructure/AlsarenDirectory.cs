using System.IO;

namespace Alsaren.Infrastructure
{
    /// <summary>
    /// Folder queries and creation over System.IO.Directory.
    /// </summary>
    public static class AlsarenDirectory
    {
        public static bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
