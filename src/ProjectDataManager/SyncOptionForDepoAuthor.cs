/*
 * Parses the sync XML into slide, page and command option arrays. Slides come from
 * /sync/slides/slide, pages from /sync/pages/page and commands from /sync/commands/command, and
 * each element's children fill one option object. A child that is absent leaves its field at the
 * default, while numbers and booleans are parsed strictly. Any failure empties all three arrays,
 * so callers see either the complete result or nothing.
 */
using System;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager {
	public class SyncOptionForDepoAuthor : SyncOption {
		public override void Parse(string xml)
		{
			// Resets first, so results from an earlier Parse on the same object never survive.
			Init();
			try {
				XmlUtility xmlutil = new XmlUtility(xml);

				//Slideタグの配列取得
				string[] slides = xmlutil.GetOuterXmlArray("/sync/slides/slide");

				//Pageタグの配列取得
				string[] pages = xmlutil.GetOuterXmlArray("/sync/pages/page");

				//Commandタグの配列取得
				string[] commands = xmlutil.GetOuterXmlArray("/sync/commands/command");

				// Pages are read only when slides were found, and commands only when pages were,
				// so a missing slide list also leaves pages and commands empty.
				if (slides != null) {
					//スライド
					this.Slides = new SyncSlideOption[slides.Length];
					for (int i = 0; i < slides.Length; i++) {
						//スライドタグごとのパース
						SyncSlideOption tempSlide = new SyncSlideOption();
						XmlUtility slideutil = new XmlUtility(slides[i]);

						//slide align
						string id = slideutil.GetInnerText("/slide/slideId");
						string typeid = slideutil.GetInnerText("/slide/typeId");
						string pageCount = slideutil.GetInnerText("/slide/pageCount");
						string download = slideutil.GetInnerText("/slide/download");
						// A null value means the element is absent, and the field keeps its
						// default. Present but non-numeric text, even an empty string, throws and
						// resets everything.
						if (id != null)
							tempSlide.SlideId = Int32.Parse(id);
						if (typeid != null)
							tempSlide.SlideTypeId = Int32.Parse(typeid);
						if (pageCount != null)
							tempSlide.PageCount = Int32.Parse(pageCount);
						// Boolean.Parse accepts only "true" or "false", in any letter case.
						if (download != null)
							tempSlide.CanDownload = Boolean.Parse(download);

						//slide text
						tempSlide.Title = slideutil.GetInnerText("/slide/title");
						tempSlide.URL = slideutil.GetInnerText("/slide/url");

						//パースしたスライドをオクジェクトにセットしていく
						this.Slides[i] = tempSlide;
					}

					if (pages != null) {
						//ページ
						this.Pages = new SyncPageOption[pages.Length];
						for (int i = 0; i < pages.Length; i++) {
							//ページタグごとのパース
							SyncPageOption tempPage = new SyncPageOption();
							XmlUtility pageutil = new XmlUtility(pages[i]);

							//page align
							string pageid = pageutil.GetInnerText("/page/pageId");
							string pagetypeid = pageutil.GetInnerText("/page/typeId");
							string pagenumber = pageutil.GetInnerText("/page/pageNumber");
							string refslide = pageutil.GetInnerText("/page/referSlide");
							string width = pageutil.GetInnerText("/page/width");
							string height = pageutil.GetInnerText("/page/height");
							string display = pageutil.GetInnerText("/page/display");
							if (pageid != null)
								tempPage.PageId = Int32.Parse(pageid);
							if (pagetypeid != null)
								tempPage.PageTypeId = Int32.Parse(pagetypeid);
							if (pagenumber != null)
								tempPage.PageNumber = Int32.Parse(pagenumber);
							if (refslide != null)
								tempPage.RefernceSlideId = Int32.Parse(refslide);
							if (width != null)
								tempPage.Width = Int32.Parse(width);
							if (height != null)
								tempPage.Height = Int32.Parse(height);
							if (display != null)
								tempPage.CanDisplay = Boolean.Parse(display);

							//page text
							tempPage.Title = pageutil.GetInnerText("/page/title");
							tempPage.Text = pageutil.GetInnerText("/page/text");
							tempPage.Note = pageutil.GetInnerText("/page/note");
							tempPage.LargeThumbnailURL = pageutil.GetInnerText("/page/largeThumbnailURL");
							tempPage.SmallThumbnailURL = pageutil.GetInnerText("/page/smallThumbnailURL");
							// Text fields are copied as read, so absent elements leave them null.
							tempPage.URL = pageutil.GetInnerText("/page/url");

							//パースしたページをオクジェクトにセットしていく
							this.Pages[i] = tempPage;
						}

						if (commands != null) {
							//コマンド
							this.Commands = new SyncCommandOption[commands.Length];
							for (int i = 0; i < commands.Length; i++) {
								//コマンドタグごとのパース
								SyncCommandOption tempCommand = new SyncCommandOption();
								XmlUtility commandutil = new XmlUtility(commands[i]);

								//command align
								string commandid = commandutil.GetInnerText("/command/commandId");
								string refpage = commandutil.GetInnerText("/command/referPage");
								string position = commandutil.GetInnerText("/command/position");
								if (commandid != null)
									tempCommand.CommandId = Int32.Parse(commandid);
								if (refpage != null)
									tempCommand.ReferencePageId = Int32.Parse(refpage);
								// Positions are parsed as 64-bit values, matching
								// SyncCommandOption.Position.
								if (position != null)
									tempCommand.Position = Int64.Parse(position);

								//command text
								tempCommand.Name = commandutil.GetInnerText("/command/name");
								// Name is taken from the XML rather than derived from a command
								// type.
								tempCommand.Argument = commandutil.GetInnerText("/command/argument");

								//パースしたコマンドをオクジェクトにセットしていく
								this.Commands[i] = tempCommand;
							}
						}
					}
				}
			} catch (Exception) {
				// Discards everything parsed so far, so a bad value in the last command still
				// empties the slides and pages.
				Init();
			}
		}
		private void Init()
		{
			this.Slides = new SyncSlideOption[0];
			this.Pages = new SyncPageOption[0];
			this.Commands = new SyncCommandOption[0];
		}
	}
}
