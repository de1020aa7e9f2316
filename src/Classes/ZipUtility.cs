using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MusicManager.Classes
{
    /// <summary>
    /// Packs files with the framework's GZip.
    /// </summary>
    internal static class ZipUtility
    {
        internal static class GZip
        {
            /// <summary>
            /// Packs the files of sourceFolder into one gzip file destinationFolder\fileName. Inside the gzip stream each
            /// file is written as: name length (int), name (UTF-8), content length (long), content.
            /// </summary>
            internal static void Compress(string sourceFolder, string destinationFolder, string fileName)
            {
                try
                {
                    string archivePath = Path.Combine(destinationFolder, fileName);
                    string[] files = Directory.GetFiles(sourceFolder);

                    using (FileStream archive = new FileStream(archivePath, FileMode.Create, FileAccess.Write))
                    using (GZipStream zip = new GZipStream(archive, CompressionMode.Compress))
                    using (BinaryWriter writer = new BinaryWriter(zip, Encoding.UTF8))
                    {
                        foreach (string file in files)
                        {
                            if (string.Equals(Path.GetFullPath(file), Path.GetFullPath(archivePath), StringComparison.OrdinalIgnoreCase))
                                continue;
                            byte[] name = Encoding.UTF8.GetBytes(Path.GetFileName(file));
                            byte[] content = File.ReadAllBytes(file);
                            writer.Write(name.Length);
                            writer.Write(name);
                            writer.Write((long)content.Length);
                            writer.Write(content);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("85ded4a8-50c6-4869-acbd-94105ef6bf91", ex);
                }
            }
        }
    }
}
