/*
 * Holds a profile's name, description and file path as plain settable properties, and ToString
 * returns the name so that anything displaying the object shows it.
 */
namespace TalviTec.MediaDEPO.Author.Encode
{
    public class Profile
    {
        private string _name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        private string _description;
        /// <summary>
        /// 説明
        /// </summary>
        public string Description
        {
            set { _description = value; }
            get { return _description; }
        }

        private string _filePath;
        /// <summary>
        /// ファイルパス
        /// </summary>
        public string FilePath
        {
            set { _filePath = value; }
            get { return _filePath; }
        }

        /// <summary>
        /// オーバーライド Name
        /// </summary>
        /// <returns>Name</returns>
        public override string ToString()
        {
            // This returns null when Name was never set.
            return Name;
        }
    }
}
