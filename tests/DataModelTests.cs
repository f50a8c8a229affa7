/*
 * Round-trip tests for project data: metadata saved and reloaded for video and document projects,
 * the limits on titles, the shipped profile and the settings that point at it, probing a media
 * file, and MdMaterial with its sources through XML. The Item helper builds the one MetaDataItem
 * that both save tests write, and the reload checks compare against its values.
 */
using System;
using System.IO;
using System.Linq;
using TalviTec.MediaDEPO.Author.Encode;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Author.SettingsManager;
using TalviTec.MediaDEPO.Author.Ui.Logics;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;
using Xunit;

namespace TalviTec.MediaDEPO.Author.Tests
{
    public class DataModelTests
    {
        /// <summary>
        /// Sets only the title, the author, User3 and User11, so every other field keeps its
        /// default. The reload test checks one of those defaults through User1.
        /// </summary>
        private static MetaDataItem Item(string title)
        {
            MetaDataItem item = new MetaDataItem();
            item.Title = title;
            item.Author = "作成者";
            item.User3 = "u3";
            item.User11 = new DateTime(2020, 1, 2, 3, 4, 5);
            return item;
        }

        [Fact]
        public void VideoProjectMetadataAndSettingsSurviveSaveAndReload()
        {
            string folder = TestUtil.NewProjectFolder((int)ProjectType.VideoProject, VideoProjectMode.WithSlide);
            VideoProject project = TestUtil.LoadVideoProject(folder);
            project.MetaData.UpdateMetaDataItem(Item("動画のタイトル"));
            project.Save();

            VideoProject reopened = TestUtil.LoadVideoProject(folder);
            MetaDataItem item = reopened.MetaData.MetaDataItem;
            Assert.Equal("動画のタイトル", item.Title);
            Assert.Equal("作成者", item.Author);
            Assert.Equal("u3", item.User3);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), item.User11);
            // User1 was never set, and after the reload it is expected to be -1.
            Assert.Equal(-1, item.User1);
            Assert.Equal(VideoProjectMode.WithSlide, reopened.Mode);
            // A project that has just been loaded must not be dirty.
            Assert.False(reopened.IsDirty);
        }

        [Fact]
        public void DocumentProjectMetadataSurvivesSaveAndReload()
        {
            string folder = TestUtil.NewProjectFolder((int)ProjectType.DocumentProject, VideoProjectMode.VideoOnly);
            DocumentProject project = new DocumentProject();
            project.Load(folder);
            project.MetaData.UpdateMetaDataItem(Item("文書"));
            // The metadata update alone must mark the project dirty before the save.
            Assert.True(project.IsDirty);
            project.Save();

            DocumentProject reopened = new DocumentProject();
            reopened.Load(folder);
            Assert.Equal("文書", reopened.MetaData.MetaDataItem.Title);
        }

        [Fact]
        public void TitleValidatorRefusesEmptyAndTooLong()
        {
            Assert.Throws<MdParameterException>(() => MetaData.ValidateTitle(""));
            Assert.Throws<MdParameterException>(() => MetaData.ValidateTitle(null));
            // 256 characters are refused and 255 are accepted, so a title may be at most 255
            // characters long.
            Assert.Throws<MdParameterException>(() => MetaData.ValidateTitle(new string('a', 256)));
            MetaData.ValidateTitle(new string('a', 255));
            // UpdateMetaDataItem runs the same title check, so an empty title cannot get in
            // through an update.
            Assert.Throws<MdParameterException>(() => new MetaData().UpdateMetaDataItem(Item("")));
        }

        [Fact]
        public void ProfileViewerListsTheShippedProfileAndSettingsPointIntoIt()
        {
            IProfileViewer viewer = new DepoAuthorProfileViewer();
            Profile[] profiles = viewer.GetProfileList();
            Assert.Single(profiles);
            Assert.Equal("標準", profiles[0].Name);
            Assert.Contains("640x480", profiles[0].Description);
            Assert.True(File.Exists(profiles[0].FilePath));
            // The settings' profile path must lie in the same folder as the shipped profile.
            Assert.Equal(Path.GetDirectoryName(profiles[0].FilePath), Path.GetDirectoryName(new DepoSettings().ProfilePath));
        }

        [Fact]
        public void SettingsSaveAWorkFolderThatANewInstanceReads()
        {
            string folder = TestUtil.NewFolder();
            DepoSettings settings = new DepoSettings();
            settings.WorkFolder = folder;
            settings.Save();
            // A new DepoSettings must read the folder that was saved, so Save must write outside
            // the instance.
            Assert.Equal(folder, new DepoSettings().WorkFolder);
        }

        [Fact]
        public void MediaFileInfoReadsAVideoAndRefusesAMissingFile()
        {
            string video = TestUtil.Video(TestUtil.NewFolder(), "clip.mp4", 2);
            MediaFileInfo info = new MediaFileInfo();
            info.GetMediaInfo(video);
            // The clip is 2 seconds long; 1900 to 2200 ms allows for encoder slack.
            Assert.InRange(info.Duration, 1900, 2200);
            Assert.Equal(320, info.ImageSize.Width);
            Assert.Equal(240, info.ImageSize.Height);
            Assert.True(info.HasVideo);
            Assert.True(info.HasAudio);
            Assert.Equal("h264/AAC", info.MediaType);
            // A missing file must throw, but the test does not fix the exception type.
            Assert.ThrowsAny<Exception>(() => new MediaFileInfo().GetMediaInfo(video + ".missing"));
        }

        [Fact]
        public void MaterialSourcesKeepTheirDataThroughXml()
        {
            MdMaterial material = new MdMaterial { MaterialType = 1, OptionFlag = 0x18, DataSize = 42, ModifiedDateTime = new DateTime(2021, 5, 6, 7, 8, 9) };
            MdSource source = new MdSource { SourceId = 3, Title = "t", URL = "v.wmv", MimeType = "video/x-ms-wmv", TypeId = (int)FolderType.WmvFile };
            source.SetData("BandWidthId", 2);
            source.SetData("Note", "abc");
            material.Sources = new[] { source };
            MdMaterial read = new MdMaterial();
            read.Parse(material.ToXml());
            Assert.Equal(new DateTime(2021, 5, 6, 7, 8, 9), read.ModifiedDateTime);
            Assert.Equal(0x18, read.OptionFlag);
            MdSource back = read.Sources.Single();
            // An int stored under BandWidthId comes back as a value that can be cast to int, and
            // the string stays a string.
            Assert.Equal(2, (int)back.GetData("BandWidthId"));
            Assert.Equal("abc", back.GetData("Note"));
            // A key that was never set gives null instead of throwing.
            Assert.Null(back.GetData("missing"));
            // A source written with FolderType.WmvFile is expected to read back as
            // FolderType.WMVSTREAMING.
            Assert.Equal(FolderType.WMVSTREAMING, (FolderType)back.TypeId);
        }
    }
}
