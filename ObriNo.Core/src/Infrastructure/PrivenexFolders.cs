/*
 * Builds file and folder paths under the user's roaming application-data folder, the documents
 * folder and the temp folder, each inside an ObriNo subfolder. The methods only combine strings;
 * none creates a directory or checks that a path exists.
 */
using System;
using System.IO;

namespace ObriNo.Core.Infrastructure
{
    public static class PrivenexFolders
    {
        public static String GetAppDataPath(String fileName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObriNo", fileName);
        }

        public static String GetDbPath(String dbName, String dbPath)
        {
            // A non-blank dbPath becomes a suffix on the data folder, so GetDbPath("main.db",
            // "test") gives ...\ObriNo\Data_test\main.db, while a null or blank dbPath gives
            // ...\ObriNo\Data\main.db.
            return GetAppDataPath(Path.Combine("Data" + (string.IsNullOrWhiteSpace(dbPath) ? "" : "_" + dbPath), dbName));
        }

        public static String GetGridTemplatesDirectory()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ObriNo", "gridTemplates");
        }

        public static String GetImageFilePath(String imageName)
        {
            // Path.GetFileName drops any directory part, so C:\pics\logo.png maps to
            // ...\ObriNo\images\logo.png. A blank name yields an empty string rather than a path,
            // and GetSignatureFilePath does the same for the signatures folder.
            return string.IsNullOrWhiteSpace(imageName) ? "" : Path.Combine(GetAppDataPath("images"), Path.GetFileName(imageName));
        }

        public static String GetSignatureFilePath(String imageName)
        {
            return string.IsNullOrWhiteSpace(imageName) ? "" : Path.Combine(GetAppDataPath("signatures"), Path.GetFileName(imageName));
        }

        public static String GetMyDocumentsPath(String fileName = null)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ObriNo");
            return string.IsNullOrWhiteSpace(fileName) ? dir : Path.Combine(dir, fileName.Trim());
        }

        public static string GetTempDirectory()
        {
            return Path.Combine(Path.GetTempPath(), "ObriNo");
        }

        public static String GetTempPath(String fileName)
        {
            return Path.Combine(GetTempDirectory(), fileName);
        }
    }
}
