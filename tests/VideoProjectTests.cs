/*
 * Checks the video project's persisted settings, slide import, page order, sync command rules,
 * command scripts, delivery flags and time indexes. Each test drives the project and often saves
 * it and loads the same folder again to see what survives. NewProject and ImportTwoJpegs prepare a
 * project with the shared source video and two image slides, whose pages then serve as targets for
 * page and pointer commands. Several checks run inside TestUtil.InCommaCulture, showing that float
 * coordinates come through a culture whose decimal mark is a comma.
 */
using System;
using System.IO;
using System.Linq;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Framework;
using Xunit;

namespace TalviTec.MediaDEPO.Author.Tests
{
    public class VideoProjectTests
    {
        /// <summary>
        /// Each call gives a fresh folder with the shared source video declared as 600000 ms,
        /// loaded as dapx.
        /// </summary>
        private static VideoProject NewProject(out string folder)
        {
            folder = TestUtil.NewProjectFolderWithVideo();
            return TestUtil.LoadVideoProject(folder);
        }

        /// <summary>Imports two JPEG slides; the project then has two pages.</summary>
        private static void ImportTwoJpegs(VideoProject project)
        {
            // The progress events are discarded, so a failed import here shows up only in later
            // assertions.
            string src = TestUtil.NewFolder();
            TestUtil.ImportSlides(project.SyncData,
                new SyncSlide(SlidePageType.IMG, "一枚目", TestUtil.Jpeg(src, "one.jpg", 1024, 768)),
                new SyncSlide(SlidePageType.IMG, "二枚目", TestUtil.Jpeg(src, "two.jpg", 640, 480)));
        }

        [Fact]
        public void ModeSourceVideoAndDeliveryLimitSurviveReopen()
        {
            // This project starts without a source video; SetSourceVideo adds one below.
            string folder = TestUtil.NewProjectFolder((int)ProjectType.VideoProject, VideoProjectMode.WithSlide);
            VideoProject project = TestUtil.LoadVideoProject(folder);
            int modeEvents = 0;
            project.ModePropertyChanged += (s, e) => modeEvents++;
            // Assigning the current mode raises no ModePropertyChanged; only a real change does.
            project.Mode = VideoProjectMode.WithSlide;
            Assert.Equal(0, modeEvents);
            project.Mode = VideoProjectMode.VideoOnly;
            Assert.Equal(1, modeEvents);
            string video = TestUtil.Video(TestUtil.NewFolder(), "source.mp4", 1);
            // The 1000 ms given here must come back from GetAllDuration after reopen, with the
            // path on source layer 1.
            project.SetSourceVideo(new VideoInfo(video, 1000));
            project.LimitsImageDeliveryType = true;
            project.Save();

            VideoProject reopened = TestUtil.LoadVideoProject(folder);
            Assert.Equal(VideoProjectMode.VideoOnly, reopened.Mode);
            Assert.True(reopened.LimitsImageDeliveryType);
            Assert.Equal(video, reopened.SourceLayers.GetSourceLayer(1).SourceInfo.SourceData.Path);
            Assert.Equal(1000, reopened.SourceLayers.GetAllDuration());

            // The last reload passes isDapx false, so the saved mode is also read back on that
            // load path.
            reopened.Mode = VideoProjectMode.EasyCapture;
            reopened.Save();
            Assert.Equal(VideoProjectMode.EasyCapture, TestUtil.LoadVideoProject(folder, false).Mode);
        }

