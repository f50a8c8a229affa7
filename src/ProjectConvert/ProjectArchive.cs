/*
 * Packs a project folder into a ZIP, and unpacks a ZIP into a new, randomly named folder under the
 * work folder. Both loops call CheckAbort before each entry, so a call to Abort from another
 * thread stops them between files with an AbortException. Extract deletes its half-built folder on
 * any failure, including an abort, and then rethrows.
 */
using System.IO;
using System.IO.Compression;
using System.Threading;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.ProjectConvert
{
    /// <summary>
    /// プロジェクトファイルはプロジェクトフォルダのZIPです。中断されるとAbortExceptionになります。
    /// </summary>
    public class ProjectArchive : IProjectArchive
    {
        private readonly string _workFolder;
        /// <summary>
        /// Holds 0 normally and 1 after Abort. It is written with Interlocked and read in
        /// CheckAbort.
        /// </summary>
        private int _aborting;

        public ProjectArchive(string workFolder)
        {
            _workFolder = workFolder;
        }

        public void Archive(string projectFolderPath, string projectFilePath)
        {
            // Normalizes the path to exactly one trailing separator so Substring can cut off the
            // prefix. For example, C:\p and C:\p\ both become C:\p\, and the file C:\p\a\b.txt
            // becomes the entry a/b.txt.
            string basePath = Path.GetFullPath(projectFolderPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (FileStream stream = File.Create(projectFilePath))
            {
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (string file in Directory.GetFiles(basePath, "*", SearchOption.AllDirectories))
                    {
                        CheckAbort();
                        // ZIP entry names use forward slashes whatever the platform separator is.
                        string name = file.Substring(basePath.Length).Replace(Path.DirectorySeparatorChar, '/');
                        zip.CreateEntryFromFile(file, name);
                    }
                }
            }
        }

        public string Extract(string projectFilePath)
        {
            string projectPath = Path.Combine(_workFolder, Path.GetRandomFileName());
            // The trailing separator matters for the containment test below. Without it, a sibling
            // folder such as C:\work\abc2 would pass as starting with C:\work\abc.
            string basePath = Path.GetFullPath(projectPath) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(projectPath);
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(projectFilePath))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        CheckAbort();
                        // GetFullPath resolves ".." segments, so an entry named ../x resolves
                        // outside basePath and is rejected by the check below.
                        string path = Path.GetFullPath(Path.Combine(projectPath, entry.FullName));
                        // エントリはプロジェクトフォルダの中にだけ展開する
                        if (!path.StartsWith(basePath))
                        {
                            throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_INVALID_PROJECT_FILE);
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path);
                    }
                }
            }
            catch
            {
                // Deletes everything extracted so far, then rethrows the original exception.
                Directory.Delete(projectPath, true);
                throw;
            }
            return projectPath;
        }

        public void Abort()
        {
            // Only sets the flag; the running loop notices it before its next entry.
            Interlocked.Exchange(ref _aborting, 1);
        }

        private void CheckAbort()
        {
            if (_aborting == 1)
            {
                throw new AbortException("ProjectArchive Aborted.");
            }
        }
    }
}
