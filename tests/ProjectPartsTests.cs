using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TalviTec.MediaDEPO.Author.ProjectConvert;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Author.Ui.Logics;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;
using Xunit;

namespace TalviTec.MediaDEPO.Author.Tests
{
    public class ProjectPartsTests
    {
        private static CaptionData Caption(CaptionDataTable table, long start, long end)
        {
            CaptionData data = table.GetNewCaptionData();
            data.Caption = "字幕" + start;
            data.StartTime = start;
            data.EndTime = end;
            return data;
        }

        [Fact]
        public void CaptionsAreLimitedAndAllDeletedStayDeleted()
        {
            string folder = TestUtil.NewProjectFolderWithVideo();
            VideoProject project = TestUtil.LoadVideoProject(folder);
            CaptionDataTable table = project.CaptionDataTable;
            table.AddCaptionData(Caption(table, 30000, 31000));
            table.AddCaptionData(Caption(table, 12000, 13000));
            table.AddCaptionData(Caption(table, 8000, 9000));
            Assert.Equal(8000, table.GetAddCaptionEndTime(5000));
            CaptionData first = table.GetCaptionDataList().First();
            first.Caption = "変更";
            table.UpdateCaptionData(false, first);
            table.RemoveCaptionData(false, table.GetCaptionDataList().Last().CaptionId);
            for (int i = table.Count; i < 100; i++) table.AddCaptionData(Caption(table, 40000 + i * 2000, 41000 + i * 2000));
            Assert.Throws<MdOperationForbiddenException>(() => table.AddCaptionData(Caption(table, 1000, 2000)));
            project.Save();

            VideoProject reopened = TestUtil.LoadVideoProject(folder);
            Assert.Equal(100, reopened.CaptionDataTable.Count);
            Assert.Equal("変更", reopened.CaptionDataTable.GetCaptionData(first.CaptionId).Caption);
            reopened.CaptionDataTable.ClearCaptionData();
            reopened.Save();
            Assert.Equal(0, TestUtil.LoadVideoProject(folder).CaptionDataTable.Count);
        }

        [Fact]
        public void InsertedTimeMovesLaterDataAndCuttingItBringsThemBack()
        {
            VideoProject project = TestUtil.LoadVideoProject(TestUtil.NewProjectFolderWithVideo());
            TestUtil.ImportSlides(project.SyncData, new SyncSlide(SlidePageType.IMG, "頁", TestUtil.Jpeg(TestUtil.NewFolder(), "p.jpg", 640, 480)));
            int page = project.SyncData.GetPagesSortedByOrder()[0].PageId;
            foreach (long position in new long[] { 1000, 20000, 30000, 30500 })
            {
                project.TimeIndexTable.AddTimeIndex(new TimeIndexItem { Title = "i" + position, Description = "", Position = position });
            }
            CaptionDataTable captions = project.CaptionDataTable;
            captions.AddCaptionData(Caption(captions, 4000, 6000));
            captions.AddCaptionData(Caption(captions, 20000, 21000));
            captions.AddCaptionData(Caption(captions, 30000, 31000));
            project.SyncData.AddSyncCommand(new PageCommand(0, page, 0));
            project.SyncData.AddSyncCommand(new PageCommand(0, page, 20000));
            int layer = project.SourceLayers.AddSourceLayer(false);
            project.SourceLayers.SetSource(layer, 25000, new SourceData { Path = "/clip.mp4", Duration = 3000, HasVideo = true, HasAudio = true });
            Func<long[]> indexes = () => project.TimeIndexTable.GetTimeIndexes().Select(i => i.Position).OrderBy(p => p).ToArray();
            Func<long[]> spans = () => captions.GetCaptionDataList().OrderBy(c => c.StartTime).SelectMany(c => new[] { c.StartTime, c.EndTime }).ToArray();
            Func<long[]> commands = () => project.SyncData.Commands.Select(c => c.Position).ToArray();

            // 5 s inserted at 5 s
            project.TimeIndexTable.AddSpacePadding(5000, 5000);
            captions.AddSpacePadding(5000, 5000, 600000);
            project.SyncData.OffsetSyncCommand(5000, 5000);
            Assert.Equal(new long[] { 1000, 25000, 35000, 35500 }, indexes());
            Assert.Equal(new long[] { 4000, 11000, 25000, 26000, 35000, 36000 }, spans());
            Assert.Equal(new long[] { 0, 25000 }, commands());

            // and cut again
            project.TimeIndexTable.CutSpacePadding(5000, 10000);
            captions.CutSpacePadding(5000, 10000);
            project.SyncData.CutCommandPositionAdjust(5000, 10000);
            project.SourceLayers.CutSpacePadding(project, 5000, 10000);
            Assert.Equal(new long[] { 1000, 20000, 30000, 30500 }, indexes());
            Assert.Equal(new long[] { 4000, 6000, 20000, 21000, 30000, 31000 }, spans());
            Assert.Equal(new long[] { 0, 20000 }, commands());
            Assert.Equal(20000, project.SourceLayers.GetSourceLayer(layer).SourceInfo.ValidateTimeInfoList.Single().StartTime);

            // what lies inside a cut range is dropped; of the indexes there only the latest stays, at its start
            project.TimeIndexTable.CutSpacePadding(29000, 32000);
            captions.CutSpacePadding(29000, 32000);
            Assert.Equal(new long[] { 1000, 20000, 29000 }, indexes());
            Assert.Equal("i30500", project.TimeIndexTable.GetTimeIndexes().Single(i => i.Position == 29000).Title);
            Assert.Equal(new long[] { 4000, 6000, 20000, 21000 }, spans());
            project.TimeIndexTable.AddTimeIndex(new TimeIndexItem { Title = "i0", Description = "", Position = 0 });
            project.TimeIndexTable.CutSpacePadding(0, 500);
            Assert.Equal(new long[] { 0, 500, 19500, 28500 }, indexes());
        }

