using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Configuration;
using System.Collections.Generic;
using System.Globalization;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	/// <summary>
	/// Provides management functions for any project data.
	/// </summary>
	public class SyncData : DataManagerBase, ISyncData
	{
		#region Private constants

		/// <summary>
		/// Key definition of the maximum number of pages
		/// </summary>
		private const string APP_KEY_MAX_PAGE_COUNT = "MaxPage";

		/// <summary>
		/// The max length of the page title.
		/// 90.5 (Japanese) - 127 (ASCII) Character
		/// </summary>
		private const int PAGE_TITLE_MAX_LENGTH = 127;

		/// <summary>
		/// The max length of the page url.
		/// 90.5 (Japanese) - 127 (ASCII) Character
		/// </summary>
		private const int PAGE_URL_MAX_LENGTH = 127;


		/// <summary>
		/// The max length of the page text.
		/// 32767 Character
		/// </summary>
		private const int PAGE_TEXT_MAX_LENGTH = 32767;

		/// <summary>
		/// The max length of the page note.
		/// 32767 Character
		/// </summary>
		private const int PAGE_NOTE_MAX_LENGTH = 32767;


		/// <summary>
		/// The value of the max count of a command that can regist.
		/// </summary>
		private const int COMMAND_MAX_COUNT = 500;

		/// <summary>
		/// Command timestamp hour upper limit.
		/// [HH:mm:ss] upper limit is HH, this constant is indicate HH. 
		/// 
		/// </summary>
		private const int COMMAND_POSITION_LIMIT_BY_HOUR = 10;

		/// <summary>
		/// Script header of the describing command.
		/// </summary>
		private const string SCRIPT_START_HEADER = "start_script_table";

		/// <summary>
		/// Script footer of the describing command.
		/// </summary>
		private const string SCRIPT_END_FOOTER = "end_script_table";

		/// <summary>
		/// Script identifier of the page command.
		/// </summary>
		private const string COMMAND_IDENTIFIER_PAGE = "SLD";

		/// <summary>
		/// Script identifier of the pointer command.
		/// </summary>
		private const string COMMAND_IDENTIFIER_POINTER = "PNT";

		#endregion

		#region Private member variables

		private readonly SortedDictionary<int, ISyncCommand> commandDictionary;

		private readonly SyncOptionExtra optionExtra;

		private readonly SortedDictionary<int, ISyncPage> pageDictionary;

		private readonly SortedDictionary<int, ISyncSlide> slideDictionary;

		private readonly string syncFolderLowerPath;

		private int _usingAsync;

		private int MAX_PAGE_COUNT = 500;

		private int maxCommandId;

		private int maxPageId;

		private int maxSlideId;

		#endregion

		#region Constructor

		/// <summary>
		/// Create instance of SyncData class.
		/// </summary>
		public SyncData()
		{
			xmlLowerPath = AuthorMiddleRsc.SYNC_XML_LOWER_PATH;
			option = new SyncOptionForDepoAuthor();
			optionExtra = new SyncOptionExtra();
			slideDictionary = new SortedDictionary<int, ISyncSlide>();
			pageDictionary = new SortedDictionary<int, ISyncPage>();
			commandDictionary = new SortedDictionary<int, ISyncCommand>();
			maxPageId = 0;
			maxSlideId = 0;
			maxCommandId = 0;
			_usingAsync = 0;

			string maxpage = ConfigurationSettings.AppSettings[APP_KEY_MAX_PAGE_COUNT];
			int i = -1;
			// The configured page limit is used only when it parses as an integer. Otherwise it
			// stays at 500.
			if (!string.IsNullOrEmpty(maxpage) && int.TryParse(maxpage, out i))
			{
				this.MAX_PAGE_COUNT = i;
			}
			
			InitMaxId();
			syncFolderLowerPath = AuthorMiddleRsc.SYNC_FOLDER_LOWER_PATH;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Load project information.
		/// </summary>
		/// <param name="projectPath">a full path of project file</param>
		public override void Load(string projectPath)
		{
			string filePath = Path.Combine(projectPath, xmlLowerPath);
			string xml = string.Empty;
			// A missing file is not an error. The project then starts empty, and projectPath is
			// still set so that Save works.
			if (!File.Exists(filePath)) {
                fileExists = false;
                this.projectPath = projectPath;
				return;
			}
            
			// Load sync.xml
			try {
				// The project XML is read and written as UTF-16 (Encoding.Unicode). Both sides
				// must match.
				using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.Unicode)) {
					xml = sr.ReadToEnd();
					sr.Close();
				}
			} catch (Exception ex) {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
			}

			// Parse sync.xml
			try	{
				XmlDocument doc = new XmlDocument();
				// No external entities or DTDs are resolved while checking the XML.
				doc.XmlResolver = null;
				doc.LoadXml(xml);
				option.Parse(xml);
				optionExtra.Parse(xml);
			} catch (Exception ex) {
				throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
			}

			// Set project information to Project class
			this.projectPath = projectPath;
			fileExists = true;

			SetDirty(false);
			PostLoad();
		}

		/// <summary>
		/// Saves project information.
		/// </summary>
		public override void Save()
		{
            if (projectPath == null) {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_METHOD_CALL_DISABLE_BEFORE_PROJECT_LOAD);
            }

			PreSave();
			string xml = AddPageExtras(option.ToXml(), optionExtra.ToXml());
			string filePath = Path.Combine(projectPath, xmlLowerPath);

			// With no slides, the whole folder that holds sync.xml is deleted instead of writing
			// an empty file.
			if (slideDictionary.Count == 0) {
                if (fileExists) {
                    // we should remove empty sync.xml file
                    Directory.Delete(Path.GetDirectoryName(filePath), true);
                    fileExists = false;
                }
			} else {
				try {
                    if (!Directory.Exists(Path.GetDirectoryName(filePath))) {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }
                    using (StreamWriter sw = new StreamWriter(filePath, false, System.Text.Encoding.Unicode)) {
						sw.Write(xml);
						sw.Close();
					}
                    fileExists = true;
				} catch (Exception ex) {
					throw new MdSystemException(AuthorMiddleRsc.MSG_EX_SAVE_XML_FAIL + ex.Message, ex);
				}
			}

			SetDirty(false);
		}


		/// <summary>
		/// Adds the animation count and page order of the extra option to the page elements of
		/// the same page id, so that one sync file holds both.
		/// </summary>
		private static string AddPageExtras(string xml, string extraXml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlDocument extra = new XmlDocument();
			extra.LoadXml(extraXml);
			foreach (XmlNode extraPage in extra.SelectNodes("/sync/pages/page")) {
				XmlNode page = doc.SelectSingleNode("/sync/pages/page[pageId='" + extraPage["pageId"].InnerText + "']");
				page.AppendChild(doc.ImportNode(extraPage["animationCount"], true));
				page.AppendChild(doc.ImportNode(extraPage["pageOrder"], true));
			}
			return doc.OuterXml;
		}

		/// <summary>
		/// Import slides asynchronous.
		/// </summary>
		public void ImportSlideAsync(ISyncSlide[] slides)
		{
			ImportSlideAsync(slides, null);
		}

		/// <summary>
		/// Import slides asynchronous.
		/// </summary>
		public void ImportSlideAsync(ISyncSlide[] slides, String pageTitle)
		{
            if (pageTitle != null && PAGE_TITLE_MAX_LENGTH < pageTitle.Length)
            {
                throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX, AuthorMiddleRsc.SYNC_PAGE_TITLE, PAGE_TITLE_MAX_LENGTH));     
            }

			// Only one import may run at a time. The flag is released in ImportSlideCallback.
			if (0 == Interlocked.Exchange(ref _usingAsync, 1))
			{
				ImportSlideCaller import = new ImportSlideCaller(ImportSlide);
				import.BeginInvoke(slides, pageTitle, ImportSlideCallback, import);
			}
			else
			{
				throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
			}
		}

		/// <summary>
		/// Occurred when the asynchronous operation for import slide is done.
		/// </summary>
		public event System.ComponentModel.AsyncCompletedEventHandler ImportSlideCompleted;


		/// <summary> 
		/// Occurred importing a slide
		///
		/// Occurred importing a slide
		/// </summary>
		public event ImportSlideProgressChangedEventHandler ImportSlideProgressChanged;

		/// <summary>
		/// Deletes a slide.
		/// </summary>
		/// <param name="slideId">id of specified slide</param>
		public void DeleteSlide(int slideId)
		{
			if (!(slideDictionary.ContainsKey(slideId)))
			{
				return;
			}

            // sync command is deleted
            DeleteSyncCommand(slideId);
			// sync page is deleted
			DeleteSyncPage(slideId);
			// save folder path is preserved

            string folderPath = slideDictionary[slideId].FolderPath;

			// sync slide is deleted
			slideDictionary.Remove(slideId);

			// sync file is deleted
			if (folderPath != null)
			{
				DeleteDestFolder(folderPath);
			}

			// update the order of pages
			UpdatePageOrder();

			// event occured
			OnSlideDeleted();
			// dirty flag is ON
			SetDirty(true);
		}


		/// <summary>
		/// Sets the flag to all slides if the slide data can be read from distributor.
		/// </summary>
		/// <param name="canDownload">flag if the file can distribute or not.</param>
		public void SetAllSlideCanDownload(bool canDownload)
		{
			// update all sync slide
			foreach (ISyncSlide syncSlide in Slides)
			{
				// update a current syncSlide
				if (syncSlide.CanDownload != canDownload)
				{
					((SyncSlide)syncSlide).SetCanDownload(canDownload);
					if (syncSlide.CanDownload == canDownload)
					{
						// event occured
						OnSyncSlideUpdated(syncSlide);
						// dirty flag is ON
						SetDirty(true);
					}
				}
			}

		}


		/// <summary>
		/// Sets the flag if the slide data can be read from distributor.
		/// </summary>
		/// <param name="slideId">an id of slide</param>
		/// <param name="canDownload">flag if the file can distribute or not.</param>
		public void SetSlideCanDownload(int slideId, bool canDownload)
		{

			ISyncSlide syncSlide = null;
			// check whether the target slide exists or not
			try
			{
				syncSlide = slideDictionary[slideId];
			}
			catch (KeyNotFoundException)
			{
				throw new MdDataNotFoundException(AuthorMiddleRsc.MSG_EX_SLIDE_NOT_FOUND);
			}

			// update the information of the slide
			if (syncSlide.CanDownload != canDownload)
			{
				((SyncSlide)syncSlide).SetCanDownload(canDownload);
				if (syncSlide.CanDownload == canDownload)
				{
					// event occured
					OnSyncSlideUpdated(syncSlide);
					// dirty flag is ON
					SetDirty(true);
				}
			}
		}

		/// <summary>
		/// Sets the flag to all slides if the image delivery Type limit.
		/// </summary>
		/// <param name="limitsImageDeliveryType">The flag to limits image delivery Type.</param>
		public void SetAllSlideLimitsImageDeliveryType(bool limitsImageDeliveryType)
		{
			foreach (ISyncSlide syncSlide in Slides)
			{
				((SyncSlide)syncSlide).LimitsImageDeliveryType(limitsImageDeliveryType);

			}

			SetDirty(true);

		}

		/// <summary>
		/// Sets the flag if the image delivery Type limit. 
		/// </summary>
		/// <param name="slideId">an id of slide.</param>
		/// <param name="limitsImageDeliveryType">The flag to limits image delivery Type.</param>
		public void SetSlideLimitsImageDeliveryType(int slideId, bool limitsImageDeliveryType)
		{
			// check whether the target slide exists or not

			try
			{
				((SyncSlide)slideDictionary[slideId]).LimitsImageDeliveryType(limitsImageDeliveryType);
				SetDirty(true);
			}
			catch (KeyNotFoundException)
			{
				throw new MdDataNotFoundException(AuthorMiddleRsc.MSG_EX_SLIDE_NOT_FOUND);
			}

		}


		/// <summary>
		/// Adds sync command.
		/// </summary>
		/// <param name="syncCommand">command of added</param>
		/// <returns>identifer of added command</returns>
		public int AddSyncCommand(ISyncCommand syncCommand)
		{
			// check the position of the command
			if (0 > syncCommand.Position)
			{
				throw new MdParameterException(AuthorMiddleRsc.MSG_EX_COMMAND_MINUS_POSITION);
			}

			// check the upper limit of the command position
			if (TimeSpan.FromHours(COMMAND_POSITION_LIMIT_BY_HOUR) <= TimeSpan.FromMilliseconds(syncCommand.Position))
			{
				throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_COMMAND_POSITION_OVER_LIMIT, COMMAND_POSITION_LIMIT_BY_HOUR));
			}

			// check the limit count of commands
			if (COMMAND_MAX_COUNT <= commandDictionary.Count)
			{
				throw new MdOverLimitException(string.Format(AuthorMiddleRsc.MSG_EX_ADD_SYNC_COMMAND_MAXCOUNT, COMMAND_MAX_COUNT));
			}

			// check the flow of the scenario
			if ((SyncCommandType.Page != syncCommand.Type) &&
				(0 == commandDictionary.Count))
			{
				throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_FISRT_COMMAND_NOT_PAGE);
			}

			// check the visibility of the reference page of command
			if (!(pageDictionary.ContainsKey(syncCommand.ReferencePageId)))
			{
				throw new MdDataNotFoundException(AuthorMiddleRsc.MSG_EX_PAGE_NOT_FOUND);
			}

			// can not put a pointer command to the point where URL video page 
			if (syncCommand.Type == SyncCommandType.Pointer)
			{
				ISyncPage page = GetSyncPage(syncCommand.ReferencePageId);

				// Pointers cannot be placed on URL or video pages.
				if (page.PageType == SlidePageType.URL || page.PageType == SlidePageType.WMV)
				{
					throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_ADD_SYNC_COMMAND_POINTER_URL_AND_VIDEO);
				}
			}

			// check the gap between new command and neighbor commands.
			foreach (ISyncCommand command in Commands)
			{
				// The new command must lie more than 500 ms from every existing command. Example:
				// 1000 conflicts with 1500 but not with 1501.
				if ((syncCommand.Position - command.Position) <= 500
					&& (syncCommand.Position - command.Position) >= -500)
				{
					throw new MdOperationForbiddenException(
								string.Format(AuthorMiddleRsc.MSG_EX_ADD_SYNC_COMMAND_TOO_NEAR_NEIGHBOR,
									GetTimeString(syncCommand.Position)
								)
							);
				}
			}

			// Ids only grow. Removed ids are never reused while this instance lives.
			int commandId = Interlocked.Increment(ref maxCommandId);
			ISyncCommand command2b = CreateNewSyncCommand(commandId, syncCommand);

			// command is added
			commandDictionary.Add(commandId, command2b);

			// event occured
			OnSyncCommandAdded(command2b);
			// dirty flag is ON
			SetDirty(true);

			return commandId;
		}


		/// <summary>
		/// Add command for narration. ( Delete all command and add specified command. )
		/// </summary>
		/// <param name="syncCommands">List of the ISyncCommand</param>
		public void AddSyncCommandForNarration(List<ISyncCommand> syncCommands)
		{
			commandDictionary.Clear();

			// Each command is checked against the list as it grows, so later entries must also
			// keep the 500 ms gap from earlier entries in this batch. An exception stops the
			// batch, and the entries added so far stay in place.
			foreach (ISyncCommand syncCommand in syncCommands)
			{
				// check the position of the command
				if (0 > syncCommand.Position)
				{
					throw new MdParameterException(AuthorMiddleRsc.MSG_EX_COMMAND_MINUS_POSITION);
				}

				// check the upper limit of the command position
				if (TimeSpan.FromHours(COMMAND_POSITION_LIMIT_BY_HOUR) <= TimeSpan.FromMilliseconds(syncCommand.Position))
				{
					throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_COMMAND_POSITION_OVER_LIMIT, COMMAND_POSITION_LIMIT_BY_HOUR));
				}

				// check the limit count of commands
				if (COMMAND_MAX_COUNT <= commandDictionary.Count)
				{
					throw new MdOverLimitException(string.Format(AuthorMiddleRsc.MSG_EX_ADD_SYNC_COMMAND_MAXCOUNT, COMMAND_MAX_COUNT));
				}

				// check the flow of the scenario
				if ((SyncCommandType.Page != syncCommand.Type) &&
					(0 == commandDictionary.Count))
				{
					throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_FISRT_COMMAND_NOT_PAGE);
				}

				// check the visibility of the reference page of command
				if (!(pageDictionary.ContainsKey(syncCommand.ReferencePageId)))
				{
					throw new MdDataNotFoundException(AuthorMiddleRsc.MSG_EX_PAGE_NOT_FOUND);
				}

				// check the gap between new command and neighbor commands.
				foreach (ISyncCommand command in Commands)
				{
					if ((syncCommand.Position - command.Position) <= 500
						&& (syncCommand.Position - command.Position) >= -500)
					{
						throw new MdOperationForbiddenException(
									string.Format(AuthorMiddleRsc.MSG_EX_ADD_SYNC_COMMAND_TOO_NEAR_NEIGHBOR,
										GetTimeString(syncCommand.Position)
									)
								);
					}
				}

				int commandId = Interlocked.Increment(ref maxCommandId);
				ISyncCommand syncCommandNew = CreateNewSyncCommand(commandId, syncCommand);

				// command is added
				commandDictionary.Add(commandId, syncCommandNew);
			}

			// event occured
			OnSyncCommandForNarrationAdded();
			// dirty flag is ON
			SetDirty(true);
		}


		/// <summary>
		/// Updates sync command.
		/// </summary>
		/// <param name="syncCommand">command information that will be updated.</param>
		public void UpdateSyncCommand(ISyncCommand syncCommand)
		{
			// check the position of the command
			if (0 > syncCommand.Position)
			{
				throw new MdParameterException(AuthorMiddleRsc.MSG_EX_COMMAND_MINUS_POSITION);
			}

			// check the upper limit of the command position
			if (TimeSpan.FromHours(COMMAND_POSITION_LIMIT_BY_HOUR) <= TimeSpan.FromMilliseconds(syncCommand.Position))
			{
				throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_COMMAND_POSITION_OVER_LIMIT, COMMAND_POSITION_LIMIT_BY_HOUR));
			}

			// check the vibility of command
			if (!(commandDictionary.ContainsKey(syncCommand.CommandId)))
			{
				throw new MdDataNotFoundException(AuthorMiddleRsc.MSG_EX_COMMAND_NOT_FOUND);
			}

			// check the visibility of a page to refer
			if (!(pageDictionary.ContainsKey(syncCommand.ReferencePageId)))
			{
				throw new MdDataNotFoundException(AuthorMiddleRsc.MSG_EX_PAGE_NOT_FOUND);
			}

			ISyncCommand destCommand = commandDictionary[syncCommand.CommandId];

			// check the type of a command
			if (destCommand.Type != syncCommand.Type)
			{
				throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_COMMAND_TYPE_NOT_CHANGE);
			}

			// check the position of a command
			if ((destCommand.Position == 0) && (0 < syncCommand.Position))
			{
				throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_FIRST_COMMAND_LIMITS_CHANGE);
			}

			// check the action of a add command when 
			if (syncCommand.Type == SyncCommandType.Page && GetRelationPointerCommand(syncCommand.CommandId, true).Length > 0)
			{
				ISyncPage page = GetSyncPage(syncCommand.ReferencePageId);

				if (page.PageType == SlidePageType.URL || page.PageType == SlidePageType.WMV)
				{
					throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_ADD_SYNC_COMMAND_POINTER_URL_AND_VIDEO);
				}
			}

			// check the gap between new command and neighbor commands.
			foreach (ISyncCommand command in Commands)
			{
				// The command being updated is excluded from its own gap check.
				if ((syncCommand.CommandId != command.CommandId)
					&& ((syncCommand.Position - command.Position) <= 500
						&& (syncCommand.Position - command.Position) >= -500))
				{
					throw new MdOperationForbiddenException(
								string.Format(AuthorMiddleRsc.MSG_EX_ADD_SYNC_COMMAND_TOO_NEAR_NEIGHBOR,
									GetTimeString(syncCommand.Position)
								)
							);
				}
			}

			// Set new values to current command
			((SyncCommand)destCommand).SetReferencePageId(syncCommand.ReferencePageId);
			SetRelationPointerCommandValue(destCommand, syncCommand.Position);

			// Set new value to the pointer command
			if (SyncCommandType.Pointer == destCommand.Type)
			{
				// Set pointer command property
				float tmpX = 0;
				float tmpY = 0;
				PointerColor tmpPointerColor = PointerColor.None;

				// Set X,Y,refFlag property from ISyncCommand
				tmpPointerColor = ((IPointerCommand)syncCommand).Color;
				// A hidden pointer is always stored as 0,0.
				if (tmpPointerColor == PointerColor.None)
				{
					tmpX = 0.0f;
					tmpY = 0.0f;
				}
				else
				{
					tmpX = ((IPointerCommand)syncCommand).X;
					// A visible pointer is clamped to 0.0001..99.9999 so that it fits the 00.0000
					// format. Example: 100 becomes 99.9999.
					if (0.0001 > tmpX)
					{
						tmpX = 0.0001f;
					}
					if (99.9999 < tmpX)
					{
						tmpX = 99.9999f;
					}
					tmpY = ((IPointerCommand)syncCommand).Y;
					if (0.0001 > tmpY)
					{
						tmpY = 0.0001f;
					}
					if (99.9999 < tmpY)
					{
						tmpY = 99.9999f;
					}
				}

				// Set argument from X,Y,flag property
				string argment = string.Format(
					"{0},{1},{2}",
					tmpX.ToString("00.0000", CultureInfo.InvariantCulture),
					tmpY.ToString("00.0000", CultureInfo.InvariantCulture),
					(int)(tmpPointerColor)
					);

				// Set argument property
				((SyncCommand)destCommand).SetArgument(argment);
			}

			// event occured
			OnSyncCommandUpdated(destCommand);
			// dirty flag is ON
			SetDirty(true);
		}


		/// <summary>
		/// Updates sync command list.
		/// </summary>
		/// <param name="raisesEvent">要素の更新終了のイベントを発行するかどうか</param>
		/// <param name="syncCommands">情報が更新されるコマンドの配列</param>
		public void UpdateSyncCommands(bool raisesEvent, ISyncCommand[] syncCommands)
		{
			commandDictionary.Clear();
			foreach (ISyncCommand command in syncCommands)
			{
				ISyncCommand block = (ISyncCommand)command.Clone();
				// A command with id -1 is treated as a new pointer and gets a fresh id. Any other
				// command keeps the id it was given, and a duplicate id throws from Add.
				if (block.CommandId == -1)
				{
					IPointerCommand tmp = ((IPointerCommand)block);
					block = new PointerCommand(Interlocked.Increment(ref maxCommandId), tmp.ReferencePageId,
										tmp.Position, tmp.X, tmp.Y, tmp.Color, tmp.ReferenceCommandId);
				}
				commandDictionary.Add(block.CommandId, block);
			}
			if (raisesEvent)
			{
				// event occured
				OnSyncCommandUpdated(null);
				// dirty flag is ON
				SetDirty(true);
			}
		}


		/// <summary>
		/// Removes sync command.
		/// </summary>
		/// <param name="raisesEvent">raises an event or not</param>
		/// <param name="syncCommandId">id of a command to be removed</param>
		public void RemoveSyncCommand(bool raisesEvent, int syncCommandId)
		{
			if (!(commandDictionary.ContainsKey(syncCommandId)))
			{
				return;
			}

			ISyncCommand target = commandDictionary[syncCommandId];

			// check the position of the sync command
			if ((target.Position == 0) & raisesEvent)
			{
				throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_FIRST_COMMAND_LIMITS_CHANGE);
			}

			// should remove the relation pointer command
			if (target.Type == SyncCommandType.Page)
			{
				// Removing a page command also removes every pointer that refers to it, including
				// hidden pointers.
				ISyncCommand[] temps = GetRelationPointerCommand(syncCommandId, true);
				foreach (ISyncCommand block in temps)
				{
					commandDictionary.Remove(block.CommandId);
				}
			}

			commandDictionary.Remove(syncCommandId);

			// event occured
			if (raisesEvent)
			{
				OnSyncCommandRemoved(target);
				// dirty flag is ON
				SetDirty(true);
			}
		}

		/// <summary>
		/// Get the pointer command that I refer to the page command.
		/// </summary>
		/// <param name="syncCommandId">the target command id.</param>
		/// <param name="hasNone">the flag of the when I get a non pointer command.</param>
		/// <returns>the result of get.</returns>
		public ISyncCommand[] GetRelationPointerCommand(int syncCommandId, bool hasNone)
		{
			ISyncCommand[] syncPointers = SyncCommandFilter(SyncCommandType.Pointer);
			List<ISyncCommand> list = new List<ISyncCommand>();
			foreach (ISyncCommand syncPointerBlock in syncPointers)
			{
				IPointerCommand pointer = (IPointerCommand)syncPointerBlock;
				// With hasNone false, hidden pointers are left out.
				if (pointer.Color != PointerColor.None || hasNone)
				{
					if (pointer.ReferenceCommandId == syncCommandId)
					{
						list.Add(syncPointerBlock);
					}
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Modifies position of pointer command.
		/// </summary>
		/// <param name="sourceDuration">duration of source audio</param>
		public void CheckPointerCommand(long sourceDuration)
		{
			ISyncCommand[] syncPages = SyncCommandFilter(SyncCommandType.Page);
			for (int i = 0; i < syncPages.Length; i++)
			{
				long endTime = GetPageCommandEndTime(syncPages[i].CommandId, sourceDuration);
				ISyncCommand[] syncPointers = GetRelationPointerCommand(syncPages[i].CommandId, true);
				for (int j = 0; j < syncPointers.Length; j++)
				{
					// Pointers that lie before their page or at or after the next page are
					// removed. The last page ends at sourceDuration.
					if (syncPages[i].Position > syncPointers[j].Position ||
						syncPointers[j].Position >= endTime)
					{
						RemoveSyncCommand(false, syncPointers[j].CommandId);
					}
				}
			}
		}

		/// <summary>
		/// Removes all sync commands.
		/// </summary>
		public void ClearSyncCommand()
		{
			commandDictionary.Clear();

			// event occured
			OnSyncCommandCleared();
			// dirty flag is ON
			SetDirty(true);
		}

		/// <summary>
		/// Returns a command object that matches with the given id.
		/// </summary>
		/// <param name="syncCommandId">an id of sync command</param>
		/// <returns>a sync command object</returns>
		public ISyncCommand GetSyncCommand(int syncCommandId)
		{
			try
			{
				return commandDictionary[syncCommandId];
			}
			catch(System.Collections.Generic.KeyNotFoundException)
			{
				return null;
			}
		}

		/// <summary>
		/// Imports scenario script from file.
		/// </summary>
		/// <param name="srcFilePath">a file path of scenario script source</param>
		public void ImportSyncCommandScript(string srcFilePath)
		{
			string getLine;
			bool startedUp = false;
			int casesOfValid = 0;
			int casesOfInvalidPageId = 0;
			int casesOfInvalidScriptFormat = 0;

			string[] scriptColumns;
			TimeSpan scriptTime;
			long scriptPosition;
			SyncCommandType scriptCommandType;
			int scriptCommandReferencePageId;
			float scriptCommandX;
			float scriptCommandY;
			int scriptCommandColorId;
			PointerColor scriptCommandColor;
			int scriptCommandReferenceCommandId;
			string[] scriptCommandArguments;

			// retain scripted commands for sorting
			SortedDictionary<long, ISyncCommand> scriptCommandDictionary 
				= new SortedDictionary<long, ISyncCommand>();

			// maximum pages
			int pageMaximum = pageDictionary.Count;

			try
			{
				using (StreamReader sr = new StreamReader(srcFilePath))
				{
					while (sr.Peek() > -1)
					{
						scriptColumns = new string[0];
						scriptTime = new TimeSpan(0);
						scriptPosition = 0;
						scriptCommandType = SyncCommandType.Unknown;
						scriptCommandReferencePageId = 0;
						scriptCommandX = 0.0f;
						scriptCommandY = 0.0f;
						scriptCommandColorId = 0;
						scriptCommandColor = PointerColor.Blue;
						scriptCommandReferenceCommandId = 0;
						scriptCommandArguments = new string[0];

						getLine = sr.ReadLine();

						// checks file footer
						if (SCRIPT_END_FOOTER == getLine.ToLower())
						{
							break;
						}

						// checks already started up or not
						if (startedUp)
						{
							// split by space character
							scriptColumns = getLine.Split(' ');

							// checks count of columns
							if (scriptColumns.Length != 3)
							{
								casesOfInvalidScriptFormat++;
								continue;
							}

							// checks column position time
							try
							{
								// ParseExact only enforces the H:mm:ss.f shape. TimeSpan.Parse
								// then yields the value. Example: 0:01:02.5 gives 62500 ms.
								DateTime.ParseExact(scriptColumns[0], "H:mm:ss.f", null);
								scriptTime = TimeSpan.Parse(scriptColumns[0]);
								scriptPosition = scriptTime.Ticks / TimeSpan.TicksPerMillisecond;
							}
							catch
							{
								casesOfInvalidScriptFormat++;
								continue;
							}

							// A position past the limit aborts the whole import. Format errors
							// only count the line as invalid and skip it.
							if (scriptTime >= TimeSpan.FromHours(COMMAND_POSITION_LIMIT_BY_HOUR))
							{
								throw new MdOperationForbiddenException(string.Format(AuthorMiddleRsc.MSG_EX_SCRIPT_COMMAND_POS_OVER_LIMIT, COMMAND_POSITION_LIMIT_BY_HOUR));
							}

							// checks column command type
							switch (scriptColumns[1].ToUpper())
							{
								case COMMAND_IDENTIFIER_PAGE:
									scriptCommandType = SyncCommandType.Page;
									break;
								case COMMAND_IDENTIFIER_POINTER:
									scriptCommandType = SyncCommandType.Pointer;
									break;
								default:
									casesOfInvalidScriptFormat++;
									continue;
							}

							// checks column reference id and command arguments
							try
							{
								switch (scriptCommandType)
								{
									// command for page
									case SyncCommandType.Page:
										scriptCommandReferencePageId = int.Parse(scriptColumns[2]);
										break;
									// command for pointer
									case SyncCommandType.Pointer:
										scriptCommandArguments = scriptColumns[2].Split(',');
										// Pointer arguments are x,y,color,page or x,y,page. The
										// page index is always the last field.
										if (scriptCommandArguments.Length != 4 && scriptCommandArguments.Length != 3)
										{
											casesOfInvalidScriptFormat++;
											continue;
										}

										scriptCommandReferencePageId = int.Parse(scriptCommandArguments[scriptCommandArguments.Length - 1]);

										if(scriptCommandArguments.Length == 4)
										{
											scriptCommandColorId = int.Parse(scriptCommandArguments[2]);
											if (scriptCommandColorId < 0 || scriptCommandColorId > 3)
											{
												casesOfInvalidScriptFormat++;
												continue;
											}
											// The reference command is looked up against the
											// commands that exist before import. The final
											// commands are rebuilt after import, and
											// CreateSyncCommand computes the reference again for
											// pointers.
											scriptCommandColor = (PointerColor)(scriptCommandColorId);

											// reference command id to fix later 
											scriptCommandReferenceCommandId = GetReferenceCommandId(scriptPosition);

										}

										scriptCommandX = float.Parse(scriptCommandArguments[0], CultureInfo.InvariantCulture);
										scriptCommandY = float.Parse(scriptCommandArguments[1], CultureInfo.InvariantCulture);

										// Without a color the pointer is hidden and must be 0,0. A
										// visible pointer needs x and y strictly between 0 and 100
										// percent.
										if (scriptCommandColor == PointerColor.None)
										{
											if ((0.0f != scriptCommandX) ||
												(0.0f != scriptCommandY))
											{
												casesOfInvalidScriptFormat++;
												continue;
											}
										}
										else
										{
											if (0.0f >= scriptCommandX || 100.0f <= scriptCommandX ||
												0.0f >= scriptCommandY || 100.0f <= scriptCommandY)
											{
												casesOfInvalidScriptFormat++;
												continue;
											}
										}
										break;
								}
							}
							catch
							{
								casesOfInvalidScriptFormat++;
								continue;
							}

							// checks range of page id
							if (1 > scriptCommandReferencePageId || pageMaximum < scriptCommandReferencePageId)
							{
								casesOfInvalidPageId++;
								continue;
							}

							// all checks are done and creates command object
							ISyncPage[] feasiblePages = this.Pages;
							ISyncCommand scriptCommand = CreateNewSyncCommand(
								scriptCommandType,
								0,
								feasiblePages[scriptCommandReferencePageId - 1].PageId,
								scriptPosition,
								scriptCommandX,
								scriptCommandY,
								scriptCommandColor,
								scriptCommandReferenceCommandId
								);

							try
							{
								// appends command
								scriptCommandDictionary.Add(scriptPosition, scriptCommand);
								casesOfValid++;
							}
							catch (ArgumentException)
							{
								throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_SCRIPT_COMMAND_POSITION_OVERLAPPED);
							}

						}

						// checks file header
						if (SCRIPT_START_HEADER == getLine.ToLower())
						{
							startedUp = true;
						}
					}

					sr.Close();
				}
			}
			catch (MdOperationForbiddenException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_NOT_READ + ex.Message);
			}

			// checks flow of scenario
			if (!(scriptCommandDictionary.ContainsKey(0)))
			{
				throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_SCRIPT_COMMAND_NOT_INCLUDES_FIRST);
			}

			ISyncCommand syncCommand = scriptCommandDictionary[0];
			if ((SyncCommandType.Page != syncCommand.Type) ||
				(0 != syncCommand.Position))
			{
				throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_SCRIPT_COMMAND_NOT_INCLUDES_FIRST);
			}

			// Up to COMMAND_MAX_COUNT commands are allowed, so exactly 500 passes.
			if (COMMAND_MAX_COUNT < scriptCommandDictionary.Count)
			{
				throw new MdOperationForbiddenException(string.Format(AuthorMiddleRsc.MSG_EX_SCRIPT_COMMAND_TOO_MANY, COMMAND_MAX_COUNT));
			}

			// update all commands
			commandDictionary.Clear();
			foreach (var scriptCommandBlock in scriptCommandDictionary)
			{
				// get command id
				int commandId = Interlocked.Increment(ref maxCommandId);

				// createNewSyncCommand param command option
				SyncCommandOption option = ((SyncCommand)scriptCommandBlock.Value).GetCommandOptionClone();
				option.CommandId = commandId;
				ISyncCommand command = CreateSyncCommand(option);
				commandDictionary.Add(command.CommandId, command); 
			}

			// event occured
			OnSyncCommandScriptImported(casesOfValid, casesOfInvalidPageId, casesOfInvalidScriptFormat);
			// dirty flag is ON
			SetDirty(true);
		}

		/// <summary>
		/// Exports scenario script to file.
		/// </summary>
		/// <param name="destFilePath">a file path of scenario script destination</param>
		public void ExportSyncCommandScript(string destFilePath)
		{
			// create position dictionary for page command
			Dictionary<int, int> pageIndexDictionary = GetPageIndexDictionary();

			// get sorted commands list
			ISyncCommand[] commands = this.Commands;

			// writes command to script file
			try
			{
				using (StreamWriter sw = new StreamWriter(destFilePath))
				{
					sw.WriteLine(SCRIPT_START_HEADER);
					foreach (ISyncCommand command in commands)
					{
						// Commands are written with 1-based page indexes, matching the range the
						// import accepts.
						sw.WriteLine(CreateSyncCommandScript(pageIndexDictionary[command.ReferencePageId], command));
					}
					sw.WriteLine(SCRIPT_END_FOOTER);

					sw.Close();
				}
			}
			catch (Exception ex)
			{
				throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_NOT_WRITTEN + ex.Message);
			}
		}

		/// <summary>
		/// Offsets all commands position.
		/// </summary>
		/// <param name="millisecond">offset value</param>
		/// <param name="startMillisecond">an offset value is default zero, it is changed at cut or insert</param>
		public void OffsetSyncCommand(long millisecond, long startMillisecond)
		{
			// acquires a list of command id sorted by position
			int[] commandIds = this.CommandIds();

			// dose position of last command exceeds the maximum? 
			if (0 < millisecond && 0 < commandIds.Length)
			{
				ISyncCommand last = commandDictionary[commandIds[commandIds.Length - 1]];
				// A positive offset is checked against the ten-hour limit before anything moves.
				// The commands are then never left partly shifted. Example: last at 9:59:59.000
				// plus 2000 ms is rejected.
				if (TimeSpan.FromHours(COMMAND_POSITION_LIMIT_BY_HOUR) <= TimeSpan.FromMilliseconds(last.Position + millisecond))
				{
					throw new MdOperationForbiddenException(AuthorMiddleRsc.MSG_EX_OFFSET_COMMAND_POS_OVER_LIMIT);
				}
			}

			if (0 <= millisecond)
			{
				// appending scenario
				foreach (int commandId in commandIds)
				{
					ISyncCommand currentCommand = commandDictionary[commandId];

					// keep zero position
					if (0 != currentCommand.Position)
					{
						// add offset value to position
						if (startMillisecond <= currentCommand.Position)
						{
							((SyncCommand)currentCommand).SetPosition(currentCommand.Position + millisecond);
						}
					}
				}
			}
			else
			{
				int firstPageCommandId = 0;

				// removing scenario
				foreach (int commandId in commandIds)
				{
					ISyncCommand currentCommand = commandDictionary[commandId];
					if (currentCommand.Position >= startMillisecond)
					{
						// establishs next command position to zero
						if (0 >= currentCommand.Position + millisecond)
						{
							// removes current command if it's not a page command
							if (SyncCommandType.Page != currentCommand.Type)
							{
								commandDictionary.Remove(currentCommand.CommandId);
							}
							else
							{
								((SyncCommand)currentCommand).SetPosition(0);

								// removes previous zero position command
								if (0 < firstPageCommandId)
								{
									commandDictionary.Remove(firstPageCommandId);
								}

								firstPageCommandId = currentCommand.CommandId;
							}
						}
						else
						{
							((SyncCommand)currentCommand).SetPosition(currentCommand.Position + millisecond);
						}
					}
				}
			}

			// event occured
			OnSyncCommandOffset();

			// dirty flag is ON
			SetDirty(true);
		}

        /// <summary>
        /// Adjust command position used cut operation.
        /// When synchronization is adjusted, causes inconsistency.
        /// Correction the position of the command and ensures consistency.
        /// </summary>
        /// <param name="startTime">The start of the editing time.</param>
        /// <param name="endTime">End of editing time.</param>
        public void CutCommandPositionAdjust(long startTime, long endTime)
        {
            // 削除対象を特定する
            int[] commandIds = this.CommandIds();
            ISyncCommand command;
            long removeTime = endTime - startTime;
            // 削除されるコマンドの中で最もおしりの位置
            long copyMaxTime = 0;
            // 削除されるコマンドの中で最もおしりのコマンド
            int copyMaxPageCommand = -1;
            int copyMaxPointerCommand = -1;
            // 始点よりも前のコマンドで最もおしりの位置
            long frontMaxTime = -1;
            // 削除するコマンドIDを退避
            List<int> tmpRemoveCommandIds = new List<int>();
            foreach (int id in commandIds)
            {
                command = commandDictionary[id];
                // A command at zero or before the cut start stays in front of the cut. Because the
                // ids come sorted by position, frontMaxTime ends up as the position of the last
                // command in front of the cut, or -1 if there is none.
                if (command.Position == 0 || command.Position < startTime)
                {
                    frontMaxTime = command.Position;
                }
                else if (command.Position <= endTime + 1200)
                {
                    tmpRemoveCommandIds.Add(command.CommandId);
                    if (copyMaxTime < command.Position)
                    {
                        copyMaxTime = command.Position;
                        // Only the latest cut command is tracked. A later page resets the tracked
                        // pointer, so a pointer is kept only when it comes after the kept page, or
                        // when no page was cut.
                        if (command.Type == SyncCommandType.Page)
                        {
                            copyMaxPageCommand = command.CommandId;
                            copyMaxPointerCommand = -1;
                        }
                        else if (command.Type == SyncCommandType.Pointer)
                        {
                            copyMaxPointerCommand = command.CommandId;
                        }
                    }
                }
            }

            // 削除するコマンドが存在するとき
            if (tmpRemoveCommandIds.Count > 0)
            {
                long startPos = startTime;
                if (copyMaxPageCommand != -1)
                {
                    // 残すページコマンド
                    command = commandDictionary[copyMaxPageCommand];
                    // A kept page that lay inside the cut moves to the cut start. One that lay
                    // past the cut end moves back by the cut length. Example: cut 10000..20000,
                    // page at 20500 gives 10500.
                    if (command.Position >= endTime)
                    {
                        startPos = command.Position - removeTime;
                    }
                    // 直前のコマンドと500ms未満の時は 501ms後にずらす
                    if (startPos < frontMaxTime + 500)
                    {
                        startPos = frontMaxTime + 500 + 1;
                        copyMaxPointerCommand = -1;
                    }
                    ((SyncCommand)command).SetPosition(startPos);
                    // The kept pointer goes at least 501 ms after the kept page, which keeps the
                    // neighbour gap rule.
                    startPos += 501;
                }
                if (copyMaxPointerCommand != -1)
                {
                    // 残すポインタコマンド（ページのみ削除時は実行しない）
                    command = commandDictionary[copyMaxPointerCommand];
                    // The pointer moves back by the cut length only if that lands later than the
                    // floor set by the page. Otherwise it takes the floor.
                    if (command.Position >= endTime && startPos < command.Position - removeTime)
                    {
                        startPos = command.Position - removeTime;
                    }
                    // 直前のコマンドと500ms未満の時は 501ms後にずらす
                    if (startPos < frontMaxTime + 500)
                    {
                        startPos = frontMaxTime + 500 + 1;
                    }
                    ((SyncCommand)command).SetPosition(startPos);
                }
                // 削除するコマンドを消す
                foreach (int id in tmpRemoveCommandIds)
                {
                    // 残すページコマンドとポインタコマンドは消さない
                    if (id != copyMaxPageCommand && id != copyMaxPointerCommand)
                    {
                        commandDictionary.Remove(id);
                    }
                }
            }

            // 残ったコマンドの位置を調整する
            int[] remainCommandIds = this.CommandIds();
            foreach (int id in remainCommandIds)
            {
                command = commandDictionary[id];
                // Commands at zero or before the cut start are never shifted.
                if (command.Position != 0 && command.Position >= startTime)
                {
                    // Only commands past the extended cut range move back by the cut length. The
                    // kept commands already have their positions.
                    if (command.Position >= endTime + 1200)
                    {
                        // ページコマンドから500ms以上離して位置を調整する
                        long pos = command.Position - removeTime;
                        if (command.Type == SyncCommandType.Pointer)
                        {
                            IPointerCommand pointer = ((IPointerCommand)command);
                            ISyncCommand page = this.GetSyncCommand(pointer.ReferenceCommandId);
                            // A shifted pointer stays more than 500 ms after its page command.
                            // This assumes ReferenceCommandId names a command that still exists.
                            if (page.Position + 500 > pos)
                            {
                                pos = page.Position + 500 + 1;
                            }
                        }
                        ((SyncCommand)command).SetPosition(pos);
                    }
                }
            }

            // event occured
            OnSyncCommandOffset();

            // dirty flag is ON
            SetDirty(true);
        }

		/// <summary>
		/// Filters commands by command type.
		/// </summary>
		/// <param name="filterType">a command type to select</param>
		/// <returns>result commands</returns>
		public ISyncCommand[] SyncCommandFilter(SyncCommandType filterType)
		{
			List<ISyncCommand> list = new List<ISyncCommand>();
			foreach (ISyncCommand commandBlock in Commands)
			{
				// appends command into return list
				if (commandBlock.Type == filterType)
				{
					list.Add(commandBlock);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// Gets a display duration of a slide which has such a command being executed at a particular time.
		/// </summary>
		/// <param name="commandId">id of a command</param>
		/// <param name="type">type of a command</param>
		/// <param name="sourceDuration">duration of source audio</param>
		/// <returns>duration of slide display</returns>
		public long GetCommandDuration(int commandId, SyncCommandType type, long sourceDuration)
		{
			long ret = sourceDuration;
			if (type == SyncCommandType.Page)
			{
				ret = GetPageCommandDuration(commandId, sourceDuration);
			}
			else
			{
				ret = GetPointerCommandDuration(commandId, sourceDuration);
			}		
			return ret;
		}

		/// <summary>
		/// command timestamp which is lower than current position.
		/// </summary>
		/// <param name="position">editing position</param>
		/// <returns>id of command</returns>
		public int GetReferenceCommandId(long position)
		{
			ISyncCommand[] commands = SyncCommandFilter(SyncCommandType.Page);
			int ret = -1;
			foreach (ISyncCommand command in commands)
			{
				// This relies on the page commands being sorted by position. The result is -1 when
				// no page command lies at or before the position.
				if (command.Position > position)
				{
					break;
				}
				ret = command.CommandId;
			}
			return ret;
		}

        /// <summary>
        /// Gets the end of the every page end time.
        /// </summary>
        /// <param name="targetId">The page ID.</param>
        /// <param name="sourceDuration">The total sound time.</param>
        /// <returns>ページの終了タイム。</returns>
        public long GetPageCommandEndTime(int targetId, long sourceDuration)
        {
            ISyncCommand[] pages = SyncCommandFilter(SyncCommandType.Page);
            long end = sourceDuration;
            for (int i = 0; i < pages.Length; i++)
            {
                if (pages[i].CommandId == targetId)
                {
                    // The last page command ends at sourceDuration. An unknown id also yields
                    // sourceDuration.
                    if (i < pages.Length - 1)
                    {
                        end = pages[i + 1].Position;
                    }
                }
            }
            return end;
        }

        /// <summary>
        /// Get next command.
        /// </summary>
        /// <param name="commandId">a command id</param>
        /// <returns>a command object or null</returns>
        public ISyncCommand GetNextCommand(int commandId)
        {
            ISyncCommand target = GetSyncCommand(commandId);
            for (int i = 0; i < Commands.Length; i++)
            {
                // The first command strictly later than the target is returned. If several
                // commands share the target's position, they are skipped.
                if (Commands[i].Position > target.Position)
                {
                    int blockId = Commands[i].CommandId;
                    return GetSyncCommand(blockId);
                }
            }
            return null;
        }

        /// <summary>
        /// Can the non pointer command be specified.
        /// </summary>
        /// <param name="commandId">The Command ID.</param>
        /// <returns>If you can do it "TRUE", If you not, "False".</returns>
        public bool CanSetNonePointerCommand(int commandId)
        {
            bool ret = true;
            ISyncCommand target = GetSyncCommand(commandId);
            if (target.Type != SyncCommandType.Pointer)
            {
                ret = false;
            }
            else if (((IPointerCommand)target).Color == PointerColor.None) 
            {
                ret = false;
            }
            else
            {
                // A hidden pointer cannot follow another hidden pointer directly. This also
                // assumes commandId exists.
                ISyncCommand next = GetNextCommand(commandId);
                if (next != null 
                    && next.Type == SyncCommandType.Pointer 
                    && ((IPointerCommand)next).Color == PointerColor.None)
                {
                    ret = false;
                }
            }
            return ret;
        }

		#endregion

		#region Events

		/// <summary>
		/// Occurred when the sync command is added.
		/// </summary>
		public event SyncCommandUpdatedEventHandler SyncCommandAdded;

		/// <summary>
		/// Occurred when the sync command is added for narration.
		/// </summary>
		public event EventHandler SyncCommandForNarrationAdded;


		/// <summary>
		/// Occurred when the sync command is updated.
		/// </summary>
		public event SyncCommandUpdatedEventHandler SyncCommandUpdated;

		/// <summary>
		/// Occurred when the sync command is removed.
		/// </summary>
		public event SyncCommandUpdatedEventHandler SyncCommandRemoved;

		/// <summary>
		/// Occurred when all sync commands are removed.
		/// </summary>
		public event EventHandler SyncCommandCleared;

		/// <summary>
		/// Occurred when command is offset.
		/// </summary>
		public event EventHandler SyncCommandOffset;
		#endregion

		#region Properties

		/// <summary>
		/// Gets a list of slides
		/// </summary>
		public ISyncSlide[] Slides
		{
			get
			{
				ISyncSlide[] list = new ISyncSlide[slideDictionary.Count];
				// The copy is in id order, and the script export numbers pages in that order.
				slideDictionary.Values.CopyTo(list, 0);
				return list;
			}
		}

		/// <summary>
		/// Gets a list of slide that will be used to display
		/// </summary>
		public ISyncPage[] Pages
		{
			get
			{
				ISyncPage[] list = new ISyncPage[pageDictionary.Count];
				pageDictionary.Values.CopyTo(list, 0);
				return list;
			}
		}

		/// <summary>
		/// Gets a commands ordered by position
		/// </summary>
		public ISyncCommand[] Commands
		{
			get
			{
				ISyncCommand[] list = new ISyncCommand[commandDictionary.Count];
				commandDictionary.Values.CopyTo(list, 0);

				// sort by position
				List<ISyncCommand> rList = new List<ISyncCommand>();
				rList.AddRange(list);
				// The order comes from the commands' own comparison, which the summary says is by
				// position. Dictionary order is by id.
				rList.Sort();
				ISyncCommand[] sSyncCommands = new ISyncCommand[list.Length];
				rList.CopyTo(sSyncCommands);

				return sSyncCommands;
			}
		}

		/// <summary>
		/// Gets a copy of every command.
		/// </summary>
		public ISyncCommand[] GetSyncCommands()
		{
			List<ISyncCommand> list = new List<ISyncCommand>();
			for (int i = 0; i < Commands.Length; i++)
			{
				list.Add((ISyncCommand)Commands[i].Clone());
			}
			return list.ToArray();
		}

		/// <summary>
		/// Gets a count of slides
		/// </summary>
		public int SlideCount
		{
			get { return slideDictionary.Count; }
		}

		/// <summary>
		/// Gets a count of sildings
		/// </summary>
		public int PageCount
		{
			get { return pageDictionary.Count; }
		}

		/// <summary>
		/// Gets a count of commands
		/// </summary>
		public int CommandCount
		{
			get { return commandDictionary.Count; }
		}

		/// <summary>
		/// Updates sliding which has such an id.
		/// </summary>
		/// <param name="page">one page to update</param>
		public void UpdateSyncPage(ISyncPage page)
		{
			// check a parameter
			if (page == null)
			{
				throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_ARG_NULL, ""));
			}
			// Title, text and note must not be null. A URL is required only for URL pages.
			if (page.Title == null || PAGE_TITLE_MAX_LENGTH < page.Title.Length)
			{
                throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX, AuthorMiddleRsc.SYNC_PAGE_TITLE, PAGE_TITLE_MAX_LENGTH));
			}
			if (page.Text == null || PAGE_TEXT_MAX_LENGTH < page.Text.Length)
			{
                throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX, AuthorMiddleRsc.SYNC_PAGE_TEXT, PAGE_TEXT_MAX_LENGTH));
            }
			if (page.Note == null || PAGE_NOTE_MAX_LENGTH < page.Note.Length)
			{
                throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX, AuthorMiddleRsc.SYNC_PAGE_NOTE, PAGE_NOTE_MAX_LENGTH));
            }

			SyncPage destPage = null;
			// check whether the target slide exists or not
			try
			{
				destPage = (SyncPage)pageDictionary[page.PageId];
			}
			catch (KeyNotFoundException)
			{
				throw new MdDataNotFoundException(AuthorMiddleRsc.MSG_EX_PAGE_NOT_FOUND);
			}

			if (SlidePageType.URL == destPage.PageType)
			{
				if (page.Url == null || PAGE_URL_MAX_LENGTH < page.Url.Length)
				{
                    throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX, AuthorMiddleRsc.SYNC_PAGE_URL, PAGE_URL_MAX_LENGTH));
				}
			}

			// update the information of the page
			destPage.SetPageTitle(page.Title);
			destPage.SetPageText(page.Text);
			destPage.SetPageNote(page.Note);
			if (SlidePageType.URL == destPage.PageType)
			{
				((UrlPage)destPage).SetPageUrl(page.Url);
			}

			// event occured
			OnSyncPageUpdated(destPage);
			// dirty flag is ON
			SetDirty(true);
		}

		/// <summary>
		/// Occurred when information of page is updated
		/// </summary>
		public event SyncPageUpdatedEventHandler SyncPageUpdated;

		/// <summary>
		/// Occurred when scenario script is imported
		/// </summary>
		public event ScriptImportedEventHandler SyncCommandScriptImported;


		/// <summary>
		/// Occurred when slide is deleted
		/// </summary>
		public event EventHandler SlideDeleted;


		/// <summary>
		/// Occurred when information of slide is updated
		/// </summary>
		public event SyncSlideUpdatedEventHandler SyncSlideUpdated;

		/// <summary>
		/// Return a slide object that matches with the given id.
		/// </summary>
		/// <param name="syncSlideId">an id of sync slide</param>
		/// <returns>a sync slide object</returns>
		public ISyncSlide GetSyncSlide(int syncSlideId)
		{
			try
			{
				return slideDictionary[syncSlideId];
			}
			catch(KeyNotFoundException)
			{
				return null;
			}
		}

		/// <summary>
		/// Return a slide object that matches with the given id.
		/// </summary>
		/// <param name="syncPageId">an id of sync slide</param>
		/// <returns>a sync slide object</returns>
		public ISyncPage GetSyncPage(int syncPageId)
		{
			try
			{
				return pageDictionary[syncPageId];
			}
			catch (KeyNotFoundException)
			{
				return null;
			}
		}

		#region SyncPage Order operation

		/// <summary>
		/// Update sync page order.
		/// </summary>
		/// <param name="srcPageOrder">Original order number</param>
		/// <param name="destPageOrder">The align position to move</param>
		public void UpdatePageOrder(int srcPageOrder, int destPageOrder)
		{
			if (srcPageOrder == destPageOrder)
			{
				// It is not necessary to change a page order.
				return;
			}

			// page order range check.
			if (srcPageOrder < 1
				|| destPageOrder < 1
				|| srcPageOrder > pageDictionary.Count
				|| destPageOrder > pageDictionary.Count)
			{
				throw new MdParameterException(AuthorMiddleRsc.MSG_EX_PAGE_ORDER_INVALID);
			}

			ISyncPage[] pages = GetPagesSortedByOrder();
			List<ISyncPage> list = new List<ISyncPage>();

			foreach (ISyncPage p in pages)
			{
				if (p.PageOrder == srcPageOrder)
				{
					((SyncPage)p).SetPageOrder(destPageOrder);
					list.Add(p);
				}
				else
				{
					int adjustment = 0;

					if (p.PageOrder > srcPageOrder)
					{
						adjustment--;
					}

					// Pages between the two orders shift by one toward the freed slot. Example:
					// moving 2 to 5 turns 3,4,5 into 2,3,4.
					if (srcPageOrder > destPageOrder)
					{
						if (p.PageOrder >= destPageOrder)
						{
							adjustment++;
						}
					}
					else
					{
						if (p.PageOrder > destPageOrder)
						{
							adjustment++;
						}
					}

					if (0 != adjustment)
					{
						((SyncPage)p).SetPageOrder(p.PageOrder + adjustment);
						list.Add(p);
					}
				}
			}

			if (list.Count > 0)
			{
				SetDirty(true);
				OnPageOrderUpdated(list.ToArray());
			}

		}

		/// <summary>
		/// Occured when page order is changed.
		/// </summary>
		public event SyncPagesUpdatedEventHandler PageOrderUpdated;



		/// <summary>
		/// Returns sync pages by page order.
		/// </summary>
		/// <returns></returns>
		public ISyncPage[] GetPagesSortedByOrder()
		{
			ISyncPage[] pages = this.Pages;
			List<ISyncPage> list = new List<ISyncPage>();
			list.AddRange(pages);
			list.Sort();
			return list.ToArray();
		}

		#endregion



		#endregion

		#region Private methods
		private void InitMaxId()
		{
			slideDictionary.Clear();
			pageDictionary.Clear();
			commandDictionary.Clear();
			maxPageId = 0;
			maxSlideId = 0;
			maxCommandId = 0;
		}



		/// <summary>
		/// Parses xml of DepoAuthor and initializes list.
		/// </summary>
		protected override void PostLoad()
		{
			base.PostLoad();
			SyncOptionForDepoAuthor op = (SyncOptionForDepoAuthor)option;


			// initalizes variables
			InitMaxId();

			// dispatches from parsing information class to instance of slide
			foreach (SyncSlideOption slideOp in op.Slides)
			{
				// Max ids follow the largest loaded id, so new ids cannot collide with loaded
				// ones.
				if (maxSlideId < slideOp.SlideId)
				{
					Interlocked.Exchange(ref maxSlideId, slideOp.SlideId);
				}
				slideDictionary.Add(slideOp.SlideId, CreateSyncSlide(slideOp));
			}

			// dispatches from parsing class to instance of page
			int pageOrder = 0;
			foreach (SyncPageOption pageOp in op.Pages)
			{
				++pageOrder;
				if (maxPageId < pageOp.PageId)
				{
					Interlocked.Exchange(ref maxPageId, pageOp.PageId);
				}
				ISyncPage page = CreateSyncPage(pageOp);

				((SyncPage)page).SetPageOrder(pageOrder);

				pageDictionary.Add(pageOp.PageId, page);


				((SyncSlide)slideDictionary[pageOp.RefernceSlideId]).AddSyncPage(pageOp.PageNumber, page);
			}

			// dispatches from parsing class to instance of command
			foreach (SyncCommandOption commandOp in op.Commands)
			{
				if (maxCommandId < commandOp.CommandId)
				{
					Interlocked.Exchange(ref maxCommandId, commandOp.CommandId);
				}
				commandDictionary.Add(commandOp.CommandId, CreateSyncCommand(commandOp));
			}

			// see extra option, if it mention page order or page animation count.
			foreach (SyncPageExtra pageExtra in optionExtra.PageExtras)
			{
				// Page order and animation count from the extra option override the order taken
				// from file sequence. The page id must exist, or an exception is thrown.
				SyncPage block = (SyncPage)pageDictionary[pageExtra.PageId];

				block.SetPageOrder(pageExtra.PageOrder);
				block.SetAnimationCount(pageExtra.AnimationCount);
			}
		}

		/// <summary>
		/// Creates instance from parsing information class of slide
		/// </summary>
		/// <param name="slideOption">parsing information class</param>
		/// <returns>instance of slide</returns>
		private ISyncSlide CreateSyncSlide(SyncSlideOption slideOption)
		{
			return new SyncSlide(slideOption, Path.Combine(projectPath, syncFolderLowerPath));
		}

		/// <summary>
		/// Creates parsing information class from information of DepoAuthor
		/// </summary>
		protected override void PreSave()
		{
			base.PreSave();

			// creates position dictionary of slides and pages
			Dictionary<int, int> slideIndexDictionary = GetSlideIndexDictionary();
			Dictionary<int, int> pageIndexDictionary = GetPageIndexDictionary();

			SyncOptionForDepoAuthor op = (SyncOptionForDepoAuthor)option;

			// dispatches instance of slide to parsing information class
			SyncSlideOption[] slideOptions = new SyncSlideOption[slideDictionary.Count];
			int slideIndexFor = 0;
			foreach (ISyncSlide slide in Slides)
			{
				slideOptions[slideIndexFor] = ((SyncSlide)slide).GetSlideOptionClone();
				// Ids are renumbered 1..n in dictionary order when saved. References are mapped
				// with the same tables so that they stay consistent.
				slideOptions[slideIndexFor].SlideId = slideIndexDictionary[slideOptions[slideIndexFor].SlideId];
				slideIndexFor++;
			}
			op.Slides = slideOptions;

			// dispatches instance of page to parsing information class
			SyncPageOption[] pageOptions = new SyncPageOption[pageDictionary.Count];
			SyncPageExtra[] pageExtras = new SyncPageExtra[pageDictionary.Count];
			int pageIndexFor = 0;
			foreach (ISyncPage page in Pages)
			{
				pageOptions[pageIndexFor] = ((SyncPage)page).GetPageOptionClone();
				pageOptions[pageIndexFor].PageId = pageIndexDictionary[pageOptions[pageIndexFor].PageId];

				pageOptions[pageIndexFor].RefernceSlideId = slideIndexDictionary[pageOptions[pageIndexFor].RefernceSlideId];

				// add extra data
				pageExtras[pageIndexFor] = new SyncPageExtra();
				pageExtras[pageIndexFor].PageId = pageOptions[pageIndexFor].PageId;
				pageExtras[pageIndexFor].PageOrder = page.PageOrder;
				pageExtras[pageIndexFor].AnimationCount = page.OriginalAnimationCount;

				++pageIndexFor;
			}
			op.Pages = pageOptions;
			optionExtra.PageExtras = pageExtras;

			// dispatches instance of command to parsing information class
			SyncCommandOption[] commandOptions = new SyncCommandOption[commandDictionary.Count];
			int commandIndexFor = 0;
			foreach (ISyncCommand command in Commands)
			{
				commandOptions[commandIndexFor] = ((SyncCommand)command).GetCommandOptionClone();
				// Command ids are saved as 1..n in position order.
				commandOptions[commandIndexFor].CommandId = commandIndexFor + 1;
				commandOptions[commandIndexFor].ReferencePageId = pageIndexDictionary[commandOptions[commandIndexFor].ReferencePageId];
				commandIndexFor++;
			}
			op.Commands = commandOptions;
		}

		/// <summary>
		/// Creates command instance
		/// </summary>
		/// <param name="commandOption"></param>
		/// <returns></returns>
		private ISyncCommand CreateSyncCommand(SyncCommandOption commandOption)
		{
			ISyncCommand ret = null;
			string name = commandOption.Name;
			switch (name)
			{
				// Command names 1 to 4 choose the type. Any other name gives null.
				case "1":
					ret = new PageCommand(commandOption);
					break;
				case "2":
					// For pointers, the reference page command is found among the commands loaded
					// so far. Commands are saved in position order, so the earlier pages are
					// present.
					int referenceCommandId = GetReferenceCommandId(commandOption.Position);
					ret = new PointerCommand(commandOption, referenceCommandId);
					break;
				case "3":
					ret = new AnimationCommand(commandOption);
					break;
				case "4":
					ret = new AnimationResetCommand(commandOption);
					break;
				
			}
			return ret;
		}

		/// <summary>
		/// Creates instance of each type of page
		/// </summary>
		/// <param name="pageOption"></param>
		/// <returns>instance of page</returns>
		private ISyncPage CreateSyncPage(SyncPageOption pageOption)
		{
			ISyncPage ret = null;
			switch (slideDictionary[pageOption.RefernceSlideId].SlideType)
			{
				case SlidePageType.PPT:
					ret = new PptPage(pageOption);
					break;
				case SlidePageType.IMG:
					ret = new ImgPage(pageOption);
					break;
				case SlidePageType.XDW:
					ret = new XdwPage(pageOption);
					break;
				case SlidePageType.URL:
					ret = new UrlPage(pageOption);
					break;
				case SlidePageType.WMV:
					ret = new WmvPage(pageOption);
					break;
			} 
			return ret;
		}

		private void ImportSlideCallback(IAsyncResult ar)
		{
			ImportSlideCaller current = (ImportSlideCaller)ar.AsyncState;
			Exception exception = null;
			try
			{
				current.EndInvoke(ar);
			}
			catch (Exception ex)
			{
				exception = ex;
			}
			finally
			{
				// The flag is released before the completion event is raised, so a handler may
				// start a new import.
				Interlocked.Exchange(ref _usingAsync, 0);
			}

			if (ImportSlideCompleted != null)
			{
				ImportSlideCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(exception, false, null));
			}

		}


		private delegate void ImportSlideCaller(ISyncSlide[] slides, String pageTitle);

		private void ImportSlide(ISyncSlide[] slides, String pageTitle)
		{
			float p = 0f;
			foreach (ISyncSlide s in slides)
			{
				p = p + (100f / slides.Length);

				ISyncSlide the = s;

				try
				{
					// The page limit is checked before each slide. Failures are reported per slide
					// through the progress event and do not stop the loop.
					if ((MAX_PAGE_COUNT - pageDictionary.Count) <= 0)
					{
						throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_IMPORT_PAGE_OVER);
					}

					// imports slides to project
					the = ImportSlide(s);

					// Adds imported slides to SyncData
					AddSyncSlide(the, pageTitle);

					// data change
					SetDirty(true);

					if (ImportSlideProgressChanged != null)
					{
						ImportSlideProgressChanged(this, new ImportSlideProgressChangedEventArgs(the, null, Convert.ToInt32(p), null));
					}
				}
				catch (Exception ex)
				{
					if (ImportSlideProgressChanged != null)
					{
						ImportSlideProgressChanged(this, new ImportSlideProgressChangedEventArgs(the, ex, Convert.ToInt32(p), null));
					}
				}

			}
		}

		
		private void AddSyncSlide(ISyncSlide slide, String pageTitle)
		{
			int newSlideId = Interlocked.Increment(ref maxSlideId);
			((SyncSlide)slide).SetSlideId(newSlideId);

			// add scenario
			slideDictionary.Add(slide.SlideId, slide);

			// add page
			foreach (ISyncPage page in slide.Pages)
			{
				int newPageId = Interlocked.Increment(ref maxPageId);
				// New pages are appended after all existing pages in order.
				int newPageOrder = pageDictionary.Count + 1;

				((SyncPage)page).SetPageId(newPageId);
				((SyncPage)page).SetPageOrder(newPageOrder);
                // A given title replaces the imported title and clears the text and note.
                if (pageTitle != null)
                {
                    ((SyncPage)page).SetPageTitle(pageTitle);
                    ((SyncPage)page).SetPageText(string.Empty);
                    ((SyncPage)page).SetPageNote(string.Empty);
                }
				pageDictionary.Add(page.PageId, page);
			}
		}


		/// <summary>
		/// The method imports from a slide from a file into a project
		/// </summary>
		/// <param name="slide">import target</param>
		/// <returns></returns>
		private ISyncSlide ImportSlide(ISyncSlide slide)
		{
			// check a parameter
			if (slide == null) {
				throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_ARG_NULL, ""));
			}
			// A slide title may be up to 255 characters, unlike the 127-character page title.
			if (slide.Title == null || 255 < slide.Title.Length) {
				throw new MdParameterException(string.Format(AuthorMiddleRsc.MSG_EX_INVALID_STRING_LENGTH_MAX, AuthorMiddleRsc.SYNC_SLIDE_TITLE, 255));
			}

			// instance of imported slide
			ISyncSlide ret = null;

			// conversion class
			ISlideImporter importer = null;

			// scheduled maximum of slides
			int maxSlideNumber = (MAX_PAGE_COUNT - pageDictionary.Count);
			// The importer receives the number of pages still allowed.
			if (0 == maxSlideNumber) {
				throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_IMPORT_PAGE_OVER);
			}

			// create slide folder
			string slideFolderPath = Path.Combine(projectPath, syncFolderLowerPath);
			string destFolderPath = null;

			switch (slide.SlideType)
			{
				// check whether support slide file type
				case SlidePageType.PPT:
					// create folder
					destFolderPath = CreateDestFolder(slideFolderPath);

					importer = new PptImporter(destFolderPath);
					try
					{
						ret = importer.Import(slide, maxSlideNumber);
					}
					catch
					{
						// A failed import removes its new folder. URL slides create no folder.
						DeleteDestFolder(destFolderPath);
						throw;
					}
					break;
				case SlidePageType.IMG:
					// create folder
					destFolderPath = CreateDestFolder(slideFolderPath);

					importer = new ImageImporter(destFolderPath);
					try
					{
						ret = importer.Import(slide, maxSlideNumber);
					}
					catch
					{
						DeleteDestFolder(destFolderPath);
						throw;
					}
					break;
				case SlidePageType.XDW:
					// create folder
					destFolderPath = CreateDestFolder(slideFolderPath);

					importer = new XdwImporter(destFolderPath);
					try
					{
						ret = importer.Import(slide, maxSlideNumber);
					}
					catch
					{
						DeleteDestFolder(destFolderPath);
						throw;
					}
					break;
				case SlidePageType.URL:
					importer = new UrlImporter();
					ret = importer.Import(slide, maxSlideNumber);
					break;
				case SlidePageType.WMV:
					// create folder
					destFolderPath = CreateDestFolder(slideFolderPath);

					importer = new WmvImporter(destFolderPath);
					try
					{
						ret = importer.Import(slide, maxSlideNumber);
					}
					catch
					{
						DeleteDestFolder(destFolderPath);
						throw;
					}
					break;
			}
			return ret;
		}

		/// <summary>
		/// The method delete new folder.
		/// </summary>
		/// <param name="destFolderPath">folder path</param>
		private void DeleteDestFolder(string destFolderPath)
		{
			// remove new folder
			try
			{
				Directory.Delete(destFolderPath, true);
			}
			catch
			{
			}

			string parent = System.IO.Path.GetDirectoryName(destFolderPath);
			// if sync folder without file, remove sync folder.
			if (System.IO.Directory.GetFileSystemEntries(parent).Length == 0)
			{
				try
				{
					Directory.Delete(parent);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// The method create new folder.
		/// </summary>
		/// <param name="syncFolderPath">sync folder path</param>
		/// <returns>new folder path</returns>
		private string CreateDestFolder(string syncFolderPath)
		{
			// create sync folder
			if (!(Directory.Exists(syncFolderPath)))
			{
				Directory.CreateDirectory(syncFolderPath);
			}

			// create folder
			string destFolderPath = null;
			int nonExistingFileCount = 0;
			do
			{
				++nonExistingFileCount;
				// Folder names start just past maxSlideId and skip any name already taken.
				destFolderPath = Path.Combine(syncFolderPath, (maxSlideId + nonExistingFileCount).ToString());
			} while ((Directory.Exists(destFolderPath)) ||
						(File.Exists(destFolderPath)));
			Directory.CreateDirectory(destFolderPath);

			return destFolderPath;
		}

		/// <summary>
		/// Event occured
		/// </summary>
		private void OnSlideDeleted()
		{
			if (SlideDeleted != null)
			{
				SlideDeleted(this, new EventArgs());
			}

		}

		
		/// <summary>
		/// Method delete page
		/// </summary>
		/// <param name="slideId">id of deleted slide</param>
		private void DeleteSyncPage(int slideId)
		{
			ISyncSlide deletedSlide = slideDictionary[slideId];

			// refer all pages in slide
			int[] copyPageHolder = new int[deletedSlide.Pages.Length];
			for (int i = 0; i < copyPageHolder.Length; i++)
			{
				copyPageHolder[i] = deletedSlide.Pages[i].PageId;
			}

			// clear the page lists of the slides
			((SyncSlide)deletedSlide).ClearSyncPage();

			// remove the pages from sync page dictionary in a data
			foreach (int pageId in copyPageHolder)
			{
				pageDictionary.Remove(pageId);
			}
		}

		/// <summary>
		/// Method delete command
		/// </summary>
		/// <param name="slideId">id of deleted slide</param>
		private void DeleteSyncCommand(int slideId)
		{
            bool refarenceTop = false;
            // want to refer to commands list
            int[] holderSyncCommands = new int[commandDictionary.Count];
            commandDictionary.Keys.CopyTo(holderSyncCommands, 0);
			//remove commands for deleted slide
			foreach (int syncCommandId in holderSyncCommands)
			{
				ISyncCommand syncCommand = commandDictionary[syncCommandId];
				int pageId = syncCommand.ReferencePageId;
                // Commands are removed when their page belongs to the deleted slide. Pages are
                // removed later, in DeleteSyncPage, so this lookup must come first.
                if (pageDictionary[pageId].ParentSlideId == slideId)
                {
                    if (syncCommand.Position == 0)
                    {
                        refarenceTop = true;
                    }
                    commandDictionary.Remove(syncCommandId);
                }
			}
            // not find the command that reference to page of top, 
            // find the top command; change the command that that reference to page of top.
            if (refarenceTop)
            {
                foreach (ISyncCommand syncCommad in this.Commands)
                {
                    if (SyncCommandType.Page == syncCommad.Type)
                    {
                        SyncCommandOption option = ((SyncCommand)syncCommad).GetCommandOptionClone();
                        option.Position = 0;
                        int commandId = Interlocked.Increment(ref maxCommandId);
                        option.CommandId = commandId;
                        IPageCommand pageCommand = new PageCommand(option);
                        commandDictionary.Add(option.CommandId, pageCommand);
                        return;
                    }

                }
            }
		}


		/// <summary>
		/// Event occurs when slide is updated.
		/// </summary>
		protected void OnSyncSlideUpdated(ISyncSlide slide)
		{
			if (SyncSlideUpdated != null)
			{
				SyncSlideUpdated(this, new SyncSlideUpdatedEventArgs(slide));
			}
		}

		#region sync command operation feild

		/// <summary>
		/// Event occurs when command is added.
		/// </summary>
		/// <param name="newSyncCommand">added command</param>
		protected void OnSyncCommandAdded(ISyncCommand newSyncCommand)
		{
			if (SyncCommandAdded != null)
			{
				SyncCommandAdded(this, new SyncCommandUpdatedEventArgs(newSyncCommand));
			}
		}

		/// <summary>
		/// Event occurs when command is added for narration.
		/// </summary>
		protected void OnSyncCommandForNarrationAdded()
		{
			if (SyncCommandForNarrationAdded != null)
			{
				SyncCommandForNarrationAdded(this, new EventArgs());
			}
		}

		/// <summary>
		/// Creates new command corresponding position. 
		/// </summary>
		/// <returns>object of command instance</returns>
		private ISyncCommand CreateNewSyncCommand(int newCommandId, ISyncCommand syncCommand)
		{
			ISyncCommand syncCommandNew = null;

			// The first command added to an empty list is always made a page command at zero,
			// whatever type or position was given.
			if (0 < commandDictionary.Count)
			{
				switch (syncCommand.Type)
				{
					case SyncCommandType.Page:
						syncCommandNew = new PageCommand(
							newCommandId,
							syncCommand.ReferencePageId,
							syncCommand.Position);
						break;
					case SyncCommandType.Pointer:
						// Set X,Y,refFlag property from ISyncCommand
						float tmpX = 0;
						float tmpY = 0;
						PointerColor tmpPointerColor = ((IPointerCommand)syncCommand).Color;
						// Pointer coordinates get the same clamping as in UpdateSyncCommand. The
						// reference is the last page command at or before the position.
						if (tmpPointerColor == PointerColor.None)
						{
							tmpX = 0.0f;
							tmpY = 0.0f;
						}
						else
						{
							tmpX = ((IPointerCommand)syncCommand).X;
							if (0.0001f > tmpX)
							{
								tmpX = 0.0001f;
							}
							if (99.9999f < tmpX)
							{
								tmpX = 99.9999f;
							}
							tmpY = ((IPointerCommand)syncCommand).Y;
							if (0.0001f > tmpY)
							{
								tmpY = 0.0001f;
							}
							if (99.9999f < tmpY)
							{
								tmpY = 99.9999f;
							}
						}
						// Set referrence command id
						int referenceCommandId = GetReferenceCommandId(syncCommand.Position);

						// Create new SyncCommand
						syncCommandNew = new PointerCommand(
							newCommandId,
							syncCommand.ReferencePageId,
							syncCommand.Position,
							tmpX,
							tmpY,
							tmpPointerColor,
							referenceCommandId);
						break;
				}
			}
			else
			{
				syncCommandNew = new PageCommand(newCommandId, syncCommand.ReferencePageId, 0);
			}
			return syncCommandNew;
		}

		/// <summary>
		/// Outputs timestamp string of sync command.
		/// </summary>
		/// <param name="millisecond">position</param>
		/// <returns>string of H:mm:ss.f</returns>
		private string GetTimeString(long millisecond)
		{
			// The time is rendered as a time of day, so it is valid below 24 hours. Positions stay
			// under ten hours.
			DateTime dateTime = new DateTime(millisecond * TimeSpan.TicksPerMillisecond);
			return dateTime.ToString("H:mm:ss.f");
		}

		/// <summary>
		/// Event occurs when command is updated.
		/// </summary>
		/// <param name="target">id of updated command</param>
		protected void OnSyncCommandUpdated(ISyncCommand target)
		{
			if (SyncCommandUpdated != null)
			{
				SyncCommandUpdated(this, new SyncCommandUpdatedEventArgs(target));
			}
		}

		/// <summary>
		/// Updates command position.
		/// If the target command is page command, also updates pointer command position.
		/// </summary>
		/// <param name="target">targetCommand</param>
		/// <param name="position">new position</param>
		private void SetRelationPointerCommandValue(ISyncCommand target, long position)
		{
			if (target.Type == SyncCommandType.Page)
			{
				ISyncCommand[] pointers = GetRelationPointerCommand(target.CommandId, true);
				foreach (ISyncCommand pointer in pointers)
				{
					PointerCommand temp = (PointerCommand)pointer;
					// Pointers tied to a moved page command shift by the same delta and follow its
					// page. This must run before the page's own position changes, because the
					// delta reads target.Position.
					temp.SetPosition(temp.Position + (position - target.Position));
					temp.SetReferencePageId(target.ReferencePageId);
				}
			}
			((SyncCommand)target).SetPosition(position);
		}

		/// <summary>
		/// Event occurs when command is removed.
		/// </summary>
		/// <param name="target">id of a removed command</param>
		protected void OnSyncCommandRemoved(ISyncCommand target)
		{
			if (SyncCommandRemoved != null)
			{
				SyncCommandRemoved(this, new SyncCommandUpdatedEventArgs(target));
			}
		}

		/// <summary>
		/// Event occurs when all commands are removed.
		/// </summary>
		protected void OnSyncCommandCleared()
		{
			if (SyncCommandCleared != null)
			{
				SyncCommandCleared(this, new EventArgs());
			}
		}

		/// <summary>
		/// Event occurs when script is import.
		/// </summary>
		protected void OnSyncCommandScriptImported(int casesOfValid, int casesOfInvalidPageId, int casesOfInvalidScriptFormat)
		{
			if (SyncCommandScriptImported != null)
			{
				SyncCommandScriptImported(this, new ScriptImportedEventArgs(casesOfValid, casesOfInvalidPageId, casesOfInvalidScriptFormat));
			}
		}

		/// <summary>
		/// Creates new command corresponding position. 
		/// </summary>
		/// <returns>object of command instance</returns>
		private ISyncCommand CreateNewSyncCommand(
			SyncCommandType commandType, 
			int commandId, 
			int pageId, 
			long position,
			float X,
			float Y,
			PointerColor pColor,
			int referenceCommandId)
		{
			ISyncCommand syncCommandNew = null;
			switch (commandType)
			{
				case SyncCommandType.Page:
					syncCommandNew = new PageCommand(
						commandId,
						pageId,
						position);
					break;
				case SyncCommandType.Pointer:
					// Create new SyncCommand
					syncCommandNew = new PointerCommand(
						commandId,
						pageId,
						position,
						X,
						Y,
						pColor,
						referenceCommandId);
					break;
				
			}
			return syncCommandNew;
		}

		/// <summary>
		/// Outputs position string of sync command.
		/// </summary>
		/// <param name="millisecond">position</param>
		/// <returns>string of HH:mm:ss.f</returns>
		private string GetPositionString(long millisecond)
		{
			DateTime dateTime = new DateTime(millisecond * TimeSpan.TicksPerMillisecond);
			// Export writes HH with two digits. The import pattern H also accepts that.
			return dateTime.ToString("HH:mm:ss.f");
		}

		/// <summary>
		/// Creates page dictionary for export
		/// </summary>
		/// <returns>dictionary ok page</returns>
		private Dictionary<int, int> GetPageIndexDictionary()
		{
			Dictionary<int, int> dictionary = new Dictionary<int, int>();

			ISyncPage[] pages = this.Pages;
			for (int i = 0; i < pages.Length; i++)
			{
				dictionary.Add(pages[i].PageId, i + 1);
			}

			return dictionary;
		}

		/// <summary>
		/// Creates slide dictionary for export
		/// </summary>
		/// <returns>dictionary of slide</returns>
		private Dictionary<int, int> GetSlideIndexDictionary()
		{
			Dictionary<int, int> dictionary = new Dictionary<int, int>();

			ISyncSlide[] slides = this.Slides;
			for (int i = 0; i < slides.Length; i++)
			{
				dictionary.Add(slides[i].SlideId, i + 1);
			}

			return dictionary;
		}

		/// <summary>
		/// Creates a command script.
		/// </summary>
		/// <param name="pageIndex">a sliding index of a sliding affected by a command</param>
		/// <param name="command">a command</param>
		/// <returns>a command script</returns>
		private string CreateSyncCommandScript(int pageIndex, ISyncCommand command)
		{
			string ret = null;
			ret += GetPositionString(command.Position);
			ret += ' ';
			switch (command.Type)
			{
				case SyncCommandType.Page:
					ret += COMMAND_IDENTIFIER_PAGE;
					ret += ' ';
					break;
				case SyncCommandType.Pointer:
					ret += COMMAND_IDENTIFIER_POINTER;
					ret += ' ';
					// The pointer argument already holds x,y,color, so the line reads
					// x,y,color,page.
					ret += command.Argument;
					ret += ',';
					break;
			}
			ret += pageIndex.ToString();
			return ret;
		}

		/// <summary>
		/// Event occurs when command is offset.
		/// </summary>
		protected void OnSyncCommandOffset()
		{
			if (SyncCommandOffset != null)
			{
				SyncCommandOffset(this, new EventArgs());
			}
		}

		/// <summary>
		/// Returns contains a array of all commands id ranged ascending order.
		/// </summary>
		/// <returns>array of all commands id</returns>
		private int[] CommandIds()
		{
			ISyncCommand[] commands = this.Commands;
			int[] ret = new int[commands.Length];
			for (int i = 0; i < ret.Length; i++)
			{
				ret[i] = commands[i].CommandId;
			}
			return ret;
		}

		/// <summary>
		/// gets a display duration of a slide
		/// </summary>
		/// <param name="commandId">id of page command</param>
		/// <param name="sourceDuration">duration of source audio</param>
		/// <returns>duration of slide display</returns>
		private long GetPageCommandDuration(int commandId, long sourceDuration)
		{
			ISyncCommand[] pages = SyncCommandFilter(SyncCommandType.Page);
			long ret = sourceDuration;
			for (int i = 0; i < pages.Length; i++)
			{
				if (pages[i].CommandId == commandId)
				{
					if (i < pages.Length - 1)
					{
						ret = pages[i + 1].Position - pages[i].Position;
					}
					else
					{
						ret = sourceDuration - pages[i].Position;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Gets the timelime of pointer which is display correspond with startTime and endTime
		/// </summary>
		/// <param name="commandId">id of pointer command</param>
		/// <param name="sourceDuration">duration of source audio</param>
		/// <returns>timerange of pointer</returns>
		private long GetPointerCommandDuration(int commandId, long sourceDuration)
		{
			ISyncCommand[] pointers = SyncCommandFilter(SyncCommandType.Pointer);
			long ret = sourceDuration;
			for (int i = 0; i < pointers.Length; i++)
			{
				//Get the phase about the specified pointer command.
				if (pointers[i].CommandId == commandId)
				{
					IPointerCommand ptr = (IPointerCommand)pointers[i];
					long end = GetPageCommandEndTime(ptr.ReferenceCommandId, sourceDuration);
					//Judgment pointer of leap into next page 
					if (i < pointers.Length - 1)
					{
						//Not a page in the movie that had a pointer, without being erased.
						if (end > pointers[i + 1].Position)
						{
							ret = pointers[i + 1].Position - ptr.Position;
						}
						else
						{
							ret = end - ptr.Position;
						}
					}
					else
					{
						ret = end - ptr.Position;
					}
				}
			}
			return ret;
		}

		#endregion

		#region page operation feild

		/// <summary>
		/// Event occurs when page is updated.
		/// </summary>
		private void OnSyncPageUpdated(ISyncPage page)
		{
			if (SyncPageUpdated != null)
			{
				SyncPageUpdated(this, new SyncPageUpdatedEventArgs(page));
			}
		}
		#endregion

		#region sync page order operation feild

		/// <summary>
		/// Update SyncPage Order.
		/// </summary>
		private void UpdatePageOrder()
		{
			ISyncPage[] pages = GetPagesSortedByOrder();
			List<ISyncPage> list = new List<ISyncPage>();

			for (int idx = 0; idx < pages.Length; idx++)
			{
				// After a delete, the orders close up to 1..n, keeping the relative sequence.
				int newOrder = idx + 1;

				ISyncPage p = pages[idx];

				if (p.PageOrder != newOrder)
				{
					((SyncPage)p).SetPageOrder(newOrder);
					list.Add(p);
				}
			}

			if (list.Count > 0)
			{
				SetDirty(true);
				OnPageOrderUpdated(list.ToArray());
			}
		}

		/// <summary>
		/// Occured when page order is changed.
		/// </summary>
		/// <param name="pages"></param>
		private void OnPageOrderUpdated(ISyncPage[] pages)
		{
			if (PageOrderUpdated != null)
			{
				PageOrderUpdated(this, new SyncPagesUpdatedEventArgs(pages));
			}
		}
		#endregion

		#endregion
	}
}
