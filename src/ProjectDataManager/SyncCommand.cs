/*
 * Shared base for the synchronisation commands. Each subclass supplies Type, and Name is derived
 * from it. All the data lives in one SyncCommandOption, which the read-only properties expose and
 * the internal setters change. Commands sort by Position, and GetCommandOptionClone lets
 * subclasses build independent copies.
 */
using System;

using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager {
	/// <summary>
	/// Base class for commands
	/// </summary>
	public abstract class SyncCommand : ISyncCommand, IComparable<ISyncCommand>, ICloneable {
		protected SyncCommandOption commandOption;
		/// <summary>
		/// Starts as Unknown, so IsValid stays false until SetStatus assigns Valid.
		/// </summary>
		protected CommandStatus commandStatus = CommandStatus.Unknown;
		public SyncCommand(SyncCommandOption commandOption)
		{
			this.commandOption = commandOption;
		}

		public int CommandId {
			get { return commandOption.CommandId; }
		}
		public long Position {
			get { return commandOption.Position; }
		}
		public string Name {
			// The text is the enum's integer value, not its name.
			get { return ((int)Type).ToString(); }
		}
		public string Argument {
			get { return commandOption.Argument; }
		}
		public int ReferencePageId {
			get { return commandOption.ReferencePageId; }
		}
		public CommandStatus Status {
			get { return this.commandStatus; }
		}
		public bool IsValid {
			get { return commandStatus == CommandStatus.Valid; }
		}
		public long Duration { get; set; }

		//ISyncCommand
		public abstract SyncCommandType Type { get; }

		//ICloneable
		public abstract object Clone();

		//IComparable of ISyncCommand
		public int CompareTo(ISyncCommand other)
		{
			// A null other sorts before this command. Otherwise only the sign of the position
			// difference counts, so commands at equal positions compare as equal.
			if (other == null)
				return 1;
			if (this.Position - other.Position > 0)
				return 1;
			if (this.Position - other.Position == 0)
				return 0;
			return -1;
		}
		#region internal Member
		protected internal SyncCommandOption GetCommandOptionClone()
		{
			// A new option object, so setters on the clone never touch this command's option.
			return new SyncCommandOption {
				Argument = commandOption.Argument,
				CommandId = commandOption.CommandId,
				Name = commandOption.Name,
				Position = commandOption.Position,
				ReferencePageId = commandOption.ReferencePageId
			};
		}
		protected internal void SetReferencePageId(int pageId)
		{
			this.commandOption.ReferencePageId = pageId;
		}
		protected internal void SetPosition(long position)
		{
			this.commandOption.Position = position;
		}
		protected internal void SetArgument(string argument)
		{
			this.commandOption.Argument = argument;
		}
		protected internal void SetStatus(CommandStatus commandStatus)
		{
			this.commandStatus = commandStatus;
		}
		#endregion
	}
}