        [Fact]
        public void NarrationsSurviveReopenAndAllDeletedStayDeleted()
        {
            string folder = TestUtil.NewProjectFolderWithVideo();
            VideoProject project = TestUtil.LoadVideoProject(folder);
            int[] ids = { project.SourceLayers.AddSourceLayer(false), project.SourceLayers.AddSourceLayer(false) };
            foreach (int id in ids)
            {
                NarrationData n = new NarrationData(id);
                n.NarrationText = "テキスト" + id;
                n.TalkerName = "akari_16";
                n.StartTime = id * 10000;
                n.Duration = 3000;
                n.Volume = 1.5f;
                project.NarrationDatas.AddNarrationData(n);
            }
            project.NarrationDatas.RemoveNarrationData(ids[0]);
            TestUtil.InCommaCulture(project.Save);

            VideoProject reopened = TestUtil.LoadVideoProject(folder);
            NarrationData kept = reopened.NarrationDatas.GetNarrationDataList().Single();
            Assert.Equal("テキスト" + ids[1], kept.NarrationText);
            Assert.Equal(1.5f, kept.Volume);
            string file = Path.Combine(folder, AuthorMiddleRsc.NARRATION_XML_LOWER_PATH);
            string xml = File.ReadAllText(file);
            reopened.NarrationDatas.RemoveNarrationData(ids[1]);
            reopened.Save();
            Assert.Empty(TestUtil.LoadVideoProject(folder).NarrationDatas.GetNarrationDataList());

            // a narration file that cannot be read is reported, not loaded as empty
            File.WriteAllText(file, xml.Replace("<volume>1.5</volume>", "<volume>x</volume>"), Encoding.Unicode);
            Assert.Throws<MdApplicationException>(() => TestUtil.LoadVideoProject(folder));
        }

