/*
 * A slide that holds its SyncSlideOption and its pages, keyed by page number. For non-URL slides
 * every page is treated as an ImgPage and receives the slide's folder path, so its file paths
 * resolve under the project folder. SetSlideId and LimitsImageDeliveryType push changes down to
 * each page.
 */
using System;
using System.Collections.Generic;
using System.IO;

using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager {
	public class SyncSlide : ISyncSlide {
		private readonly SyncSlideOption _slideOption;
		/// <summary>
		/// Keyed by PageNumber, so Pages comes back in ascending page-number order. Adding a
		/// duplicate number throws ArgumentException.
		/// </summary>
		private SortedDictionary<int, ISyncPage> _pageDictionary;
		private string _upperPath;
		public SyncSlide(SlidePageType slideType, string title, string url)
		{
			InitVariables();
			_slideOption = new SyncSlideOption();
			_slideOption.SlideTypeId = (int)slideType;
			_slideOption.Title = title;
			_slideOption.URL = url;
		}
		public SyncSlide(SyncSlideOption syncSlide)
		{
			InitVariables();
			_slideOption = syncSlide;
		}
		public SyncSlide(SyncSlideOption syncSlide, ISyncPage[] pages)
			: this(syncSlide)
		{
			if (pages != null) {
				foreach (ISyncPage page in pages) {
					_pageDictionary.Add(page.PageNumber, page);
				}
			}
		}
		public SyncSlide(SyncSlideOption syncSlide, string upperPath)
			: this(syncSlide)
		{
			_upperPath = upperPath;
		}
		public SyncSlide(SyncSlideOption syncSlide, ISyncPage[] pages, string upperPath)
			: this(syncSlide, pages)
		{
			_upperPath = upperPath;
			// Runs after the pages are added. A page that is not an ImgPage throws
			// InvalidCastException here.
			if (this.SlideType != SlidePageType.URL) {
				foreach (ISyncPage page in Pages) {
					((ImgPage)page).ProjectFolderPath = upperPath;
				}
			}
		}
		public int SlideId {
			get { return _slideOption.SlideId; }
		}
		public int PageCount {
			get { return _slideOption.PageCount; }
		}
		public bool CanDownload {
			get { return _slideOption.CanDownload; }
		}
		public SlidePageType SlideType {
			get { return (SlidePageType)_slideOption.SlideTypeId; }
		}
		public string Title {
			get { return _slideOption.Title; }
		}
		public string Url {
			get { return _slideOption.URL; }
		}
		public ISyncPage[] Pages {
			get {
				// A new array on each call, holding the same page objects.
				ISyncPage[] pages = new ISyncPage[_pageDictionary.Count];
				_pageDictionary.Values.CopyTo(pages, 0);
				return pages;
			}
		}
		public string FolderPath {
			get {
				// Returns the first segment of the URL under the folder. For example, "C:\proj"
				// and "slide1/index.htm" give "C:\proj\slide1". URL slides, an empty folder or an
				// empty URL give null.
				if ((_upperPath.Length > 0) && (_slideOption.URL != null) && (0 < _slideOption.URL.Length) && (this.SlideType != SlidePageType.URL)) {
					string[] array = _slideOption.URL.Split('/');
					string path = array[0];
					return Path.Combine(_upperPath, path);
				}
				return null;
			}
		}
		private void InitVariables()
		{
			_pageDictionary = new SortedDictionary<int, ISyncPage>();
			_upperPath = "";
		}
		internal SyncSlideOption GetSlideOptionClone()
		{
			return new SyncSlideOption {
				CanDownload = _slideOption.CanDownload,
				PageCount = _slideOption.PageCount,
				SlideId = _slideOption.SlideId,
				SlideTypeId = _slideOption.SlideTypeId,
				Title = _slideOption.Title,
				URL = _slideOption.URL
			};
		}
		internal void AddSyncPage(int pageNum, ISyncPage page)
		{
			this._pageDictionary.Add(pageNum, page);
			// Gives the page the folder currently held, so pages added before the folder changes
			// keep the old value.
			if (this.SlideType != SlidePageType.URL) {
				((ImgPage)page).ProjectFolderPath = _upperPath;
			}
		}
		internal void ClearSyncPage()
		{
			_pageDictionary.Clear();
		}
		internal void SetSlideId(int newSlideId)
		{
			_slideOption.SlideId = newSlideId;
			// Keeps each page's parent id in step with the new slide id.
			foreach (var page in Pages)
				((SyncPage)page).SetParentSlideId(newSlideId);
		}
		internal void SetCanDownload(bool canDownload)
		{
			// URL slides can never be made downloadable, but they can always be set to false.
			if (canDownload && SlidePageType.URL == SlideType)
				return;
			_slideOption.CanDownload = canDownload;
		}
		internal void LimitsImageDeliveryType(bool limitsImageDeliveryType)
		{
			foreach (var page in Pages)
				((SyncPage)page).LimitsImageDeliveryType(limitsImageDeliveryType);
		}
	}
}
