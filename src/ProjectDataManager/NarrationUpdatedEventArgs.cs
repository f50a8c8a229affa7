/*
 * Carries one narration to add and update handlers; it is the object the table holds, not a copy.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    public class NarrationUpdatedEventArgs : EventArgs
    {
        private readonly NarrationData _narrationData;

        public NarrationUpdatedEventArgs(NarrationData narrationData)
        {
            this._narrationData = narrationData;
        }

        public NarrationData NarrationData
        {
            get { return this._narrationData; }
        }
    }
}
