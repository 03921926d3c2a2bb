using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Common.Logging;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Creates and extracts zip, tar, tar.gz and gzip archives (SharpZipLib).
    /// </summary>
    public static class ZipUnzip
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(ZipUnzip)));
        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        /// <summary>
        /// Zips the files below folder whose full path matches the regex filter into zipFileName
        /// (encrypted when a password is given). Entry names are relative to folder, or start
        /// with the folder's own name when excludeRootFolder is false. The archive itself is
        /// skipped if it lies inside folder. Returns "" on success, else the error message.
        /// </summary>
        public static string ZipFiles(string folder, string zipFileName, string password, string filter, bool excludeRootFolder = true)
        {
            try
            {
                var root = new DirectoryInfo(folder).FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var prefix = excludeRootFolder ? "" : Path.GetFileName(root) + "/";
                var regex = new Regex(string.IsNullOrEmpty(filter) ? ".*" : filter);
                var target = Path.GetFullPath(zipFileName);

                using (var zip = new ZipOutputStream(File.Create(zipFileName)))
                {
                    if (!string.IsNullOrEmpty(password))
                        zip.Password = password;

                    foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                    {
                        var fullName = Path.GetFullPath(file);
                        if (fullName.Equals(target, StringComparison.OrdinalIgnoreCase) || !regex.IsMatch(fullName))
                            continue;

                        var name = prefix + fullName.Substring(root.Length + 1).Replace('\\', '/');
                        zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(name)) { DateTime = File.GetLastWriteTime(fullName) });
                        using (var input = File.OpenRead(fullName))
                        {
                            input.CopyTo(zip);
                        }
                        zip.CloseEntry();
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                Logger.Error(handler => handler("Error zipping {0} into {1}", folder, zipFileName), ex);
                return ex.Message;
            }
        }

        /// <summary>
        /// Extracts a zip stream into extractPath. Existing files are replaced only with
        /// overwrite; with flatten all files go straight into extractPath, without their folders.
        /// </summary>
        public static void UnZipStream(Stream zipStream, string extractPath, string password, bool overwrite, bool flatten)
        {
            using (var zip = new ZipInputStream(zipStream) { IsStreamOwner = false })
            {
                if (!string.IsNullOrEmpty(password))
                    zip.Password = password;

                ZipEntry entry;
                while ((entry = zip.GetNextEntry()) != null)
                {
                    var name = flatten ? Path.GetFileName(entry.Name) : entry.Name.Replace('/', Path.DirectorySeparatorChar);
                    if (string.IsNullOrEmpty(name))
                        continue;

                    var path = Path.Combine(extractPath, name);
                    if (entry.IsDirectory)
                    {
                        if (!flatten)
                            Directory.CreateDirectory(path);
                        continue;
                    }

                    if (File.Exists(path) && !overwrite)
                        continue;

                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var output = File.Create(path))
                    {
                        zip.CopyTo(output);
                    }
                    File.SetLastWriteTime(path, entry.DateTime);
                }
            }
        }

        /// <summary>
        /// Extracts a .tar.gz (.tgz) file into extractPath.
        /// </summary>
        public static void ExtractTGZ(string file, string extractPath)
        {
            using (var input = File.OpenRead(file))
            using (var gzip = new GZipInputStream(input))
            using (var tar = TarArchive.CreateInputTarArchive(gzip, Encoding.UTF8))
            {
                tar.ExtractContents(extractPath);
            }
        }

        /// <summary>
        /// Extracts a .tar file into extractPath.
        /// </summary>
        public static void ExtractTar(string file, string extractPath)
        {
            using (var input = File.OpenRead(file))
            using (var tar = TarArchive.CreateInputTarArchive(input, Encoding.UTF8))
            {
                tar.ExtractContents(extractPath);
            }
        }

        /// <summary>
        /// Decompresses a .gz/.gzip file into extractPath, under its name without that extension.
        /// </summary>
        public static void ExtractGZipArchive(string file, string extractPath)
        {
            Directory.CreateDirectory(extractPath);
            var target = Path.Combine(extractPath, Path.GetFileNameWithoutExtension(file));
            using (var input = File.OpenRead(file))
            using (var gzip = new GZipInputStream(input))
            using (var output = File.Create(target))
            {
                gzip.CopyTo(output);
            }
        }

        /// <summary>
        /// Packs the files below folder whose full path matches the regex filter into the
        /// .tar.gz file tarGzFileName; entry names as in ZipFiles.
        /// </summary>
        public static void CreateTarGZ(string tarGzFileName, string folder, string filter, bool excludeRootFolder = true)
        {
            var root = new DirectoryInfo(folder).FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var prefix = excludeRootFolder ? "" : Path.GetFileName(root) + "/";
            var regex = new Regex(string.IsNullOrEmpty(filter) ? ".*" : filter);
            var target = Path.GetFullPath(tarGzFileName);

            using (var output = File.Create(tarGzFileName))
            using (var gzip = new GZipOutputStream(output))
            using (var tar = TarArchive.CreateOutputTarArchive(gzip, Encoding.UTF8))
            {
                foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                {
                    var fullName = Path.GetFullPath(file);
                    if (fullName.Equals(target, StringComparison.OrdinalIgnoreCase) || !regex.IsMatch(fullName))
                        continue;

                    var entry = TarEntry.CreateEntryFromFile(fullName);
                    entry.Name = prefix + fullName.Substring(root.Length + 1).Replace('\\', '/');
                    tar.WriteEntry(entry, false);
                }
            }
        }
    }
}
