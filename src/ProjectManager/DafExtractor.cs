/*
 * Unpacks a DAF archive into a destination folder, one entry at a time. Extract opens a DafStream,
 * positions it on each entry and passes it to ExtractFileEntry for file entries or to
 * ExtractDbEntry for every other entry. Both helpers build a target path under the destination,
 * have ValidateDestPath check that it resolves inside that folder, and create the parent folders
 * before writing. On any failure the destination folder is deleted and the error is rewrapped
 * according to its type.
 */
using System;
using System.Text;
using System.IO;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.ProjectManager
{
    /// <summary>
    ///     DAFファイルの展開クラス
    /// </summary>
    public class DafExtractor : IDafExtractor
    {
        /// <summary>
        /// ZIPバッファサイズ
        /// </summary>
        private const int ZIP_BUFFER_SIZE = 1024 * 1024;

        #region #### インターフェース実装 ####

        /// <summary>
        /// DAF展開クラス
        /// </summary>
        /// <param name="dafFilePath">DAFファイルパス</param>
        /// <param name="destFolderPath">展開先ディレクトリ</param>
        /// <exception cref="TalviTec.MediaDEPO.Framework.MdDafException">
        /// DAF展開中にDAF例外が発生した場合にスロー
        /// </exception>
        /// <exception cref="TalviTec.MediaDEPO.Framework.MdApplicationException">
        /// DAF展開中にIO例外等が発生した場合にスロー
        /// </exception>
        public void Extract(string dafFilePath, string destFolderPath)
        {
            try
            {
                using (DafStream stream = new DafStream(dafFilePath, true))
                {
                    // --- DAFに含まれる各エントリを展開 ---
                    foreach (DafEntry entry in stream.EnumerateEntry())
                    {
                        // The helpers read from the stream's current position, not from the entry
                        // object, so the stream must be moved onto the entry first.
                        stream.MoveEntry(entry);

                        // ##### ファイルエントリの場合は通常展開 #####
                        if (entry is DafFileEntry)
                        {
                            ExtractFileEntry(stream, destFolderPath, (DafFileEntry)entry);
                        }
                        // ##### DBエントリの場合は文字列として展開 #####
                        else
                        {
                            ExtractDbEntry(stream, destFolderPath, entry);
                        }
                    }

                    // --- 後始末 ---
                    stream.Close();
                }
            }
            // --- エラーが発生した場合は削除しておく ---
            catch (Exception ex)
            {
                try
                {
                    // Deletes the destination folder recursively, including anything it held
                    // before the call; a failure here is ignored so that the original exception is
                    // the one reported.
                    Directory.Delete(destFolderPath, true);
                }
                catch (Exception)
                {
                    // 無視
                }

                if (ex is MdDafException)
                {
                    // DAF errors keep their type: the message is formatted into the extract-failed
                    // text and the original exception becomes the inner exception.
                    throw new MdDafException(String.Format(AuthorMiddleRsc.MSG_EX_DAF_EXTRACT_FAILED, ex.Message), ex);
                }
                else if (ex is IOException
                    || ex is System.Security.SecurityException
                    || ex is UnauthorizedAccessException
                    || ex is MdArgumentException
                    || ex is MdApplicationException
                    || ex is MdZipException
                    || ex is MdFileException)
                {
                    // The file-system, security and framework errors listed here are all reported
                    // as MdApplicationException with the same message format, including the
                    // IOException thrown by ValidateDestPath.
                    throw new MdApplicationException(String.Format(AuthorMiddleRsc.MSG_EX_DAF_EXTRACT_FAILED, ex.Message), ex);
                }

                // Any other exception type is rethrown unchanged, after the folder has been
                // deleted.
                throw;
            }
        }
        #endregion

        #region #### プライベートメソッド ####

        /// <summary>
        /// ファイルエントリの展開
        /// </summary>
        /// <param name="stream">DAFストリーム</param>
        /// <param name="destFolderPath">展開先ディレクトリ</param>
        /// <param name="entry">Dafファイルエントリ</param>
        /// <exception cref="IOException">
        /// ファイル書込にて発生したIO例外
        /// </exception>
        private void ExtractFileEntry(DafStream stream, string destFolderPath, DafFileEntry entry)
        {
            string subType = "";

            if (entry.SubType != null)
            {
                subType = entry.SubType;
            }

            // The target is destination/EntryType/SubType/EntryName; a null SubType becomes "" and
            // drops that level, so "out", "image", null, "a.jpg" gives out\image\a.jpg.
            string destFilePath = Path.Combine(Path.Combine(Path.Combine(destFolderPath, entry.EntryType), subType), entry.EntryName);

            ValidateDestPath(destFolderPath, destFilePath);

            CreateDestDirectory(destFilePath);

            using (FileStream fileStream = File.Create(destFilePath))
            {
                byte[] buffer = new byte[ZIP_BUFFER_SIZE];

                int readLength = 0;

                // Copies in 1 MiB chunks until Read returns 0, and writes only the bytes actually
                // read on each pass.
                while ((readLength = stream.Read(buffer, 0, ZIP_BUFFER_SIZE)) > 0)
                {
                    fileStream.Write(buffer, 0, readLength);
                }

                fileStream.Close();
            }
        }

        /// <summary>
        /// DBエントリの展開
        /// </summary>
        /// <param name="stream">DAFストリーム</param>
        /// <param name="destFolderPath">展開先ディレクトリ</param>
        /// <param name="entry">Dafエントリ</param>
        /// <exception cref="IOException">
        /// ファイル書込にて発生したIO例外
        /// </exception>
        private void ExtractDbEntry(DafStream stream, string destFolderPath, DafEntry entry)
        {
            // DB entries have no subtype level, and their type and name are lower-cased, so "Meta"
            // and "Info.XML" become destination\meta\info.xml.
            string destPath = Path.Combine(Path.Combine(destFolderPath, entry.EntryType.ToLower()), entry.EntryName.ToLower());

            ValidateDestPath(destFolderPath, destPath);

            CreateDestDirectory(destPath);

            // The whole entry is read as one string and written as UTF-16 (Encoding.Unicode),
            // replacing any existing file.
            File.WriteAllText(destPath, stream.ReadByString(), Encoding.Unicode);
        }

        /// <summary>
        /// 展開先ディレクトリ作成
        /// </summary>
        /// <param name="filePath">作成先パス</param>
        /// <exception cref="IOException">
        /// ディレクトリ作成にて発生したIO例外
        /// </exception>
        /// <exception cref="System.Security.SecurityException">
        /// ディレクトリ作成にて発生したセキュリティ例外
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// ディレクトリ作成にて発生した不正アクセス例外
        /// </exception>
        private void ValidateDestPath(string destFolderPath, string destPath)
        {
            // A null or empty destination falls back to the current directory; GetFullPath
            // resolves relative segments, so two absolute paths are compared.
            string basePath = Path.GetFullPath(String.IsNullOrEmpty(destFolderPath) ? "." : destFolderPath);

            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator keeps C:\out2\x from passing as inside C:\out, because
                // "C:\out\" is not a prefix of it.
                basePath += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(destPath);

            // Fails when the resolved path leaves the base: with base C:\out, an entry name "..\x"
            // resolves to C:\x and throws. The comparison ignores case.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(destPath);
            }
        }

        /// <summary>
        /// Creates the target file's parent folder, along with any missing intermediate folders,
        /// when it does not yet exist.
        /// </summary>
        private void CreateDestDirectory(string filePath)
        {
            FileInfo info = new FileInfo(filePath);

            if (!Directory.Exists(info.DirectoryName))
            {
                Directory.CreateDirectory(info.DirectoryName);
            }
        }
        #endregion
    }
}
