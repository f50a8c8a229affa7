/*
 * Reads a media file's properties through MediaConvertWrapper.GetMediaInfo and exposes them
 * through IMediaFileInfo. GetMediaInfo must run before the getters, which otherwise return zeros,
 * an empty size and a null media type. It copies the audio and video values and derives presence
 * flags from the reported codec strings. It then builds a display media type from known codec ids
 * and throws MdApplicationException for sources whose codec cannot be imported.
 */
using System;
using System.Drawing;
using TalviTec.MediaDEPO.Author.DafConvert;
using System.IO;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.Ui.Logics
{
    public class MediaFileInfo :IMediaFileInfo
    {
        /// <summary>
        /// Compared with the reported video codec id; a match replaces the reported codec string
        /// with a display name.
        /// </summary>
        private const long VIDEO_CODEC_WMV1 = 0x31766D77;
        private const long VIDEO_CODEC_WMV2 = 0x32766D77;
        private const long VIDEO_CODEC_WVC1 = 0x31435657;
        private const long VIDEO_CODEC_H264 = 0x34363268;

        /// <summary>
        /// Compared with the reported audio codec id; a match replaces the reported codec string
        /// with a display name.
        /// </summary>
        private const long AUDIO_CODEC_WMA_9_2 = 0x161;
        private const long AUDIO_CODEC_WMA_10 = 0x162;
        private const long AUDIO_CODEC_WMA_9_2_LOSSLESS = 0x163;
        private const long AUDIO_CODEC_AAC = 0xA106;

        private int _bitsPerSample;
        private int _channels;

        private long _duration;
        private long _fileSize;

        private double _framerate;
        private Size _imageSize;
        private string _mediaType;
        private int _samplesPerSec;

        private bool _hasVideo;
        private bool _hasAudio;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MediaFileInfo()
        {
            this._bitsPerSample = 0;
            this._channels = 0;

            this._duration = 0;
            this._fileSize = 0;

            this._framerate = 0.0;
            this._imageSize = new Size();
            this._mediaType = null;
            this._samplesPerSec = 0;
        }

        public void GetMediaInfo(string videoFile)
        {
			KFMediaInfo info = MediaConvertWrapper.GetMediaInfo(videoFile);

            this._bitsPerSample	= (int)info.audioBitsPerSample;
            this._samplesPerSec	= (int)info.audioSampleRate;
            this._channels		= (int)info.audioChannel;
            // Integer division by 10000, so 123,456,789 becomes 12,345.
            this._duration		= info.duration / 10000;
			this._framerate		= info.videoFrameRate;
            this._imageSize		= new Size( info.frameWidth,  info.frameHeight );

			// A stream counts as absent when its codec string is "undefined", null or empty.
			if ( info.videoCodecString == "undefined" || String.IsNullOrEmpty( info.videoCodecString ) ) 
				this._hasVideo = false;
            else
				this._hasVideo = true;

			if ( info.audioCodecString == "undefined" || String.IsNullOrEmpty( info.audioCodecString ) )
				this._hasAudio = false;
			else
				this._hasAudio = true;


		    string vcs = info.videoCodecString;
		    string acs = info.audioCodecString;

			// Ids not listed keep the reported string, so the type can read, for example,
			// "undefined/AAC".
			if ( info.videoCodec == VIDEO_CODEC_WMV1 )
				vcs = "Windows Media Video V7";
			else if ( info.videoCodec == VIDEO_CODEC_WMV2 )
				vcs = "Windows Media Video V8";
			else if ( info.videoCodec == VIDEO_CODEC_WVC1 )
				vcs = "Windows Media Video 9 Advanced Profile";
			else if ( info.videoCodec == VIDEO_CODEC_H264 )
				vcs = "h264";

			if ( info.audioCodec == AUDIO_CODEC_WMA_9_2 )
				acs = "Windows Media Audio 9.2";
			else if ( info.audioCodec == AUDIO_CODEC_WMA_10 )
				acs = "Windows Media Audio 10";
			else if ( info.audioCodec == AUDIO_CODEC_WMA_9_2_LOSSLESS )
				acs = "Windows Media Audio 9.2 Lossless";
			else if ( info.audioCodec == AUDIO_CODEC_AAC )
				acs = "AAC";

			// Assigned before the checks below, so after a throw the fields above hold the new
			// file's values while the file size keeps the previous one.
			this._mediaType = vcs + "/" + acs;

			// "undefined" with an id other than -1 is rejected; with -1 it is accepted. The
			// strings "unknown" and "mp4v" are always rejected.
			if ( (vcs == "undefined" && info.videoCodec != -1) || vcs == "unknown" || vcs == "mp4v" )
				throw new MdApplicationException("この映像ソースは取り込みができません" );

			if ((acs == "undefined" && info.audioCodec != -1) || acs == "unknown" )
				throw new MdApplicationException("この音声ソースは取り込みができません");
            
            // The size comes from the file system rather than the media info; FileInfo.Length
            // throws FileNotFoundException for a missing file.
            FileInfo fileinfo = new FileInfo ( videoFile );

            this._fileSize		= fileinfo.Length;
        }

        #region IMediaFileInfo メンバ

        public string MediaType
        {
            get { return _mediaType; }
        }

        public long FileSize
        {
            // Kilobytes rounded up: 1025 bytes gives 2 and 0 gives 0.
            get { return (long)Math.Ceiling(((double)_fileSize) / 1024); }
        }

        public bool HasVideo
        {
            get { return _hasVideo; }
        }

        public bool HasAudio
        {
            get { return _hasAudio; }
        }

        public long Duration
        {
            get { return _duration; }
        }

        public Size ImageSize
        {
            get { return _imageSize; }
        }

        public double Framerate
        {
            get { return _framerate; }
        }

        public int SamplesPerSec
        {
            get { return _samplesPerSec; }
        }

        public int BitsPerSample
        {
            get { return _bitsPerSample; }
        }

        public int Channels
        {
            get { return _channels; }
        }
        #endregion
    }
}
