using System.IO;

namespace Alsaren.Infrastructure
{
    /// <summary>
    /// The full path of a file over System.IO.FileInfo.
    /// </summary>
    public class AlsarenFileInfo
    {
        private readonly FileInfo m_fileInfo;

        public AlsarenFileInfo(string path)
        {
            m_fileInfo = new FileInfo(path);
        }

        public string FullName
        {
            get { return m_fileInfo.FullName; }
        }
    }
}
