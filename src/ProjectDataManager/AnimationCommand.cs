/*
 * A synchronisation command of type Animation. It either wraps an existing SyncCommandOption or
 * builds a fresh one from an id, a page and a position, and it clones into an independent copy
 * that keeps the status.
 */
using System;

using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager {
	public class AnimationCommand : SyncCommand, IAnimationCommand {
		public AnimationCommand(SyncCommandOption commandOption)
			: base(commandOption)
		{
		}
		public AnimationCommand(int commandId, int pageId, long position)
			: base(null)
		{
			commandOption = new SyncCommandOption();
			commandOption.CommandId = commandId;
			commandOption.ReferencePageId = pageId;
			// Name is derived from Type, so this stores the numeric Animation value as text.
			commandOption.Name = this.Name;
			commandOption.Position = position;
			commandOption.Argument = "";
		}
		public override SyncCommandType Type {
			get { return SyncCommandType.Animation; }
		}
		public override object Clone()
		{
			AnimationCommand copyCommand = new AnimationCommand(GetCommandOptionClone());
			copyCommand.SetStatus(commandStatus);
			return copyCommand;
		}
	}
}
