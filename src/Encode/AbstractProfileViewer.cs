/*
 * Builds Profile objects from XML profile files in a folder beside this assembly, where each
 * subclass supplies that folder's relative path. GetProfileList resolves the folder, collects the
 * files matching either search pattern and sorts them, then turns each path into a Profile. A
 * Profile is filled from the name and description attributes of the file's first "profile"
 * element. A file that cannot be read still yields a Profile, with its path set and empty name and
 * description.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;

namespace TalviTec.MediaDEPO.Author.Encode
{
	/// <summary>
	/// Profile取得の抽象クラスです
	/// </summary>
	public abstract class AbstractProfileViewer : IProfileViewer
	{
		#region IProfileViewer メンバ
		/// <summary>
		/// Profile一覧を取得する
		/// </summary>
		/// <returns>Profile一覧</returns>
		public Profile[] GetProfileList()
		{
			string[] profilePathList = GetProfilePathList();
			return ConvertToProfileObjectList(profilePathList);
		}

		/// <summary>
		/// Profile一覧を取得する
		/// </summary>
		/// <param name="fileNames">プロファイルファイル一覧</param>
		/// <returns>Profile一覧</returns>
		public Profile[] GetProfileList(string[] fileNames)
		{
			// Caller-supplied paths are converted in the given order without sorting or existence
			// checks.
			return ConvertToProfileObjectList(fileNames);
		}

		/// <summary>
		/// Profileフォルダのパスを返す
		/// </summary>
		/// <returns>Profileフォルダ</returns>
		public string GetProfileFolder()
		{
			string profileFolder = GetProfileFolderRelativePath();
			// Path.Combine returns the relative part alone if the subclass gives a rooted path.
			return Path.Combine(GetCurrentFolder(), profileFolder);
		}
		#endregion

		#region 内部利用メソッド
		/// <summary>
		/// ファイルパスをProfileオブジェクトに変換する
		/// </summary>
		/// <param name="filePath">ファイルパス</param>
		/// <returns>Profileオブジェクト</returns>
		protected virtual Profile ConvertToProfileObject(string filePath)
		{
			Profile profile = new Profile();

			string name;
			string description;
			ReadProfile(filePath, out name, out description);

			profile.FilePath = filePath;
			profile.Name = name;
			profile.Description = description;

			return profile;
		}

		/// <summary>
		/// フォルダより、ファイル一覧を取得する
		/// </summary>
		/// <param name="profileFolder">プロファイルフォルダ</param>
		/// <returns>ファイル一覧</returns>
		protected virtual string[] GetProfilePathList(string profileFolder)
		{
			List<string> clist = new List<string>();
			// Results of both patterns are appended without removing duplicates, so a file
			// matching both patterns appears twice.
			clist.AddRange(Directory.GetFiles(profileFolder, AuthorMiddleRsc.PROFILE_SEARCH_PATTERN, SearchOption.TopDirectoryOnly));
			clist.AddRange(Directory.GetFiles(profileFolder, AuthorMiddleRsc.PROFILE_SEARCH_PATTERN2, SearchOption.TopDirectoryOnly));
			return clist.ToArray();
		}

		/// <summary>
		/// Profileオブジェクト一覧を取得する
		/// </summary>
		/// <param name="filePathList">Profileファイル一覧</param>
		/// <returns>Profileオブジェクト一覧</returns>
		private Profile[] ConvertToProfileObjectList(string[] filePathList)
		{
			// The output array has one Profile per input path at the same index, so an empty list
			// gives an empty array.
			Profile[] profileObjectList = new Profile[filePathList.Length];

			for (int i = 0; i < filePathList.Length; i++)
			{
				profileObjectList[i] = ConvertToProfileObject(filePathList[i]);
			}

			return profileObjectList;
		}

		/// <summary>
		/// Profile一覧を取得する
		/// </summary>
		/// <returns>Profile一覧</returns>
		private string[] GetProfilePathList()
		{
			string profileFolder = GetProfileFolder();
			string[] fileList = GetProfilePathList(profileFolder);

			// Only the folder listing is sorted, using the default string comparison.
			System.Array.Sort(fileList);
			return (fileList);
		}

		/// <summary>
		/// 現在のフォルダパスを取得します
		/// </summary>
		/// <returns>フォルダパス</returns>
		private string GetCurrentFolder()
		{
			// CodeBase is a URI; its local path is the assembly file, whose folder is returned.
			return Path.GetDirectoryName(new Uri(Assembly.GetAssembly(typeof(AbstractProfileViewer)).CodeBase).LocalPath);
		}

		/// <summary>
		/// プロファイルをよみ取る
		/// </summary>
		/// <param name="fileName">プロファイルパス</param>
		/// <param name="name">よみ取ったプロファイル名</param>
		/// <param name="description">よみ取ったプロファイルの概要</param>
		private void ReadProfile(string fileName, out string name, out string description)
		{
			// These defaults are what callers get when the file has no "profile" element, lacks
			// either attribute, or fails to read.
			name = string.Empty;
			description = string.Empty;

			FileStream stream = null;
			XmlReader reader = null;
			try
			{
				stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);

				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreComments	  = true;
				settings.IgnoreWhitespace = true;
				reader = XmlReader.Create(stream, settings);

				while (reader.Read())
				{
					// Attributes are visited by index, and any attribute other than name or
					// description is ignored.
					if (reader.Name == "profile")
					{
						for (int i = 0; i < reader.AttributeCount; i++)
						{
							reader.MoveToAttribute(i);
							if (reader.Name == "name")
							{
								name = reader.Value;
							}
							else if (reader.Name == "description")
							{
								description = reader.Value;
							}
						}
						// Stopping here means only the first "profile" element is read, and later
						// ones are never parsed.
						break;
					}
				}
				return;
			}
			catch
			{
				return;
			}
			finally 
			{
				if (stream != null) stream.Close();
				if (reader != null) reader.Close();
			}
		}
		#endregion

		#region 抽象メソッド
		/// <summary>
		/// Profileフォルダを取得する
		/// </summary>
		/// <returns>フォルダパス</returns>
		protected abstract string GetProfileFolderRelativePath();
		#endregion
	}
}
