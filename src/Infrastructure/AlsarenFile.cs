using System.IO;

namespace Alsaren.Infrastructure
{
    /// <summary>
    /// File queries over System.IO.File.
    /// </summary>
    public static class AlsarenFile
    {
        public static bool Exists(string path)
        {
            return File.Exists(path);
        }
    }
}
