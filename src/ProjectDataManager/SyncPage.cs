/*
 * Shared base for slide pages. It holds one SyncPageOption by reference, together with an order
 * and an animation count. Subclasses must set the page type in ForceMeToSetPageType, which every
 * constructor calls. The internal setters change the option in place, and pages sort by PageOrder.
 */
using System;

using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager {
	public abstract class SyncPage : ISyncPage, ICloneable, IComparable<ISyncPage> {
		protected SyncPageOption pageOption;
		protected int pageOrder;
		protected int animationCount;
		public abstract object Clone();
		protected internal abstract void LimitsImageDeliveryType(bool limitsImageDeliveryType);
		protected abstract void ForceMeToSetPageType();
		public SyncPage(SyncPageOption pageOption)
		{
			// The option must be stored before ForceMeToSetPageType runs, because the override
			// writes into it. It is kept by reference, so the setters also change the caller's
			// object.
			this.pageOption = pageOption;
			ForceMeToSetPageType();
		}
		public SyncPage(SyncPageOption pageOption, int pageOrder)
			: this(pageOption)
		{
			this.pageOrder = pageOrder;
		}
		public SyncPage(int pageId, string title, string text, string note)
		{
			pageOption = new SyncPageOption();
			// The type is set on the fresh option before the other fields are filled. pageOrder
			// stays 0 here and in the single-argument constructor.
			ForceMeToSetPageType();
			pageOption.PageId = pageId;
			pageOption.Title = title;
			pageOption.Text = text;
			pageOption.Note = note;
		}
		//IPage
		public int PageId {
			get { return pageOption.PageId; }
		}
		public int PageNumber {
			get { return pageOption.PageNumber; }
		}
		public bool CanDisplay {
			get { return pageOption.CanDisplay; }
		}
		public SlidePageType PageType {
			get { return (SlidePageType)pageOption.PageTypeId; }
		}
		public string Title {
			get { return pageOption.Title; }
		}
		public string Text {
			get { return pageOption.Text; }
		}
		public string Note {
			get { return pageOption.Note; }
		}
		public virtual string Url {
			get { return pageOption.URL; }
		}
		public int ParentSlideId {
			get { return pageOption.RefernceSlideId; }
		}

		//ISyncPage
		public int PageOrder {
			get { return pageOrder; }
		}
		protected internal void SetPageOrder(int pageOrder)
		{
			this.pageOrder = pageOrder;
		}
		/// <summary>
		/// Subclasses may override this, as ImgPage does by returning 0, while
		/// OriginalAnimationCount always returns the stored value.
		/// </summary>
		public virtual int AnimationCount {
			get { return animationCount; }
		}
		public int OriginalAnimationCount {
			get { return animationCount; }
		}

		#region internal Member
		protected internal SyncPageOption GetPageOptionClone()
		{
			// The copy is independent of this page's option. The animation count and order are not
			// part of the option and must be passed separately.
			return new SyncPageOption {
				CanDisplay = pageOption.CanDisplay,
				Height = pageOption.Height,
				LargeThumbnailURL = pageOption.LargeThumbnailURL,
				Note = pageOption.Note,
				PageId = pageOption.PageId,
				PageNumber = pageOption.PageNumber,
				PageTypeId = pageOption.PageTypeId,
				RefernceSlideId = pageOption.RefernceSlideId,
				SmallThumbnailURL = pageOption.SmallThumbnailURL,
				Text = pageOption.Text,
				Title = pageOption.Title,
				URL = pageOption.URL,
				Width = pageOption.Width
			};
		}
		protected internal void SetAnimationCount(int animationCount)
		{
			this.animationCount = animationCount;
		}
		protected internal void SetPageId(int pageId)
		{
			this.pageOption.PageId = pageId;
		}
		protected internal void SetParentSlideId(int slideId)
		{
			this.pageOption.RefernceSlideId = slideId;
		}
		protected internal void SetPageTitle(string title)
		{
			this.pageOption.Title = title;
		}
		protected internal void SetPageText(string text)
		{
			this.pageOption.Text = text;
		}
		protected internal void SetPageNote(string note)
		{
			this.pageOption.Note = note;
		}
		#endregion

		//IComparable<ISyncPage>
		public int CompareTo(ISyncPage other)
		{
			// A null page sorts first; otherwise pages are ordered by PageOrder alone.
			if (other == null)
				return 1;
			if (this.PageOrder - other.PageOrder > 0)
				return 1;
			if (this.PageOrder - other.PageOrder == 0)
				return 0;
			return -1;
		}
	}
}
