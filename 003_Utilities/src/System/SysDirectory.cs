/*
 * Thin wrapper over System.IO.Directory, so directory checks and creation can be substituted.
 */
using System.IO;

namespace Utilities.System
{
    public class SysDirectory : ISysDirectory
    {
        public bool Exists(string path) => Directory.Exists(path);
        public DirectoryInfo CreateDirectory(string path) => Directory.CreateDirectory(path);
    }
}
