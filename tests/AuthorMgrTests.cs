/*
 * Tests that drive AuthorMgr end to end: creating projects and tracking whether they are dirty,
 * writing a DAF and reopening it, making narration waves with the AITalk and system speech
 * engines, reading wave headers, and running the example program as a separate mono process. The
 * helpers build a manager with a fresh video project, a narration whose wave goes to a new folder,
 * and a media info read from a path. Each asynchronous call is checked through ManagerTests.Wait.
 * The tests expect its result to be null on success and an MdApplicationException when a file is
 * refused. The AITalk test sets the static AITalkUtil.LicenceAccepted and clears it in a finally
 * block, because that flag is shared by every test in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Author.ProjectManager;
using TalviTec.MediaDEPO.Author.TTSMiddle;
using TalviTec.MediaDEPO.Author.Ui.Logics;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;
using Xunit;

namespace TalviTec.MediaDEPO.Author.Tests
{
    public class AuthorMgrTests
    {
        /// <summary>
        /// Creates the manager and then a new video project, so Project is a VideoProject for the
        /// narration and DAF tests.
        /// </summary>
        private static AuthorMgr NewVideoProject()
        {
            AuthorMgr manager = Managers.Create<AuthorMgr>();
            manager.CreateNewVideoProject();
            return manager;
        }

        private static NarrationData Narration(AuthorMgr manager, string talker, string text)
        {
            NarrationData narration = new NarrationData(1);
            narration.TalkerName = talker;
            narration.NarrationText = text;
            // Each narration writes its wave into its own new folder, so no two tests write the
            // same output file.
            narration.Path = Path.Combine(TestUtil.NewFolder(), "n.wav");
            return narration;
        }

        private static MediaFileInfo Info(string path)
        {
            MediaFileInfo info = new MediaFileInfo();
            info.GetMediaInfo(path);
            return info;
        }

        [Fact]
        public void NewProjectsAreTitledAndClean()
        {
            AuthorMgr manager = NewVideoProject();
            Assert.IsType<VideoProject>(manager.Project);
            string title = ((IVideoProject)manager.Project).MetaData.MetaDataItem.Title;
            // The default title is expected to start with Title_ and the current date as yyyyMMdd,
            // which is read from the clock when the assertion runs.
            Assert.StartsWith("Title_" + DateTime.Now.ToString("yyyyMMdd"), title);
            Assert.False(manager.IsDirty);
            List<bool> dirty = new List<bool>();
            // Records every IsDirty change so that the next assertions can check the metadata edit
            // raised exactly one change, to true; the save happens after that check, so its change
            // is not part of it.
            manager.IsDirtyPropertyChanged += (s, e) => dirty.Add(e.IsDirty);
            MetaDataItem meta = ((IVideoProject)manager.Project).MetaData.MetaDataItem;
            meta.Title = "変更";
            ((IVideoProject)manager.Project).MetaData.UpdateMetaDataItem(meta);
            Assert.True(manager.IsDirty);
            Assert.Equal(new[] { true }, dirty);
            Assert.Null(ManagerTests.Wait(h => manager.SaveProjectCompleted += h, () => manager.SaveProjectAsync(Path.Combine(TestUtil.NewFolder(), "p.prj"))));
            Assert.False(manager.IsDirty);

            // Creating a document project on the same manager must give a clean project again.
            manager.CreateNewDocumentProject();
            Assert.IsType<DocumentProject>(manager.Project);
            Assert.StartsWith("Title_", ((IDocumentProject)manager.Project).MetaData.MetaDataItem.Title);
            Assert.False(manager.IsDirty);
        }

        [Fact]
        public void OpenDafOpensAVideoProjectWithItsSlidesAndRefusesADafWithoutMaterial()
        {
            AuthorMgr manager = NewVideoProject();
            VideoProject project = (VideoProject)manager.Project;
            MetaDataItem meta = project.MetaData.MetaDataItem;
            meta.Title = "教材";
            project.MetaData.UpdateMetaDataItem(meta);
            string src = TestUtil.NewFolder();
            // Builds the material: one image slide and a 2-second source video declared as 2000,
            // then writes the DAF.
            TestUtil.ImportSlides(project.SyncData, new SyncSlide(SlidePageType.IMG, "表紙", TestUtil.Jpeg(src, "p.jpg", 640, 480)));
            project.SetSourceVideo(new VideoInfo(TestUtil.Video(src, "lecture.mp4", 2), 2000));
            string daf = Path.Combine(src, "lecture.daf");
            Assert.Null(ManagerTests.Wait(h => manager.CreateDafCompleted += h, () => manager.CreateDafAsync(daf, 0)));

            // Opens the DAF with a second manager, so the title, the slide and the duration can
            // only come from the file; 1800 to 2300 leaves room around the 2000 ms video.
            AuthorMgr other = Managers.Create<AuthorMgr>();
            Assert.Null(ManagerTests.Wait(h => other.OpenDafCompleted += h, () => other.OpenDafAsync(daf)));
            VideoProject opened = (VideoProject)other.Project;
            Assert.Equal(VideoProjectMode.WithSlide, opened.Mode);
            Assert.Equal("教材", opened.MetaData.MetaDataItem.Title);
            Assert.Equal("表紙", opened.SyncData.Slides.Single().Title);
            Assert.InRange(opened.SourceLayers.GetAllDuration(), 1800, 2300);

            string empty = Path.Combine(src, "empty.daf");
            // Writes a DAF whose only entry is a project entry named other.xml with no material,
            // which opening must refuse with MdApplicationException.
            using (DafStream stream = new DafStream(empty, false))
            {
                stream.WriteEntry(new DafEntry { EntryType = "project", EntryName = "other.xml" }, "<x/>");
            }
            Assert.IsType<MdApplicationException>(ManagerTests.Wait(h => other.OpenDafCompleted += h, () => other.OpenDafAsync(empty)));
        }

        [Fact]
        public void AITalkNarrationsAreRefusedWithoutTheEngineLicenceAndMadeBehindIt()
        {
            AuthorMgr manager = NewVideoProject();
            // With the licence refused, AITalkInitialize must throw instead of returning a code.
            AITalkUtil.LicenceAccepted = false;
            Assert.Throws<MdApplicationException>(() => manager.AITalkInitialize("akari_16"));

            AITalkUtil.LicenceAccepted = true;
            try
            {
                manager.AITalkInitialize("akari_16");
                string kana = manager.GetKana("こんにちは", "akari_16");
                Assert.Equal("コンニチハ", kana);
                // Empty text must be refused as an exception rather than giving empty kana.
                Assert.Throws<MdApplicationException>(() => manager.GetKana("", "akari_16"));
                NarrationData narration = Narration(manager, "akari_16", "こんにちは");
                narration.Kana = kana;
                manager.CreateWave(narration);
                Assert.Equal(16000, Info(narration.Path).SamplesPerSec);
                Assert.True(manager.ReadWaveHeader(narration));
                // The sample count is the file length minus the 44-byte header, at 2 bytes a
                // sample. For example, a 32,044-byte file holds 16,000 samples, which is 1000 ms
                // at 16000 Hz, so Duration must land within 1 ms of that.
                long samples = (new FileInfo(narration.Path).Length - 44) / 2;
                Assert.InRange(narration.Duration, samples * 1000 / 16000 - 1, samples * 1000 / 16000 + 1);

                // The soundless wave is expected as soundless.wav in the narration temp folder and
                // lasts about one second, 990 to 1010 ms.
                manager.CreateSoundlessWave();
                string silent = Path.Combine(((IVideoProject)manager.Project).NarrationDatas.GetNarrationTempFolderPath(), "soundless.wav");
                NarrationData soundless = new NarrationData { Path = silent };
                Assert.True(manager.ReadWaveHeader(soundless));
                Assert.InRange(soundless.Duration, 990, 1010);

                List<string> texts = new List<string> { "おはよう", "さようなら" };
                // Two texts must give two entries in PPTNarrationDataList, each with a readable
                // header and a positive duration.
                Assert.Null(ManagerTests.Wait(h => manager.CreateWavesCompleted += h, () => manager.CreateWavesAsync(texts, "akari_16")));
                NarrationDatas narrations = ((IVideoProject)manager.Project).NarrationDatas;
                Assert.Equal(2, narrations.PPTNarrationDataList.Count);
                Assert.All(narrations.PPTNarrationDataList, n => Assert.True(manager.ReadWaveHeader(n) && n.Duration > 0));

                // Puts a narration on a new source layer, using the first PPT wave's path. The
                // kana is then lengthened before the narration is recreated.
                int layer = ((IVideoProject)manager.Project).SourceLayers.AddSourceLayer(false);
                NarrationData first = new NarrationData(layer) { TalkerName = "akari_16", NarrationText = "はい", Kana = "ハイ", Path = narrations.PPTNarrationDataList[0].Path };
                narrations.AddNarrationData(first);
                first.Kana = "ハイ、ソウデス";
                Assert.Null(ManagerTests.Wait(h => manager.ReCreateWavesCompleted += h, () => manager.ReCreateWavesAsync(new List<NarrationData> { first })));
                long recreated = narrations.GetNarrationData(layer).Duration;
                // The longer kana must give a longer wave, and the layer's first time info must
                // carry that same new duration, so recreating updates both the narration and the
                // layer.
                Assert.True(recreated > narrations.PPTNarrationDataList[0].Duration);
                Assert.Equal(recreated, ((IVideoProject)manager.Project).SourceLayers.GetSourceLayer(layer).SourceInfo.ValidateTimeInfoList[0].Duration);
            }
            finally
            {
                // Clears the licence even when an assertion fails, so later tests see it refused
                // again.
                AITalkUtil.LicenceAccepted = false;
            }
        }

        [Fact]
        public void SystemSpeechNarrationsAreWrittenAt48kHzAndBadBreaksAreRefused()
        {
            AuthorMgr manager = NewVideoProject();
            Assert.True(manager.UseSystemSpeechAPI("en_us_female"));
            // A 300 ms break tag inside the text is accepted, while the 0 ms break below must
            // throw.
            NarrationData narration = Narration(manager, "en_us_female", "Hello <break time=\"300ms\"/> world");
            manager.CreateWave(narration);
            MediaFileInfo info = Info(narration.Path);
            Assert.Equal(48000, info.SamplesPerSec);
            Assert.Equal(16, info.BitsPerSample);
            Assert.Equal(1, info.Channels);
            Assert.Throws<MdApplicationException>(() => manager.CreateWave(Narration(manager, "en_us_female", "Hello <break time=\"0ms\"/> world")));
        }

        [Fact]
        public void ReadWaveHeaderGivesAStereoWavesDurationAndRefusesOtherFiles()
        {
            AuthorMgr manager = Managers.Create<AuthorMgr>();
            string folder = TestUtil.NewFolder();
            string wav = Path.Combine(folder, "stereo.wav");
            // Writes 1.5 s of 44.1 kHz stereo 16-bit sine. That is 264,600 data bytes at 176,400
            // bytes a second, or 1500 ms. A reader that ignored the second channel would report
            // 3000 ms instead.
            TestUtil.Ffmpeg("-f lavfi -i sine=frequency=440:sample_rate=44100 -t 1.5 -ac 2 -c:a pcm_s16le \"" + wav + "\"");
            NarrationData narration = new NarrationData { Path = wav };
            Assert.True(manager.ReadWaveHeader(narration));
            Assert.InRange(narration.Duration, 1490, 1510);

            string text = Path.Combine(folder, "note.txt");
            // The text starts with the bytes RIFF but is no wave, so ReadWaveHeader must answer
            // false rather than throw.
            File.WriteAllText(text, "RIFF is not here", Encoding.ASCII);
            Assert.False(manager.ReadWaveHeader(new NarrationData { Path = text }));
        }

        [Fact]
        public void TheExampleImportsTwoJpegsBehindTheRefusedLicence()
        {
            string folder = TestUtil.NewFolder();
            string bin = Path.GetDirectoryName(new Uri(typeof(AuthorMgrTests).Assembly.CodeBase).LocalPath);
            // Example.exe is looked for four folders above the test assembly's folder, under
            // example/bin/Debug/net48.
            string exe = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", "example", "bin", "Debug", "net48", "Example.exe"));
            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("mono",
                "\"" + exe + "\" \"" + TestUtil.Jpeg(folder, "a.jpg", 640, 480) + "\" \"" + TestUtil.Jpeg(folder, "b.jpg", 800, 600) + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // MONO_IOMAP=all makes Mono tolerate paths that differ in case or use backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start))
            {
                // Standard output is read to its end before WaitForExit; waiting first could block
                // when the pipe buffer fills.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("licence: refused", output);
                Assert.Contains("2 slides, 2 pages, 2 commands", output);
            }
        }
    }
}
