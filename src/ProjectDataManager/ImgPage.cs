/*
 * An image-backed slide page that resolves its URLs to file paths under a project folder. Each
 * constructor sets the page type to IMG through ForceMeToSetPageType, which runs inside the base
 * constructor. The folder is set either through the constructor or through ProjectFolderPath,
 * which SyncSlide assigns. Url returns null, so callers read the Path properties instead.
 */
using System;
using System.IO;

using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager {
	public class ImgPage : SyncPage, IImgPage {
		protected string projectFolderPath = "";
		public ImgPage(SyncPageOption pageOption)
			: base(pageOption)
		{
		}
		public ImgPage(int pageId, string title, string text, string note)
			: base(pageId, title, text, note)
		{
		}
		public ImgPage(SyncPageOption pageOption, int pageOrder)
			: base(pageOption, pageOrder)
		{
		}
		public ImgPage(SyncPageOption pageOption, string upperPath)
			: this(pageOption)
		{
			this.projectFolderPath = upperPath;
		}
		public ImgPage(SyncPageOption pageOption, int pageOrder, string upperPath)
			: this(pageOption, pageOrder)
		{
			this.projectFolderPath = upperPath;
		}
		internal string ProjectFolderPath {
			get {
				return this.projectFolderPath;
			}
			set {
				this.projectFolderPath = value;
			}
		}
		public override string Url {
			get { return null; }
		}
		public override int AnimationCount {
			get {
				// Image pages report no animations. Every constructor forces the type to IMG, so
				// this holds unless the shared option's type is changed afterwards.
				if (SlidePageType.IMG == this.PageType)
					return 0;
				return base.AnimationCount;
			}
		}
		public int Width {
			get { return pageOption.Width; }
		}
		public int Height {
			get { return pageOption.Height; }
		}
		public string LargeThumbnailURL {
			get { return pageOption.LargeThumbnailURL; }
		}
		public string SmallThumbnailURL {
			get { return pageOption.SmallThumbnailURL; }
		}
		public string Path {
			get {
				// Forward slashes become backslashes before combining. For example, folder
				// "C:\proj" and URL "slide1/p3.jpg" give "C:\proj\slide1\p3.jpg". A null URL
				// throws here.
				return System.IO.Path.Combine(projectFolderPath, pageOption.URL.Replace('/', '\\'));
			}
		}
		public string LargeThumbnailPath {
			get {
				return System.IO.Path.Combine(projectFolderPath, pageOption.LargeThumbnailURL.Replace('/', '\\'));
			}
		}
		public string SmallThumbnailPath {
			get {
				return System.IO.Path.Combine(projectFolderPath, pageOption.SmallThumbnailURL.Replace('/', '\\'));
			}
		}
		public string IMGFramePath {
			get {
				// The frame file sits in the image's own directory. For example, PageNumber 3 and
				// URL "slide1/img/p3.jpg" give "slide1\img\iframe3.htm" under the project folder.
				string name = string.Format(@"iframe{0}.htm", pageOption.PageNumber);
				string path = System.IO.Path.Combine(
						System.IO.Path.GetDirectoryName(pageOption.URL.Replace('/', '\\')),
						name
						);
				return System.IO.Path.Combine(projectFolderPath, path);
			}
		}
		public override object Clone()
		{
			return new ImgPage(this.GetPageOptionClone(), this.pageOrder) { ProjectFolderPath = this.ProjectFolderPath };
		}
		/// <summary>
		/// Image pages ignore this setting.
		/// </summary>
		protected internal override void LimitsImageDeliveryType(bool limitsImageDeliveryType){}
		protected override void ForceMeToSetPageType()
		{
			this.pageOption.PageTypeId = (int)SlidePageType.IMG;
		}
	}
}
