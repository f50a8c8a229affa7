/*
 * Imports a video as a slide with one page. It copies the file into the destination folder through
 * the FileImporter base and builds the slide and page options. It then saves a frame of the copy
 * as the page image and wraps everything in a SyncSlide. If any step throws, the destination
 * folder is cleared and the exception is rethrown.
 */
using System.IO;
using TalviTec.MediaDEPO.Author.DafConvert;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// 動画ファイルをプロジェクトの宛先フォルダにコピーし、動画のフレームからページ画像を作成するクラス。
	/// </summary>
	public class WmvImporter : FileImporter, ISlideImporter
	{
		/// <summary>
		/// 動画スライドはページを1つだけ持つ。
		/// </summary>
		private const int SLIDE_PAGE_WMV = 1;

		public WmvImporter(string destFolderPath) : base(destFolderPath){}

		#region ISlideImporter メンバ

		/// <summary>
		/// 動画ファイルをインポートします。
		/// </summary>
		public ISyncSlide Import(ISyncSlide syncSlide, int maxCount)
		{
			try
			{
				string srcFilePath = syncSlide.Url;
				// The source file's extension is appended to Copy's return value to form the
				// stored file name.
				string createdFileName = Copy(srcFilePath, DestinationFolderPath) + Path.GetExtension(srcFilePath);
				string createdFilePath = Path.Combine(DestinationFolderPath, createdFileName);

				SyncSlideOption slide = new SyncSlideOption();
				slide.CanDownload = true;
				slide.PageCount = SLIDE_PAGE_WMV;
				// The slide ID, page ID and page number all reuse the constant 1, because the
				// slide has only one page.
				slide.SlideId = SLIDE_PAGE_WMV;
				slide.SlideTypeId = (int)SlidePageType.WMV;
				slide.Title = syncSlide.Title;
				// The slide URL is relative: the destination folder name and the copied file name,
				// joined with '/'. The page reuses this same URL.
				slide.URL = DestinationFolderName + "/" + createdFileName;

				SyncPageOption page = new SyncPageOption();
				page.CanDisplay = true;
				page.PageId = SLIDE_PAGE_WMV;
				page.PageNumber = SLIDE_PAGE_WMV;
				page.PageTypeId = (int)SlidePageType.WMV;
				page.RefernceSlideId = slide.SlideId;
				page.Title = Path.GetFileNameWithoutExtension(srcFilePath);
				page.Text = Path.GetFileName(srcFilePath);
				page.Note = Path.GetFileName(srcFilePath);
				page.URL = slide.URL;

				// The frame is taken from the copied file, not the source file, and is always
				// written as page1.jpg.
				string pageImagePath = Path.Combine(DestinationFolderPath, "page1.jpg");
				MediaConvertWrapper.SaveFrame(createdFilePath, pageImagePath);
				SetPageImages(page, pageImagePath);

				FitPageProperty(page);
				// The SyncSlide is rooted at the parent of the destination folder, which matches
				// the folder-relative URL.
				return new SyncSlide(slide, new ISyncPage[] { new WmvPage(page, page.PageId) }, Path.GetDirectoryName(DestinationFolderPath));
			}
			catch
			{
				ClearDestinationFolder();
				throw;
			}
		}
		#endregion
	}
}
