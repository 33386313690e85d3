using System.IO;

namespace Utilities.System
{
    /// <summary>
    /// Abstraction over Directory.
    /// </summary>
    public interface ISysDirectory
    {
        bool Exists(string path);
        DirectoryInfo CreateDirectory(string path);
    }
}
