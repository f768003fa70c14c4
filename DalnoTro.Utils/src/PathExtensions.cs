using System.IO;

namespace DalnoTro.Utils
{
    public static class PathExtensions
    {
        public static void EnsureDirectoryExists(string path)
        {
            // Missing parent directories are created as well; an existing directory is left
            // untouched.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
    }
}
