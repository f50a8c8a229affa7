/*
 * Reads the video and audio playlist files with XmlSerializer, as lists of VideoSrc or AudioSrc.
 * Both public methods use the same generic reader.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TalviTec.MediaDEPO.Author.ProjectDataManager;

namespace TalviTec.MediaDEPO.Author.ProjectConvert
{
    /// <summary>
    /// SourceLayers が保存した映像と音声の再生リストを読み込みます。
    /// </summary>
    public static class MediaSrcSerializer
    {
        /// <summary>
        /// 映像の再生リストを読み込みます。ファイルがなければ空のリストです。
        /// </summary>
        public static List<VideoSrc> VideoSourceDeeserialize(string filePath)
        {
            return Deserialize<VideoSrc>(filePath);
        }

        /// <summary>
        /// 音声の再生リストを読み込みます。ファイルがなければ空のリストです。
        /// </summary>
        public static List<AudioSrc> AudioSourceDeeserialize(string filePath)
        {
            return Deserialize<AudioSrc>(filePath);
        }

        /// <summary>
        /// The serializer is built for List&lt;T&gt;, so the file's root element must be the one
        /// XmlSerializer uses for that list type.
        /// </summary>
        private static List<T> Deserialize<T>(string filePath)
        {
            // A missing file counts as an empty playlist, not an error. A file that exists but is
            // malformed still throws from Deserialize.
            if (!File.Exists(filePath))
            {
                return new List<T>();
            }
            using (FileStream stream = File.OpenRead(filePath))
            {
                return (List<T>)new XmlSerializer(typeof(List<T>)).Deserialize(stream);
            }
        }
    }
}
