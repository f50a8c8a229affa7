/*
 * Creates temporary folders, project folders, JPEG images and ffmpeg-generated clips for the
 * tests, loads projects, and runs the asynchronous slide import to completion. NewProjectFolder
 * writes the project settings file that LoadVideoProject then reads. NewProjectFolderWithVideo
 * keeps one generated clip in a static field, so every project in a test run points at the same
 * file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using TalviTec.MediaDEPO.Author.ProjectDataManager;

namespace TalviTec.MediaDEPO.Author.Tests
{
    /// <summary>Folders, files and project folders for the tests.</summary>
    internal static class TestUtil
    {
        /// <summary>Runs the action with a current culture that writes a comma as its decimal mark.</summary>
        internal static void InCommaCulture(Action action)
        {
            // The previous culture is kept so that the finally block can restore it even if the
            // action throws; de-DE formats 1.5 as "1,5".
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                action();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        internal static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a new folder
            // under the temp path.
            string path = Path.Combine(Path.GetTempPath(), "amtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>A project folder whose project.xml is written as ToolMgr.SetProjectType writes it.</summary>
        internal static string NewProjectFolder(int type, VideoProjectMode mode, VideoInfo sourceVideo = null)
        {
            string folder = NewFolder();
            string xmlPath = Path.Combine(folder, AuthorMiddleRsc.PROJECT_XML_LOWER_PATH);
            // The settings path can include a subfolder, which must exist before WriteAllText
            // runs.
            Directory.CreateDirectory(Path.GetDirectoryName(xmlPath));
            ProjectSettings settings = new ProjectSettings();
            settings.Type = type;
            settings.Mode = mode;
            settings.SourceVideo = sourceVideo;
            File.WriteAllText(xmlPath, settings.ToXml(), Encoding.UTF8);
            return folder;
        }

        internal static VideoProject LoadVideoProject(string folder, bool isDapx = true)
        {
            VideoProject project = new VideoProject();
            // IsDapx is set before Load, so loading already sees it.
            project.IsDapx = isDapx;
            project.Load(folder);
            return project;
        }

        /// <summary>Runs SyncData.ImportSlideAsync and waits for ImportSlideCompleted; returns the progress events.</summary>
        internal static List<ImportSlideProgressChangedEventArgs> ImportSlides(ISyncData data, params ISyncSlide[] slides)
        {
            List<ImportSlideProgressChangedEventArgs> events = new List<ImportSlideProgressChangedEventArgs>();
            System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false);
            ImportSlideProgressChangedEventHandler progress = (s, e) => events.Add(e);
            System.ComponentModel.AsyncCompletedEventHandler completed = (s, e) => done.Set();
            // Handlers are attached before ImportSlideAsync starts, so no early progress or
            // completion event is missed.
            data.ImportSlideProgressChanged += progress;
            data.ImportSlideCompleted += completed;
            data.ImportSlideAsync(slides);
            // Waits at most 120000 ms, two minutes, then throws TimeoutException instead of
            // hanging the test.
            if (!done.WaitOne(120000)) throw new TimeoutException("import");
            // Detaching the handlers keeps a later import on the same data from adding to this
            // list or setting this event.
            data.ImportSlideProgressChanged -= progress;
            data.ImportSlideCompleted -= completed;
            return events;
        }

        private static string sharedVideo;

        /// <summary>A project folder with a ten-minute source video (the file is a short clip).</summary>
        internal static string NewProjectFolderWithVideo()
        {
            // Later calls reuse the cached path, so ffmpeg runs once for all projects; the
            // duration passed to VideoInfo is 600000 ms, not the clip length.
            if (sharedVideo == null) sharedVideo = Video(NewFolder(), "source.mp4", 1);
            return NewProjectFolder((int)ProjectType.VideoProject, VideoProjectMode.WithSlide, new VideoInfo(sharedVideo, 600000));
        }

        internal static string Jpeg(string folder, string name, int width, int height)
        {
            string path = Path.Combine(folder, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    // The whole bitmap is filled with one flat colour and then saved as JPEG at
                    // the requested size.
                    g.Clear(Color.SteelBlue);
                }
                bitmap.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        /// <summary>Runs ffmpeg with the given arguments after "-v error -y".</summary>
        internal static void Ffmpeg(string arguments)
        {
            // "-v error" limits ffmpeg output to errors, and "-y" overwrites an existing output
            // file. With UseShellExecute false, the executable is looked up on the PATH.
            ProcessStartInfo info = new ProcessStartInfo("ffmpeg", "-v error -y " + arguments);
            info.UseShellExecute = false;
            using (Process p = Process.Start(info))
            {
                p.WaitForExit();
                // A non-zero exit code becomes an InvalidOperationException naming the arguments.
                if (p.ExitCode != 0) throw new InvalidOperationException("ffmpeg failed: " + arguments);
            }
        }

        /// <summary>A short MP4 with video (320x240) and audio.</summary>
        internal static string Video(string folder, string name, double seconds)
        {
            string path = Path.Combine(folder, name);
            // InvariantCulture writes the duration with a dot, so 1.5 stays "1.5" even inside
            // InCommaCulture. testsrc gives 25 frames per second, sine gives a 440 Hz tone, and -t
            // cuts the output to the duration. The path is quoted so that spaces survive.
            Ffmpeg(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "-f lavfi -i testsrc=size=320x240:rate=25 -f lavfi -i sine=frequency=440 -t {0} -c:v libx264 -pix_fmt yuv420p -c:a aac \"{1}\"", seconds, path));
            return path;
        }
    }
}
