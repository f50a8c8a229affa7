/*
 * Wraps an MdSource record for a document source file. The absolute path is kept in _url, while
 * MdSource.URL holds the path relative to the data folder. Setting Url through the property also
 * derives MdSource.MimeType from the file extension. GetSourceClone copies the scalar fields and
 * four known extra-data keys, and Clone builds a separate SourceFile from that copy.
 */
using System;
using System.IO;
using TalviTec.MediaDEPO.Server;
using TalviTec.MediaDEPO.Framework;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class SourceFile : ISourceFile, ICloneable
	{
        /// <summary>
        /// The only extra-data keys GetSourceClone copies; any other keys on the source are not
        /// carried over.
        /// </summary>
        private const string STREAM_BANDWIDTH_KEY = "BandWidthId";
        private const string VIDEO_WIDTH_KEY = "VideoWidth";
        private const string VIDEO_HEIGHT_KEY = "VideoHeight";
        private const string STREAM_BITRATE_KEY = "Bitrate";

		private MdSource _source;
		private string _url;	//relative path

		public SourceFile()
		{
			_source = new MdSource();
			// New instances default to TypeId 2, which the loading constructor replaces through
			// SetSource.
			_source.TypeId = 2;
			_url = null;
		}

		public SourceFile(string projectPath, MdSource source) : this()
		{
			SetSource(source);
			// Full path = projectPath + document folder + stored relative URL. The private SetUrl
			// bypasses the Url setter, so the loaded MimeType is kept rather than recomputed.
			SetUrl(Path.Combine(Path.Combine(projectPath, AuthorMiddleRsc.DOC_FOLDER_LOWER_PATH), _source.URL));
		}

		private void SetSource(MdSource source)
		{
			_source = source;
		}

		private void SetUrl(string url)
		{
			// Null is rejected, but an empty string is accepted.
			if(url == null)
				throw new MdParameterException("invalid parameter.");

			_url = url;
		}
        
		/// <summary>
		/// Url is set through the property, so the MIME type is updated. For "D:\proj\doc" and
		/// "a.pdf", Url becomes "D:\proj\doc\a.pdf", URL becomes "a.pdf" and MimeType becomes
		/// "application/pdf".
		/// </summary>
		public void SetUrl(string dataFolderPath, string lowerPath)
		{
			string fullPath = Path.Combine(dataFolderPath, lowerPath);

			Url = fullPath;
			_source.URL = lowerPath;
		}

		private string GetMimeType(string path)
		{
			string mimeType = null;
			// Matching is case-insensitive through ToLower, so ".PDF" also maps to
			// "application/pdf". An unknown or missing extension gives an empty string, not null.
			switch(Path.GetExtension(path).ToLower())
			{
				case ".pdf":    
					mimeType = "application/pdf";
					break;
				case ".doc":
					mimeType = "application/msword";
					break;
				case ".ppt":
					mimeType = "application/vnd.ms-powerpoint";
					break;
				case ".xdw":
				case ".xbd":
					mimeType = "application/vnd.talvitec.docuworks.binder";
					break;
				case ".xls":
					mimeType = "application/vnd.ms-excel";
					break;
				case ".txt":
					mimeType = "text/plain";
					break;
				case ".htm":
				case ".html":
					mimeType = "text/html";
					break;
				case ".xml":
					mimeType = "text/xml";
					break;
				case ".jpg":
				case ".jpeg":
					mimeType = "image/jpeg";
					break;
				case ".gif":
					mimeType = "image/gif";
					break;
				case ".bmp":
					mimeType = "image/bmp";
					break;
				default:
					mimeType = string.Empty;
					break;
			}
			return mimeType;
		}

		#region ISourceFile メンバ

		public int Id
		{
			get	
			{
				return _source.SourceId;
			}

			set
			{
				_source.SourceId = value;
			}
		}

		public string Title
		{
			get	
			{
				return _source.Title;
			}

			set
			{
				_source.Title = value;
			}
		}

		public string Description
		{
			get	
			{
				return _source.Description;
			}

			set
			{
				_source.Description = value;
			}
		}

		public string Url
		{
			get	
			{
				return _url;
			}

			set
			{
				SetUrl(value);
				// The MIME type is derived only after SetUrl has accepted the value.
				_source.MimeType = GetMimeType(_url);
			}
		}

		public MdSource GetSourceClone()
		{
            MdSource newSource = new MdSource();

			newSource.Description = _source.Description;
			newSource.MimeType = _source.MimeType;
			newSource.SourceId = _source.SourceId;
            newSource.Title = _source.Title;
			newSource.TypeId = _source.TypeId;

            newSource.URL = _source.URL;

            // Each key is copied only when its value is non-null, so absent keys stay absent on
            // the copy.
            object objSource = _source.GetData(STREAM_BANDWIDTH_KEY);
            if (objSource != null)
            {
                newSource.SetData(STREAM_BANDWIDTH_KEY, objSource);
            }

            objSource = _source.GetData(VIDEO_WIDTH_KEY);
            if (objSource != null)
            {
                newSource.SetData(VIDEO_WIDTH_KEY, objSource);
            }

            objSource = _source.GetData(VIDEO_HEIGHT_KEY);
            if (objSource != null)
            {
                newSource.SetData(VIDEO_HEIGHT_KEY, objSource);
            }

            objSource = _source.GetData(STREAM_BITRATE_KEY);
            if (objSource != null)
            {
                newSource.SetData(STREAM_BITRATE_KEY, objSource);
            }
            return newSource;
        }
        
        #endregion

		#region ICloneable メンバ

		public object Clone()
		{
			SourceFile sourceFile = new SourceFile();
			// The private SetUrl keeps the cloned MimeType instead of recomputing it. Cloning an
			// instance whose Url was never set throws MdParameterException here, because _url is
			// still null.
			sourceFile.SetSource(GetSourceClone());
			sourceFile.SetUrl(_url);

			return sourceFile;
		}
		#endregion
	}
}
