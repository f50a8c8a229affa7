/*
 * Event data reporting a script import as three counts: valid entries, entries with an invalid
 * page id, and entries with an invalid script format.
 */
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
	public class ScriptImportedEventArgs : System.EventArgs
	{
		#region field
		private int		_casesOfInvalidPageId;
		private int		_casesOfInvalidScriptFormat;
		private int		_casesOfValid;
		#endregion

		/// <summary>
		/// Arguments run valid, invalid page id, invalid format, which is a different order from
		/// the field declarations.
		/// </summary>
		public ScriptImportedEventArgs(int casesOfValid, int casesOfInvalidPageId, int casesOfInvalidScriptFormat)
		{
			_casesOfValid = casesOfValid;
			_casesOfInvalidPageId =  casesOfInvalidPageId;
			_casesOfInvalidScriptFormat = casesOfInvalidScriptFormat;
		}


		public int CasesOfValid
		{
			get { return _casesOfValid; }
		}

		public int CasesOfInvalidPageId
		{
			get { return _casesOfInvalidPageId; }
		}

		public int CasesOfInvalidScriptFormat
		{
			get { return _casesOfInvalidScriptFormat; }
		}
	}
}
