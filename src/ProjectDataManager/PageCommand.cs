/*
 * A synchronisation command of type Page, which switches pages. It wraps or builds a
 * SyncCommandOption and clones into an independent copy that keeps its status.
 */
using System;

using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager {
	/// <summary>
	/// Command for switiching pages
	/// </summary>
	public class PageCommand : SyncCommand, IPageCommand {
		public PageCommand(SyncCommandOption commandOption)
			: base(commandOption)
		{
		}
		public PageCommand(int commandId, int pageId, long position)
			: base(null)
		{
			commandOption = new SyncCommandOption();
			commandOption.CommandId = commandId;
			commandOption.ReferencePageId = pageId;
			commandOption.Name = this.Name;
			commandOption.Position = position;
			// Page commands take no argument; the empty string keeps Argument non-null.
			commandOption.Argument = "";
		}
		public override SyncCommandType Type {
			get { return SyncCommandType.Page; }
		}
		public override object Clone()
		{
			PageCommand copyCommand = new PageCommand(GetCommandOptionClone());
			copyCommand.SetStatus(commandStatus);
			return copyCommand;
		}
	}
}
