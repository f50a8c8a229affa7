/*
 * Imports one JPEG image, either as a one-page slide or as a capture in three sizes. Both paths
 * first Copy the source into the destination folder under a random name and check the decoder
 * description for JPEG. They then copy it to fixed or caller-given names and shrink those copies
 * with the base sizing helpers. The slide path builds slide and page data with folder-relative
 * URLs, and the capture path fills a CaptureInfo with paths and sizes. On failure the slide path
 * empties the whole destination folder, while the capture path removes only the random-named copy.
 */
using System;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using TalviTec.MediaDEPO.Server;
using TalviTec.MediaDEPO.Framework;


namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// 画像ファイルを、プロジェクトフォルダからアクセスできる場所にコピーする機能を
	/// 実装しているクラス。
	///
	/// [No.APS_037] 動画付きスライドの要件にある画像取り込み仕様を元に、作成した。
	///
	///	層構造：　FileImporter - IImageImporter - IDataManagerBase - IDisposable
	///
	/// [FileImporter] インスタンス化後、ISlideImporter.Import() メソッド系が呼び
	/// 出される。引数で渡したファイルを、コンストラクタで渡されたプロジェクトの
	/// 宛先フォルダからアクセスできる場所にコピーする。
	///
	/// [ISlideImporter] インターフェース定義に従い、Import メソッドを実装している。
	///
	/// 参考：　JIRA / CC-449 View ファイルとプロジェクトフォルダの関係	
	/// </summary>
	public class ImageImporter : FileImporter, ISlideImporter
	{
		/// <summary>
		/// Used as page count, slide id, page id and page number, so the imported slide has exactly
		/// one page, numbered 1.
		/// </summary>
		private const int SLIDE_PAGE_IMG = 1;
		/// <summary>
		/// Compared against the decoder's FormatDescription from GetImageFormatDescription.
		/// </summary>
		private const string ICIFD_JPEG = "JPEG";

		public ImageImporter(string destFolderPath) : base(destFolderPath){}

		#region ISlideImporter メンバ

        /// <summary>
		/// 画像(jpegファイル）をインポート
		/// </summary>
		/// <param name="syncSlide">同期スライドデータ</param>
		/// <returns>
		/// インポートしたファイルのパスが追加された状態のISyncSlideインスタンス
		/// ※ISyncPage は各メディアに対する実体ファイルへのアクセス経路を持つが、
		///  URL が相対パスである。変換するには ISyncSlide.ConvertToFullPath メソッドを
		///  使用すること。
		///	※ jpegのサイズもとりだしている。
		/// </returns>
		public ISyncSlide Import(ISyncSlide syncSlide, int maxCount)
		{
			// Everything, including the JPEG check, runs inside this try, so any failure clears
			// the destination folder before the exception is rethrown.
			try
			{
				//ファイルパスの取得
				string srcFilePath	= syncSlide.Url;
				// Holds the random file name with the source's extension, e.g. "<random>.jpg". It
				// is both the file part of the slide URL and, joined to the folder, the copy's
				// full path.
				string createdFilePathWithoutExtension = Copy(srcFilePath, DestinationFolderPath) + Path.GetExtension(srcFilePath);
				string createdFilePath = Path.Combine(DestinationFolderPath, createdFilePathWithoutExtension);
				
				SyncSlideOption slide = new SyncSlideOption();
				slide.CanDownload = true;
				slide.PageCount = SLIDE_PAGE_IMG;
				slide.SlideId = SLIDE_PAGE_IMG;
				slide.SlideTypeId = 1;
				slide.Title	= syncSlide.Title;
				// A relative URL of the form "<folder name>/<random>.jpg".
				slide.URL = DestinationFolderName + "/" + createdFilePathWithoutExtension;
					
				//SyncPageOptionクラスを作成。
				SyncPageOption[] page = new SyncPageOption[]{new SyncPageOption()};
				// Page fields start empty or zero, and title, text, note, URLs and size are filled
				// in below.
				page[0].CanDisplay = true;
				page[0].Height = 0;
				page[0].LargeThumbnailURL = "";
				page[0].Note = "";
				page[0].PageId = SLIDE_PAGE_IMG;
				page[0].PageNumber = SLIDE_PAGE_IMG;
				page[0].PageTypeId = 1;
				page[0].RefernceSlideId = slide.SlideId;
				page[0].SmallThumbnailURL = "";
				page[0].Text = "";
				page[0].Title = "";
				page[0].URL = "";
				page[0].Width = 0;

				//ここからファイル名を取得しています。
				string insFileName;
				string titleUsed;
				// For "C:\img\cat.jpg", Title becomes "cat" while Text and Note become "cat.jpg".
				insFileName = Path.GetFileName(srcFilePath);
				titleUsed = Path.GetFileNameWithoutExtension(srcFilePath);
				
				//タイトルをコントロールに設定します。
				page[0].Title = titleUsed;
				//URLより取得したファイル名と拡張子をファイル名の欄に表示します。
				page[0].Text = insFileName;
				//注釈の欄にも拡張子付きのファイル名を表示します。
				page[0].Note = insFileName;


				//ファイルより、画像情報を取得します。
				int imgWidth = 0;
				int imgHeight = 0;
				ImageFormat rawFormat = null;
				
				//画像の横・縦の取得にて特に処理の必要性が無いため、他の箇所との勘合性のために以下の処理を入れています。
				SetWidthAndHeight(createdFilePath, ref imgWidth, ref imgHeight, ref rawFormat);
				string imageFormatDescription = GetImageFormatDescription(rawFormat);

				// The message carries the description that was found, e.g. "PNG", or an empty
				// string when no decoder matched.
				if(ICIFD_JPEG != imageFormatDescription)
				{
					throw new MdApplicationException(String.Format(AuthorMiddleRsc.MSG_EX_IMG_NOT_JPEG, imageFormatDescription));
				}

				//ファイルを大サイズにリサイズファイルを作成
				string destFileName = "page1.jpg";
				string destFilePath = Path.Combine(DestinationFolderPath, destFileName);
				try
				{
					File.Copy(createdFilePath, destFilePath);
				}
				catch(Exception ex)
				{
					throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_COPY_FAILED + ex.Message);
				}

				//フルサイズより画像ファイルを作成し、コピー先フォルダに格納
				string createdImgName = null;
				int createdImgWidth = 0;
				int createdImgHeigth = 0;
				// A 1024x768 image takes the height branch (1024 is not greater than 768*4/3 =
				// 1024) and gives 800x600, so the result is "page1_800x600.jpg". An image that
				// needs no shrinking reports "page1.jpg" itself.
				CreateImage(destFilePath, 800, 600,
					ref createdImgName, ref createdImgWidth, ref createdImgHeigth);

				page[0].LargeThumbnailURL = DestinationFolderName + "/" + createdImgName;
				page[0].Width = createdImgWidth;
				page[0].Height = createdImgHeigth;

				//ファイルを160x120にリサイズファイルを作成
				string resrcFileName2 = null;
				int resizeImgWidth2 = 0;
				int resizeImgHeight2 = 0;
				// The small preview is made from page1.jpg as well, e.g. "page1_160x120.jpg".
				CreateImage(destFilePath, 160, 120, 
							ref resrcFileName2, ref resizeImgWidth2, ref resizeImgHeight2);

				//サムネイルのURLをセット
				page[0].SmallThumbnailURL = DestinationFolderName + "/" + resrcFileName2;
				
				ISyncPage[] iSyncPage = new ISyncPage[page.Length]; 

				for(int i = 0; i < page.Length; i++)
				{
					// Clipping runs after title, text and note were taken from the file name, so
					// long file names are cut to the page limits.
					FitPageProperty(page[i]);
					iSyncPage[i] = new ImgPage(page[i] , page[i].PageId);
				}

				return new SyncSlide(slide , iSyncPage, Path.GetDirectoryName(DestinationFolderPath));
			}
			catch
			{
				//失敗時は宛先フォルダ内のファイルを削除する
				DirectoryInfo destFolder = new DirectoryInfo(DestinationFolderPath);
				// Removes everything in the folder, including entries that existed before this
				// call. Per-entry errors are ignored, and throw; rethrows the original exception
				// with its stack.
				foreach(FileSystemInfo fileInfo in destFolder.GetFileSystemInfos())
				{
					try
					{
						fileInfo.Delete();
					}
					catch
					{
					}
				}
				throw;
			}
		}
		#endregion

        public CaptureInfo Import(CaptureInfo captureInfo, string fileName_Full, string fileName_Medium, string fileName_Small)
		{
			//ファイルパスの取得
			string srcFilePath	= captureInfo.Url;
            // Copy runs outside the try, so a failed copy throws straight out with nothing to
            // delete.
            string createdFilePathWithoutExtension = Copy(srcFilePath, DestinationFolderPath) + Path.GetExtension(srcFilePath);
            string createdFilePath = Path.Combine(DestinationFolderPath, createdFilePathWithoutExtension);
			try
			{
                CaptureInfo captureOption = captureInfo;
				//ここからファイル名を取得しています。
				string insFileName;
				string titleUsed;
                insFileName = Path.GetFileName(srcFilePath);
                titleUsed = Path.GetFileNameWithoutExtension(srcFilePath);

				//ファイルより、画像情報を取得します。
                int imgWidth = 0;
                int imgHeight = 0;
                ImageFormat rawFormat = null;

                //画像の横・縦の取得にて特に処理の必要性が無いため、他の箇所との勘合性のために以下の処理を入れています。
                SetWidthAndHeight(createdFilePath, ref imgWidth, ref imgHeight, ref rawFormat);
                string imageFormatDescription = GetImageFormatDescription(rawFormat);

                if (ICIFD_JPEG != imageFormatDescription)
                {
                    throw new MdApplicationException(String.Format(AuthorMiddleRsc.MSG_EX_IMG_NOT_JPEG, imageFormatDescription));
                }

                //Fullサイズの画像をコピー先フォルダに取り込み
                string fullSizeFilePath = Path.Combine(DestinationFolderPath, fileName_Full);
                try
                {
                    File.Copy(createdFilePath, fullSizeFilePath);
                }
                catch (Exception ex)
                {
                    throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_COPY_FAILED + ex.Message);
				}

                //フルサイズより画像ファイルを作成し、コピー先フォルダに格納
                string createdImgName = null;
                int createdImgWidth = 0;
                int createdImgHeigth = 0;
                // CreateCaptureImage shrinks the copy in place, so the reported name is always
                // fileName_Full. The other sizes use 640x480 and 160x120 boxes.
                CreateCaptureImage(fullSizeFilePath, 800, 600,
                                   ref createdImgName, ref createdImgWidth, ref createdImgHeigth);
                // Unlike the slide path, these are full paths: the destination folder path plus
                // "/" and the file name.
                captureOption.FullSizeFilePath = DestinationFolderPath + "/" + createdImgName;
                captureOption.FullsizeWidth = createdImgWidth;
                captureOption.FullsizeHeight = createdImgHeigth;

                //Mediumサイズの画像をコピー先フォルダに取り込み
				
				string resrcFileName2 = null;
                int resizeImgWidth2 = 0;
				int resizeImgHeight2 = 0;

                string mediumSizeFilePath = Path.Combine(DestinationFolderPath, fileName_Medium);				

				//ファイルコピー
                try
                {
                    // Each size is copied from the unresized random-named file, so every resize
                    // starts from the full-resolution image.
                    File.Copy(createdFilePath, mediumSizeFilePath);
                }
                catch (Exception ex)
                {
                    throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_COPY_FAILED + ex.Message);
                }

                //Mediumサイズの画像ファイルを作成し、コピー先フォルダに格納
                CreateCaptureImage(mediumSizeFilePath, 640, 480,
                                   ref resrcFileName2, ref resizeImgWidth2, ref resizeImgHeight2);
                captureOption.MediumSizeFilePath = DestinationFolderPath + "/" + resrcFileName2;
                captureOption.MediumsizeWidth = resizeImgWidth2;
                captureOption.MediumsizeHeight = resizeImgHeight2;


                //Smallサイズの画像をコピー先フォルダに取り込み
                string resrcFileName3 = null;
                int resizeImgWidth3 = 0;
                int resizeImgHeight3 = 0;
                
                string smallSizeFilePath = Path.Combine(DestinationFolderPath, fileName_Small);

				//ファイルコピー
                try
                {
                    File.Copy(createdFilePath, smallSizeFilePath);
                }
                catch (Exception ex)
                {
                    throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_COPY_FAILED + ex.Message);
                }

                //Smallサイズの画像ファイルを作成し、コピー先フォルダに格納
                CreateCaptureImage(smallSizeFilePath, 160, 120,
                                   ref resrcFileName3, ref resizeImgWidth3, ref resizeImgHeight3);
                captureOption.SmallSizeFilePath = DestinationFolderPath + "/" + resrcFileName3;
                captureOption.SmallsizeWidth = resizeImgWidth3;
                captureOption.SmallsizeHeight = resizeImgHeight3;

                //OriginalFileの削除
                try
                {
                    // The random-named copy is removed once all three sizes exist, and a failure
                    // here uses the copy-failed message.
                    File.Delete(createdFilePath);
                }
                catch (Exception ex)
                {
                    throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_COPY_FAILED + ex.Message);
                }
        		return captureOption;
			}
			catch
			{
                // Only the random-named copy is removed here. Files already written under the
                // caller's names are left in place.
                File.Delete(createdFilePath);
				throw;
			}
		}
	}
}
