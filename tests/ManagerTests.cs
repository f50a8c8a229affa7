using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using TalviTec.MediaDEPO.Author.Licence;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Author.ProjectManager;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;
using Xunit;

namespace TalviTec.MediaDEPO.Author.Tests
{
    public class ManagerTests
    {
        /// <summary>Subscribes to a completion event, runs the call and waits; returns the event's Error.</summary>
        internal static Exception Wait(Action<AsyncCompletedEventHandler> subscribe, Action start)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            Exception error = null;
            subscribe((s, e) => { error = e.Error; done.Set(); });
            start();
            Assert.True(done.WaitOne(180000), "no completion event");
            return error;
        }

        private static LiveMgr NewLiveProject(out string projectFile)
        {
            LiveMgr manager = Managers.Create<LiveMgr>();
            manager.CreateNewProject();
            projectFile = Path.Combine(TestUtil.NewFolder(), "live.prj");
            return manager;
        }

        [Fact]
        public void ManagersRefuseToStartWithoutAValidLicence()
        {
            string library = new Uri(typeof(DepoMgr).Assembly.CodeBase).LocalPath;
            string licence = Path.Combine(Path.GetDirectoryName(library), AuthorLicenceValidator.LICENCE_FILE_NAME);
            File.Delete(licence);
            Assert.Throws<LicenceNotFoundException>(() => new LiveMgr());
            File.WriteAllText(licence, "not a licence");
            try
            {
                Assert.Throws<LicenceInvalidException>(() => new DepoMgr());
            }
            finally
            {
                File.Delete(licence);
            }
        }

        [Fact]
        public void LiveProjectSavesAndOpensAsAPackedFile()
        {
            string file;
            LiveMgr manager = NewLiveProject(out file);
            string title = ((ILiveProject)manager.Project).MetaData.MetaDataItem.Title;
            Assert.StartsWith("Title_", title);
            ((VideoProject)manager.Project).LimitsImageDeliveryType = true;
            Assert.Null(Wait(h => manager.SaveProjectCompleted += h, () => manager.SaveProjectAsync(file)));
            Assert.True(File.Exists(file));
            Assert.False(manager.IsDirty);

            LiveMgr other = Managers.Create<LiveMgr>();
            ManualResetEvent done = new ManualResetEvent(false);
            Exception error = null;
            other.OpenProjectCompleted += (s, e) => { error = e.Error; done.Set(); };
            other.OpenProjectAsync(file);
            Assert.Throws<InvalidOperationException>(() => other.OpenProjectAsync(file));
            Assert.True(done.WaitOne(60000));
            Assert.Null(error);
            Assert.Equal(title, ((ILiveProject)other.Project).MetaData.MetaDataItem.Title);
            Assert.True(((VideoProject)other.Project).LimitsImageDeliveryType);
            Assert.Equal(file, other.CurrentProjectFile);
        }

        [Fact]
        public void SavedAndExportedLiveProjectsHoldTheSourceVideo()
        {
            string file;
            LiveMgr manager = NewLiveProject(out file);
            string video = TestUtil.Video(TestUtil.NewFolder(), "rec.mp4", 1);
            Assert.Null(Wait(h => manager.SaveLiveProjectCompleted += h, () => manager.SaveLiveProjectAsync(new VideoInfo(video, 1000), file)));
            string exported = Path.Combine(TestUtil.NewFolder(), "author.prj");
            Assert.Null(Wait(h => manager.ExportAuthorProjectCompleted += h, () => manager.ExportAuthorProjectAsync(new VideoInfo(video, 1000), exported)));
            foreach (string path in new[] { file, exported })
            {
                LiveMgr other = Managers.Create<LiveMgr>();
                Assert.Null(Wait(h => other.OpenProjectCompleted += h, () => other.OpenProjectAsync(path)));
                Assert.Equal(video, ((ILiveProject)other.Project).SourceVideo.Path);
            }
        }

        /// <summary>A live project with a source video and one JPEG slide, saved to its packed file.</summary>
        private static LiveMgr ProjectWithSlide(out string file)
        {
            LiveMgr manager = NewLiveProject(out file);
            VideoProject project = (VideoProject)manager.Project;
            MetaDataItem meta = project.MetaData.MetaDataItem;
            meta.Title = "DAFのタイトル";
            project.MetaData.UpdateMetaDataItem(meta);
            string src = TestUtil.NewFolder();
            TestUtil.ImportSlides(project.SyncData, new SyncSlide(SlidePageType.IMG, "スライド", TestUtil.Jpeg(src, "s.jpg", 640, 480)));
            string video = TestUtil.Video(src, "rec.mp4", 2);
            string path = file;
            Assert.Null(Wait(h => manager.SaveLiveProjectCompleted += h, () => manager.SaveLiveProjectAsync(new VideoInfo(video, 2000), path)));
            return manager;
        }