        [Fact]
        public void SourceLayerTakesItsDurationFromTheMediaAndSavesSourceLists()
        {
            string folder = TestUtil.NewProjectFolder((int)ProjectType.VideoProject, VideoProjectMode.VideoOnly);
            Directory.CreateDirectory(Path.Combine(folder, AuthorMiddleRsc.WMV_FOLDER_LOWER_PATH));
            TestUtil.Video(Path.Combine(folder, AuthorMiddleRsc.WMV_FOLDER_LOWER_PATH), "video.mp4", 4);
            MdMaterial material = new MdMaterial();
            material.MaterialType = 1;
            material.Sources = new[] { new MdSource { SourceId = 1, Title = "sound.mp4", URL = "sound.mp4", TypeId = (int)FolderType.WmvFile },
                new MdSource { SourceId = 2, Title = "video.mp4", URL = "video.mp4", TypeId = (int)FolderType.WmvFile } };
            string materialPath = Path.Combine(folder, AuthorMiddleRsc.MATERIAL_XML_LOWER_PATH);
            Directory.CreateDirectory(Path.GetDirectoryName(materialPath));
            File.WriteAllText(materialPath, material.ToXml(), Encoding.Unicode);

            VideoProject project = new VideoProject();
            project.Load(folder);
            SourceLayers layers = project.SourceLayers;
            Assert.InRange(layers.GetAllDuration(), 3900, 4200);
            layers.DivideValidateTimeInfo(1000);
            SourceLayerData layer = layers.GetSourceLayer(1);
            Assert.True(layer.HasVideo);
            Assert.Equal(2, layer.SourceInfo.ValidateTimeInfoList.Count);
            layers.RemoveValidateTimeInfo(1, layer.SourceInfo.ValidateTimeInfoList[1].InfoId);
            Assert.Equal(1000, layers.GetAllDuration());
            project.Save();

            VideoSrc video = MediaSrcSerializer.VideoSourceDeeserialize(Path.Combine(folder, "project", "videoSrc.xml")).Single();
            Assert.Equal(1000, video.Duration);
            Assert.Single(MediaSrcSerializer.AudioSourceDeeserialize(Path.Combine(folder, "project", "audioSrc.xml")));

            // a layer file that cannot be read is reported, not loaded as one empty layer
            string file = Path.Combine(folder, AuthorMiddleRsc.SOURCELAYERS_XML_LOWER_PATH);
            Assert.Equal(1000, TestUtil.LoadVideoProject(folder).SourceLayers.GetAllDuration());
            File.WriteAllText(file, File.ReadAllText(file).Replace("<layerId>1</layerId>", "<layerId>x</layerId>"), Encoding.Unicode);
            Assert.Throws<MdApplicationException>(() => TestUtil.LoadVideoProject(folder));
        }

        /// <summary>An easy-capture project as the recorder leaves it: its sound and a playlist of one capture with pointer samples.</summary>
        private static string EasyCaptureFolder()
        {
            string folder = TestUtil.NewProjectFolder((int)ProjectType.VideoProject, VideoProjectMode.EasyCapture);
            string wmv = Path.Combine(folder, AuthorMiddleRsc.WMV_FOLDER_LOWER_PATH);
            Directory.CreateDirectory(wmv);
            TestUtil.Ffmpeg("-f lavfi -i sine=frequency=300 -t 6 -c:a aac \"" + Path.Combine(wmv, "sound.mp4") + "\"");
            string doc = Path.Combine(folder, AuthorMiddleRsc.DOC_FOLDER_LOWER_PATH);
            Directory.CreateDirectory(doc);
            TestUtil.Jpeg(doc, "f_cap1.jpg", 800, 600);
            string xml = "<content><filespec><voice mimetype=\"audio/mp4\" prefix=\"\" suffix=\".mp4\" bitrate=\"128\" channels=\"1\" codec=\"aac\" fileID=\"sound\" />"
                + "<image><fullsize mimetype=\"image/jpeg\" prefix=\"f_\" suffix=\".jpg\" /><mediumsize mimetype=\"image/jpeg\" prefix=\"m_\" suffix=\".jpg\" />"
                + "<smallsize mimetype=\"image/jpeg\" prefix=\"s_\" suffix=\".jpg\" /></image></filespec>"
                + "<playlist duration=\"6000\"><item order=\"1\" duration=\"6000\" title=\"最初\" fileID=\"cap1\">"
                + "<image><fullsize width=\"800\" height=\"600\" /><mediumsize width=\"640\" height=\"480\" /><smallsize width=\"160\" height=\"120\" /></image>"
                + "<pointer visible=\"True\" color=\"#FF0000\"><position time=\"1000\" x=\"10\" y=\"20\" status=\"True\" /><position time=\"4000\" x=\"30\" y=\"40\" status=\"True\" /></pointer>"
                + "<tag /></item></playlist></content>";
            File.WriteAllText(Path.Combine(folder, AuthorMiddleRsc.EASY_CAPTURE_XML_LOWER_PATH), xml, Encoding.Unicode);
            return folder;
        }

