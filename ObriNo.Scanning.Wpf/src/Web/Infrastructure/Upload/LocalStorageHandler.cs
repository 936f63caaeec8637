/*
 * Saves an uploaded stream as a file under the user's Personal folder, in ObriNo/Scanner
 * Downloads/deviceId/fileType/fileName. Each name part is cleaned of invalid file-name characters,
 * and the resolved paths are checked to stay below the download folder before any directory is
 * created or file written. An existing file at the target is deleted and replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace ObriNo.Scanning.Wpf.Web.Infrastructure.Upload
{
    public class LocalStorageHandler : IFileUploadHandler
    {
        public async Task HandleUpload(string deviceId, string fileType, string fileName, Stream stream)
        {
            var targetPath = GetTargetFile(fileName, deviceId, fileType);

            if (File.Exists(targetPath))
            {
                File.Delete(targetPath);
            }

            using (var fileStream = File.Create(targetPath))
            {
                await stream.CopyToAsync(fileStream);
            }
        }

        private string GetTargetFile(string fileName, string deviceId, string fileType)
        {
            var baseDirectory = Path.GetFullPath(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                "ObriNo",
                "Scanner Downloads"));

            var directory = Path.GetFullPath(Path.Combine(
                baseDirectory,
                CleanFilenameString(deviceId),
                CleanFilenameString(fileType)));

            // Empty deviceId and fileType leave the directory equal to the base, which is allowed;
            // otherwise it must sit below the base, so a cleaned value of '..' that climbs to the
            // parent folder is rejected.
            if (!string.Equals(directory, baseDirectory, StringComparison.OrdinalIgnoreCase) && !IsWithin(directory, baseDirectory))
            {
                throw new ArgumentException("The device id or file type does not resolve to a folder below the download folder.");
            }

            var file = Path.GetFullPath(Path.Combine(directory, CleanFilenameString(fileName)));

            // IsWithin needs a separator after the directory, so an empty or '.' file name that
            // resolves to the directory itself also fails.
            if (!IsWithin(file, directory))
            {
                throw new ArgumentException("The file name does not resolve to a file in the download folder.", nameof(fileName));
            }

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return file;
        }

        private static bool IsWithin(string path, string baseDirectory)
        {
            // Adding one trailing separator stops a sibling such as 'Scanner Downloads2' from
            // passing as a prefix match.
            var root = baseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        protected string CleanFilenameString(string path)
        {
            return CleanString(path, Path.GetInvalidFileNameChars());
        }

        protected string CleanString(string path, IEnumerable<char> invalidCharacters)
        {
            var sb = new StringBuilder(path);

            foreach (var invalidChar in invalidCharacters)
            {
                // Slashes become '-' and every other invalid character is removed, e.g. 'a/b:c'
                // becomes 'a-bc'.
                var replacement = invalidChar == '/' || invalidChar == '\\' ? "-" : "";
                sb.Replace(new string(invalidChar, 1), replacement);
            }

            return sb.ToString();
        }
    }
}