        [Fact]
        public void CreateDafWritesADafThatExtractsToTheSameProject()
        {
            string file;
            LiveMgr manager = ProjectWithSlide(out file);
            // a.mp4 (3 s) at 0 and b.mp4 (2 s) at 4 s: the second between them is black and silent
            SourceLayers layers = ((VideoProject)manager.Project).SourceLayers;
            string clips = TestUtil.NewFolder();
            foreach (string name in new[] { "a.mp4", "b.mp4" })
            {
                int layer = layers.AddSourceLayer(false);
                long seconds = name == "a.mp4" ? 3 : 2;
                SourceData clip = new SourceData { Path = TestUtil.Video(clips, name, seconds), Duration = seconds * 1000, HasVideo = true, HasAudio = true };
                layers.SetSource(layer, name == "a.mp4" ? 0 : 4000, clip);
            }
            string daf = Path.Combine(TestUtil.NewFolder(), "out.daf");
            File.WriteAllText(daf, "an earlier file");
            Assert.Null(Wait(h => manager.CreateDafCompleted += h, () => manager.CreateDafAsync(daf, 0)));

            string folder = Path.Combine(TestUtil.NewFolder(), "x");
            new DafExtractor().Extract(daf, folder);
            VideoProject project = new VideoProject();
            project.Load(folder);
            Assert.Equal("DAFのタイトル", project.MetaData.MetaDataItem.Title);
            Assert.Equal("スライド", project.SyncData.Slides.Single().Title);
            Ui.Logics.MediaFileInfo rendered = new Ui.Logics.MediaFileInfo();
            rendered.GetMediaInfo(Path.Combine(folder, AuthorMiddleRsc.WMV_FOLDER_LOWER_PATH, "video.mp4"));
            Assert.InRange(rendered.Duration, 5800, 6300);

            ManualResetEvent done = new ManualResetEvent(false);
            Exception error = null;
            manager.CreateDafCompleted += (s, e) => { error = e.Error; done.Set(); };
            manager.CreateDafAsync(Path.Combine(TestUtil.NewFolder(), "aborted.daf"), 0);
            while (!done.WaitOne(5)) manager.CreateDafAbort();
            Assert.IsType<AbortException>(error);
        }

        [Fact]
        public void DepoMgrWritesDafsFromAVideoAndFromAProject()
        {
            DepoMgr depo = Managers.Create<DepoMgr>();
            string work = TestUtil.NewFolder();
            string video = TestUtil.Video(work, "v.mp4", 1);
            MetaDataItem meta = new MetaDataItem { Title = "動画DAF" };
            string videoDaf = Path.Combine(work, "video.daf");
            int progress = 0;
            depo.CreateDafFromVideoProgress += (s, e) => progress++;
            Assert.Null(Wait(h => depo.CreateDafFromVideoCompleted += h, () => depo.CreateDafFromVideoAsync(videoDaf, work, new DafParameter { ProfileNo = 1 }, video, meta)));
            Assert.True(progress > 0);
            string folder = Path.Combine(work, "v");
            new DafExtractor().Extract(videoDaf, folder);
            MetaData metaData = new MetaData();
            metaData.Load(folder);
            Assert.Equal("動画DAF", metaData.MetaDataItem.Title);
            MdMaterial material = new MdMaterial();
            material.Parse(File.ReadAllText(Path.Combine(folder, AuthorMiddleRsc.MATERIAL_XML_LOWER_PATH)));
            Assert.Equal(1, material.MaterialType);
            Assert.Equal("video.mp4", material.Sources.Single().URL);

            // aborted at its first progress event, after the video is made: no DAF is left
            string aborted = Path.Combine(work, "aborted.daf");
            depo.CreateDafFromVideoProgress += (s, e) => depo.CreateDafFromFileAbort();
            Assert.IsType<AbortException>(Wait(h => depo.CreateDafFromVideoCompleted += h, () => depo.CreateDafFromVideoAsync(aborted, work, new DafParameter { ProfileNo = 1 }, video, meta)));
            Assert.False(File.Exists(aborted));

            string file;
            ProjectWithSlide(out file);
            string projectDaf = Path.Combine(work, "project.daf");
            Assert.Null(Wait(h => depo.CreateDafFromProjectCompleted += h, () => depo.CreateDafFromProjectAsync(projectDaf, work, new DafParameter(), file)));
            folder = Path.Combine(work, "p");
            new DafExtractor().Extract(projectDaf, folder);
            material.Parse(File.ReadAllText(Path.Combine(folder, AuthorMiddleRsc.MATERIAL_XML_LOWER_PATH)));
            Assert.Equal(0x10, material.OptionFlag & 0x10);
            metaData = new MetaData();
            metaData.Load(folder);
            Assert.Equal("DAFのタイトル", metaData.MetaDataItem.Title);
        }

        [Fact]
        public void OpenProjectRefusesAPackedFileWithAnEntryOutsideTheProject()
        {
            string file;
            LiveMgr manager = NewLiveProject(out file);
            Assert.Null(Wait(h => manager.SaveProjectCompleted += h, () => manager.SaveProjectAsync(file)));
            string work = new SettingsManager.DepoSettings().WorkFolder;
            foreach (string entry in new[] { "../", "doc/../../" })
            {
                string name = "escaped_" + Guid.NewGuid().ToString("N");
                string packed = Path.Combine(TestUtil.NewFolder(), "evil.prj");
                File.Copy(file, packed);
                using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.Open(packed, System.IO.Compression.ZipArchiveMode.Update))
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(entry + name).Open())) writer.Write("x");
                }
                Assert.IsType<MdApplicationException>(Wait(h => manager.OpenProjectCompleted += h, () => manager.OpenProjectAsync(packed)));
                Assert.Null(manager.Project);
                Assert.False(File.Exists(Path.Combine(work, name)));
            }
        }

        [Fact]
        public void DafExtractorRefusesAnEntryOutsideTheDestination()
        {
            string work = TestUtil.NewFolder();
            string daf = Path.Combine(work, "evil.daf");
            string source = Path.Combine(work, "payload.txt");
            File.WriteAllText(source, "x");
            using (DafStream stream = new DafStream(daf, false))
            {
                stream.WriteEntry(new DafFileEntry { EntryType = "..", EntryName = "escaped.txt" }, source);
            }
            string dest = Path.Combine(work, "dest");
            Assert.Throws<MdApplicationException>(() => new DafExtractor().Extract(daf, dest));
            Assert.False(Directory.Exists(dest));
            Assert.False(File.Exists(Path.Combine(work, "escaped.txt")));
        }
    }
}
