using System.IO;

namespace SmartWord4TFSCustomActions
{
    internal static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Renames the folder within its parent folder.
        /// </summary>
        public static void RenameTo(this DirectoryInfo directory, string name)
        {
            directory.MoveTo(Path.Combine(directory.Parent.FullName, name));
        }
    }
}
