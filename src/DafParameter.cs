/*
 * Holds a profile number, slider image width, voice index type, folder path, folder set ID and a
 * public flag as plain settable properties. Equality and hashing use only the first three. Two
 * instances that differ only in folder path, folder set ID or public flag therefore compare equal
 * and hash alike.
 */
using System;

namespace TalviTec.MediaDEPO.Author
{
    public class DafParameter
    {
        private string _folderPath;
        private int _folderSetId;
        private int _profileNo;
        private bool _publicFlg;
        private int _sliderImageWidth;
        private VoiceIndexType _voiceIndexType;

        /// <summary>
        /// Folder path stays null, folder set ID 0 and the flag false by field default, and voice
        /// index starts as Japanese.
        /// </summary>
        public DafParameter()
        {
            _profileNo = 0;
            _sliderImageWidth = 0;
            _voiceIndexType = VoiceIndexType.Japanese;
        }

        public int ProfileNo
        {
            set
            {
                _profileNo = value;
            }
            get
            {
                return _profileNo;
            }
        }

        public int SliderImageWidth
        {
            set
            {
                _sliderImageWidth = value;
            }
            get
            {
                return _sliderImageWidth;
            }
        }

        public VoiceIndexType VoiceIndexType
        {
            set
            {
                _voiceIndexType = value;
            }
            get
            {
                return _voiceIndexType;
            }
        }

        public string FolderPath
        {
            set
            {
                _folderPath = value;
            }
            get
            {
                return _folderPath;
            }
        }

        public int FolderSetID
        {
            set
            {
                _folderSetId = value;
            }
            get
            {
                return _folderSetId;
            }
        }

        public bool PublicFlg
        {
            set
            {
                _publicFlg = value;
            }
            get
            {
                return _publicFlg;
            }
        }

        public override Boolean Equals(object obj)
        {
            // Requires an exact type match rather than an is-check, so a subclass instance never
            // equals a plain DafParameter.
            if (obj == null || obj.GetType() != this.GetType())
                return false;

            DafParameter dp = (DafParameter)obj;

            if (this.ProfileNo != dp.ProfileNo || this.SliderImageWidth != dp.SliderImageWidth || this.VoiceIndexType != dp.VoiceIndexType)
                return false;
            else
                return true;
        }

        public override int GetHashCode()
        {
            // Hashes the three values joined as text, so ProfileNo 1 with width 23 and ProfileNo
            // 12 with width 3 both give "123" plus the voice name. Equals still tells those two
            // apart.
            return (this.ProfileNo.ToString()
                + this.SliderImageWidth.ToString()
                + this.VoiceIndexType.ToString()).GetHashCode();
        }
    }
}
