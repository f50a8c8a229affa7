/*
 * Describes one narration clip: a fixed ID, text, reading, speaker name, four voice settings, the
 * path of its audio file, and its start time and duration on the timeline. Volume, speed, pitch
 * and range start at 1.0 and both times at 0, so fields missing from a loaded file keep these
 * values.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// The ID is readonly, so changing it means building a new object. NarrationDatas copies
    /// entries field by field for this reason.
    /// </summary>
    public class NarrationData
    {
        /// <summary>
        /// 音声ID
        /// </summary>
        private readonly int _narrationId;

        private float _volume = 1.0F;
        private float _speed = 1.0F;
        private float _pitch = 1.0F;
        private float _range = 1.0F;

        /// <summary>
        /// Leaves the ID at 0. NarrationDatas.Parse uses this constructor when an entry has no
        /// narrationId element, so all such entries share ID 0 and match one another in lookups and
        /// removals.
        /// </summary>
        public NarrationData()
        {
            StartTime = 0;
            Duration = 0;
        }

        public NarrationData(int narrationId)
        {
            StartTime = 0;
            Duration = 0;
            this._narrationId = narrationId;
        }

        /// <summary>
        /// 音声IDの取得
        /// </summary>
        public int NarrationId
        {
            get { return this._narrationId; }
        }

        /// <summary>
        /// 音声文章の取得・設定
        /// </summary>
        public string NarrationText
        {
            get;
            set;
        }

        /// <summary>
        /// 音声ふりがなの取得・設定
        /// </summary>
        public string Kana
        {
            get;
            set;
        }

        /// <summary>
        /// 話者名の取得・設定
        /// </summary>
        public string TalkerName
        {
            get;
            set;
        }

        /// <summary>
        /// 音量の取得・設定
        /// </summary>
        public float Volume
        {
            get { return this._volume; }
            set { this._volume = value; }
        }

        /// <summary>
        /// 音速の取得・設定
        /// </summary>
        public float Speed
        {
            get { return this._speed; }
            set { this._speed = value; }
        }

        /// <summary>
        /// 音程の取得・設定
        /// </summary>
        public float Pitch
        {
            get { return this._pitch; }
            set { this._pitch = value; }
        }

        /// <summary>
        /// 抑揚の取得・設定
        /// </summary>
        public float Range
        {
            get { return this._range; }
            set { this._range = value; }
        }

        /// <summary>
        /// 音声パスの取得・設定
        /// </summary>
        public string Path
        {
            // NarrationDatas.ToXml does not write this value. Parse gives each loaded entry a new
            // random file name in the narration temp folder instead.
            get;
            set;
        }

        /// <summary>
        /// 音声継続時間の取得・設定
        /// </summary>
        public long Duration
        {
            get;
            set;
        }

        /// <summary>
        /// 音声開始時間の取得・設定
        /// </summary>
        public long StartTime
        {
            get;
            set;
        }
    }
}
