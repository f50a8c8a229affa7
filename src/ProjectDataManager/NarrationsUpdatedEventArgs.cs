/*
 * Carries a list of narrations to the batch add and load events. For loads it is a copy of the
 * table; for batch adds it is the caller's own list.
 */
using System;
using System.Collections.Generic;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    public class NarrationsUpdatedEventArgs : EventArgs
    {
        private readonly List<NarrationData> _narrationDataList;

        public NarrationsUpdatedEventArgs(List<NarrationData> narrationDataList)
        {
            this._narrationDataList = narrationDataList;
        }

        public List<NarrationData> NarrationDataList
        {
            get { return this._narrationDataList; }
        }
    }
}
