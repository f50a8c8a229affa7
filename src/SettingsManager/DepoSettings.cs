/*
 * Keeps the shared DEPO user settings in the application settings store and lets callers stage
 * changes before writing them. Each setting has a pending field and a dirty flag. A setter fills
 * the field and raises the flag. While the flag is down, the getter reloads the store and returns
 * the stored value, usually swapping a sentinel (-1 or an empty string) for a default. Save copies
 * only flagged fields into the store, writes it and clears every flag, so later reads come from
 * the store again; Reset likewise restores store defaults and drops pending edits.
 */
using TalviTec.MediaDEPO.Author.Encode;
using System;
using System.Configuration;
using System.IO;

namespace TalviTec.MediaDEPO.Author.SettingsManager
{
	/// <summary>
	/// DEPO装置共通のユーザー設定情報をアプリケーション設定ファイルから読み書きする機能を提供します。
	/// </summary>
	public class DepoSettings: IDepoSettings
	{
		/// <summary>
		/// Pending value for ProfileNo, read only while _isProfileNoDirty is set; every value field
		/// here pairs with a flag the same way.
		/// </summary>
		private int _profileNo;
		private bool _mp4Conversion;

		/// <summary>
		/// Raised by the matching setter and lowered by InitializeMemberVariables; while raised,
		/// the getter returns the pending field and Save writes it to the store.
		/// </summary>
		private bool _isProfileNoDirty;
		private bool _isMP4ConversionDirty;
		private bool _isNarrationPitchDirty;
		private bool _isNarrationRangeDirty;
		private bool _isNarrationSpeedDirty;
		private bool _isNarrationVolumeDirty;
		private bool _isProfileFileNameDirty;
		private bool _isSliderImageWidthDirty;
		private bool _isVoiceIndexTypeDirty;
		private bool _isWorkFolderDirty;

		private float _narrationPitch;
		private float _narrationRange;
		private float _narrationSpeed;
		private float _narrationVolume;

		private string _profileFileName;

		private int _sliderImageWidth;
		private int _voiceIndexType;
		private string _workFolder;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DepoSettings()
		{
			// Starts with no staged edits, so every getter reads from the store.
			this.InitializeMemberVariables();

			// An appSettings entry named SliderWidth overrides the stored slider width on every
			// construction; int.Parse throws FormatException for non-numeric text.
			string sliderImageWidth = ConfigurationManager.AppSettings["SliderWidth"];
			if (!String.IsNullOrEmpty(sliderImageWidth))
			{
				SliderImageWidth = int.Parse(sliderImageWidth);
				// Persists the override at once; a value of "-1" is dropped by the setter, so
				// nothing is dirty and Save writes nothing.
				Save();
			}
		}

		/// <summary>
		/// Lowers every dirty flag and resets the pending fields; called by the constructor, Save
		/// and Reset. The pending values are placeholders, since no getter reads them while its
		/// flag is down.
		/// </summary>
		private void InitializeMemberVariables()
		{
			this._workFolder = "";
			this._sliderImageWidth = -1;
			this._voiceIndexType = -1;
			this._profileFileName = "";
			this._profileNo = 0;
			this._mp4Conversion = true;
			this._narrationVolume = -1;
			this._narrationSpeed = -1;
			this._narrationPitch = -1;
			this._narrationRange = -1;


			this._isWorkFolderDirty = false;
			this._isSliderImageWidthDirty = false;
			this._isVoiceIndexTypeDirty = false;
			this._isProfileFileNameDirty = false;
			this._isProfileNoDirty = false;
			this._isMP4ConversionDirty = false;
			this._isNarrationVolumeDirty = false;
			this._isNarrationSpeedDirty = false;
			this._isNarrationPitchDirty = false;
			this._isNarrationRangeDirty = false;

		}

		#region IDepoSettings メンバ

		/// <summary>
		/// Returns the staged value if set, otherwise the freshly reloaded stored value; unlike the
		/// other getters, no -1 sentinel is replaced. The three narration properties below work the
		/// same way.
		/// </summary>
		public float NarrationVolume
		{
			get
			{
				if (!_isNarrationVolumeDirty)
				{
					// Reloading on every read picks up values saved through another instance.
					ReloadSettings();
					return Settings.Default.NarrationVolume;
				}
				return _narrationVolume;
			}
			set
			{
				_narrationVolume = value;
				_isNarrationVolumeDirty = true;
			}
		}

		public float NarrationSpeed
		{
			get
			{
				if (!_isNarrationSpeedDirty)
				{
					ReloadSettings();
					return Settings.Default.NarrationSpeed;
				}
				return _narrationSpeed;
			}
			set
			{
				_narrationSpeed = value;
				_isNarrationSpeedDirty = true;
			}
		}

		public float NarrationPitch
		{
			get
			{
				if (!_isNarrationPitchDirty)
				{
					ReloadSettings();
					return Settings.Default.NarrationPitch;
				}
				return _narrationPitch;
			}
			set
			{
				_narrationPitch = value;
				_isNarrationPitchDirty = true;
			}
		}