        [Fact]
        public void ImportSlideAddsPagesAndReportsEachSlide()
        {
            string folder;
            VideoProject project = NewProject(out folder);
            string src = TestUtil.NewFolder();
            var events = TestUtil.ImportSlides(project.SyncData,
                new SyncSlide(SlidePageType.IMG, "一枚目", TestUtil.Jpeg(src, "one.jpg", 1024, 768)),
                new SyncSlide(SlidePageType.IMG, "二枚目", TestUtil.Jpeg(src, "two.jpg", 640, 480)),
                new SyncSlide(SlidePageType.URL, "リンク", "http://localhost/page.html"));
            // One progress event per slide: 1/3, 2/3 and 3/3 of the work, rounded to 33, 67 and
            // 100.
            Assert.Equal(new[] { 33, 67, 100 }, events.Select(e => e.ProgressPercentage));
            Assert.All(events, e => Assert.Null(e.Exception));
            Assert.Equal(3, project.SyncData.PageCount);
            ISyncPage first = project.SyncData.GetPagesSortedByOrder()[0];
            // The page title is the image file name without its extension, not the slide title.
            Assert.Equal("one", first.Title);
            string syncFolder = Path.Combine(folder, AuthorMiddleRsc.SYNC_FOLDER_LOWER_PATH);
            // Only the two image slides get a folder under the sync folder; the URL slide adds a
            // page but no directory.
            Assert.Equal(2, Directory.GetDirectories(syncFolder).Length);
            Assert.Equal(2, Directory.GetFiles(syncFolder, "*_800x600.jpg", SearchOption.AllDirectories).Length
                + Directory.GetFiles(syncFolder, "page1.jpg", SearchOption.AllDirectories).Length - 1);

            // PNG data under a .jpg name is refused with MdApplicationException in the progress
            // event, and no slide folder is created for it.
            string png = Path.Combine(src, "bad.jpg");
            using (var bmp = new System.Drawing.Bitmap(10, 10)) bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            events = TestUtil.ImportSlides(project.SyncData, new SyncSlide(SlidePageType.IMG, "PNG", png));
            Assert.IsType<MdApplicationException>(events.Single().Exception);
            Assert.Equal(2, Directory.GetDirectories(syncFolder).Length);
        }

        [Fact]
        public void PageOrderSurvivesReopenAndDeleteSlideRemovesItsParts()
        {
            string folder;
            VideoProject project = NewProject(out folder);
            ImportTwoJpegs(project);
            ISyncPage[] pages = project.SyncData.GetPagesSortedByOrder();
            project.SyncData.AddSyncCommand(new PageCommand(0, pages[0].PageId, 0));
            project.SyncData.AddSyncCommand(new PageCommand(0, pages[1].PageId, 2000));
            // UpdatePageOrder(2, 1) moves the page at order 2 to order 1, so after reopen "two"
            // comes before "one".
            project.SyncData.UpdatePageOrder(2, 1);
            project.Save();

            VideoProject reopened = TestUtil.LoadVideoProject(folder);
            Assert.Equal(new[] { "two", "one" }, reopened.SyncData.GetPagesSortedByOrder().Select(p => p.Title));

            ISyncSlide second = reopened.SyncData.Slides.Single(s => s.Title == "二枚目");
            string slideFolder = second.FolderPath;
            Assert.True(Directory.Exists(slideFolder));
            // Deleting the slide also removes its page and the page command at 2000 that points at
            // it, leaving one of each; the folder is checked only after Save.
            reopened.SyncData.DeleteSlide(second.SlideId);
            Assert.Equal(1, reopened.SyncData.PageCount);
            Assert.Equal(1, reopened.SyncData.CommandCount);
            reopened.Save();
            Assert.False(Directory.Exists(slideFolder));
        }

