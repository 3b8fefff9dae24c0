/*
 * Opens files as a FileStream subclass with no members of its own; both constructors pass every
 * argument unchanged to the matching FileStream constructor.
 */
using System.IO;

namespace Alsaren.Infrastructure
{
    /// <summary>
    /// A FileStream opened by path.
    /// </summary>
    public class AlsarenFileStream : FileStream
    {
        public AlsarenFileStream(string path, FileMode mode)
            : base(path, mode)
        {
        }

        public AlsarenFileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
            : base(path, mode, access, share, bufferSize, options)
        {
        }
    }
}
