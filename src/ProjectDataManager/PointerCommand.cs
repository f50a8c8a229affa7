using System;
using System.Globalization;

using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager {
	/// <summary>
	/// Pointer mark on a page. The argument holds "x,y,color", and the id of the command it refers
	/// to is kept beside it.
	/// </summary>
	public class PointerCommand : SyncCommand, IPointerCommand {
		readonly int _referenceCommandId;
		public PointerCommand(SyncCommandOption commandOption, int referenceCommandId)
			: base(commandOption)
		{
			_referenceCommandId = referenceCommandId;
		}
		public PointerCommand(int commandId, int pageId, long position, float x, float y, PointerColor pointerColor, int referenceCommandId)
			: base(null)
		{
			commandOption = new SyncCommandOption();
			commandOption.CommandId = commandId;
			commandOption.ReferencePageId = pageId;
			commandOption.Name = this.Name;
			commandOption.Position = position;
			// Coordinates use the format "00.0000" with a decimal point whatever the culture, e.g.
			// x 1.5, y 12.25 and color 2 give "01.5000,12.2500,2".
			commandOption.Argument = String.Format("{0},{1},{2}", x.ToString("00.0000", CultureInfo.InvariantCulture), y.ToString("00.0000", CultureInfo.InvariantCulture), (int)pointerColor);
			_referenceCommandId = referenceCommandId;
		}
		public override SyncCommandType Type {
			get { return SyncCommandType.Pointer; }
		}
		public override object Clone()
		{
			// The referenced command id is not in the options, so it is passed in separately.
			PointerCommand copyCommand = new PointerCommand(GetCommandOptionClone(), this._referenceCommandId);
			copyCommand.SetStatus(base.commandStatus);
			return copyCommand;
		}

		public float X {
			// The argument is read with a decimal point, as it is written; a short or malformed
			// argument throws here.
			get { return Single.Parse(commandOption.Argument.Split(',')[0], CultureInfo.InvariantCulture); }
		}
		public float Y {
			get { return Single.Parse(commandOption.Argument.Split(',')[1], CultureInfo.InvariantCulture); }
		}
		public PointerColor Color {
			get { return (PointerColor)Int32.Parse(commandOption.Argument.Split(',')[2]); }
		}
		public int ReferenceCommandId {
			get { return _referenceCommandId; }
		}
	}
}
