/*
 * Imports a DocuWorks document as a slide with one page per document page. It copies the file
 * through the FileImporter base and opens the copy. A document with more than maxCount pages is
 * rejected; otherwise each page is rendered to an image and given its own page options. Any
 * failure clears the destination folder and rethrows.
 */
using System.IO;
using TalviTec.MediaDEPO.Author.DocuWorks;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// DocuWorks文書をプロジェクトの宛先フォルダにコピーし、ページごとの画像を作成するクラス。
	/// </summary>
	public class XdwImporter : FileImporter, ISlideImporter
	{
		public XdwImporter(string destFolderPath) : base(destFolderPath){}

		#region ISlideImporter メンバ

		/// <summary>
		/// DocuWorks文書をインポートします。ページ数がmaxCountを超える場合は取り込みません。
		/// </summary>
		public ISyncSlide Import(ISyncSlide syncSlide, int maxCount)
		{
			try
			{
				string srcFilePath = syncSlide.Url;
				string createdFileName = Copy(srcFilePath, DestinationFolderPath) + Path.GetExtension(srcFilePath);
				string createdFilePath = Path.Combine(DestinationFolderPath, createdFileName);

				// The document is disposed when the using block ends, after every page is rendered
				// and the slide is built.
				using (XdwDocument document = XdwDocument.Open(createdFilePath))
				{
					int pageCount = document.PageCount;
					// Checked before any page is rendered. A document with exactly maxCount pages
					// is accepted.
					if (pageCount > maxCount)
					{
						throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_IMPORT_PAGE_OVER);
					}

					SyncSlideOption slide = new SyncSlideOption();
					slide.CanDownload = true;
					slide.PageCount = pageCount;
					slide.SlideId = 1;
					slide.SlideTypeId = (int)SlidePageType.XDW;
					slide.Title = syncSlide.Title;
					slide.URL = DestinationFolderName + "/" + createdFileName;

					ISyncPage[] pages = new ISyncPage[pageCount];
					// Page numbers start at 1 for IDs, rendering and file names, but pages are
					// stored at index i - 1. For example, page 3 becomes page3.jpg in pages[2].
					for (int i = 1; i <= pageCount; i++)
					{
						SyncPageOption page = new SyncPageOption();
						page.CanDisplay = true;
						page.PageId = i;
						page.PageNumber = i;
						page.PageTypeId = (int)SlidePageType.XDW;
						page.RefernceSlideId = slide.SlideId;
						page.Title = syncSlide.Title;
						// Unlike in WmvImporter, the text, note and URL are left empty, and every
						// page carries the slide title.
						page.Text = "";
						page.Note = "";
						page.URL = "";

						string pageImagePath = Path.Combine(DestinationFolderPath, string.Format("page{0}.jpg", i));
						document.RenderPage(i, pageImagePath);
						SetPageImages(page, pageImagePath);

						FitPageProperty(page);
						pages[i - 1] = new XdwPage(page, page.PageId);
					}
					return new SyncSlide(slide, pages, Path.GetDirectoryName(DestinationFolderPath));
				}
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
