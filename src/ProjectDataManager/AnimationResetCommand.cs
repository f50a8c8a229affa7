/*
 * A synchronisation command of type AnimationReset, built from an existing option or from an id, a
 * page and a position, with an empty argument.
 */
using System;

using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager {
	public class AnimationResetCommand : SyncCommand, IAnimationResetCommand {
		public AnimationResetCommand(SyncCommandOption commandOption)
			: base(commandOption)
		{
		}
		public AnimationResetCommand(int commandId, int pageId, long position)
			: base(null)
		{
			commandOption = new SyncCommandOption();
			commandOption.CommandId = commandId;
			commandOption.ReferencePageId = pageId;
			commandOption.Name = this.Name;
			commandOption.Position = position;
			commandOption.Argument = "";
		}
		public override SyncCommandType Type {
			get { return SyncCommandType.AnimationReset; }
		}
		public override object Clone()
		{
			// The option is copied rather than shared, so changing the copy's position or argument
			// leaves this command untouched; the status is carried over.
			AnimationResetCommand copyCommand = new AnimationResetCommand(GetCommandOptionClone());
			copyCommand.SetStatus(base.commandStatus);
			return copyCommand;
		}
	}
}
