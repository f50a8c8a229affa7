/*
 * Holds one synchronization command: its id, the page it refers to, a position, a name and an
 * argument, written out by SyncOption.ToXml.
 */
namespace TalviTec.MediaDEPO.Server
{
    /// <summary>
    /// 同期コマンドの情報です。
    /// </summary>
    public class SyncCommandOption
    {
        public int CommandId { get; set; }
        /// <summary>コマンドが参照するページのID</summary>
        public int ReferencePageId { get; set; }
        public long Position { get; set; }
        public string Name { get; set; }
        public string Argument { get; set; }
    }
}