        private static void ImportCaptures(VoiceImageData data, string title, params CaptureInfo[] infos)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            int imported = 0;
            System.ComponentModel.AsyncCompletedEventHandler onImported = (s, e) => { imported++; done.Set(); };
            data.CaptureImageImported += onImported;
            data.CaptureImageImportAsync(infos, title);
            Assert.True(done.WaitOne(60000));
            data.CaptureImageImported -= onImported;
            Assert.Equal(1, imported);
        }

        [Fact]
        public void EasyCaptureKeepsPointersImportsTitledCapturesAndNeverReusesIds()
        {
            string folder = EasyCaptureFolder();
            VideoProject project = TestUtil.LoadVideoProject(folder, false);
            VoiceImageData data = project.VoiceImageData;
            Assert.Equal(2, data.GetVoiceImagePointerList().Count);
            project.Save();
            Assert.Equal(2, TestUtil.LoadVideoProject(folder, false).VoiceImageData.GetVoiceImagePointerList().Count);

            string src = TestUtil.NewFolder();
            ImportCaptures(data, "取り込み",
                new CaptureInfo { Title = "a", Url = TestUtil.Jpeg(src, "a.jpg", 1280, 960) },
                new CaptureInfo { Title = "b", Url = TestUtil.Jpeg(src, "b.jpg", 400, 300) });
            List<CaptureInfo> imported = data.GetCaptureInfoList().Where(c => c.Title == "取り込み").ToList();
            Assert.Equal(2, imported.Count);
            Assert.Equal(new[] { 800, 640, 160 }, new[] { imported[0].FullsizeWidth, imported[0].MediumsizeWidth, imported[0].SmallsizeWidth });
            project.Save();

            VideoProject reopened = TestUtil.LoadVideoProject(folder, false);
            reopened.VoiceImageData.RemoveCaptureImage(imported[0].CaptureId);
            reopened.Save();
            reopened = TestUtil.LoadVideoProject(folder, false);
            ImportCaptures(reopened.VoiceImageData, "次", new CaptureInfo { Title = "c", Url = TestUtil.Jpeg(src, "c.jpg", 640, 480) });
            Assert.Equal(3, reopened.VoiceImageData.GetCaptureInfoList().Count);
            Assert.Contains(reopened.VoiceImageData.GetCaptureInfoList(), c => c.Title == "次");

            // captures stay when every page switch is removed, over two saves
            reopened.VoiceImageData.ClearCaptureCommand();
            reopened.Save();
            TestUtil.LoadVideoProject(folder, false).Save();
            Assert.Equal(3, TestUtil.LoadVideoProject(folder, false).VoiceImageData.GetCaptureInfoList().Count);
        }

        [Fact]
        public void UndoRestoresNarrationsCaptionsAndCaptureCommands()
        {
            VideoProject project = TestUtil.LoadVideoProject(TestUtil.NewProjectFolderWithVideo());
            NarrationDatas narrations = project.NarrationDatas;
            foreach (int id in new[] { project.SourceLayers.AddSourceLayer(false), project.SourceLayers.AddSourceLayer(false) })
            {
                narrations.AddNarrationData(new NarrationData(id) { NarrationText = "n" + id, TalkerName = "akari_16", StartTime = id * 10000, Duration = 3000 });
            }
            CaptionDataTable captions = project.CaptionDataTable;
            captions.AddCaptionData(Caption(captions, 1000, 2000));
            captions.AddCaptionData(Caption(captions, 5000, 6000));
            List<NarrationData> savedNarrations = narrations.GetNarrationDataList();
            SourceLayerData[] savedLayers = project.SourceLayers.GetSourceLayers();
            List<CaptionData> savedCaptions = captions.GetCaptionDataList();
            Func<string> state = () => string.Join(";", narrations.GetNarrationDataList().Select(n => n.NarrationId + "@" + n.StartTime))
                + "|" + string.Join(";", project.SourceLayers.GetSourceLayers().SelectMany(l => l.SourceInfo.ValidateTimeInfoList.Select(v => l.LayerId + "@" + v.StartTime + "-" + v.EndTime)))
                + "|" + string.Join(";", captions.GetCaptionDataList().Select(c => c.Caption + "@" + c.StartTime + "-" + c.EndTime));
            string before = state();

            NarrationData moved = savedNarrations[0];
            narrations.UpdateNarrationData(new NarrationData(moved.NarrationId) { NarrationText = moved.NarrationText, TalkerName = moved.TalkerName, StartTime = 50000, Duration = 3000 });
            narrations.RemoveNarrationData(savedNarrations[1].NarrationId);
            CaptionData caption = savedCaptions[0];
            captions.UpdateCaptionData(false, new CaptionData(caption.CaptionId) { Caption = "変更", StartTime = 1500, EndTime = 2500 });
            captions.RemoveCaptionData(false, savedCaptions[1].CaptionId);
            Assert.NotEqual(before, state());
            narrations.UndoNarrationDataList(savedNarrations);
            project.SourceLayers.UpdateSourceLayers(savedLayers);
            captions.UndoCaptionDataList(savedCaptions);
            Assert.Equal(before, state());

            VoiceImageData capture = TestUtil.LoadVideoProject(EasyCaptureFolder(), false).VoiceImageData;
            List<ICaptureCommand> commands = capture.GetCaptureCommandList();
            List<VoiceImageItem> items = capture.GetVoiceImageItemList();
            capture.RemoveCaptureCommand(commands.Single().CommandId, true);
            Assert.Empty(capture.GetCaptureCommandList());
            Assert.Empty(capture.GetVoiceImagePointerList());
            capture.UndoCaptureCommand(commands, items, capture.NextCommandId);
            Assert.Equal(commands.Single().CommandId, capture.GetCaptureCommandList().Single().CommandId);
            Assert.Equal(2, capture.GetVoiceImagePointerList().Count);
        }

