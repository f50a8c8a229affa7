/*
 * Runs slide import on a video project by building minimal PowerPoint packages as zip files and
 * passing them, along with DocuWorks and video files, through TestUtil.ImportSlides. The tests
 * then assert the resulting pages, their text, notes and sizes, and the files written under the
 * slide folder. Shape, Click and Entry are the XML and zip building blocks, and Pptx combines them
 * into one deck per call. Each test starts from Project, which creates a fresh project folder, so
 * page and command state never carries between tests.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Author.Ui.Logics;
using TalviTec.MediaDEPO.Framework;
using Xunit;

namespace TalviTec.MediaDEPO.Author.Tests
{
    public class SlideImportTests
    {
        /// <summary>
        /// Namespace declarations for the p, a and r prefixes, pasted into every slide, notes and
        /// presentation root so the prefixed elements resolve.
        /// </summary>
        private const string Ns = "xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";

        private static string Shape(int id, string placeholder, params string[] paragraphs)
        {
            // A null placeholder leaves nvPr empty, giving a plain text box; otherwise a ph
            // element of that type marks it, as with "title" or "body". Each paragraph becomes one
            // a:p with a single run, so Shape(3, null, "A", "B") yields two paragraphs and
            // Shape(2, "sldImg") an empty txBody.
            string ph = placeholder == null ? "" : "<p:ph type=\"" + placeholder + "\"/>";
            string body = string.Concat(paragraphs.Select(t => "<a:p><a:r><a:t>" + t + "</a:t></a:r></a:p>"));
            return "<p:sp><p:nvSpPr><p:cNvPr id=\"" + id + "\" name=\"s" + id + "\"/><p:cNvSpPr/><p:nvPr>" + ph + "</p:nvPr></p:nvSpPr><p:txBody>" + body + "</p:txBody></p:sp>";
        }

        /// <summary>An entrance of the paragraph, or its exit when the paragraph is given as "x" and its number.</summary>
        private static string Click(int shape, string paragraph)
        {
            // The first character picks the preset class, so paragraph must not be empty.
            // TrimStart strips the x, and the remaining index is used as both st and end, a
            // one-paragraph range: "x1" makes an exit on paragraph 1 and "0" an entrance on
            // paragraph 0.
            return "<p:par><p:cTn presetClass=\"" + (paragraph[0] == 'x' ? "exit" : "entr") + "\" nodeType=\"clickEffect\"><p:childTnLst><p:set><p:cBhvr><p:tgtEl><p:spTgt spid=\"" + shape
                + "\"><p:txEl><p:pRg st=\"" + paragraph.TrimStart('x') + "\" end=\"" + paragraph.TrimStart('x') + "\"/></p:txEl></p:spTgt></p:tgtEl></p:cBhvr></p:set></p:childTnLst></p:cTn></p:par>";
        }

        private static void Entry(ZipArchive zip, string name, string text)
        {
            // UTF8Encoding(false) writes no byte order mark. Disposing the writer also closes the
            // entry stream, and in Create mode that must happen before the next entry is created.
            using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) w.Write(text);
        }

        /// <summary>A .pptx of 720x540 points; its slides are given as (title, body paragraphs, note, effects).</summary>
        private static string Pptx(string folder, params string[][] slides)
        {
            // The file name is fixed, and ZipFile.Open in Create mode does not overwrite an
            // existing file, so each call needs its own folder, which the tests get from
            // TestUtil.NewFolder.
            string path = Path.Combine(folder, "deck.pptx");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                StringBuilder ids = new StringBuilder();
                StringBuilder rels = new StringBuilder();
                // Slides are numbered from 1: slide i gets sldId 255+i (256 for the first),
                // relationship rIdi and part slides/slidei.xml. Each slide array needs at least a
                // title, a body and a note, and any further items are read as click effects.
                for (int i = 1; i <= slides.Length; i++)
                {
                    string[] s = slides[i - 1];
                    ids.Append("<p:sldId id=\"" + (255 + i) + "\" r:id=\"rId" + i + "\"/>");
                    rels.Append("<Relationship Id=\"rId" + i + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/slide\" Target=\"slides/slide" + i + ".xml\"/>");
                    // Shape 2 carries the title placeholder and shape 3 the body split on '|'.
                    // Every Click targets shape 3, so effects animate only body paragraphs,
                    // indexed from 0 in the split order.
                    Entry(zip, "ppt/slides/slide" + i + ".xml", "<p:sld " + Ns + "><p:cSld><p:spTree>" + Shape(2, "title", s[0]) + Shape(3, null, s[1].Split('|'))
                        + "</p:spTree></p:cSld><p:timing><p:tnLst><p:par><p:cTn nodeType=\"tmRoot\"><p:childTnLst><p:seq><p:cTn nodeType=\"mainSeq\"><p:childTnLst>"
                        + string.Concat(s.Skip(3).Select(p => Click(3, p))) + "</p:childTnLst></p:cTn></p:seq></p:childTnLst></p:cTn></p:par></p:tnLst></p:timing></p:sld>");
                    // Each slide's rels point rId1 at its own notes slide, the only relationship a
                    // slide has here.
                    Entry(zip, "ppt/slides/_rels/slide" + i + ".xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/notesSlide\" Target=\"../notesSlides/notesSlide" + i + ".xml\"/></Relationships>");
                    // The notes slide holds an empty slide-image placeholder and a body
                    // placeholder carrying the note text from s[2].
                    Entry(zip, "ppt/notesSlides/notesSlide" + i + ".xml", "<p:notes " + Ns + "><p:cSld><p:spTree>" + Shape(2, "sldImg") + Shape(3, "body", s[2]) + "</p:spTree></p:cSld></p:notes>");
                }
                // 9144000 by 6858000 EMU is 720 by 540 points at 12700 EMU per point. With no
                // slides the sldIdLst stays empty, which the no-slide case relies on.
                Entry(zip, "ppt/presentation.xml", "<p:presentation " + Ns + "><p:sldIdLst>" + ids + "</p:sldIdLst><p:sldSz cx=\"9144000\" cy=\"6858000\"/></p:presentation>");
                Entry(zip, "ppt/_rels/presentation.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" + rels + "</Relationships>");
            }
            return path;
        }

        /// <summary>
        /// Each call creates a new project folder but reuses the source clip cached in TestUtil,
        /// and loads the project with the default dapx flag.
        /// </summary>
        private static VideoProject Project(out string folder)
        {
            folder = TestUtil.NewProjectFolderWithVideo();
            return TestUtil.LoadVideoProject(folder);
        }

        [Fact]
        public void PowerPointSlidesAreExpandedPerAnimationStep()
        {
            string folder;
            VideoProject project = Project(out folder);
            // Three slides: one without effects, one whose two body paragraphs enter on two
            // clicks, and one where paragraph 0 enters and paragraph 1 exits.
            string deck = Pptx(TestUtil.NewFolder(), new[] { "はじめに", "本文", "ノート1" }, new[] { "手順", "一つ目|二つ目", "ノート2", "0", "1" },
                new[] { "退場", "残る|消える", "ノート3", "0", "x1" });
            var events = TestUtil.ImportSlides(project.SyncData, new SyncSlide(SlidePageType.PPT, "資料", deck));
            Assert.Null(events.Single().Exception);
            ISyncPage[] pages = project.SyncData.GetPagesSortedByOrder();
            // Each slide gives one page plus one per click, so 1 + 3 + 3 = 7 pages, and the title
            // and note of a slide are copied onto every page it yields.
            Assert.Equal(new[] { "はじめに", "手順", "手順", "手順", "退場", "退場", "退場" }, pages.Select(p => p.Title));
            Assert.Equal(new[] { "ノート1", "ノート2", "ノート2", "ノート2", "ノート3", "ノート3", "ノート3" }, pages.Select(p => p.Note));
            Assert.Equal(new[] { 0, 0, 1, 1, 0, 1, 1 }, pages.Select(p => p.AnimationCount));
            Assert.Contains("本文", pages[0].Text);
            // On the second slide, paragraphs that enter are hidden before their click: page 1
            // shows neither, page 2 only the first, and page 3 both.
            Assert.DoesNotContain("一つ目", pages[1].Text);
            Assert.Contains("一つ目", pages[2].Text);
            Assert.DoesNotContain("二つ目", pages[2].Text);
            Assert.Contains("二つ目", pages[3].Text);
            // a paragraph that leaves at the second click is there before the first
            Assert.Equal(new[] { false, true, true }, pages.Skip(4).Select(p => p.Text.Contains("残る")));
            Assert.Equal(new[] { true, true, false }, pages.Skip(4).Select(p => p.Text.Contains("消える")));
            // pages[3] is the last step of the second slide. 960x720 is the 720x540-point slide
            // scaled by 4/3, and its image is stored as page4 at that size beside a 160x120 copy.
            ImgPage last = (ImgPage)pages[3];
            Assert.Equal(960, last.Width);
            Assert.Equal(720, last.Height);
            string slideFolder = project.SyncData.Slides.Single().FolderPath;
            Assert.True(File.Exists(Path.Combine(slideFolder, "page4_960x720.jpg")));
            Assert.True(File.Exists(Path.Combine(slideFolder, "page4_160x120.jpg")));

            // A deck with no slides must fail with the no-slide message. The sync folder still
            // holds a single directory, so the failed import leaves no slide folder behind.
            string empty = Pptx(TestUtil.NewFolder());
            var failed = TestUtil.ImportSlides(project.SyncData, new SyncSlide(SlidePageType.PPT, "空", empty));
            Assert.Equal(AuthorMiddleRsc.MSG_EX_PPT_INCLUDE_NO_SLIDE, failed.Single().Exception.Message);
            Assert.Single(Directory.GetDirectories(Path.Combine(folder, AuthorMiddleRsc.SYNC_FOLDER_LOWER_PATH)));
        }

        [Fact]
        public void DocuWorksAndVideoFilesBecomeOnePageSlides()
        {
            string folder;
            VideoProject project = Project(out folder);
            string src = TestUtil.NewFolder();
            string xdw = Path.Combine(src, "doc.xdw");
            // The DocuWorks file holds only three bytes, yet the test expects one page from it.
            File.WriteAllBytes(xdw, new byte[] { 1, 2, 3 });
            string video = TestUtil.Video(src, "clip.mp4", 1);
            var events = TestUtil.ImportSlides(project.SyncData,
                new SyncSlide(SlidePageType.XDW, "文書", xdw), new SyncSlide(SlidePageType.WMV, "動画", video));
            Assert.All(events, e => Assert.Null(e.Exception));
            ISyncSlide[] slides = project.SyncData.Slides;
            Assert.Equal(new[] { SlidePageType.XDW, SlidePageType.WMV }, slides.Select(s => s.SlideType).ToArray());
            Assert.All(slides, s => Assert.Single(s.Pages));
            ImgPage videoPage = (ImgPage)slides[1].Pages[0];
            // The video page takes the 320x240 frame size of the clip made by TestUtil.Video.
            Assert.Equal(320, videoPage.Width);
            Assert.Equal(240, videoPage.Height);
            ImgPage docPage = (ImgPage)slides[0].Pages[0];
            // Integer arithmetic: 600 * 794 = 476400, and dividing by 1123 gives 424.
            Assert.Equal(600 * 794 / 1123, docPage.Width);

            // A page command on the video page is accepted, but a pointer command on it is refused
            // even though it follows that page command by 1000 ms.
            project.SyncData.AddSyncCommand(new PageCommand(0, videoPage.PageId, 0));
            Assert.Throws<MdOperationForbiddenException>(() => project.SyncData.AddSyncCommand(new PointerCommand(0, videoPage.PageId, 1000, 1, 1, PointerColor.Red, 1)));
        }
    }
}