		public float NarrationRange
		{
			get
			{
				if (!_isNarrationRangeDirty)
				{
					ReloadSettings();
					return Settings.Default.NarrationRange;
				}
				return _narrationRange;
			}
			set
			{
				_narrationRange = value;
				_isNarrationRangeDirty = true;
			}
		}

		/// <summary>
		/// 作業フォルダのディレクトリ
		/// </summary>
		public string WorkFolder
		{
			get
			{
				if (!_isWorkFolderDirty)
				{
					ReloadSettings();
					string settingsWorkFolder = Settings.Default.WorkFolder;

					// An empty stored folder means none was chosen, so the system temp folder is
					// returned.
					if ("" == settingsWorkFolder)
					{
						return DefaultWorkFolder;
					}
					return settingsWorkFolder;
				}
				return _workFolder;
			}
			set
			{
				// Null or empty input is ignored and leaves any earlier staged folder in place.
				if (null != value && "" != value)
				{
					_workFolder = value;
					_isWorkFolderDirty = true;
				}
			}
		}

		public string DefaultWorkFolder
		{
			get { return Path.GetTempPath(); }
		}

		/// <summary>
		/// スライダー画像横幅
		/// </summary>
		public int SliderImageWidth
		{
			get
			{
				if (!_isSliderImageWidthDirty)
				{
					ReloadSettings();

					int settingsSliderImageWidth = Settings.Default.SliderImageWidth;

					// -1 marks an unset width; a stored -1 yields 96.
					if (-1 == settingsSliderImageWidth)
					{
						return DefaultSliderImageWidth;
					}
					return settingsSliderImageWidth;
				}
				return _sliderImageWidth;
			}
			set
			{
				// -1 is the unset sentinel and cannot be staged; such a set is silently dropped.
				if (-1 != value)
				{
					_sliderImageWidth = value;
					_isSliderImageWidthDirty = true;
				}
			}
		}

		public int DefaultSliderImageWidth
		{
			get { return 96; }
		}

		/// <summary>
		/// スライドのインデックス語のタイプ
		/// </summary>
		public VoiceIndexType VoiceIndexType
		{
			get
			{
				if (!_isVoiceIndexTypeDirty)
				{
					ReloadSettings();

					int settingsVoiceIndexType = Settings.Default.VoiceIndexType;

					// A stored -1 yields Japanese; any other integer is cast to the enum without a
					// range check.
					if (-1 == Settings.Default.VoiceIndexType)
					{
						return DefaultVoiceIndexType;
					}
					return (VoiceIndexType)settingsVoiceIndexType;
				}
				return (VoiceIndexType)_voiceIndexType;
			}
			set
			{
				_voiceIndexType = (int)value; ;
				_isVoiceIndexTypeDirty = true;
			}
		}

		/// <summary>
		/// スライドのインデックス語のデフォルトタイプ
		/// </summary>
		/// <value>スライドのインデックス語のデフォルトタイプ</value>
		public VoiceIndexType DefaultVoiceIndexType
		{
			get { return VoiceIndexType.Japanese; }
		}

		/// <summary>
		/// 出力プロファイルのファイルパス
		/// </summary>
		public string ProfilePath
		{
			get
			{
				if (!_isProfileFileNameDirty)
				{
					ReloadSettings();

					string settingsProfileFileName = Settings.Default.ProfileFileName;

					if ("" == settingsProfileFileName)
					{
						return DefaultProfilePath;
					}

					// Only a file name is stored and the folder comes from GetProfileFolderPath on
					// each read, so a stored "a.prx" becomes that folder plus "a.prx".
					return Path.Combine(GetProfileFolderPath(), settingsProfileFileName);
				}
				return Path.Combine(GetProfileFolderPath(), _profileFileName);
			}
			set
			{                
				// Keeps only the file name: "C:\p\a.prx" stages "a.prx". A path ending in a
				// separator gives "" and null gives null, and both are ignored.
				string fileName = Path.GetFileName(value);

                if (null != fileName && "" != fileName)
				{
					_profileFileName = fileName;
					_isProfileFileNameDirty = true;
				}
			}
		}

		public string DefaultProfilePath
		{
			get { return Path.Combine(GetProfileFolderPath(), GetDefaultProfileFileName()); }
		}