        [Fact]
        public void CommandRulesRefuseBadCommands()
        {
            string folder;
            VideoProject project = NewProject(out folder);
            ImportTwoJpegs(project);
            TestUtil.ImportSlides(project.SyncData, new SyncSlide(SlidePageType.URL, "リンク", "http://localhost/"));
            ISyncData data = project.SyncData;
            ISyncPage[] pages = data.GetPagesSortedByOrder();
            int page = pages[0].PageId;
            // A pointer command with no preceding page command, here at position 0 with reference
            // 0, is refused.
            Assert.Throws<MdOperationForbiddenException>(() => data.AddSyncCommand(new PointerCommand(0, page, 0, 1, 1, PointerColor.Red, 0)));
            int first = data.AddSyncCommand(new PageCommand(0, page, 0));
            // A second page command 500 ms after the first is refused as too close, with a message
            // about the nearby command.
            var near = Assert.Throws<MdOperationForbiddenException>(() => data.AddSyncCommand(new PageCommand(0, page, 500)));
            Assert.Contains("の近くに別のコマンドがあります", near.Message);
            // pages[2] is the URL page; a pointer command on it is refused even when it references
            // a valid page command.
            Assert.Throws<MdOperationForbiddenException>(() => data.AddSyncCommand(new PointerCommand(0, pages[2].PageId, 3000, 1, 1, PointerColor.Red, first)));
            // 10 hours is 10 * 3600 * 1000 = 36,000,000 ms, which is rejected as a bad parameter
            // rather than as a forbidden operation.
            Assert.Throws<MdParameterException>(() => data.AddSyncCommand(new PageCommand(0, page, 10L * 3600 * 1000)));
            int pointer = 0;
            // The pointer refers to the page command first and is added under a comma culture; X
            // and Y must come back as exactly 1.5 and 12.25.
            TestUtil.InCommaCulture(() => pointer = data.AddSyncCommand(new PointerCommand(0, page, 1000, 1.5f, 12.25f, PointerColor.Red, first)));
            IPointerCommand added = (IPointerCommand)data.GetSyncCommand(pointer);
            Assert.Equal(new object[] { 1.5f, 12.25f, PointerColor.Red }, new object[] { added.X, added.Y, added.Color });
            int second = data.AddSyncCommand(new PageCommand(0, pages[1].PageId, 2000));
            data.AddSyncCommand(new PointerCommand(0, pages[1].PageId, 3000, 1, 1, PointerColor.Red, second));
            // Removing the second page command also removes the pointer that refers to it, so only
            // first and pointer remain, in that order.
            data.RemoveSyncCommand(false, second);
            Assert.Equal(new[] { first, pointer }, data.Commands.Select(c => c.CommandId));

            // Fills up to 500 commands: starting from the 2 already present, it adds 498 page
            // commands at 4000, 5000, ... 501000 ms, each 1000 ms apart, so the nearness rule does
            // not trip.
            for (int i = data.CommandCount; i < 500; i++)
            {
                data.AddSyncCommand(new PageCommand(0, page, 2000 + i * 1000));
            }
            // The 501st command fails with MdOverLimitException, whose message is the resource
            // text formatted with the limit of 500.
            var over = Assert.Throws<MdOverLimitException>(() => data.AddSyncCommand(new PageCommand(0, page, 900000)));
            Assert.Equal(string.Format(AuthorMiddleRsc.MSG_EX_ADD_SYNC_COMMAND_MAXCOUNT, 500), over.Message);

            // narration commands replace the whole scenario
            data.AddSyncCommandForNarration(new System.Collections.Generic.List<ISyncCommand> { new PageCommand(0, page, 0), new PageCommand(0, pages[1].PageId, 1000) });
            Assert.Equal(new long[] { 0, 1000 }, data.Commands.Select(c => c.Position));
        }

        [Fact]
        public void CommandScriptExportsAndImportsAndRefusesBadScripts()
        {
            string folder;
            VideoProject project = NewProject(out folder);
            ImportTwoJpegs(project);
            ISyncPage[] pages = project.SyncData.GetPagesSortedByOrder();
            project.SyncData.AddSyncCommand(new PageCommand(0, pages[0].PageId, 0));
            project.SyncData.AddSyncCommand(new PageCommand(0, pages[1].PageId, 2500));
            // This pointer has reference 0 and comes after the page command at 2500.
            project.SyncData.AddSyncCommand(new PointerCommand(0, pages[1].PageId, 3500, 1.5f, 12.25f, PointerColor.Red, 0));
            string script = Path.Combine(TestUtil.NewFolder(), "script.txt");

            // The folder variable is reused, and the other project gets its own two image slides
            // before the script is imported into it.
            VideoProject other = NewProject(out folder);
            ImportTwoJpegs(other);
            ScriptImportedEventArgs imported = null;
            other.SyncData.SyncCommandScriptImported += (s, e) => imported = e;
            // Export and import both run under a comma culture, and 12.25 must still come back
            // exactly.
            TestUtil.InCommaCulture(() =>
            {
                project.SyncData.ExportSyncCommandScript(script);
                other.SyncData.ImportSyncCommandScript(script);
            });
            Assert.Equal(new long[] { 0, 2500, 3500 }, other.SyncData.Commands.Select(c => c.Position));
            Assert.Equal(3, imported.CasesOfValid);
            Assert.Equal(12.25f, ((IPointerCommand)other.SyncData.Commands.Last()).Y);

            string[] lines = File.ReadAllLines(script);
            // A text line inserted after the second line counts as one invalid-format case rather
            // than throwing.
            File.WriteAllLines(script, new[] { lines[0], lines[1], "これはコマンドではない", lines[2], lines[3] });
            other.SyncData.ImportSyncCommandScript(script);
            Assert.Equal(1, imported.CasesOfInvalidScriptFormat);

            // Dropping lines[1] makes the whole import fail with MdOperationForbiddenException
            // instead of being counted.
            File.WriteAllLines(script, new[] { lines[0], lines[2], lines[3] });
            Assert.Throws<MdOperationForbiddenException>(() => other.SyncData.ImportSyncCommandScript(script));
        }

