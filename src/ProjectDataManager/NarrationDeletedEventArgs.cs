/*
 * Carries the ID of a removed narration to NarrationRemoved handlers. One event covers every entry
 * with that ID, since RemoveNarrationData removes them all.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    public class NarrationDeletedEventArgs : EventArgs
    {
        /// <summary>削除した音声の音声ID</summary>
        private readonly int _narrationId;

        public NarrationDeletedEventArgs(int narrationId)
        {
            this._narrationId = narrationId;
        }

        /// <summary>
        /// 削除された音声データに設定されていた音声ID
        /// </summary>
        public int NarrationId
        {
            get { return this._narrationId; }
        }
    }
}
