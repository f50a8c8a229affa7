/*
 * Builds a DAF either from a packed project or from a single video file. For a project, the
 * archive is extracted into the work folder and material.xml is updated with option flags and a
 * material type. Media projects also get a delivered MP4 rendered from their media lists. The
 * folder is then packed and the extracted copy deleted. For a video, a temporary folder holds the
 * rendered MP4 plus the material and meta XML and is packed the same way. Abort sets a flag that
 * is checked between steps and also forwards the abort to the archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using TalviTec.MediaDEPO.Author.ProjectConvert;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.DafConvert
{
    /// <summary>
    /// 呼び出し元のプロセス内でDAFを作成します。XMLファイルはDBエントリに、
    /// メディア、スライド、ドキュメントのファイルはファイルエントリに格納します。
    /// 配信する動画の作成はメディアの変換処理(MediaConvertWrapper)に任せます。
    /// </summary>
    public class RealConvert : MarshalByRefObject, IDafConvert
    {
        private const string VIDEO_FILE_NAME = "video.mp4";
        private const string SOUND_FILE_NAME = "sound.mp4";

        /// <summary>
        /// The abort flag is 0 or 1, kept as an int so Interlocked.Exchange can set it from another
        /// thread. Nothing resets it, so after Abort every later conversion on this instance throws
        /// AbortException at its first check.
        /// </summary>
        private int _aborting;
        /// <summary>
        /// Kept in a field so that Abort, called from another thread, can reach the archive that
        /// CreateDafFromProject is working with.
        /// </summary>
        private IProjectArchive _archive;

        public event EventHandler<EventArgs> ProgressEvent;

        public void CreateDafFromProject(string dafFilePath, string workFolder, ConvertParameter convertParameter, string projectFilePath)
        {
            _archive = new ProjectArchive(workFolder);
            CheckAbort();
            string projectPath = _archive.Extract(projectFilePath);
            try
            {
                ProjectSettings settings = new ProjectSettings();
                // project.xml must exist in the extracted folder; otherwise the read throws, and
                // the finally block still removes the extracted copy.
                settings.Parse(File.ReadAllText(Path.Combine(projectPath, AuthorMiddleRsc.PROJECT_XML_LOWER_PATH)));

                string materialPath = Path.Combine(projectPath, AuthorMiddleRsc.MATERIAL_XML_LOWER_PATH);
                MdMaterial material = new MdMaterial();
                if (File.Exists(materialPath))
                {
                    material.Parse(File.ReadAllText(materialPath));
                }
                // The flags are ORed in, so flags already in material.xml are kept, and a sync.xml
                // or timeindex.xml in the project adds its matching flag.
                if (File.Exists(Path.Combine(projectPath, AuthorMiddleRsc.SYNC_XML_LOWER_PATH)))
                {
                    material.OptionFlag |= (int)OptionFlag.SyncSlide;
                }
                if (File.Exists(Path.Combine(projectPath, AuthorMiddleRsc.TIMEINDEX_XML_LOWER_PATH)))
                {
                    material.OptionFlag |= (int)OptionFlag.TimeIndex;
                }
                if (settings.Type == (int)ProjectType.DocumentProject)
                {
                    material.MaterialType = 2;
                }
                else
                {
                    material.MaterialType = (int)FolderType.WebMedia;
                    string delivered = RenderProjectMedia(projectPath, workFolder, convertParameter, settings.SourceVideo);
                    if (delivered != null)
                    {
                        SetDeliveredMedia(material, delivered);
                    }
                }
                material.ModifiedDateTime = DateTime.Now;
                // material.xml is written back into the extracted folder before packing, so the
                // DAF carries the updated copy.
                WriteXml(materialPath, material.ToXml());
                OnProgress();
                WriteDaf(dafFilePath, projectPath);
            }
            finally
            {
                Directory.Delete(projectPath, true);
            }
        }

        public void CreateDafFromVideo(string dafFilePath, string workFolder, ConvertParameter convertParameter, string videoFilePath, MetaDataItem metaData)
        {
            CheckAbort();
            // A fresh random folder under the work folder holds the files to pack. The finally
            // block deletes it, and the existence check covers a failure that happens before it is
            // created.
            string folder = Path.Combine(workFolder, Path.GetRandomFileName());
            try
            {
                string delivered = Path.Combine(folder, AuthorMiddleRsc.WMV_FOLDER_LOWER_PATH, VIDEO_FILE_NAME);
                Directory.CreateDirectory(Path.GetDirectoryName(delivered));
                // The file is one segment, starting at 0 and covering its whole length. With
                // profile 0 and an .mp4 source, Render copies it unchanged.
                Render(new[] { videoFilePath }, new long[] { 0 }, new long[] { GetDuration(videoFilePath) }, delivered, convertParameter);
                OnProgress();

                MdMaterial material = new MdMaterial();
                material.MaterialType = (int)FolderType.WebMedia;
                material.ModifiedDateTime = DateTime.Now;
                SetDeliveredMedia(material, delivered);
                WriteXml(Path.Combine(folder, AuthorMiddleRsc.MATERIAL_XML_LOWER_PATH), material.ToXml());
                WriteXml(Path.Combine(folder, AuthorMiddleRsc.META_XML_LOWER_PATH), metaData.ToXml());
                WriteDaf(dafFilePath, folder);
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        public void Abort()
        {
            Interlocked.Exchange(ref _aborting, 1);
            IProjectArchive archive = _archive;
            if (archive != null)
            {
                archive.Abort();
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// 映像(なければ音声)の再生リストから配信するメディアを作成し、そのパスを返します。リストが空なら
        /// ソースビデオ(ライブプロジェクト)から作成し、それもなければnullです。
        /// </summary>
        private string RenderProjectMedia(string projectPath, string workFolder, ConvertParameter convertParameter, VideoInfo sourceVideo)
        {
            // The three lists are parallel: index i holds one segment's file, its start within
            // that file and its duration.
            List<string> files = new List<string>();
            List<long> starts = new List<long>();
            List<long> durations = new List<long>();
            string wmvFolder = Path.Combine(projectPath, AuthorMiddleRsc.WMV_FOLDER_LOWER_PATH);
            // An entry with an empty path is a gap in the timeline; it stays in the list as an empty
            // file name, which is rendered as black and silence for its duration.
            foreach (VideoSrc src in MediaSrcSerializer.VideoSourceDeeserialize(Path.Combine(projectPath, "project", "videoSrc.xml")))
            {
                // Rooted paths are used as they stand; relative ones are resolved against the
                // project's wmv folder.
                files.Add(string.IsNullOrEmpty(src.FilePath) ? "" : Path.IsPathRooted(src.FilePath) ? src.FilePath : Path.Combine(wmvFolder, src.FilePath));
                starts.Add(src.SourceStartTime);
                durations.Add(src.Duration);
            }
            string name = VIDEO_FILE_NAME;
            // TrueForAll also returns true for an empty list, so a project with no video entries,
            // or only gap entries, falls back to the audio list and delivers sound.mp4.
            if (files.TrueForAll(string.IsNullOrEmpty))
            {
                files.Clear();
                starts.Clear();
                durations.Clear();
                name = SOUND_FILE_NAME;
                foreach (AudioSrc src in MediaSrcSerializer.AudioSourceDeeserialize(Path.Combine(projectPath, "project", "audioSrc.xml")))
                {
                    files.Add(string.IsNullOrEmpty(src.FilePath) ? "" : Path.IsPathRooted(src.FilePath) ? src.FilePath : Path.Combine(wmvFolder, src.FilePath));
                    starts.Add(src.SourceStartTime);
                    durations.Add(src.Duration);
                }
                // An audio list of only gaps is treated like no list at all, so the source video
                // check below can still apply.
                if (files.TrueForAll(string.IsNullOrEmpty))
                {
                    files.Clear();
                    starts.Clear();
                    durations.Clear();
                }
            }
            // Used only when both lists gave nothing: the source video becomes one segment
            // starting at 0 and lasting its full duration.
            if (files.Count == 0 && sourceVideo != null)
            {
                name = VIDEO_FILE_NAME;
                files.Add(sourceVideo.Path);
                starts.Add(0);
                durations.Add(sourceVideo.Duration);
            }
            if (files.Count == 0)
            {
                return null;
            }
            // Render writes to a temporary file under the work folder, which is then copied over
            // any earlier delivered file and deleted.
            string temp = Path.Combine(workFolder, Path.GetRandomFileName() + ".mp4");
            Render(files, starts, durations, temp, convertParameter);
            string delivered = Path.Combine(wmvFolder, name);
            Directory.CreateDirectory(wmvFolder);
            File.Copy(temp, delivered, true);
            File.Delete(temp);
            OnProgress();
            return delivered;
        }

        /// <summary>
        /// プロファイル0で一つのMP4だけのときはそのままコピーし、それ以外は区間をつないで作成します。
        /// </summary>
        private void Render(IList<string> files, IList<long> starts, IList<long> durations, string outputPath, ConvertParameter convertParameter)
        {
            CheckAbort();
            // The extension check ignores case, so .MP4 also qualifies. On this path the start and
            // duration are not applied and the whole file is copied.
            if (convertParameter.ProfileNo == 0 && files.Count == 1 && Path.GetExtension(files[0]).ToLower() == ".mp4")
            {
                File.Copy(files[0], outputPath, true);
            }
            else
            {
                MediaConvertWrapper.JoinSegments(files, starts, durations, outputPath);
            }
        }

        private static long GetDuration(string mediaPath)
        {
            // Integer division truncates: a reported duration of 50,009,999 gives 5000.
            return MediaConvertWrapper.GetMediaInfo(mediaPath).duration / 10000;
        }

        private static void SetDeliveredMedia(MdMaterial material, string deliveredPath)
        {
            string name = Path.GetFileName(deliveredPath);
            MdSource source = new MdSource();
            // The material ends up with exactly one source, id 1, whose URL is the bare file name,
            // and DataSize is set from GetDuration.
            source.SourceId = 1;
            source.Title = name;
            source.URL = name;
            source.MimeType = "video/mp4";
            source.TypeId = (int)FolderType.WmvFile;
            material.Sources = new MdSource[] { source };
            material.DataSize = GetDuration(deliveredPath);
        }

        private static void WriteXml(string path, string xml)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Encoding.Unicode writes UTF-16 with a byte order mark. WriteDaf reads the text back
            // with File.ReadAllText, which detects that mark, and DafStream stores it as UTF-8.
            File.WriteAllText(path, xml, Encoding.Unicode);
        }

        /// <summary>
        /// フォルダの内容をDAFに書き込みます。小文字だけのXMLファイルはDBエントリ、それ以外はファイルエントリです。
        /// </summary>
        private void WriteDaf(string dafFilePath, string folder)
        {
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            try
            {
                using (DafStream daf = new DafStream(dafFilePath, false))
                {
                    foreach (string file in Directory.GetFiles(basePath, "*", SearchOption.AllDirectories))
                    {
                        CheckAbort();
                        // Example: sync/sync.xml becomes a DB entry of type sync named sync.xml,
                        // and wmv/video.mp4 becomes a file entry of type wmv with no subtype.
                        // thumb/a/b.jpg gets type thumb, subtype a and name b.jpg. A top-level
                        // file gets an empty type, and an XML path with any upper-case letter is
                        // packed as a file entry.
                        string relative = file.Substring(basePath.Length).Replace(Path.DirectorySeparatorChar, '/');
                        string[] parts = relative.Split('/');
                        string type = parts.Length > 1 ? parts[0] : "";
                        if (Path.GetExtension(relative) == ".xml" && relative == relative.ToLower())
                        {
                            DafEntry entry = new DafEntry();
                            entry.EntryType = type;
                            entry.EntryName = parts.Length > 1 ? relative.Substring(type.Length + 1) : relative;
                            daf.WriteEntry(entry, File.ReadAllText(file));
                        }
                        else
                        {
                            DafFileEntry entry = new DafFileEntry();
                            entry.EntryType = type;
                            entry.SubType = parts.Length > 2 ? string.Join("/", parts, 1, parts.Length - 2) : null;
                            entry.EntryName = parts[parts.Length - 1];
                            daf.WriteEntry(entry, file);
                        }
                        OnProgress();
                    }
                    daf.Close();
                }
            }
            catch
            {
                // A failed or aborted DAF leaves no file behind.
                if (File.Exists(dafFilePath))
                {
                    // The using block has already disposed the DafStream, closing the partial
                    // file, before this catch runs, so the file can be deleted.
                    File.Delete(dafFilePath);
                }
                throw;
            }
        }

        private void CheckAbort()
        {
            // Called before each render and before each packed file, so an abort takes effect at
            // the next such point.
            if (_aborting == 1)
            {
                throw new AbortException("CreateDaf Aborted.");
            }
        }

        private void OnProgress()
        {
            if (ProgressEvent != null)
            {
                // Handlers run synchronously on the thread doing the conversion.
                ProgressEvent(this, EventArgs.Empty);
            }
        }
    }
}
