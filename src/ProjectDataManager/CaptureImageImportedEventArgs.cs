/*
 * Event data raised after capture images are imported. It holds the resulting captures in a
 * SortedDictionary keyed by int, and InfoList turns the values into a new list on each read.
 */
using System;
using System.Collections.Generic;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    ///     キャプチャ画像がインポートされた時のイベント引数を保持します。
    /// </summary>
    public class CaptureImageImportedEventArgs : EventArgs
    {
        #region メンバー
        private SortedDictionary<int, CaptureInfo> _dictionary;
        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="dictionary">インポート後のキャプチャ情報を含んだディクショナリー</param>
        public CaptureImageImportedEventArgs(SortedDictionary<int, CaptureInfo> dictionary)
        {
            _dictionary = dictionary;
        }

        #region プロパティ

        /// <summary>
        ///     キャプチャ情報リストを取得します。
        /// </summary>
        public List<CaptureInfo> InfoList
        {
            get 
            {
                // SortedDictionaryをList<CaptureInfo>へ変換
                CaptureInfo[] array = new CaptureInfo[_dictionary.Count];
                // A SortedDictionary enumerates its values in ascending key order, so entries
                // added under keys 3, 1 and 2 come out as the items for 1, 2 and 3.
                _dictionary.Values.CopyTo(array, 0);
                // A fresh list is built on every read, so adding or removing items in it leaves
                // the stored dictionary unchanged, although the CaptureInfo objects themselves are
                // shared.
                List<CaptureInfo> captureInfoList = new List<CaptureInfo>();
                captureInfoList.AddRange(array);

                return captureInfoList;
            }
        }

        #endregion
    }
}
