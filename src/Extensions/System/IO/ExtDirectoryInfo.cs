using System;
using System.Collections.Generic;
using System.IO;

namespace MusicManager.Extensions.System.IO
{
    internal static class ExtDirectoryInfo
    {
        #region Directory Functions
        /// <summary>
        /// Get the Size of a DirectoryInfo.  
        /// </summary>
        /// <param name="di">The DirectoryInfo to inspect.</param>
        /// <returns></returns>
        internal static long GetSize(this DirectoryInfo di)
        {
            // Refresh makes Exists and the listing reflect the disk now rather than a cached
            // state.
            di.Refresh();

            long size = 0;
            if (!di.Exists)
                return size;

            try
            {
                foreach (FileInfo fi in di.GetFilesRecursive("*.*"))
                {
                    size += fi.Length;
                }
            }
            catch (Exception ex)
            {
                // A listing error comes before any summing and gives 0. A later error returns what
                // was summed so far.
                Logger.LogException("0c5a8916-9294-4840-acfa-31c7e92e460e", ex);
            }

            return size;
        }

        internal static FileInfo[] GetFilesRecursive(this DirectoryInfo di, string searchPattern)
        {
            di.Refresh();
            return di.GetFiles(searchPattern, SearchOption.AllDirectories);
        }

        internal static bool SizeLargerThan(this DirectoryInfo di, long size)
        {
            di.Refresh();
            long outSize = 0;
            return di.SizeLargerThan(size, out outSize);
        }

        internal static bool SizeLargerThan(this DirectoryInfo di, long size, string fileNameToExclude)
        {
            di.Refresh();
            long outSize = 0;
            return di.SizeLargerThan(size, out outSize, fileNameToExclude);
        }

        internal static bool SizeLargerThan(this DirectoryInfo di, long size, out long calculatedSize)
        {
            di.Refresh();
            return di.SizeLargerThan(size, out calculatedSize, null);
        }