        [Fact]
        public void SlideDeliveryFlagsAreSetPerSlideAndSurviveReopen()
        {
            string folder;
            VideoProject project = NewProject(out folder);
            string src = TestUtil.NewFolder();
            // With only a video slide and a URL slide, InspectDeliveryType leaves
            // LimitsImageDeliveryType false; adding an image slide turns it true.
            TestUtil.ImportSlides(project.SyncData, new SyncSlide(SlidePageType.WMV, "動画", TestUtil.Video(src, "clip.mp4", 1)),
                new SyncSlide(SlidePageType.URL, "リンク", "http://localhost/"));
            project.InspectDeliveryType();
            Assert.False(project.LimitsImageDeliveryType);
            TestUtil.ImportSlides(project.SyncData, new SyncSlide(SlidePageType.IMG, "画像", TestUtil.Jpeg(src, "i.jpg", 640, 480)));
            project.InspectDeliveryType();
            Assert.True(project.LimitsImageDeliveryType);

            ISyncData data = project.SyncData;
            int video = data.Slides.Single(s => s.SlideType == SlidePageType.WMV).SlideId;
            int image = data.Slides.Single(s => s.SlideType == SlidePageType.IMG).SlideId;
            // Ordered by SlideId, the slides are video, URL and image; marking all of them
            // downloadable still leaves the URL slide false.
            data.SetAllSlideCanDownload(true);
            Assert.Equal(new[] { true, false, true }, data.Slides.OrderBy(s => s.SlideId).Select(s => s.CanDownload));
            data.SetSlideCanDownload(image, false);
            // An unknown slide id throws MdDataNotFoundException.
            Assert.Throws<MdDataNotFoundException>(() => data.SetSlideCanDownload(999, true));
            // Limiting the video slide to image delivery switches its page type to IMG, and
            // clearing the limit switches it back to WMV; the limit is set again before Save.
            data.SetSlideLimitsImageDeliveryType(video, true);
            Assert.Equal(SlidePageType.IMG, data.Slides.Single(s => s.SlideId == video).Pages[0].PageType);
            data.SetSlideLimitsImageDeliveryType(video, false);
            Assert.Equal(SlidePageType.WMV, data.Slides.Single(s => s.SlideId == video).Pages[0].PageType);
            data.SetSlideLimitsImageDeliveryType(video, true);
            project.Save();

            ISyncSlide[] slides = TestUtil.LoadVideoProject(folder).SyncData.Slides.OrderBy(s => s.SlideId).ToArray();
            // After reopen, the image slide keeps the false from SetSlideCanDownload and the video
            // page keeps its IMG type.
            Assert.Equal(new[] { true, false, false }, slides.Select(s => s.CanDownload));
            Assert.Equal(SlidePageType.IMG, slides[0].Pages[0].PageType);
        }

        [Fact]
        public void TimeIndexesAreLimitedAndSurviveReopen()
        {
            string folder;
            VideoProject project = NewProject(out folder);
            ITimeIndexTable table = project.TimeIndexTable;
            // The title is changed on a fetched item and written back with UpdateTimeIndex; the
            // second index is removed again, so only one survives Save.
            int id = table.AddTimeIndex(new TimeIndexItem { Title = "はじめ", Description = "d", Position = 1000 });
            TimeIndexItem item = table.GetTimeIndex(id);
            item.Title = "はじめに";
            table.UpdateTimeIndex(item);
            int removed = table.AddTimeIndex(new TimeIndexItem { Title = "消す", Description = "", Position = 2000 });
            table.RemoveTimeIndex(false, removed);
            project.Save();

            VideoProject reopened = TestUtil.LoadVideoProject(folder);
            TimeIndexItem loaded = reopened.TimeIndexTable.GetTimeIndexes().Single();
            Assert.Equal("はじめに", loaded.Title);
            Assert.Equal(1000, loaded.Position);

            // The one loaded index plus 99 more makes 100, and the next add is refused even at
            // position 99, earlier than all the others.
            for (int i = 1; i < 100; i++)
            {
                reopened.TimeIndexTable.AddTimeIndex(new TimeIndexItem { Title = "t" + i, Description = "", Position = 1000 + i * 10 });
            }
            Assert.Throws<MdOperationForbiddenException>(() => reopened.TimeIndexTable.AddTimeIndex(new TimeIndexItem { Title = "over", Description = "", Position = 99 }));

            // Clearing every index and saving leaves no time index file in the project folder.
            reopened.TimeIndexTable.ClearTimeIndex();
            reopened.Save();
            Assert.False(File.Exists(Path.Combine(folder, AuthorMiddleRsc.TIMEINDEX_XML_LOWER_PATH)));
        }
    }
}