		/// <summary>
		/// 設定情報を保存します。
		/// </summary>
		public void Save()
		{
			// With nothing staged, the store is neither changed nor written.
			if (IsDirty())
			{
				if (_isWorkFolderDirty)
				{
					Settings.Default.WorkFolder = _workFolder;
				}
				if (_isSliderImageWidthDirty)
				{
					Settings.Default.SliderImageWidth = _sliderImageWidth;
				}
				if (_isVoiceIndexTypeDirty)
				{
					Settings.Default.VoiceIndexType = _voiceIndexType;
				}
				if (_isProfileFileNameDirty)
				{
					Settings.Default.ProfileFileName = _profileFileName;
				}
				if (_isProfileNoDirty)
				{
					Settings.Default.ProfileNo = _profileNo;
				}
				if (_isMP4ConversionDirty)
				{
					Settings.Default.MP4Conversion = _mp4Conversion;
				}
				if (_isNarrationVolumeDirty)
				{
					Settings.Default.NarrationVolume = _narrationVolume;
				}
				if (_isNarrationSpeedDirty)
				{
					Settings.Default.NarrationSpeed = _narrationSpeed;
				}
				if (_isNarrationPitchDirty)
				{
					Settings.Default.NarrationPitch = _narrationPitch;
				}
				if (_isNarrationRangeDirty)
				{
					Settings.Default.NarrationRange = _narrationRange;
				}

				// Writes the store before the flags are lowered, so getters that reload afterwards
				// see the values just saved.
				Settings.Default.Save();

				InitializeMemberVariables();
			}
		}

		/// <summary>
		/// 設定情報を既定値に戻します。
		/// </summary>
		public void Reset()
		{
			// Restores the store's default values and discards staged edits, so getters then
			// return defaults or their sentinel substitutes.
			Settings.Default.Reset();
			InitializeMemberVariables();
		}

		public ProfileSelect DefaultProfile
		{
			get { return ProfileSelect.PROFILE_1;}
		}

		/// <summary>
		/// プロファイルの番号
		/// </summary>
		public ProfileSelect ProfileNo
		{
			get
			{
				if (!_isProfileNoDirty)
				{
					ReloadSettings();

					int settingsProfileNo = Settings.Default.ProfileNo;

					// A stored -1 yields PROFILE_1; other integers are cast without a range check.
					if (-1 == Settings.Default.ProfileNo)
					{
						return DefaultProfile;
					}
					return (ProfileSelect)settingsProfileNo;
				}
				return (ProfileSelect)this._profileNo;
			}
			set
			{
				this._profileNo = (int)value;
				this._isProfileNoDirty = true;
			}
		}

		public bool DefaultMP4Conversion
		{
			get { return true; }
		}

		/// <summary>
		/// MP4への変換の有り無し
		/// </summary>
		/// <value>MP4への変換の有り無し</value>
		public bool MP4Conversion
		{
			get
			{
				if (!_isMP4ConversionDirty)
				{
					ReloadSettings();

					bool settingsMP4Conversion = Settings.Default.MP4Conversion;

					// A stored true returns DefaultMP4Conversion, which is also true, and a stored
					// false returns false, so the result equals the stored value.
					if (Settings.Default.MP4Conversion)
					{
						return DefaultMP4Conversion;
					}
					else
					{
						return settingsMP4Conversion;
					}
				}
				return this._mp4Conversion;
			}
			set
			{
				this._mp4Conversion = value;
				this._isMP4ConversionDirty = true;
			}
		}

		#endregion

		/// <summary>
		/// Rereads the store and, when every checked setting still holds its empty marker, calls
		/// Upgrade to bring over values kept for an earlier application version. The check includes
		/// VideoSize, which no property here exposes.
		/// </summary>
		private static void ReloadSettings()
		{
			Settings.Default.Reload();

			// 空の設定の時はヴァージョンが上がっていることに期待する
			if (Settings.Default.WorkFolder == ""
				&& -1 == Settings.Default.SliderImageWidth
				&& -1 == Settings.Default.VoiceIndexType
				&& "" == Settings.Default.ProfileFileName
				&& -1 == Settings.Default.VideoSize
				&& -1 == Settings.Default.ProfileNo
				&& true == Settings.Default.MP4Conversion
				&& -1 == Settings.Default.NarrationVolume
				&& -1 == Settings.Default.NarrationSpeed
				&& -1 == Settings.Default.NarrationPitch
				&& -1 == Settings.Default.NarrationRange
				)
			{
				Settings.Default.Upgrade();
			}

		}

		protected string GetDefaultProfileFileName()
		{
			return "default.prx";
		}

		/// <summary>
		/// Virtual so a subclass can supply another folder; every call creates a new
		/// DepoAuthorProfileViewer and queries it through IProfileViewer.
		/// </summary>
		protected virtual string GetProfileFolderPath()
		{
			return ((IProfileViewer)new DepoAuthorProfileViewer()).GetProfileFolder();
		}

		/// <summary>
		/// True when any of the ten dirty flags is set; Save uses it to skip writing.
		/// </summary>
		private bool IsDirty()
		{
			return _isWorkFolderDirty ||
				   _isSliderImageWidthDirty ||
				   _isVoiceIndexTypeDirty ||
				   _isProfileFileNameDirty ||
				   _isMP4ConversionDirty ||
				   _isNarrationVolumeDirty ||
				   _isNarrationSpeedDirty ||
				   _isNarrationPitchDirty ||
				   _isNarrationRangeDirty ||
				   _isProfileNoDirty;
		}
	}
}