        /// <summary>
        /// Counting stops at the first file that pushes the total past size, so calculatedSize is
        /// exact only when the result is false. Example: with size 10 and files of 4, 5 and 3
        /// bytes, the result is true and calculatedSize is 12.
        /// </summary>
        internal static bool SizeLargerThan(this DirectoryInfo di, long size, out long calculatedSize, string fileNameToExclude)
        {
            calculatedSize = 0;

            try
            {
                di.Refresh();

                // Excluded names match case-insensitively in every subfolder.
                bool checkTitle = !String.IsNullOrEmpty(fileNameToExclude);

                // A missing folder is not larger: the result is false and calculatedSize is 0.
                if (!di.Exists)
                    return false;

                foreach (FileInfo fi in di.GetFilesRecursive("*.*"))
                {
                    if (checkTitle && fileNameToExclude.ToLower() == fi.Name.ToLower())
                        continue;

                    calculatedSize += fi.Length;

                    if (calculatedSize > size)
                        return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Logger.LogException("d44c357f-72ab-422f-b0ea-9e71ee9a56a6", ex);
            }

            // Any error counts as larger than size.
            return true;
        }

        /// <summary>
        /// Hides the DirectoryInfo from view in Windows Explorer or Command Prompt.
        /// </summary>
        /// <param name="di">The DirectoryInfo to hide.</param>
        /// <param name="hide">True to hide, false to unhide.</param>
        internal static void Hide(this DirectoryInfo di, bool hide)
        {
            try
            {
                di.Refresh();

                if (!di.Exists)
                    return;

                // Hiding sets both Hidden and System.
                if (hide)
                {
                    if ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        di.Attributes |= FileAttributes.Hidden;

                    if ((di.Attributes & FileAttributes.System) != FileAttributes.System)
                        di.Attributes |= FileAttributes.System;
                }
                else
                {
                    // Each flag is XORed only when it is set, so XOR here only ever clears it.
                    if ((di.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                        di.Attributes ^= FileAttributes.Hidden;

                    if ((di.Attributes & FileAttributes.System) == FileAttributes.System)
                        di.Attributes ^= FileAttributes.System;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("b0b1a7aa-5386-4d9e-87fc-f625f3464aa6", ex);
            }
        }
        #endregion

        #region File Manipulation
        /// <summary>
        /// Copy the contents of the DirectoryInfo to a new directory.
        /// </summary>
        /// <param name="di">The DirectoryInfo the contains the files to copy.</param>
        /// <param name="destinationPath">The path to copy to.</param>
        internal static void Copy(this DirectoryInfo di, string destinationPath)
        {
            Copy(di, destinationPath, null, null);
        }

        /// <summary>
        /// Copy the contents of the DirectoryInfo to a new directory.
        /// </summary>
        /// <param name="di">The DirectoryInfo the contains the files to copy.</param>
        /// <param name="destinationPath">The path to copy to.</param>
        /// <param name="filesToExclude">The names of the files to not copy, without their sub directory path.</param>
        internal static void Copy(this DirectoryInfo di, string destinationPath, List<string> filesToExclude)
        {
            Copy(di, destinationPath, filesToExclude, null);
        }

        /// <summary>
        /// Copy the contents of the DirectoryInfo to a new directory.
        /// </summary>
        /// <param name="di">The DirectoryInfo the contains the files to copy.</param>
        /// <param name="destinationPath">The path to copy to.</param>
        /// <param name="filesToExclude">The names of the files to not copy, without their sub directory path.</param>
        /// <param name="directoriesToExclude">The names of the directories to not copy, without their parent path.</param>
        internal static void Copy(this DirectoryInfo di, string destinationPath, List<string> filesToExclude, List<string> directoriesToExclude)
        {
            try
            {
                di.Refresh();

                // Lowercases the caller's lists in place so that CopyImpl compares names
                // case-insensitively.
                if (filesToExclude != null)
                {
                    for (int i = 0; i < filesToExclude.Count; i++)
                    {
                        filesToExclude[i] = filesToExclude[i].ToLower();
                    }
                }

                if (directoriesToExclude != null)
                {
                    for (int i = 0; i < directoriesToExclude.Count; i++)
                    {
                        directoriesToExclude[i] = directoriesToExclude[i].ToLower();
                    }
                }

                CopyImpl(di.FullName, destinationPath, filesToExclude, directoriesToExclude);
            }
            catch (Exception ex)
            {
                Logger.LogException("d5aa7cb6-4c37-4e06-a623-f2831b4661f2", ex);
            }
        }

        internal static void DeleteDirectory(this DirectoryInfo di)
        {
            di.DeleteDirectory(false);
        }

        internal static void DeleteDirectory(this DirectoryInfo di, bool throwException)
        {
            try
            {
                di.Refresh();

                if (!di.Exists)
                    return;

                // Files are deleted one by one before the tree. With throwException false, every
                // error is swallowed and the folder may remain.
                foreach (FileInfo fi in di.GetFilesRecursive("*.*"))
                {
                    fi.DeleteFile(throwException);
                }

                di.Delete(true);
            }
            catch (Exception ex)
            {
                if (throwException)
                    throw ex;
            }
        }

        internal static void EnsureDirectoryExists(this DirectoryInfo di)
        {
            try
            {
                // Walks up to the root first, then creates the folders from the top down.
                if (di.Parent != null)
                    EnsureDirectoryExists(di.Parent);

                if (!di.Exists)
                    di.Create();
            }
            catch (Exception ex)
            {
                Logger.LogException("9e0f0d4e-c59c-44f5-9eba-4cee2bc9d1f4", ex);
            }
        }

        internal static DirectoryInfo EnsureDirectoryExists(this DirectoryInfo di, bool incrementFolderNameIfExists)
        {
            try
            {
                if (!incrementFolderNameIfExists)
                {
                    EnsureDirectoryExists(di);
                    return di;
                }

                // Example: if "C:\Music" exists, "C:\Music(1)", "C:\Music(2)" and so on are tried,
                // with no space before the number.
                int incremented = 1;
                string originalPath = di.FullName;

                while (di.Exists)
                {
                    di = new DirectoryInfo(String.Format("{0}({1})", originalPath, incremented.ToString()));
                    incremented++;
                }

                EnsureDirectoryExists(di);
            }
            catch (Exception ex)
            {
                Logger.LogException("49bb4a93-d4cf-4a34-b3f7-46e773b1b88e", ex);
            }

            // After an error, the last candidate is returned, and it may not exist.
            return di;
        }

        /// <summary>
        /// Does the work of copying the contents of the DirectoryInfo to a new directory, potentially excluding certain directories and / or files.
        /// </summary>
        /// <param name="sourcePath">The directory to copy.</param>
        /// <param name="destinationPath">The path to copy to.</param>
        /// <param name="filesToExclude">The names of the files to not copy, without their sub directory path.</param>
        /// <param name="directoriesToExclude">The names of the directories to not copy, without their parent path.</param>
        private static void CopyImpl(string sourcePath, string destinationPath, List<string> filesToExclude, List<string> directoriesToExclude)
        {
            try
            {
                if (!Directory.Exists(destinationPath))
                    Classes.Helper.EnsureDirectoryExists(new DirectoryInfo(destinationPath));

                // Exclusions compare bare names at any depth, not paths.
                string[] fileSystemEntries = Directory.GetFileSystemEntries(sourcePath);
                foreach (string path in fileSystemEntries)
                {
                    if (Directory.Exists(path))
                    {
                        if (directoriesToExclude == null || !directoriesToExclude.Contains(new DirectoryInfo(path).Name.ToLower()))
                            CopyImpl(path, Path.Combine(destinationPath, Path.GetFileName(path)), filesToExclude, directoriesToExclude);
                    }
                    else if (filesToExclude == null || !filesToExclude.Contains(Path.GetFileName(path).ToLower()))
                    {
                        FileInfo currentFile = new FileInfo(Path.Combine(destinationPath, Path.GetFileName(path)));

                        // An existing destination file is removed and then overwritten.
                        currentFile.DeleteFile();
                        File.Copy(path, currentFile.FullName, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // An error stops only the remaining entries of this directory. A failing subfolder
                // is caught in its own call, and the parent continues.
                Logger.LogException("a105e635-1c2c-4406-92f4-029685dcaad4", ex);
            }
        }
        #endregion
    }
}
