using System;
using System.IO;
using System.Security.AccessControl;

namespace Realtime.Common.Toolkit
{
    public static class FileTools
    {
        /// <summary>
        /// Whether the current user can use the directory with the given rights: it is listed, and,
        /// where the rights include writing, a scratch file is created in it and deleted again.
        /// Decided from the directory itself, so it works where there are no ACLs (Mono).
        /// </summary>
        public static bool UserHasDirectoryAccessRights(string path, FileSystemRights rights)
        {
            if (!Directory.Exists(path))
                return false;
            try
            {
                // Listing throws UnauthorizedAccessException when the directory cannot be read.
                // This covers the read part of the rights even when only reading is asked for.
                Directory.GetFileSystemEntries(path);
                if ((rights & FileSystemRights.Write) != 0)
                {
                    // CreateNew with a random name never opens an existing file. DeleteOnClose
                    // removes the scratch file when the stream is disposed, so a successful probe
                    // leaves the directory unchanged.
                    using (new FileStream(Path.Combine(path, Path.GetRandomFileName()), FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                    {
                    }
                }
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the file is read-only, not writable by the current user, or held open by a handle that does not share it.
        /// </summary>
        public static bool IsFileOpenOrReadOnly(string fileName)
        {
            // The read-only attribute answers without trying to open the file.
            if ((File.GetAttributes(fileName) & FileAttributes.ReadOnly) != 0)
                return true;
            try
            {
                // FileShare.None fails with IOException while any other handle has the file open.
                // ReadWrite access fails with UnauthorizedAccessException when the user cannot
                // write.
                using (new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }
    }
}
