/*
 * Stores per-user settings through ApplicationSettingsBase. Each property reads and writes the
 * base indexer entry of the same name and casts it to the property's type. User scope means values
 * are kept for the current user once Save is called. The one shared instance, Default, is wrapped
 * with Synchronized so threads can share it. The defaults are sentinels: an empty string for
 * folder and file names and -1 for numbers, with MP4Conversion alone defaulting to true.
 */
using System.Configuration;

namespace TalviTec.MediaDEPO.Author.SettingsManager
{
	/// <summary>
	/// ユーザーごとに保存される設定です。既定値(空文字列、-1)は未設定を表し、DepoSettings が既定の値に読み替えます。
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string WorkFolder
		{
			get { return (string)this["WorkFolder"]; }
			set { this["WorkFolder"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("-1")]
		public int SliderImageWidth
		{
			// The cast requires the stored value to be an int. The settings provider converts the
			// DefaultSettingValue string "-1" to the property type, so a width that was never set
			// reads as -1.
			get { return (int)this["SliderImageWidth"]; }
			set { this["SliderImageWidth"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("-1")]
		public int VoiceIndexType
		{
			get { return (int)this["VoiceIndexType"]; }
			set { this["VoiceIndexType"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string ProfileFileName
		{
			get { return (string)this["ProfileFileName"]; }
			set { this["ProfileFileName"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("-1")]
		public int VideoSize
		{
			get { return (int)this["VideoSize"]; }
			set { this["VideoSize"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("-1")]
		public int ProfileNo
		{
			get { return (int)this["ProfileNo"]; }
			set { this["ProfileNo"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool MP4Conversion
		{
			get { return (bool)this["MP4Conversion"]; }
			set { this["MP4Conversion"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("-1")]
		public float NarrationVolume
		{
			get { return (float)this["NarrationVolume"]; }
			set { this["NarrationVolume"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("-1")]
		public float NarrationSpeed
		{
			get { return (float)this["NarrationSpeed"]; }
			set { this["NarrationSpeed"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("-1")]
		public float NarrationPitch
		{
			get { return (float)this["NarrationPitch"]; }
			set { this["NarrationPitch"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("-1")]
		public float NarrationRange
		{
			get { return (float)this["NarrationRange"]; }
			set { this["NarrationRange"] = value; }
		}
	}
}
