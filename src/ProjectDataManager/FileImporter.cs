/*
 * Abstract base for importers that copy media into a destination folder of the project and make
 * resized preview images from page images. Copy places a source file there under a random name.
 * SetWidthAndHeight and GetImageFormatDescription inspect an image through System.Drawing.
 * CreateImage and CreateCaptureImage fit an image into a maximum box and call ResizeTo only when
 * it must shrink. The folder path is fixed at construction, and its last segment prefixes the
 * relative URLs written into pages.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using TalviTec.MediaDEPO.Server;
using TalviTec.MediaDEPO.Framework;


namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	///	View や ImageSlide などのファイルを、プロジェクトフォルダからアクセスできる
	/// 場所にコピーする機能を提供する基底クラス。
	///
	///	層構造：　[何か]FileImporter - IImageImporter - IDataManagerBase - IDisposable
	///
	///	[何か] インスタンス化後まもなく、Import() メソッド系が呼び出される。
	///
	/// 参考：　JIRA / CC-449 View ファイルとプロジェクトフォルダの関係
	/// </summary>
	public abstract class FileImporter
	{
		/// <summary>
		/// Maximum lengths, in characters, that FitTitle, FitText and FitNote clip page fields to.
		/// </summary>
		private const int PAGE_TITLE_MAX_LENGTH = 127;
		private const int PAGE_TEXT_MAX_LENGTH = 32767;		//2007.6.12 edit for Dpro4.0
		private const int PAGE_NOTE_MAX_LENGTH = 32767;	//2007.6.12 edit for Dpro4.0

		private readonly string _destFolderPath;

		public FileImporter(string destFolderPath)
		{
			_destFolderPath = destFolderPath;
		}

		protected string DestinationFolderPath
		{
			get
			{
				return _destFolderPath;
			}
		}

		protected string DestinationFolderName
		{
			get
			{
				// Path.GetFileName on a folder path gives its last segment, so "proj\data" yields
				// "data"; a trailing separator would yield an empty string.
				return Path.GetFileName(_destFolderPath);
			}
		}

		/// <summary>
		/// 渡されたファイルを宛先フォルダパスにコピーする
		/// </summary>
		/// <param name="sourceFilePath">コピー元ファイルパス</param>
		/// <param name="destFolderPath">宛先フォルダパス</param>
		/// ///<returns>宛先フォルダ内に作成されたファイルのファイル名(拡張子を含まない)</returns>
		protected virtual string Copy(string sourceFilePath, string destFolderPath)
		{
			//ファイルの作成
            string createdFilePathWithoutExtension = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            // The random name loses its own extension and takes the source's, so "report.pdf"
            // becomes "<random>.pdf" inside destFolderPath.
            string filePath = Path.Combine(destFolderPath, createdFilePathWithoutExtension + Path.GetExtension(sourceFilePath));
			try
			{
                // File.Copy does not overwrite. Any failure is rethrown as MdApplicationException
                // with the original message appended, but not as an inner exception.
                File.Copy(sourceFilePath, filePath);
			}
			catch(Exception ex)
			{
				throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_COPY_FAILED + ex.Message);
			}

			//read-only属性を削除
            File.SetAttributes(filePath, File.GetAttributes(filePath) & (~FileAttributes.ReadOnly));
            // Only the name without extension is returned, so callers append
            // Path.GetExtension(sourceFilePath) themselves.
            return createdFilePathWithoutExtension;
		}

		protected void CreateImage(string srcImageFilePath, int maxWidth, int maxHeight, ref string createdImgName, ref int imgWidth, ref int imgHeight)
		{
			int srcImageWidth = 0;
			int srcImageHeight = 0;
            ImageFormat rawFormat = null;

			//リサイズするファイル名を取得しておく
			string resizeFilePath = Path.GetFileName(srcImageFilePath);

			//画像の縦横を取得します。
			SetWidthAndHeight(srcImageFilePath, ref srcImageWidth, ref srcImageHeight, ref rawFormat);


			//サイズを決定します。
			//プレビューのサイズに合わせて、画像の横：縦 = 4：3で考えます。
			//そして横を基本にして、縦を算出します。
			if(srcImageWidth > (srcImageHeight * 4 / 3))
			{
				// Reached when the image is wider than 4:3 in integer math, so width drives the
				// size. For 1000x600 into 800x600, 600*4/3 = 800 and 1000 > 800, so this branch
				// runs.
				if(srcImageWidth > maxWidth)
				{
					imgWidth = maxWidth;
				}
				else
				{
					imgWidth = srcImageWidth;
				}
				// Height keeps the aspect ratio, e.g. 800*600/1000 = 480.
				imgHeight = (imgWidth * srcImageHeight) / srcImageWidth;
			}
			//縦を基本にして、横を算出します。
			else
			{
				// Height drives the size here. For 600x900 into 800x600, imgHeight = 600 and
				// imgWidth = 600*600/900 = 400.
				if(srcImageHeight > maxHeight)
				{
					imgHeight = maxHeight;
				}
				else
				{
					imgHeight = srcImageHeight;
				}
				imgWidth = (imgHeight * srcImageWidth)  / srcImageHeight;
			}
            // For example "cat_800x480.jpg", placed next to the source file.
            createdImgName = String.Format("{0}_{1}x{2}.jpg", Path.GetFileNameWithoutExtension(srcImageFilePath), imgWidth, imgHeight);

			//imgHeight が 画像の縦幅、imgWidth が画像の横幅より小さい場合はリサイズをします。
			if(srcImageHeight > imgHeight && srcImageWidth > imgWidth)
			{
                // Resizing happens only when both dimensions shrink. Otherwise createdImgName
                // falls back to the source's own file name, so callers point at the unresized
                // file.
                ResizeTo(srcImageFilePath, Path.Combine(Path.GetDirectoryName(srcImageFilePath), createdImgName), imgWidth, imgHeight);
			}
			else
			{
				//リサイズしない場合は、作成するファイル名を、元ファイル名にする。
				createdImgName = resizeFilePath;
			}
		}

		/// <summary>
		/// Sizes the image like CreateImage, but resizes in place. The shrunk copy
		/// "_&lt;name&gt;.jpg" replaces the source file, so createdImgName always ends up as the
		/// source's file name.
		/// </summary>
		protected void CreateCaptureImage(string srcImageFilePath, int maxWidth, int maxHeight, ref string createdImgName, ref int imgWidth, ref int imgHeight)
		{
			int srcImageWidth = 0;
			int srcImageHeight = 0;
            ImageFormat rawFormat = null;

			//リサイズするファイル名を取得しておく
			string resizeFilePath = Path.GetFileName(srcImageFilePath);

			//画像の縦横を取得します。
			SetWidthAndHeight(srcImageFilePath, ref srcImageWidth, ref srcImageHeight, ref rawFormat);

			//サイズを決定します。
			//プレビューのサイズに合わせて、画像の横：縦 = 4：3で考えます。
			//そして横を基本にして、縦を算出します。
			if(srcImageWidth > (srcImageHeight * 4 / 3))
			{
				if(srcImageWidth > maxWidth)
				{
					imgWidth = maxWidth;
				}
				else
				{
					imgWidth = srcImageWidth;
				}
				imgHeight = (imgWidth * srcImageHeight) / srcImageWidth;
			}
			//縦を基本にして、横を算出します。
			else
			{
				if(srcImageHeight > maxHeight)
				{
					imgHeight = maxHeight;
				}
				else
				{
					imgHeight = srcImageHeight;
				}
				imgWidth = (imgHeight * srcImageWidth)  / srcImageHeight;
			}
            createdImgName = String.Format("_{0}.jpg", Path.GetFileNameWithoutExtension(srcImageFilePath));

			//imgHeight が 画像の縦幅、imgWidth が画像の横幅より小さい場合はリサイズをします。
			if(srcImageHeight > imgHeight && srcImageWidth > imgWidth)
			{
                ResizeTo(srcImageFilePath, Path.Combine(Path.GetDirectoryName(srcImageFilePath), createdImgName), imgWidth, imgHeight);
                // The source is deleted first because File.Move fails when the target already
                // exists.
                File.Delete(srcImageFilePath);
                File.Move(Path.Combine(Path.GetDirectoryName(srcImageFilePath), createdImgName), srcImageFilePath);
                createdImgName = resizeFilePath;
			}
			else
			{
				//リサイズしない場合は、作成するファイル名を、元ファイル名にする。
				createdImgName = resizeFilePath;
			}
		}

		/// <summary>
		/// Scales to exactly imgWidth x imgHeight through the Bitmap constructor. Callers compute
		/// the aspect-preserving size beforehand. Any failure becomes MdApplicationException with
		/// the cause kept as its inner exception.
		/// </summary>
		private void ResizeTo(string srcImageFilePath, string destImageFilePath, int imgWidth, int imgHeight)
		{
			//ImageScalingをする
			try
			{
				using (FileStream fs = File.Open(srcImageFilePath, FileMode.Open))
				{
					using (Image org = Image.FromStream(fs))
					{
						using(Bitmap thum = new Bitmap(org, imgWidth, imgHeight))
						{
							// Saved in the source's decoded format rather than forced to a fixed
							// format.
							thum.Save(destImageFilePath, org.RawFormat);

							thum.Dispose();
							org.Dispose();
							fs.Close();
						}
					}
				}
			}
			catch(Exception ex)
			{
				//ファイルが書き込みの状態で開いているなどが考えられるので、下記の例外でスローする。
				throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_NOT_WRITTEN + ex.Message, ex);
			}
		}

        /// <summary>
        /// Image.FromStream throws ArgumentException for data it cannot decode, and that is mapped
        /// to the bad-format message. Other exceptions, such as a missing file, pass through
        /// unchanged.
        /// </summary>
        protected void SetWidthAndHeight(string imagePath, ref int width, ref int height, ref ImageFormat rawFormat)
		{
			try
			{
                //画像ファイルオブジェクトの生成
                using (FileStream fs = File.Open(imagePath, FileMode.Open))
                {
                    using (Image org = Image.FromStream(fs))
                    {
						//幅、高さ、ファイルフォーマットの取得
                        width = org.Width;
                        height = org.Height;
                        rawFormat = org.RawFormat;
                    }
                }
			}
			catch(ArgumentException)
			{
				throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_IMG_BAD_FORMAT);
			}
		}

        protected string GetImageFormatDescription(ImageFormat rawFormat)
		{
			//画像ファイルフォーマットの取得
			string imageFormatDescription = "";
            // Decoders are matched by FormatID against the image's format Guid. If none matches,
            // the result stays an empty string.
            foreach (ImageCodecInfo encoder in ImageCodecInfo.GetImageDecoders())
			{
				if (encoder.FormatID == rawFormat.Guid)
				{
					imageFormatDescription = encoder.FormatDescription;
                    break;
                }
			}
			return imageFormatDescription;
		}

		protected string Substring(string target, int maxLength)
		{
			string ret = target;
			// Null passes through unchanged. A 200-character title with maxLength 127 keeps its
			// first 127 characters.
			if(target != null && target.Length > maxLength)
				ret = target.Substring(0, maxLength);
			return ret;
		}

		protected string FitTitle(string title)
		{
			return Substring(title, PAGE_TITLE_MAX_LENGTH);
		}

		protected string FitText(string text)
		{
			return Substring(text, PAGE_TEXT_MAX_LENGTH);
		}

		protected string FitNote(string note)
		{
			return Substring(note, PAGE_NOTE_MAX_LENGTH);
		}

		/// <summary>
		/// ページ画像から大(800x600)と小(160x120)の画像を作成し、ページのURLとサイズに設定する
		/// </summary>
		protected void SetPageImages(SyncPageOption page, string pageImagePath)
		{
			string largeName = null;
			int largeWidth = 0;
			int largeHeight = 0;
			// Both sizes come from the same page image. The large result sets the page's Width and
			// Height, and the small one only its URL.
			CreateImage(pageImagePath, 800, 600, ref largeName, ref largeWidth, ref largeHeight);
			page.LargeThumbnailURL = DestinationFolderName + "/" + largeName;
			page.Width = largeWidth;
			page.Height = largeHeight;

			string smallName = null;
			int smallWidth = 0;
			int smallHeight = 0;
			CreateImage(pageImagePath, 160, 120, ref smallName, ref smallWidth, ref smallHeight);
			page.SmallThumbnailURL = DestinationFolderName + "/" + smallName;
		}

		/// <summary>
		/// 取り込みに失敗したときに、宛先フォルダ内に作成したファイルを削除する
		/// </summary>
		protected void ClearDestinationFolder()
		{
			// Deletes every entry in the destination folder, not only files this importer made.
			// Per-entry failures are ignored so the rest still get deleted, and a non-empty
			// subfolder fails and stays.
			foreach (FileSystemInfo fileInfo in new DirectoryInfo(DestinationFolderPath).GetFileSystemInfos())
			{
				try
				{
					fileInfo.Delete();
				}
				catch
				{
				}
			}
		}

		protected void FitPageProperty(SyncPageOption page)
		{
			// Clips title, text and note in place on the page object.
			page.Title = FitTitle(page.Title);
			page.Text = FitText(page.Text);
			page.Note = FitNote(page.Note);
		}
	}
}