        [Fact]
        public void DocumentImportCopiesFilesAndRefusesBadFolderNames()
        {
            string folder = TestUtil.NewProjectFolder((int)ProjectType.DocumentProject, VideoProjectMode.VideoOnly);
            DocumentProject project = new DocumentProject();
            project.Load(folder);
            string src = TestUtil.NewFolder();
            string file = Path.Combine(src, "report.pdf");
            File.WriteAllText(file, "%PDF-1.4");
            Exception error = Import(project.DocumentData, new SourceFile { Title = "報告", Description = "", Url = file }, false);
            Assert.Null(error);
            ISourceFile main = project.DocumentData.GetMainSourceFile();
            Assert.Equal(Path.Combine(folder, AuthorMiddleRsc.DOC_FOLDER_LOWER_PATH), Path.GetDirectoryName(main.Url));
            Assert.Equal(".pdf", Path.GetExtension(main.Url));
            Assert.True(File.Exists(main.Url));

            string site = Path.Combine(src, "site");
            Directory.CreateDirectory(Path.Combine(site, "img"));
            File.WriteAllText(Path.Combine(site, "index.html"), "<html/>");
            File.WriteAllText(Path.Combine(site, "img", "a.txt"), "a");
            Assert.Null(Import(project.DocumentData, new SourceFile { Title = "サイト", Description = "", Url = Path.Combine(site, "index.html") }, true));
            Assert.True(project.DocumentData.SourceFileCount >= 2);

            Directory.CreateDirectory(Path.Combine(site, "日本語"));
            Assert.IsType<MdOperationForbiddenException>(Import(project.DocumentData, new SourceFile { Title = "サイト", Description = "", Url = Path.Combine(site, "index.html") }, true));
        }

        private static Exception Import(IDocumentData data, ISourceFile file, bool recursive)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            Exception error = null;
            System.ComponentModel.AsyncCompletedEventHandler handler = (s, e) => { error = e.Error; done.Set(); };
            data.ImportSourceFileCompleted += handler;
            data.ImportSourceFileAsync(file, recursive);
            Assert.True(done.WaitOne(60000));
            data.ImportSourceFileCompleted -= handler;
            return error;
        }

        [Fact]
        public void MediaFileInfoGivesAWavesBitsPerSample()
        {
            string wav = Path.Combine(TestUtil.NewFolder(), "tone.wav");
            TestUtil.Ffmpeg("-f lavfi -i sine=frequency=440:sample_rate=22050 -t 1 -c:a pcm_s16le \"" + wav + "\"");
            MediaFileInfo info = new MediaFileInfo();
            info.GetMediaInfo(wav);
            Assert.Equal(16, info.BitsPerSample);
            Assert.Equal(22050, info.SamplesPerSec);
            Assert.False(info.HasVideo);
        }
    }
}
