/*
 * Reads and writes DAF files as ZIP archives through ZipArchive, mapping each DafEntry to a ZIP
 * path. DB entries become db/type/name, and file entries become file/type/subtype/name, or
 * file/type/name when the subtype is empty. A stream opened for reading serves EnumerateEntry,
 * MoveEntry, Read and ReadByString; one opened for writing serves the WriteEntry overloads. Close
 * or Dispose releases the archive, and for a written file that is when the ZIP central directory
 * is written out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace TalviTec.MediaDEPO.Framework
{
    /// <summary>
    /// DAF(デジタルアーカイブファイル)を読み書きするストリームです。DAFはZIP形式で、
    /// DBエントリは "db/種別/名前" にUTF-8のテキストとして、ファイルエントリは
    /// "file/種別/副種別/名前" にバイナリとして格納されます。
    /// </summary>
    public class DafStream : IDisposable
    {
        private const string DB = "db";
        private const string FILE = "file";

        private ZipArchive _archive;
        private Stream _current;

        /// <summary>
        /// DAFファイルを開きます。
        /// </summary>
        /// <param name="dafFilePath">DAFファイルのパス</param>
        /// <param name="isRead">trueなら読み込み、falseなら新規作成(既存のファイルは置き換えます)</param>
        public DafStream(string dafFilePath, bool isRead)
        {
            try
            {
                // Writing uses File.Create, which truncates an existing file, and
                // ZipArchiveMode.Create, which only adds new entries, one open at a time.
                _archive = isRead
                    ? ZipFile.OpenRead(dafFilePath)
                    : new ZipArchive(File.Create(dafFilePath), ZipArchiveMode.Create);
            }
            catch (InvalidDataException ex)
            {
                // Only an invalid archive is wrapped as MdDafException; a missing file or other
                // I/O error propagates unchanged.
                throw new MdDafException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 格納されているエントリを列挙します。
        /// </summary>
        public IEnumerable<DafEntry> EnumerateEntry()
        {
            foreach (ZipArchiveEntry zipEntry in _archive.Entries)
            {
                string[] parts = zipEntry.FullName.Split('/');
                // Entries are checked lazily as the enumeration reaches them, so a bad entry
                // throws only after the earlier ones have been returned.
                if (parts.Length < 3 || (parts[0] != DB && parts[0] != FILE))
                {
                    throw new MdDafException(zipEntry.FullName);
                }
                if (parts[0] == DB)
                {
                    yield return new DafEntry { EntryType = parts[1], EntryName = string.Join("/", parts, 2, parts.Length - 2) };
                }
                else
                {
                    // Example: file/thumb/a/b.jpg gives type thumb, subtype a and name b.jpg,
                    // while file/wmv/video.mp4 gives a null subtype. GetName builds the same paths
                    // back.
                    string subType = parts.Length > 3 ? string.Join("/", parts, 2, parts.Length - 3) : null;
                    yield return new DafFileEntry { EntryType = parts[1], SubType = subType, EntryName = parts[parts.Length - 1] };
                }
            }
        }

        /// <summary>
        /// 読み込むエントリを移動します。
        /// </summary>
        public void MoveEntry(DafEntry entry)
        {
            // The previous entry's stream is closed first, so only one entry is open for reading
            // at a time.
            CloseCurrent();
            ZipArchiveEntry zipEntry = _archive.GetEntry(GetName(entry));
            if (zipEntry == null)
            {
                throw new MdDafException(GetName(entry));
            }
            _current = zipEntry.Open();
        }

        /// <summary>
        /// 現在のエントリを読み込みます。エントリの終わりでは0を返します。
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            return _current.Read(buffer, offset, count);
        }

        /// <summary>
        /// 現在のエントリを文字列として読み込みます。
        /// </summary>
        public string ReadByString()
        {
            // Disposing the reader closes the entry stream, so the field is cleared, and MoveEntry
            // must be called again before the next read.
            using (StreamReader reader = new StreamReader(_current, Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                _current = null;
                return text;
            }
        }

        /// <summary>
        /// DBエントリを書き込みます。
        /// </summary>
        public void WriteEntry(DafEntry entry, string text)
        {
            // UTF8Encoding(false) writes no byte order mark, and disposing the writer closes the
            // entry before the next one is created.
            using (StreamWriter writer = new StreamWriter(_archive.CreateEntry(GetName(entry)).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }

        /// <summary>
        /// ファイルエントリにファイルの内容を書き込みます。
        /// </summary>
        public void WriteEntry(DafFileEntry entry, string filePath)
        {
            using (Stream output = _archive.CreateEntry(GetName(entry)).Open())
            {
                using (FileStream input = File.OpenRead(filePath))
                {
                    input.CopyTo(output);
                }
            }
        }

        /// <summary>
        /// DAFファイルを閉じます。
        /// </summary>
        public void Close()
        {
            CloseCurrent();
            if (_archive != null)
            {
                _archive.Dispose();
                _archive = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        private void CloseCurrent()
        {
            if (_current != null)
            {
                _current.Dispose();
                _current = null;
            }
        }

        private static string GetName(DafEntry entry)
        {
            DafFileEntry fileEntry = entry as DafFileEntry;
            if (fileEntry == null)
            {
                return DB + "/" + entry.EntryType + "/" + entry.EntryName;
            }
            string subType = string.IsNullOrEmpty(fileEntry.SubType) ? "" : fileEntry.SubType + "/";
            return FILE + "/" + entry.EntryType + "/" + subType + entry.EntryName;
        }
    }
}
