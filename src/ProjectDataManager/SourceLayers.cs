/*
 * Keeps the ordered list of source layers (tracks) for a project, each holding one video, dummy or
 * narration source, its output flags and a list of timed ranges. It loads and saves the layers as
 * XML and exports the flattened videoSrc.xml and audioSrc.xml timelines. It offers the editing
 * operations the UI calls: adding layers, placing sources, and splitting, moving or removing
 * ranges. Most edits look a layer up by id, replace or change it in _sourceLayerList, raise an
 * event carrying a deep copy from GetSourceLayer, and mark the data dirty. The order of the list
 * matters: earlier layers win when video or audio overlaps, both in playback queries and in the
 * exports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;
using TalviTec.MediaDEPO.Author.SettingsManager;
using TalviTec.MediaDEPO.Author.Ui.Logics;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// SourceLayersを管理するクラス
    /// </summary>
    public class SourceLayers : DataManagerBase, IXmlString
    {
        #region Privateフィールド

        /// <summary>
        /// SourceLayerDataのリスト
        /// </summary>
        private readonly List<SourceLayerData> _sourceLayerList;

        /// <summary>
        /// 選択中対象ID
        /// </summary>
        private int _selectedId = 1;

        /// <summary>
        /// 再生特性情報の最大ID
        /// </summary>
        private int _maxLayerId;

        #endregion

        #region Private定数
        /// <summary>
        /// 番組延長許容時間
        /// </summary>
        private const int OVER_DURATION = 10800000;

        /// <summary>
        /// 最大素材数
        /// </summary>
        private const int MAX_SOURCE_COUNT = 10;  
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SourceLayers()
        {
            // The object starts out pointing at the material XML and an MdMaterial, because the
            // non-dapx branch of InitSource casts option back to MdMaterial to read its Sources.
            // The dapx load branch of InitSource repoints both to the source-layers file and to
            // this instance.
            xmlLowerPath = AuthorMiddleRsc.MATERIAL_XML_LOWER_PATH;
            option = new MdMaterial();
            // The list starts empty. Layers come in only through AddSourceLayer, Parse, Init and
            // UpdateSourceLayers, and their order sets priority in GetVideoOutputLayerId,
            // CanAudioOutput, IsHighestLayer, IsLowestLayer and both exports.
            _sourceLayerList = new List<SourceLayerData>();
        }

        #region Publicプロパティ

        /// <summary>
        /// _selectedId starts at 1. UpdateValidateTimeInfo, DivideValidateTimeInfo,
        /// ReplaceSourceLayer and CanSourceDivide all act on the layer with this id. Setting it
        /// through this property does not mark the data dirty, unlike SetSelectedId.
        /// </summary>
        public int SelectedId
        {
            get { return _selectedId; }
            set { _selectedId = value; }
        }

        /// <summary>
        /// _maxLayerId is the highest layer id handed out so far, and AddSourceLayer gives the next
        /// layer that value plus one. Parse only ever raises it, and only Init and this setter
        /// lower it, so the ids of dropped layers are not handed out again by AddSourceLayer.
        /// </summary>
        public int MaxLayerId
        {
            get { return _maxLayerId; }
            set { _maxLayerId = value; }
        }

        /// <summary>
        /// 素材の有無を返す
        /// </summary>
        public bool HasSource
        {
            get
            {
                // True as soon as any layer, of any type, reports a source. SourceCount counts
                // only video layers.
                foreach (SourceLayerData sourceLayerData in _sourceLayerList)
                {
                    if (sourceLayerData.HasSource)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// SourceLayerDataのリストを返す
        /// </summary>
        public List<SourceLayerData> SourceLayerList
        {
            get { return _sourceLayerList; }
        }

        /// <summary>
        /// SourceLayerの数
        /// </summary>
        public int Count
        {
            get
            {
                int result = 0;
                // An empty list and a null list both give 0.
                if (_sourceLayerList != null)
                {
                    result = _sourceLayerList.Count;
                }
                return result;
            }
        }

        /// <summary>
        /// 素材の数
        /// </summary>
        public int SourceCount
        {
            get
            {
                int sourceCount = 0;
                foreach (SourceLayerData sourceLayerData in _sourceLayerList)
                {
                    // Only Video layers with a source count, so dummy and narration layers never
                    // use up the MAX_SOURCE_COUNT limit that IsExecuteSourceImport checks.
                    if (sourceLayerData.HasSource && sourceLayerData.SourceType == SourceType.Video)
                    {
                        sourceCount++;
                    }
                }
                return sourceCount;
            }
        }

        #endregion

        #region Publicメソッド

        /// <summary>
        /// 映像データを初期化。素材新規取込み時のみ使用
        /// </summary>
        public void InitSource(VideoInfo sourceVideo, string projectPath, bool isDapx)
        {
            // There are three paths. With isDapx and a video, one layer is filled from that video.
            // With isDapx and no video, the saved source-layers XML of the project is loaded.
            // Without isDapx, one layer is added and, if no video was given, filled from the
            // material's sources.
            if (isDapx)
            {
                if (sourceVideo != null)
                {
                    // The layer is added without an event and without marking dirty, so setting up
                    // a new import does not show as a user edit.
                    int layerId = AddSourceLayer(false);
                    // An empty path with a positive duration becomes a dummy source.
                    // SetDummySource always writes list index 0 with layer id 1, not the layerId
                    // just returned. If the path is set but the file is missing, neither branch
                    // runs and the new layer stays empty.
                    if (string.IsNullOrEmpty(sourceVideo.Path) && sourceVideo.Duration > 0)
                    {
                        //ダミー
                        SourceData sourceData = new SourceData();
                        sourceData.FileName = "ダミー";
                        sourceData.Duration = sourceVideo.Duration;
                        sourceData.Path = "";
                        sourceData.HasVideo = false;
                        sourceData.HasAudio = false;
                        SetDummySource(sourceData);
                    }
                    else if (File.Exists(sourceVideo.Path))
                    {
                        // A real file is placed at time 0, so SetSource gives it one range from 0
                        // to its duration. HasVideo and HasAudio are both true here, so SetSource
                        // keeps the new layer's default output flags.
                        SourceData sourceData = new SourceData();
                        sourceData.FileName = sourceVideo.Path;
                        sourceData.Duration = sourceVideo.Duration;
                        sourceData.Path = sourceVideo.Path;
                        sourceData.HasVideo = true;
                        sourceData.HasAudio = true;
                        SetSource(layerId, 0, sourceData);
                    }
                }
                // dapxファイルから取込み
                else
                {
                    // option is pointed at this instance, so option.Parse below binds the XML into
                    // this object's layers instead of into the material.
                    xmlLowerPath = AuthorMiddleRsc.SOURCELAYERS_XML_LOWER_PATH;
                    option = this;
                    string filePath = Path.Combine(projectPath, xmlLowerPath);
                    string xml = string.Empty;

                    // When the file is missing, projectPath is still stored so that a later Save
                    // can write. No layer is added in this case, and Save skips the layer file
                    // while the list stays empty.
                    if (!File.Exists(filePath))
                    {
                        fileExists = false;
                        //ファイルが存在しなくても利用できるように設定
                        this.projectPath = projectPath;
                        return;
                    }

                    // ファイル読み込み
                    try
                    {
                        // The file is read as UTF-16 (Encoding.Unicode), the same encoding Save
                        // writes.
                        using (StreamReader sr = new StreamReader(filePath, Encoding.Unicode))
                        {
                            xml = sr.ReadToEnd();
                            sr.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Read failures are wrapped as MdSystemException. Content that is not
                        // well-formed or does not parse is reported below as
                        // MdApplicationException instead.
                        throw new MdSystemException(
                            AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
                    }

                    // XMLとして読めるかのチェック
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        // LoadXml is used only as a well-formedness check and its document is
                        // dropped. With XmlResolver set to null, no external resources are fetched
                        // while loading.
                        doc.LoadXml(xml);
                        // Mdオブジェクトにバインド
                        option.Parse(xml);
                    }
                    catch (Exception ex)
                    {
                        throw new MdApplicationException(
                            AuthorMiddleRsc.MSG_EX_LOAD_XML_FAIL + ex.Message, ex);
                    }
                    // projectPath, fileExists and the clean state are set only after the parse
                    // succeeds, and PostLoad runs last.
                    this.projectPath = projectPath;
                    fileExists = true;

                    SetDirty(false);
                    PostLoad();
                }
            }
            else
            {
                // In the non-dapx path a layer is always added, even when sourceVideo is given. A
                // given video is not placed on it here.
                int layerId = AddSourceLayer(false);

                if (sourceVideo == null)
                {
                    // The material's sources come from the MdMaterial that the constructor put in
                    // option. With no sources, the new layer stays empty.
                    MdSource[] srcs = ((MdMaterial)option).Sources;

                    if (srcs == null) return;

                    MdSource mds = null;
                    SourceData sourceData = new SourceData();
                    sourceData.HasVideo = true;
                    sourceData.HasAudio = true;

                    // The selection goes through the sources in order. A source named video.mp4
                    // always replaces the current choice and sets HasVideo. A source named
                    // sound.mp4 replaces any choice that is not video.mp4 and clears HasVideo. Any
                    // other URL is taken only if nothing has been chosen yet, and voice_image.xml
                    // is ignored. For [a.wmv, sound.mp4, video.mp4] the result is video.mp4 with
                    // HasVideo true. For [video.mp4, sound.mp4] the result stays video.mp4.
                    foreach (MdSource src in srcs)
                    {
                        switch (src.URL)
                        {
                            case "voice_image.xml":
                                break;
                            case "sound.mp4":
                                if (mds == null)
                                {
                                    mds = src;
                                    sourceData.HasVideo = false;
                                }
                                else if (!string.Equals(mds.URL, "video.mp4"))
                                {
                                    mds = src;
                                    sourceData.HasVideo = false;
                                }
                                break;
                            case "video.mp4":
                                mds = src;
                                sourceData.HasVideo = true;
                                break;
                            default:
                                if (mds == null)
                                {
                                    mds = src;
                                }
                                break;
                        }
                    }

                    if (mds != null)
                    {
                        // The file is expected under the project's media folder. Its duration is
                        // measured from the file itself rather than taken from the material, and
                        // the material's Title becomes the display name.
                        string path = Path.Combine(
                            projectPath, AuthorMiddleRsc.WMV_FOLDER_LOWER_PATH, mds.URL);
                        MediaFileInfo mediaFileInfo = new MediaFileInfo();
                        mediaFileInfo.GetMediaInfo(path);

                        sourceData.FileName = mds.Title;
                        sourceData.Duration = mediaFileInfo.Duration;
                        sourceData.Path = path;

                        SetSource(layerId, 0, sourceData);
                    }
                }
            }
        }


        /// <summary>
        /// 素材情報をXMLを元にObjectにする
        /// </summary>
        /// <param name="xml">XML文字列</param>
        public void Parse(string xml)
        {
            try
            {
                //sourceLayerデータの復元
                XmlUtility xu = new XmlUtility(xml);
                // Each sourceLayerData element is parsed on its own into a new layer, which is
                // appended in document order. That order becomes the priority order of the layers.
                string[] sourceLayerList = xu.GetOuterXmlArray("/sourceLayers/sourceLayerDataList/sourceLayerData");
                if (sourceLayerList != null)
                {
                    for (int sli = 0; sli < sourceLayerList.Length; sli++)
                    {
                        SourceLayerData sourceLayerData = new SourceLayerData();

                        XmlUtility xuSourceLayerList = new XmlUtility(sourceLayerList[sli]);
                        bool hasSource = false;

                        string layerId = xuSourceLayerList.GetInnerText("/sourceLayerData/layerId");
                        string sourceType = xuSourceLayerList.GetInnerText("/sourceLayerData/sourceType");
                        string outputVideo = xuSourceLayerList.GetInnerText("/sourceLayerData/isOutputVideo");
                        string outputAudio = xuSourceLayerList.GetInnerText("/sourceLayerData/isOutputAudio");

                        #region SourceLayer内。sourceDataなど

                        // Missing elements leave the defaults of SourceLayerData. Malformed
                        // numbers or booleans throw, which ends in the catch below that resets the
                        // object to a single empty layer.
                        if (layerId != null)
                        {
                            sourceLayerData.LayerId = Int32.Parse(layerId);
                        }
                        if (sourceType != null)
                        {
                            // 1-to-1 mapping for Video and Narration. Every other number,
                            // including unknown ones, becomes Dummy.
                            if (Int32.Parse(sourceType)
                                == (int)SourceType.Video)
                            {
                                sourceLayerData.SourceType = SourceType.Video;
                            }
                            else if (Int32.Parse(sourceType)
                                == (int)SourceType.Narration)
                            {
                                sourceLayerData.SourceType = SourceType.Narration;
                            }
                            else
                            {
                                sourceLayerData.SourceType = SourceType.Dummy;
                            }
                        }
                        if (outputVideo != null)
                        {
                            // Boolean.Parse reads the True and False text that ToXml writes
                            // through bool.ToString.
                            sourceLayerData.IsOutputVideo = Boolean.Parse(outputVideo);
                        }
                        if (outputAudio != null)
                        {
                            sourceLayerData.IsOutputAudio = Boolean.Parse(outputAudio);
                        }

                        //ナレータ素材以外は存在してしまうので素材存在チェックを行う
                        if (sourceLayerData.SourceType != SourceType.Narration)
                        {
                            // Narration layers skip this whole block, so they come back with only
                            // their id, type and output flags. Source details and ranges are read
                            // only for non-narration layers.
                            string sourcePath = xuSourceLayerList.GetInnerText(
                                "/sourceLayerData/sourceInfo/sourceData/path");
                            string convertLocalPath = projectPath;
                            DepoSettings depoSettings = new DepoSettings();
                            //SourceType.Dummy
                            if (sourceLayerData.SourceType == SourceType.Dummy)
                            {
                                // A dummy source has no file, so it counts as having a source
                                // without any file check, and its stored fields are copied as they
                                // are.
                                hasSource = true;
                                string duration = xuSourceLayerList.GetInnerText(
                                "/sourceLayerData/sourceInfo/sourceData/duration");
                                string fileName = xuSourceLayerList.GetInnerText(
                                    "/sourceLayerData/sourceInfo/sourceData/fileName");
                                string hasVideo = xuSourceLayerList.GetInnerText(
                                    "/sourceLayerData/sourceInfo/sourceData/hasVideo");
                                string hasAudio = xuSourceLayerList.GetInnerText(
                                    "/sourceLayerData/sourceInfo/sourceData/hasAudio");

                                sourceLayerData.SourceInfo.SourceData.Path = sourcePath;
                                if (duration != null)
                                {
                                    sourceLayerData.SourceInfo.SourceData.Duration = Int64.Parse(duration);
                                }
                                sourceLayerData.SourceInfo.SourceData.FileName = fileName;
                                if (hasVideo != null)
                                {
                                    sourceLayerData.SourceInfo.SourceData.HasVideo = Boolean.Parse(hasVideo);
                                }
                                if (hasAudio != null)
                                {
                                    sourceLayerData.SourceInfo.SourceData.HasAudio = Boolean.Parse(hasAudio);
                                }
                            }
                            else if (sourcePath != null)
                            {
                                // A path under the configured work folder is rebuilt under
                                // projectPath. The work-folder prefix is removed, the rest is
                                // split on backslashes, the first segment is dropped and the
                                // others are appended. For example, with WorkFolder D:\w\ and path
                                // D:\w\p1\wmv\a.mp4, the split gives p1, wmv, a.mp4, and the
                                // result is projectPath\wmv\a.mp4.
                                if (sourcePath.IndexOf(depoSettings.WorkFolder) != -1)
                                {
                                    string[] splitArray = sourcePath.Replace(depoSettings.WorkFolder, "").Split('\\');
                                    bool isskip = true;
                                    foreach (string sarray in splitArray)
                                    {
                                        if (isskip)
                                        {
                                            isskip = false;
                                        }
                                        else
                                        {
                                            convertLocalPath = Path.Combine(convertLocalPath, sarray);
                                        }
                                    }
                                }
                                // The stored path wins if it still exists. Otherwise the rebuilt
                                // path is tried, which is just projectPath itself when the path
                                // was not under the work folder.
                                if (!File.Exists(sourcePath))
                                {
                                    sourcePath = convertLocalPath;
                                }

                                // Source details are filled in only when one of the two paths
                                // points to an existing file. Otherwise the layer keeps its id,
                                // type and flags but has no source and no ranges.
                                if (File.Exists(sourcePath))
                                {
                                    hasSource = true;
                                    string duration = xuSourceLayerList.GetInnerText(
                                    "/sourceLayerData/sourceInfo/sourceData/duration");
                                    string fileName = xuSourceLayerList.GetInnerText(
                                        "/sourceLayerData/sourceInfo/sourceData/fileName");
                                    string hasVideo = xuSourceLayerList.GetInnerText(
                                        "/sourceLayerData/sourceInfo/sourceData/hasVideo");
                                    string hasAudio = xuSourceLayerList.GetInnerText(
                                        "/sourceLayerData/sourceInfo/sourceData/hasAudio");

                                    sourceLayerData.SourceInfo.SourceData.Path = sourcePath;
                                    if (duration != null)
                                    {
                                        sourceLayerData.SourceInfo.SourceData.Duration = Int64.Parse(duration);
                                    }
                                    sourceLayerData.SourceInfo.SourceData.FileName = fileName;
                                    if (hasVideo != null)
                                    {
                                        sourceLayerData.SourceInfo.SourceData.HasVideo = Boolean.Parse(hasVideo);
                                    }
                                    if (hasAudio != null)
                                    {
                                        sourceLayerData.SourceInfo.SourceData.HasAudio = Boolean.Parse(hasAudio);
                                    }
                                }
                            }

                            if (hasSource || sourceLayerData.SourceType == SourceType.Narration)
                            {
                                // Ranges are read only for layers whose source was accepted, so a
                                // layer with a missing file loses its timing as well.
                                string[] validateTimeList = xuSourceLayerList.GetOuterXmlArray(
                                    "/sourceLayerData/sourceInfo/validateTimeInfoList/validateTimeInfo");
                                if (validateTimeList != null)
                                {
                                    for (int vti = 0; vti < validateTimeList.Length; vti++)
                                    {
                                        ValidateTimeInfo validateTimeInfo = new ValidateTimeInfo();

                                        XmlUtility xuValidateTimeInfo = new XmlUtility(validateTimeList[vti]);

                                        string infoId = xuValidateTimeInfo.GetInnerText("/validateTimeInfo/infoId");
                                        string startTime = xuValidateTimeInfo.GetInnerText("/validateTimeInfo/startTime");
                                        string endTime = xuValidateTimeInfo.GetInnerText("/validateTimeInfo/endTime");
                                        string sourceStartTime = xuValidateTimeInfo.GetInnerText(
                                            "/validateTimeInfo/sourceStartTime");

                                        if (infoId != null)
                                        {
                                            validateTimeInfo.InfoId = Int32.Parse(infoId);
                                        }
                                        if (startTime != null)
                                        {
                                            validateTimeInfo.StartTime = Int64.Parse(startTime);
                                        }
                                        if (endTime != null)
                                        {
                                            validateTimeInfo.EndTime = Int64.Parse(endTime);
                                        }
                                        if (sourceStartTime != null)
                                        {
                                            validateTimeInfo.SourceStartTime = Int64.Parse(sourceStartTime);
                                        }

                                        sourceLayerData.SourceInfo.ValidateTimeInfoList.Add(validateTimeInfo);
                                    }
                                }
                            }
                        }

                        #endregion

                        // The layer is appended whether or not its source was found, so the number
                        // of layers is kept from the file.
                        _sourceLayerList.Add(sourceLayerData);
                    }
                }

                // The first layer becomes the selection. _maxLayerId is raised to the largest id
                // seen but never lowered, so new layers get ids above every loaded one. An empty
                // list leaves both values as they were.
                int maxLayerId = _maxLayerId;
                for (int i = 0; i < _sourceLayerList.Count; i++)
                {
                    if (i == 0)
                    {
                        _selectedId = _sourceLayerList[0].LayerId;
                    }
                    if (maxLayerId < _sourceLayerList[i].LayerId)
                    {
                        maxLayerId = _sourceLayerList[i].LayerId;
                    }
                }
                _maxLayerId = maxLayerId;
            }
            catch (Exception)
            {
                // Any parse failure throws away partly loaded layers, leaves exactly one empty
                // layer and goes on to Load, which reports it instead of marking the layers clean.
                Init();
                throw;
            }
        }


        /// <summary>
        /// マテリアルオブジェクトをXMLにしてstringで返却する
        /// </summary>
        /// <returns>SourceLayers情報XML</returns>
        public string ToXml()
        {
            // Builds sourceLayers/sourceLayerDataList with one sourceLayerData per layer in list
            // order, holding layerId, sourceType, the two flags, and a sourceInfo with sourceData
            // and validateTimeInfoList. Parse reads this same shape back.
            string result = null;
            StringWriter sw = new StringWriter();
            XmlDocument doc = new XmlDocument();
            try
            {
                // The overload without text passes an empty string, so container elements are
                // always created and their returned elements are never null.
                XmlElement root = AddChild(doc, doc, "sourceLayers");
                XmlElement sourceLayerDataList = AddChild(doc, root, "sourceLayerDataList");

                foreach (SourceLayerData data in _sourceLayerList)
                {
                    //sourceLayerDataを作成
                    XmlElement sourceLayerData = AddChild(doc, sourceLayerDataList, "sourceLayerData");

                    // Values are written with ToString. The enum is cast to int first, so
                    // sourceType holds the number that Parse maps back, and bools become True or
                    // False.
                    AddChild(doc, sourceLayerData, "layerId", data.LayerId);
                    AddChild(doc, sourceLayerData, "sourceType", (int)(data.SourceType));
                    AddChild(doc, sourceLayerData, "isOutputVideo", data.IsOutputVideo);
                    AddChild(doc, sourceLayerData, "isOutputAudio", data.IsOutputAudio);
                    //sourceInfo要素作成
                    XmlElement sourceInfo = AddChild(doc, sourceLayerData, "sourceInfo");
                    //sourceData判定
                    XmlElement sourceData = AddChild(doc, sourceInfo, "sourceData");
                    if (data.SourceType != SourceType.Narration)
                    {
                        //sourceData要素作成
                        AddChild(doc, sourceData, "path", data.SourceInfo.SourceData.Path);
                        AddChild(doc, sourceData, "duration", data.SourceInfo.SourceData.Duration);
                        AddChild(doc, sourceData, "fileName", data.SourceInfo.SourceData.FileName);
                        AddChild(doc, sourceData, "hasVideo", data.SourceInfo.SourceData.HasVideo);
                        AddChild(doc, sourceData, "hasAudio", data.SourceInfo.SourceData.HasAudio);
                    }
                    else
                    {
                        // Narration layers are written in the same sourceData shape. The file name
                        // is taken from the narration path, and the flags are fixed at no video
                        // and audio present. Parse does not read this block back for narration
                        // layers.
                        AddChild(doc, sourceData, "path", data.SourceInfo.NarrationData.Path);
                        AddChild(doc, sourceData, "duration", data.SourceInfo.NarrationData.Duration);
                        AddChild(doc, sourceData, "fileName", Path.GetFileName(data.SourceInfo.NarrationData.Path));
                        AddChild(doc, sourceData, "hasVideo", false);
                        AddChild(doc, sourceData, "hasAudio", true);
                    }
                    //validateTimeInfoList
                    XmlElement validateTimeInfoList = AddChild(doc, sourceInfo, "validateTimeInfoList");
                    //validateTimeInfo
                    foreach (ValidateTimeInfo validateTimeInfo in data.SourceInfo.ValidateTimeInfoList)
                    {
                        // Every range is written with its id, timeline start and end, and source
                        // start, in the list's current order.
                        XmlElement validateTimeInfoDocument = AddChild(doc, validateTimeInfoList, "validateTimeInfo");
                        AddChild(doc, validateTimeInfoDocument, "infoId", validateTimeInfo.InfoId);
                        AddChild(doc, validateTimeInfoDocument, "startTime", validateTimeInfo.StartTime);
                        AddChild(doc, validateTimeInfoDocument, "endTime", validateTimeInfo.EndTime);
                        AddChild(doc, validateTimeInfoDocument, "sourceStartTime", validateTimeInfo.SourceStartTime);
                    }
                }
                // A StringWriter reports UTF-16, so the XML declaration says utf-16. This matches
                // the Encoding.Unicode that Save uses to write the text.
                doc.Save(sw);
                result = sw.ToString();
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }

            return result;
        }


        #region EventHandler

        /// <summary>
        /// SourceLayerAddedイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler SourceLayerAdded;

        /// <summary>
        /// SourceLayerRemovedイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler SourceLayerRemoved;

        /// <summary>
        /// SourceLayerSelectedイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler SourceLayerSelected;

        /// <summary>
        /// SourceLayerReplacedイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler SourceLayerReplaced;

        /// <summary>
        /// OutputVideoChangedイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler OutputVideoChanged;

        /// <summary>
        /// OutputAudioChangedイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler OutputAudioChanged;

        /// <summary>
        /// SourceChangedイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler SourceChanged;

        /// <summary>
        /// ValidateTImeInfoUpdatedイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler ValidateTimeInfoUpdated;

        /// <summary>
        /// ValidateTImeInfoDividedイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler ValidateTimeInfoDivided;

        /// <summary>
        /// ValidateTImeInfoRemovedイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler ValidateTimeInfoRemoved;

        /// <summary>
        /// validateTimeInfoListの全削除
        /// </summary>
        public event EventHandler ValidateTimeInfoCleared;

        /// <summary>
        /// SourceLayerUndoイベントハンドラ
        /// </summary>
        public event SourceLayerUpdatedEventHandler SourceLayerUndo;

        #endregion EventHandler


        /// <summary>
        /// Added時に呼ばれる
        /// </summary>
        /// <param name="sourceLayer">target</param>
        protected void OnSourceLayerAdded(SourceLayerData sourceLayer)
        {
            // Each On... helper raises its event only when there are subscribers. Callers pass
            // copies made by GetSourceLayer, so handlers that change the argument do not change
            // the stored layers.
            if (SourceLayerAdded != null)
            {
                SourceLayerAdded(this, new SourceLayerUpdatedEventArgs(sourceLayer));
            }
        }

        /// <summary>
        /// remove時に呼ばれる
        /// </summary>
        /// <param name="sourceLayer">target</param>
        protected void OnSourceLayerRemoved(SourceLayerData sourceLayer)
        {
            if (SourceLayerRemoved != null)
            {
                SourceLayerRemoved(this, new SourceLayerUpdatedEventArgs(sourceLayer));
            }
        }

        /// <summary>
        /// Selectedが変更されたときに呼ばれる
        /// </summary>
        /// <param name="sourceLayer"></param>
        protected void OnSourceLayerSelected(SourceLayerData sourceLayer)
        {
            if (SourceLayerSelected != null)
            {
                SourceLayerSelected(this, new SourceLayerUpdatedEventArgs(sourceLayer));
            }
        }

        /// <summary>
        /// ReplaceSourceLayerが行われたときに呼ばれる
        /// </summary>
        /// <param name="sourceLayer"></param>
        protected void OnSourceLayerReplaced(SourceLayerData sourceLayer)
        {
            if (SourceLayerReplaced != null)
            {
                SourceLayerReplaced(this, new SourceLayerUpdatedEventArgs(sourceLayer));
            }
        }

        /// <summary>
        /// OutputVideoChangedを変更したときに呼ばれる
        /// </summary>
        /// <param name="sourceLayer"></param>
        protected void OnOutputVideoChanged(SourceLayerData sourceLayer)
        {
            if (OutputVideoChanged != null)
            {
                OutputVideoChanged(this, new SourceLayerUpdatedEventArgs(sourceLayer));
            }
        }

        /// <summary>
        /// OutputAudioChangedを変更したときに呼ばれる
        /// </summary>
        /// <param name="sourceLayer"></param>
        protected void OnOutputAudioChanged(SourceLayerData sourceLayer)
        {
            if (OutputAudioChanged != null)
            {
                OutputAudioChanged(this, new SourceLayerUpdatedEventArgs(sourceLayer));
            }
        }

        /// <summary>
        /// SourceChangedを変更したときに呼ばれる
        /// </summary>
        /// <param name="sourceLayer"></param>
        protected void OnSourceChanged(SourceLayerData sourceLayer)
        {
            if (SourceChanged != null)
            {
                SourceChanged(this, new SourceLayerUpdatedEventArgs(sourceLayer));
            }
        }


        /// <summary>
        /// ValidateTimeInfoを変更したときに呼ばれる
        /// </summary>
        /// <param name="layerData">走行中のSourceLayer</param>
        /// <param name="updateInfo">更新対象の時間情報</param>
        protected void OnValidateTimeInfoUpdated(SourceLayerData layerData, ValidateTimeInfo updateInfo)
        {
            if (ValidateTimeInfoUpdated != null)
            {
                // The updated range is passed next to the layer copy, so handlers can tell which
                // range changed.
                ValidateTimeInfoUpdated(this, new SourceLayerUpdatedEventArgs(layerData, updateInfo));
            }
        }

        /// <summary>
        /// ValidateTimeInfoを分割するときに呼ばれる
        /// </summary>
        /// <param name="sourceLayer"></param>
        protected void OnValidateTimeInfoDivided(SourceLayerData sourceLayer, int divideInfoId)
        {
            if (ValidateTimeInfoDivided != null)
            {
                // The event carries the id of the range that was split. That id stays on the first
                // part, and the second part gets a new id.
                ValidateTimeInfoDivided(this, new SourceLayerUpdatedEventArgs(sourceLayer, divideInfoId));
            }
        }

        /// <summary>
        /// ValidateTimeInfoを削除するときに呼ばれる
        /// </summary>
        /// <param name="sourceLayer"></param>
        protected void OnValidateTimeInfoRemoved(SourceLayerData sourceLayer, int removeInfoId)
        {
            if (ValidateTimeInfoRemoved != null)
            {
                ValidateTimeInfoRemoved(this, new SourceLayerUpdatedEventArgs(sourceLayer, removeInfoId));
            }
        }

        /// <summary>
        /// ValidateTimeInfoListを全削除するときに呼ばれる
        /// </summary>
        protected void OnValidateTimeCleared()
        {
            if (ValidateTimeInfoCleared != null)
            {
                // Cleared is a plain EventHandler with no layer attached, because every layer was
                // reset.
                ValidateTimeInfoCleared(this, new EventArgs());
            }
        }

        /// <summary>
        /// sourceLayerUndoが行われたときに呼ばれる
        /// </summary>
        protected void OnSourceLayerUndo()
        {
            if (SourceLayerUndo != null)
            {
                // Undo is raised with null event arguments. Handlers get only the sender and must
                // read the rebuilt list from it.
                SourceLayerUndo(this, null);
            }
        }

        #region 保存関連

        /// <summary>
        /// 保存ファイルへの書き込み前処理
        /// </summary>
        /// <remarks>継承先でオーバーライドして利用する</remarks>
        protected override void PreSave()
        {
            // Adds nothing to the base pre-save step. Save calls it before building the XML.
            base.PreSave();
        }

        /// <summary>
        /// XMLの要素追加
        /// innerTextがnullの場合は、要素を追加しない
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <param name="nodeName"></param>
        /// <param name="innerText"></param>
        /// <returns></returns>
        private XmlElement AddChild(XmlDocument doc, XmlNode parent, string nodeName, object innerText)
        {
            XmlElement element = null;
            // A null value means no element is created and null is returned. An empty string still
            // creates an empty element, which the container overload relies on.
            if (innerText != null)
            {
                element = doc.CreateElement(nodeName);
                element.InnerText = innerText.ToString();
                parent.AppendChild(element);
            }
            return element;
        }

        /// <summary>
        /// XMLの要素追加
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        /// <param name="nodeName"></param>
        /// <returns></returns>
        private XmlElement AddChild(XmlDocument doc, XmlNode parent, string nodeName)
        {
            // Passing string.Empty instead of null is what makes the container elements always
            // appear.
            return AddChild(doc, parent, nodeName, string.Empty);
        }

        #endregion 保存関連

        #region SourceLayerDataList操作系

        /// <summary>
        /// SourceLayerDataListを追加
        /// </summary>
        /// <param name="raisesEvent"></param>
        public int AddSourceLayer(bool raisesEvent)
        {
            SourceLayerData sourceLayerData = new SourceLayerData();
            // The new id is one above the highest id handed out so far. With _maxLayerId at 3, the
            // new layer gets id 4 and _maxLayerId becomes 4.
            int maxLayerId = _maxLayerId;
            sourceLayerData.LayerId = ++maxLayerId;
            _maxLayerId = sourceLayerData.LayerId;

            _sourceLayerList.Add(sourceLayerData);
            
            SourceLayerData sourceLayer = GetSourceLayer(sourceLayerData.LayerId);
            // The event and the dirty mark happen only when raisesEvent is true. InitSource and
            // Init pass false so that setting up layers is not treated as an edit.
            if (raisesEvent)
            {
                this.OnSourceLayerAdded(sourceLayer);
                this.SetDirty(true);
            }
            // The id is read from the copy returned by GetSourceLayer, which matches the id just
            // assigned.
            return sourceLayer.LayerId;
        }


        /// <summary>
        /// 映像出力フラグを設定
        /// </summary>
        /// <param name="layerId"></param>
        /// <param name="isOutputVideo"></param>
        public void SetOutputVideoFlag(int layerId, bool isOutputVideo)
        {
            // Only the first layer with a matching id is changed.
            for (int i = 0; i < _sourceLayerList.Count; i++)
            {
                if (layerId == _sourceLayerList[i].LayerId)
                {
                    _sourceLayerList[i].IsOutputVideo = isOutputVideo;
                    break;
                }
            }
            SourceLayerData sourceLayer = GetSourceLayer(layerId);
            // The event is raised and the data marked dirty even when no layer matched. In that
            // case GetSourceLayer returns null and the event carries a null layer.
            OnOutputVideoChanged(sourceLayer);
            SetDirty(true);
        }

        /// <summary>
        /// 音声出力フラグを設定
        /// </summary>
        /// <param name="layerId"></param>
        /// <param name="isOutputAudio"></param>
        public void SetOutputAudioFlag(int layerId, bool isOutputAudio)
        {
            for (int i = 0; i < _sourceLayerList.Count; i++)
            {
                if (layerId == _sourceLayerList[i].LayerId)
                {
                    // Same steps as SetOutputVideoFlag, for the audio flag.
                    _sourceLayerList[i].IsOutputAudio = isOutputAudio;
                    break;
                }
            }
            SourceLayerData sourceLayer = GetSourceLayer(layerId);
            OnOutputAudioChanged(sourceLayer);
            SetDirty(true);
        }

        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="layerId"></param>
        public void RemoveSourceLayer(int layerId)
        {
            // Raises SourceLayerRemoved with a copy of the layer and marks dirty. The list itself
            // is not changed in this method.
            SourceLayerData sourceLayer = GetSourceLayer(layerId);
            OnSourceLayerRemoved(sourceLayer);
            SetDirty(true);
        }

        /// <summary>
        /// SelectedIdを設定
        /// </summary>
        /// <param name="selectedId"></param>
        public void SetSelectedId(int selectedId)
        {
            // The id is not checked against the existing layers. Unlike the SelectedId setter,
            // this marks the data dirty, so calls from CutSpacePadding also mark it dirty.
            _selectedId = selectedId;
            SetDirty(true);
        }

        /// <summary>
        /// SourceLayerの入替
        /// ドラッグ＆ドロップによる順序入替に対応
        /// </summary>
        public void ReplaceSourceLayer()
        {
            // Raises SourceLayerReplaced for the currently selected layer. The list order is not
            // changed in this method and no dirty mark is set.
            SourceLayerData replaceData = GetSourceLayer(_selectedId);
            OnSourceLayerReplaced(replaceData);
        }


        /// <summary>
        /// 映像素材を設定
        /// </summary>
        /// <param name="layerId">対象のLayerId</param>
        /// <param name="currentTime">トラックエリアのドロップ位置</param>
        /// <param name="sourceData">素材情報</param>
        public void SetSource(int layerId, long currentTime, SourceData sourceData)
        {
            // Places a video or dummy source on a layer by building a new SourceLayerData and
            // putting it in the old one's slot. The old source and every old range are discarded,
            // and SourceType is left at the default of the new object.
            for (int i = 0; i < _sourceLayerList.Count; i++)
            {
                if (layerId == _sourceLayerList[i].LayerId)
                {
                    SourceLayerData sourceLayerData = new SourceLayerData();
                    sourceLayerData.LayerId = layerId;
                    sourceLayerData.SourceInfo.SourceData = sourceData;

                    //映像なし素材はIsOutputVideoをfalseにする
                    if (!sourceData.HasVideo)
                    {
                        sourceLayerData.IsOutputVideo = false;
                    }
                    else
                    {
                        // A source that has video keeps the layer's previous video flag. A source
                        // without video always has the flag cleared, so a later SaveVideoSrc
                        // leaves it out.
                        sourceLayerData.IsOutputVideo = _sourceLayerList[i].IsOutputVideo;
                    }

                    //音声なし素材はIsOutputAudioをfalseにする
                    if (!sourceData.HasAudio)
                    {
                        sourceLayerData.IsOutputAudio = false;
                    }
                    else
                    {
                        sourceLayerData.IsOutputAudio = _sourceLayerList[i].IsOutputAudio;
                    }

                    //有効時間情報オブジェクト作成
                    if (sourceData.Duration != 0)
                    {
                        // The new source gets one range with id 1, from the drop time to the drop
                        // time plus the source length, starting at the beginning of the source.
                        // Dropping a 12000-long source at 5000 gives [5000, 17000) with source
                        // start 0. A zero-length source gets no range.
                        ValidateTimeInfo validateTimeInfo = new ValidateTimeInfo();
                        validateTimeInfo.InfoId = 1;
                        validateTimeInfo.StartTime = currentTime;
                        validateTimeInfo.EndTime = sourceData.Duration + validateTimeInfo.StartTime;
                        validateTimeInfo.SourceStartTime = 0;
                        sourceLayerData.SourceInfo.ValidateTimeInfoList.Add(validateTimeInfo);
                    }
                    

                    _sourceLayerList[i] = sourceLayerData;
                    break;
                }
            }
            SourceLayerData sourceLayer = GetSourceLayer(layerId);
            // The event and dirty mark happen even if layerId matched no layer. In that case the
            // event carries null.
            OnSourceChanged(sourceLayer);
            SetDirty(true);
        }

        /// <summary>
        /// 音声素材を設定
        /// </summary>
        /// <param name="narrationData"></param>
        public void SetSource(NarrationData narrationData)
        {
            for (int i = 0; i < _sourceLayerList.Count; i++)
            {
                // A narration layer is found by its NarrationId, which has to equal a layer id.
                // With no match, nothing is placed, but the event with a null layer and the dirty
                // mark still happen.
                if (narrationData.NarrationId == _sourceLayerList[i].LayerId)
                {
                    SourceLayerData sourceLayerData = new SourceLayerData();
                    sourceLayerData.LayerId = narrationData.NarrationId;
                    sourceLayerData.SourceType = SourceType.Narration;
                    sourceLayerData.SourceInfo.NarrationData = narrationData;
                    // Narration never outputs video. Its audio flag is kept from the layer it
                    // replaces.
                    sourceLayerData.IsOutputVideo = false;
                    sourceLayerData.IsOutputAudio = _sourceLayerList[i].IsOutputAudio;

                    //有効時間情報オブジェクト作成
                    ValidateTimeInfo validateTimeInfo = new ValidateTimeInfo();
                    // A single range with id 1 starts at the narration's own StartTime. For
                    // StartTime 2000 and Duration 3000 it is [2000, 5000). ClearNarrationData
                    // later removes range id 1 for this reason.
                    validateTimeInfo.InfoId = 1;
                    validateTimeInfo.StartTime = narrationData.StartTime;
                    validateTimeInfo.EndTime = narrationData.Duration + validateTimeInfo.StartTime;
                    validateTimeInfo.SourceStartTime = 0;
                    sourceLayerData.SourceInfo.ValidateTimeInfoList.Add(validateTimeInfo);

                    _sourceLayerList[i] = sourceLayerData;
                    break;
                }
            }
            SourceLayerData sourceLayer = GetSourceLayer(narrationData.NarrationId);
            OnSourceChanged(sourceLayer);
            SetDirty(true);
        }

        /// <summary>
        /// 音声素材を設定(複数、足し算エフェクト適用後)
        /// </summary>
        /// <param name="narrationDataList"></param>
        public void SetSources(List<NarrationData> narrationDataList)
        {
            // Unlike SetSource, this changes the matching layer objects in place and keeps their
            // output flags. Each layer's ranges are replaced by one range with id 1 covering the
            // narration. Narrations with no matching layer are skipped.
            foreach (NarrationData narrationData in narrationDataList)
            {
                for (int i = 0; i < _sourceLayerList.Count; i++)
                {
                    if (narrationData.NarrationId == _sourceLayerList[i].LayerId)
                    {
                        _sourceLayerList[i].SourceType = SourceType.Narration;
                        _sourceLayerList[i].SourceInfo.NarrationData = narrationData;
                        _sourceLayerList[i].SourceInfo.ValidateTimeInfoList.Clear();

                        //有効時間情報オブジェクト作成
                        ValidateTimeInfo validateTimeInfo = new ValidateTimeInfo();
                        validateTimeInfo.InfoId = 1;
                        validateTimeInfo.StartTime = narrationData.StartTime;
                        validateTimeInfo.EndTime = narrationData.Duration + validateTimeInfo.StartTime;
                        validateTimeInfo.SourceStartTime = 0;
                        _sourceLayerList[i].SourceInfo.ValidateTimeInfoList.Add(validateTimeInfo);

                        break;
                    }
                }
            }
            // No per-layer events are raised here. Listeners learn of the change only through the
            // dirty state or the caller.
            SetDirty(true);
        }


        /// <summary>
        /// 映像なし素材（見本画面＋音声）を設定
        /// </summary>
        /// <param name="voiceImageAudio"></param>
        public void SetSource(VoiceImageAudio voiceImageAudio)
        {
            // A still-image-plus-audio source always goes into the first slot of the list as layer
            // id 1, with no video and with audio, whatever the id of the layer that was there. The
            // list must already have at least one layer, because indexing slot 0 of an empty list
            // throws.
            SourceLayerData sourceLayerData = new SourceLayerData();

            sourceLayerData.LayerId = 1;
            SourceData sourceData = new SourceData();
            sourceData.Path = voiceImageAudio.FilePath;
            sourceData.HasVideo = false;
            sourceData.HasAudio = true;
            sourceData.FileName = voiceImageAudio.FileName;
            sourceData.Duration = voiceImageAudio.Duration;
            sourceLayerData.SourceInfo.SourceData = sourceData;

            //有効時間情報オブジェクト作成
            if (sourceData.Duration != 0)
            {
                // The range starts at timeline 0 and runs for the audio length. A zero length
                // gives no range.
                ValidateTimeInfo validateTimeInfo = new ValidateTimeInfo();
                validateTimeInfo.InfoId = 1;
                validateTimeInfo.StartTime = 0;
                validateTimeInfo.EndTime = sourceData.Duration;
                validateTimeInfo.SourceStartTime = 0;
                sourceLayerData.SourceInfo.ValidateTimeInfoList.Add(validateTimeInfo);
            }

            _sourceLayerList[0] = sourceLayerData;

            SourceLayerData sourceLayer = GetSourceLayer(sourceLayerData.LayerId);
            OnSourceChanged(sourceLayer);
            SetDirty(true);
        }


        /// <summary>
        /// ダミー素材を設定
        /// </summary>
        /// <param name="sourceData"></param>
        public void SetDummySource(SourceData sourceData)
        {
            // A dummy source always replaces list slot 0 with layer id 1. The output flags are
            // taken from the layer that held slot 0, so an empty list throws here.
            SourceLayerData sourceLayerData = new SourceLayerData();
            sourceLayerData.LayerId = 1;
            sourceLayerData.SourceInfo.SourceData = sourceData;

            sourceLayerData.IsOutputVideo = _sourceLayerList[0].IsOutputVideo;
            sourceLayerData.IsOutputAudio = _sourceLayerList[0].IsOutputAudio;

            sourceLayerData.SourceType = SourceType.Dummy;

            //有効時間情報オブジェクト作成
            if (sourceData.Duration != 0)
            {
                ValidateTimeInfo validateTimeInfo = new ValidateTimeInfo();
                // The range covers [0, Duration). A zero duration leaves the dummy layer with no
                // ranges.
                validateTimeInfo.InfoId = 1;
                validateTimeInfo.StartTime = 0;
                validateTimeInfo.EndTime = sourceData.Duration + validateTimeInfo.StartTime;
                validateTimeInfo.SourceStartTime = 0;
                sourceLayerData.SourceInfo.ValidateTimeInfoList.Add(validateTimeInfo);
            }
         
            // No event and no dirty mark, because InitSource calls this while setting up a new
            // project.
            _sourceLayerList[0] = sourceLayerData;
        }



        /// <summary>
        /// ValidateTimeInfoの時間情報を更新する
        /// </summary>
        /// <param name="updateInfo">更新後の時間情報</param>
        public void UpdateValidateTimeInfo(ValidateTimeInfo updateInfo)
        {
            // Works only on the selected layer. Callers such as CutSpacePadding must set
            // _selectedId to the right layer first.
            for (int i = 0; i < _sourceLayerList.Count; i++)
            {
                if (_selectedId == _sourceLayerList[i].LayerId)
                {
                    for (int j = 0; j < _sourceLayerList[i].SourceInfo.ValidateTimeInfoList.Count; j++)
                    {
                        if (_sourceLayerList[i].SourceInfo.ValidateTimeInfoList[j].InfoId == updateInfo.InfoId)
                        {
                            // The passed object itself is stored in the list, not a copy, so the
                            // caller changing it later changes the stored range.
                            _sourceLayerList[i].SourceInfo.ValidateTimeInfoList[j] = updateInfo;
                            break;
                        }
                    }
                    break;
                }
            }
            SourceLayerData sourceLayer = GetSourceLayer(_selectedId);
            // Listeners get updateInfo.Clone() rather than the stored object. The event and dirty
            // mark happen even when no range had that InfoId.
            OnValidateTimeInfoUpdated(sourceLayer, updateInfo.Clone());
            SetDirty(true);
        }

        /// <summary>
        /// 有効時間情報の分割
        /// </summary>
        /// <param name="position"></param>
        public void DivideValidateTimeInfo(long position)
        {
            // The range is looked up on a copy of the selected layer and used only for its values.
            // Nothing happens when the position is outside every range.
            ValidateTimeInfo validateTimeInfo = GetValidateTimeInfo(_selectedId, position);
            if (validateTimeInfo == null)
            {
                return;
            }
            List<ValidateTimeInfo> newValidateTimeInfoList = new List<ValidateTimeInfo>();
            for (int i = 0; i < _sourceLayerList.Count; i++)
            {
                if (_selectedId == _sourceLayerList[i].LayerId)
                {
                    // The id for the second part is the layer's highest range id plus one, so it
                    // cannot clash with an existing range.
                    int maxInfoId = _sourceLayerList[i].SourceInfo.GetMaxInfoId();

                    List<ValidateTimeInfo> oldValidateTimeInfoList =
                        _sourceLayerList[i].SourceInfo.ValidateTimeInfoList;
                    for (int j = 0; j < oldValidateTimeInfoList.Count; j++)
                    {
                        if (oldValidateTimeInfoList[j].InfoId == validateTimeInfo.InfoId)
                        {
                            // The first part keeps the old id and ends at the split position. The
                            // second part starts there and ends where the old range ended, and its
                            // source start moves on by the first part's Duration so that playback
                            // continues where it left off. Splitting range 2 [1000, 9000) with
                            // source start 500 at 4000, with highest id 3, gives id 2 [1000, 4000)
                            // and id 4 [4000, 9000) with source start 500 plus the first part's
                            // Duration.
                            ValidateTimeInfo newValidateTimeInfo1 = new ValidateTimeInfo();
                            newValidateTimeInfo1.InfoId = validateTimeInfo.InfoId;
                            newValidateTimeInfo1.StartTime = validateTimeInfo.StartTime;
                            newValidateTimeInfo1.EndTime = position;
                            newValidateTimeInfo1.SourceStartTime = validateTimeInfo.SourceStartTime;
                            newValidateTimeInfoList.Add(newValidateTimeInfo1);

                            ValidateTimeInfo newValidateTimeInfo2 = new ValidateTimeInfo();
                            newValidateTimeInfo2.InfoId = maxInfoId + 1;
                            newValidateTimeInfo2.StartTime = newValidateTimeInfo1.EndTime;
                            newValidateTimeInfo2.EndTime = validateTimeInfo.EndTime;
                            newValidateTimeInfo2.SourceStartTime =
                                newValidateTimeInfo1.SourceStartTime + newValidateTimeInfo1.Duration;
                            newValidateTimeInfoList.Add(newValidateTimeInfo2);

                        }
                        else
                        {
                            // Ranges that are not split are cloned into the new list, so the layer
                            // ends up with no range objects shared with the old list.
                            newValidateTimeInfoList.Add(oldValidateTimeInfoList[j].Clone());
                        }
                    }
                    _sourceLayerList[i].SourceInfo.ValidateTimeInfoList = newValidateTimeInfoList;
                    break;
                }
            }
            SourceLayerData sourceLayer = GetSourceLayer(_selectedId);
            // The event reports the id of the split range. The new id has to be read from the
            // layer copy.
            OnValidateTimeInfoDivided(sourceLayer, validateTimeInfo.InfoId);
            SetDirty(true);
        }

        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="layerId"></param>
        /// <param name="infoId"></param>
        public long[] RemoveValidateTimeInfo(int layerId, int infoId)
        {
            // Returns the start and end of the removed range as a two-element array. When no range
            // matched, it returns {0, 0}.
            long startTime = 0;
            long endTime = 0;
            for (int i = 0; i < _sourceLayerList.Count; i++)
            {
                if (layerId == _sourceLayerList[i].LayerId)
                {
                    List<ValidateTimeInfo> validateTimeInfoList = _sourceLayerList[i].SourceInfo.ValidateTimeInfoList;
                    for (int j = 0; j < validateTimeInfoList.Count; j++)
                    {
                        if (validateTimeInfoList[j].InfoId == infoId)
                        {
                            startTime = validateTimeInfoList[j].StartTime;
                            endTime = validateTimeInfoList[j].EndTime;
                            validateTimeInfoList.RemoveAt(j);

                            //素材なしかつMVTIがなくなった場合は音声トラックを削除
                            if (!_sourceLayerList[i].HasSource)
                            {
                                // A layer left without a source after the removal is reset to a
                                // fresh object that keeps only its id and output flags. This turns
                                // a narration layer back into an empty one.
                                SourceLayerData oldSourceLayer = _sourceLayerList[i];
                                SourceLayerData newSourceLayer = new SourceLayerData();
                                newSourceLayer.LayerId = oldSourceLayer.LayerId;
                                newSourceLayer.IsOutputVideo = oldSourceLayer.IsOutputVideo;
                                newSourceLayer.IsOutputAudio = oldSourceLayer.IsOutputAudio;
                                _sourceLayerList[i] = newSourceLayer;
                            }
                            break;
                        }
                    }
                    break;
                }
            }
            SourceLayerData sourceLayer = GetSourceLayer(layerId);
            // The event and dirty mark happen even when nothing was removed.
            OnValidateTimeInfoRemoved(sourceLayer, infoId);
            SetDirty(true);
            return new[]{ startTime, endTime };
        }

        /// <summary>
        /// エフェクトスペースを詰める
        /// </summary>
        public void CutSpacePadding(IVideoProject project,long targetTimeRangeStart, long targetTimeRangeEnd)
        {
            // Closes a gap of length targetTimeRangeEnd minus targetTimeRangeStart on the
            // timeline. Each layer with ranges is shifted left in turn, except for non-selected
            // layers that already have a range starting before the gap. The selection is changed
            // along the way and restored at the end.
            int oldSelectedId = SelectedId;
            long targetTimeRange = targetTimeRangeEnd - targetTimeRangeStart;

            for (int i = 0; i < _sourceLayerList.Count; i++)
            {
                SourceLayerData tempSourceLayer = _sourceLayerList[i];
                // Ranges are sorted by their start, to the millisecond.
                tempSourceLayer.SourceInfo.ValidateTimeInfoList.Sort((a, b) => {return a.StartTime.CompareTo(b.StartTime);});

                if (tempSourceLayer.SourceInfo.ValidateTimeInfoList.Count == 0)
                {
                    continue;
                }
                // Non-selected layers whose first range starts before the gap are left alone
                // completely. On the selected layer, only ranges before the gap stay in place.
                if (tempSourceLayer.LayerId != oldSelectedId &&
                    tempSourceLayer.SourceInfo.ValidateTimeInfoList[0].StartTime < targetTimeRangeStart)
                {
                    continue;
                }

                List<ValidateTimeInfo> newList = new List<ValidateTimeInfo>();

                //リストの一番最初かどうかでシフトする長さを変える
                ValidateTimeInfo vtiTemp = tempSourceLayer.SourceInfo.ValidateTimeInfoList[0];
                // A layer whose first range starts inside the gap moves so that this range starts
                // at the gap start. A layer starting at or after the gap end, and the selected
                // layer, move by the full gap length. With a gap of [2000, 5000), a range at 3500
                // moves by 1500 to 2000, and a range at 6000 moves by 3000 to 3000.
                long shiftSpace = vtiTemp.StartTime - targetTimeRangeStart;
                if (vtiTemp.StartTime >= targetTimeRangeEnd ||
                    tempSourceLayer.LayerId == oldSelectedId)
                {
                    shiftSpace = targetTimeRange;
                }

                // newList is the layer's own list, so the ranges are shifted in place.
                newList = tempSourceLayer.SourceInfo.ValidateTimeInfoList;
                for (int j = 0; j < newList.Count; j++)
                {
                    ValidateTimeInfo vti = newList[j];
                    // On the selected layer, ranges that start before the gap stay where they are.
                    if (tempSourceLayer.LayerId == oldSelectedId &&
                        vti.StartTime < targetTimeRangeStart)
                    {
                        continue;
                    }

                    vti.StartTime -= shiftSpace;
                    vti.EndTime -= shiftSpace;
                    // UpdateValidateTimeInfo acts on _selectedId, so the selection has to point at
                    // this layer first. Each call also marks the data dirty.
                    SetSelectedId(tempSourceLayer.LayerId);

                    //削除したvtiは消え、被っているvtiは前に詰められる
                    UpdateValidateTimeInfo(vti);

                    //ナレータ素材のみ時間情報を反映・保存する
                    if (tempSourceLayer.SourceType == SourceType.Narration)
                    {
                        // Narration layers also move their NarrationData start and push it to the
                        // project's narration store, so the narration timing stays in step with
                        // the range.
                        tempSourceLayer.SourceInfo.NarrationData.StartTime = vti.StartTime;
                        project.NarrationDatas.UpdateNarrationData(tempSourceLayer.SourceInfo.NarrationData);
                    }
                }
            }

            // The selection from before the loop is restored, whatever layer was selected last
            // inside it.
            SetSelectedId(oldSelectedId);
            SetDirty(true);
        }

        /// <summary>
        /// 全トラックの素材と有効時間情報を削除
        /// </summary>
        public void ClearValidateTimeInfo()
        {
            for (int i = 0; i < _sourceLayerList.Count; i++)
            {
                // Every layer is replaced by a fresh object with the same id and output flags.
                // This drops all sources, narration data and ranges, but keeps the layer count and
                // order.
                SourceLayerData oldSourceLayer = _sourceLayerList[i];
                SourceLayerData newSourceLayer = new SourceLayerData();
                newSourceLayer.LayerId = oldSourceLayer.LayerId;
                newSourceLayer.IsOutputVideo = oldSourceLayer.IsOutputVideo;
                newSourceLayer.IsOutputAudio = oldSourceLayer.IsOutputAudio;

                _sourceLayerList[i] = newSourceLayer;
            }
            // A single Cleared event is raised for the whole reset instead of one event per layer.
            OnValidateTimeCleared();
            SetDirty(true);
        }

        /// <summary>
        /// ナレータ音声データのみ削除
        /// </summary>
        public void ClearNarrationData()
        {
            for (int i = 0; i < _sourceLayerList.Count; i++)
            {
                // Only range id 1 is removed, the id the narration SetSource methods give. After
                // that the layer usually has no source and RemoveValidateTimeInfo resets it. The
                // loop uses an index, so replacing the slot during the loop does not break it, and
                // each removal raises its own event.
                if (_sourceLayerList[i].SourceType == SourceType.Narration)
                {
                    RemoveValidateTimeInfo(_sourceLayerList[i].LayerId, 1);
                }
            }
        }

        #endregion

        /// <summary>
        /// Undo実行時にSourceLayerListの再構成を行う
        /// </summary>
        /// <param name="sourceLayerDatas">Undo情報</param>
        public void UpdateSourceLayers(SourceLayerData[] sourceLayerDatas)
        {
            // Rebuilds the list from an undo snapshot in the snapshot's order. _maxLayerId,
            // _selectedId and the dirty state are left as they are.
            _sourceLayerList.Clear();

            foreach (SourceLayerData sourceLayerData in sourceLayerDatas)
            {
                SourceLayerData sourceLayer = new SourceLayerData();
                sourceLayer.LayerId = sourceLayerData.LayerId;
                // The SourceInfo is taken by reference, so the rebuilt layers share their source
                // and range objects with the snapshot array.
                sourceLayer.SourceInfo = sourceLayerData.SourceInfo;
                sourceLayer.IsOutputAudio = sourceLayerData.IsOutputAudio;
                sourceLayer.IsOutputVideo = sourceLayerData.IsOutputVideo;
                sourceLayer.SourceType = sourceLayerData.SourceType;
                _sourceLayerList.Add(sourceLayer);
            }
            OnSourceLayerUndo();
        }


        #region 情報取得系

        /// <summary>
        /// SourceLayerDataをディープコピーし返します。
        /// </summary>
        /// <param name="layerId">対象のLayerId</param>
        /// <returns>ディープコピーされたSourceLayerData</returns>
        public SourceLayerData GetSourceLayer(int layerId)
        {
            // Returns a deep copy of the first layer with that id, or null when none exists.
            // Changes made to the result never reach the stored layer.
            SourceLayerData layerData = IsExistSourceLayer(layerId);
            if (layerData == null)
            {
                return null;
            }
            SourceLayerData copyData = new SourceLayerData();
            copyData.LayerId = layerData.LayerId;
            copyData.SourceType = layerData.SourceType;
            copyData.IsOutputVideo = layerData.IsOutputVideo;
            copyData.IsOutputAudio = layerData.IsOutputAudio;
            // Only the data that matches the layer's type is copied. A narration copy has a fresh
            // SourceData from the constructor, and a non-narration copy has no copied
            // NarrationData.
            if (layerData.SourceType == SourceType.Narration)
            {
                NarrationData nd = new NarrationData(layerData.SourceInfo.NarrationData.NarrationId);
                nd.Duration = layerData.SourceInfo.NarrationData.Duration;
                nd.Path = layerData.SourceInfo.NarrationData.Path;
                nd.NarrationText = layerData.SourceInfo.NarrationData.NarrationText;
                nd.StartTime = layerData.SourceInfo.NarrationData.StartTime;
                nd.Kana = layerData.SourceInfo.NarrationData.Kana;
                nd.TalkerName = layerData.SourceInfo.NarrationData.TalkerName;
                nd.Speed = layerData.SourceInfo.NarrationData.Speed;
                nd.Volume = layerData.SourceInfo.NarrationData.Volume;
                nd.Pitch = layerData.SourceInfo.NarrationData.Pitch;
                nd.Range = layerData.SourceInfo.NarrationData.Range;

                copyData.SourceInfo.NarrationData = nd;
            }
            else
            {
                SourceData sd = new SourceData();
                sd.Duration = layerData.SourceInfo.SourceData.Duration;
                sd.Path = layerData.SourceInfo.SourceData.Path;
                sd.FileName = layerData.SourceInfo.SourceData.FileName;
                sd.HasVideo = layerData.SourceInfo.SourceData.HasVideo;
                sd.HasAudio = layerData.SourceInfo.SourceData.HasAudio;

                copyData.SourceInfo.SourceData = sd;
            }
            // Each range is copied field by field, so callers such as GetValidateTimeInfo hand out
            // ranges that are separate from the stored ones.
            foreach (ValidateTimeInfo data in layerData.SourceInfo.ValidateTimeInfoList)
            {
                ValidateTimeInfo copyInfo = new ValidateTimeInfo();
                copyInfo.InfoId = data.InfoId;
                copyInfo.StartTime = data.StartTime;
                copyInfo.EndTime = data.EndTime;
                copyInfo.SourceStartTime = data.SourceStartTime;

                copyData.SourceInfo.ValidateTimeInfoList.Add(copyInfo);
            }
            return copyData;
        }


        /// <summary>
        /// SourceLayerDataをディープコピーし返します。
        /// </summary>
        /// <returns>ディープコピーされたSourceLayerData</returns>
        public SourceLayerData[] GetSourceLayers()
        {
            // The array is sized from Count before copying, which is why the loop below works on a
            // snapshot of the list that cannot change length during the copy.
            SourceLayerData[] copyDatas = new SourceLayerData[this.Count];

            List<SourceLayerData> layerData = new List<SourceLayerData>();

            foreach (SourceLayerData data in _sourceLayerList)
            {
                //narration音声切替えの影響を受けないようにする
                layerData.Add(data);
            }
            int index = 0;

            //ナレーション切替えでsourceLayerの数が変わるため、enumeratorが反応して停止する
            //その回避のためにコピー構築を行う
            foreach (SourceLayerData data in layerData)
            {             
                copyDatas[index] = new SourceLayerData();
                copyDatas[index].LayerId = data.LayerId;
                copyDatas[index].SourceType = data.SourceType;
                copyDatas[index].IsOutputVideo = data.IsOutputVideo;
                copyDatas[index].IsOutputAudio = data.IsOutputAudio;
                copyDatas[index].SourceInfo = new SourceInfo();
                // As in GetSourceLayer, only the narration data or the source data is copied,
                // depending on the layer type.
                if (copyDatas[index].SourceType == SourceType.Narration)
                {
                    copyDatas[index].SourceInfo.NarrationData = new NarrationData( 
                        data.SourceInfo.NarrationData.NarrationId);
                    copyDatas[index].SourceInfo.NarrationData.Path 
                        = data.SourceInfo.NarrationData.Path;
                    copyDatas[index].SourceInfo.NarrationData.Duration 
                        = data.SourceInfo.NarrationData.Duration;
                    copyDatas[index].SourceInfo.NarrationData.NarrationText 
                        = data.SourceInfo.NarrationData.NarrationText;
                    copyDatas[index].SourceInfo.NarrationData.StartTime 
                        = data.SourceInfo.NarrationData.StartTime;
                    copyDatas[index].SourceInfo.NarrationData.Kana 
                        = data.SourceInfo.NarrationData.Kana;
                    copyDatas[index].SourceInfo.NarrationData.TalkerName 
                        = data.SourceInfo.NarrationData.TalkerName;
                    copyDatas[index].SourceInfo.NarrationData.Speed 
                        = data.SourceInfo.NarrationData.Speed;
                    copyDatas[index].SourceInfo.NarrationData.Volume 
                        = data.SourceInfo.NarrationData.Volume;
                    copyDatas[index].SourceInfo.NarrationData.Pitch 
                        = data.SourceInfo.NarrationData.Pitch;
                    copyDatas[index].SourceInfo.NarrationData.Range 
                        = data.SourceInfo.NarrationData.Range;
                }
                else
                {
                    copyDatas[index].SourceInfo.SourceData.Path = data.SourceInfo.SourceData.Path;
                    copyDatas[index].SourceInfo.SourceData.Duration = data.SourceInfo.SourceData.Duration;
                    copyDatas[index].SourceInfo.SourceData.FileName = data.SourceInfo.SourceData.FileName;
                    copyDatas[index].SourceInfo.SourceData.HasVideo = data.SourceInfo.SourceData.HasVideo;
                    copyDatas[index].SourceInfo.SourceData.HasAudio = data.SourceInfo.SourceData.HasAudio;
                }
                foreach (ValidateTimeInfo validateTimeInfo 
                    in data.SourceInfo.ValidateTimeInfoList)
                {
                    ValidateTimeInfo newValidateTimeInfo = new ValidateTimeInfo();
                    newValidateTimeInfo.InfoId = validateTimeInfo.InfoId;
                    newValidateTimeInfo.StartTime = validateTimeInfo.StartTime;
                    newValidateTimeInfo.EndTime = validateTimeInfo.EndTime;
                    newValidateTimeInfo.SourceStartTime = validateTimeInfo.SourceStartTime;

                    copyDatas[index].SourceInfo.ValidateTimeInfoList.Add(
                        newValidateTimeInfo);
                }
                index++;
            }
           return copyDatas;
        }

        /// <summary>
        /// SourceLayersのナレータ情報を返す。足し算エフェクトで使用
        /// </summary>
        /// <returns></returns>
        public List<NarrationData> GetNarrationDataList()
        {
            // Returns copies of every narration layer's data in layer order. Changing them does
            // not change the layers until they are passed back through SetSources.
            List<NarrationData> result = new List<NarrationData>();
            foreach (SourceLayerData sourceLayer in _sourceLayerList)
            {
                if (sourceLayer.SourceType == SourceType.Narration)
                {
                    NarrationData nd = sourceLayer.SourceInfo.NarrationData;
                    NarrationData nData = new NarrationData(nd.NarrationId);
                    nData.NarrationText = nd.NarrationText;
                    nData.Kana = nd.Kana;
                    nData.Duration = nd.Duration;
                    nData.Path = nd.Path;
                    nData.StartTime = nd.StartTime;
                    nData.TalkerName = nd.TalkerName;
                    nData.Volume = nd.Volume;
                    nData.Speed = nd.Speed;
                    nData.Pitch = nd.Pitch;
                    nData.Range = nd.Range;
                    result.Add(nData);
                }
            }
            return result;
        }
        /// <summary>
        /// 素材全体の長さを取得
        /// </summary>
        /// <remarks>
        /// SourceLayerList中で最も長いValidateTimeInfoのEndTimeを返す
        /// </remarks>
        /// <returns></returns>
        public long GetAllDuration()
        {
            // The result is the largest range end over all layers, taken from
            // GetMaxValidateEndTime. It is 0 for an empty list. Both exports use it as the end of
            // the timeline.
            long allDuration = 0;
            foreach (SourceLayerData sourceLayerData in _sourceLayerList)
            {
                if (allDuration < sourceLayerData.SourceInfo.GetMaxValidateEndTime())
                {
                    allDuration = sourceLayerData.SourceInfo.GetMaxValidateEndTime();
                }
            }
            return allDuration;
        }

        /// <summary>
        /// 素材全体の長さが限度を超えているかどうか
        /// </summary>
        /// <remarks>
        /// SourceLayerList中で最も長いValidateTimeInfoのEndTimeと
        /// 限度値を比較して返す
        /// </remarks>
        /// <returns></returns>
        public bool IsOverDuration
        {
            get
            {
                // The check is strictly greater than, so a timeline ending exactly at
                // OVER_DURATION does not count as over.
                if (GetAllDuration() > OVER_DURATION)
                {
                    return true;
                }
                else 
                {
                    return false;
                }            
            }
        }

        /// <summary>
        /// 映像出力するLayerのIDを返す
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public int GetVideoOutputLayerId(long time)
        {
            // Layers are checked in list order, so the first layer with video output on, video
            // present and a range covering the time wins. Ranges are half-open, so at time 5000 a
            // range [2000, 5000) does not match. Returns -1 when no layer matches.
            foreach (SourceLayerData layerData in this.SourceLayerList)
            {
                if (layerData.IsOutputVideo && layerData.HasVideo)
                {
                    foreach (ValidateTimeInfo validateTimeInfo in
                        layerData.SourceInfo.ValidateTimeInfoList)
                    {
                        if (validateTimeInfo.StartTime <= time &&
                            time < validateTimeInfo.EndTime)
                        {
                            return layerData.LayerId;
                        }
                    }
                }
            }
            return -1;

        }


        /// <summary>
        /// 一定時間の素材情報を返す
        /// </summary>
        /// <param name="layerId"></param>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public ValidateTimeInfo GetValidateTimeInfo(int layerId, long currentTime)
        {
            // layerId must exist, because GetSourceLayer returns null for an unknown id and that
            // null is used directly. The range returned belongs to a copy, so changing it does not
            // change the layer.
            List<ValidateTimeInfo> infoList = 
                GetSourceLayer(layerId).SourceInfo.ValidateTimeInfoList;
            foreach (ValidateTimeInfo info in infoList)
            {
                // The first range with StartTime <= t < EndTime is returned. A time exactly at
                // EndTime falls into the next range or into none.
                if (info.StartTime <= currentTime && currentTime < info.EndTime)
                {
                    return info;
                }
            }
            return null;
        }


        /// <summary>
        /// 現在位置に対応素材位置を返す
        /// </summary>
        /// <param name="layerId"></param>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public long GetSourceStartTimeForCurrentTime(int layerId, long currentTime)
        {
            SourceLayerData selectedSourceLayer = GetSourceLayer(layerId);
            foreach (ValidateTimeInfo info in selectedSourceLayer.SourceInfo.ValidateTimeInfoList)
            {
                if (info.StartTime <= currentTime && currentTime < info.EndTime)
                {
                    // The source position is the range's source start plus the offset into the
                    // range. For range [1000, 4000) with source start 500, time 2500 gives 500 +
                    // 1500 = 2000. Returns -1 outside every range.
                    return info.SourceStartTime + (currentTime - info.StartTime);
                }
            }
            return -1;
        }




        /// <summary>
        /// 素材時間に対応する現在位置を返す
        /// </summary>
        /// <param name="infoList"></param>
        /// <param name="sourceTime"></param>
        /// <returns></returns>
        public long GetCurrentTimeForSourceTime(List<ValidateTimeInfo> infoList, 
            long sourceTime)
        {
            foreach (ValidateTimeInfo info in infoList)
            {
                // This is the inverse mapping, over a list the caller supplies. For range [1000,
                // 4000) with source start 500, source time 2000 gives 1000 + 1500 = 2500. Returns
                // -1 when no range covers the source time.
                if (info.SourceStartTime <= sourceTime && sourceTime < info.SourceEndTime)
                {
                    return info.StartTime + (sourceTime - info.SourceStartTime);
                }
            }
            return -1;
        }

        /// <summary>
        /// AudioOutputフラグがオンになっているか
        /// </summary>
        /// <param name="layerId"></param>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public bool CanAudioOutput(int layerId, long currentTime)
        {
            // Decides whether a layer's audio is heard at a time. Layers with audio off are
            // skipped. Reaching the requested layer gives true, but an earlier audio-on layer with
            // a range at that time gives false first. With layers A then B, both audio on,
            // CanAudioOutput(B, t) is false while A covers t and true otherwise. It is false when
            // the requested layer has audio off or does not exist.
            foreach (SourceLayerData layerData in _sourceLayerList)
            {
                if (!layerData.IsOutputAudio)
                {
                    continue;
                }
                if (layerData.LayerId == layerId)
                {
                    return layerData.IsOutputAudio;
                }
                else
                {
                    if (GetValidateTimeInfo(layerData.LayerId, currentTime) != null)
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 一番上のトラックかどうか
        /// </summary>
        public bool IsHighestLayer
        {
            get 
            { 
                // With zero or one layer, the selection counts as both top and bottom.
                if (this.Count <= 1)
                {
                    return true;
                }
                return this._sourceLayerList.First().LayerId == this.SelectedId; 
            }
        }

        /// <summary>
        /// 最下のトラックかどうか
        /// </summary>
        public bool IsLowestLayer
        {
            get 
            { 
                if (this.Count <= 1)
                {
                    return true;
                }
                // The bottom is the last entry of the list, compared by id with the selection.
                return this._sourceLayerList.Last().LayerId == this.SelectedId; 
            }
        }

        /// <summary>
        /// 素材MVTI分割可能かどうかのチェック
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool CanSourceDivide(long position)
        {
            //映像素材のトラックでなければ分割不可
            SourceLayerData selectedLayer = GetSourceLayer(_selectedId);
            // A split is allowed only on the selected layer when it holds a video source, the
            // position is inside one of its ranges and the position is not that range's start. The
            // result is that both parts DivideValidateTimeInfo makes have a positive length.
            if (selectedLayer == null)
                return false;

            if (!selectedLayer.HasSource 
                || selectedLayer.SourceType != SourceType.Video)
            {
                return false;
            }
            ValidateTimeInfo currentMvti = GetValidateTimeInfo(selectedLayer.LayerId, position);

            //現在位置がMVTI上に存在しないなら処理を抜ける
            if (currentMvti == null)
            {
                return false;
            }
            // A split at either boundary would leave an empty part, so it is refused.
            if (currentMvti.StartTime == position || currentMvti.EndTime == position)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// 素材数判定
        /// </summary>
        /// <returns></returns>
        public bool IsExecuteSourceImport(int sourceLayerId)
        {
            // layerId must exist, because the copy is used without a null check. Replacing the
            // video on a layer that already has one is always allowed, because SourceCount does
            // not grow.
            SourceLayerData layerData = GetSourceLayer(sourceLayerId);
            if (layerData.HasSource && layerData.SourceType == SourceType.Video)
            {
                return true;
            }

            // Adding a new video is refused once SourceCount reaches MAX_SOURCE_COUNT. With 10
            // video layers in place, importing onto an empty layer returns false.
            if (this.SourceCount >= SourceLayers.MAX_SOURCE_COUNT)
            {
                return false;
            }
            return true;
        }
        #endregion 情報取得系
        
        #region Privateメソッド
        /// <summary>
        /// 存在しているLayerIdかどうか調べ、存在していたらそのSourceLayerDataを返す
        /// </summary>
        /// <param name="layerId"></param>
        /// <returns></returns>
        private SourceLayerData IsExistSourceLayer(int layerId)
        {
            // Returns the stored layer object itself, the first one with the id, or null.
            // GetSourceLayer builds its copies from this result.
            return _sourceLayerList.Find(delegate(SourceLayerData data)
            {
                return data.LayerId == layerId;
            });
        }
        #endregion

        #region SourceLayers.saveVideoSrc

        
        /// <summary>
        /// 初期処理
        /// </summary>
        private void Init()
        {
            // Resets to exactly one fresh layer. _maxLayerId is zeroed first, so that layer gets
            // id 1 and becomes the selection. No event is raised here.
            _sourceLayerList.Clear();
            _maxLayerId = 0;

            _selectedId = AddSourceLayer(false);
        }
        /// <summary>
        /// Writes the source-layers XML under projectPath and then exports videoSrc.xml and
        /// audioSrc.xml. The data is marked clean only after all three writes succeed, so a failure
        /// in any of them leaves it dirty.
        /// </summary>
        public override void Save()
        {
            xmlLowerPath = AuthorMiddleRsc.SOURCELAYERS_XML_LOWER_PATH;
            // projectPath is set only by InitSource, so calling Save before that throws.
            if (projectPath == null)
            {
                throw new InvalidOperationException(
                    AuthorMiddleRsc.MSG_EX_METHOD_CALL_DISABLE_BEFORE_PROJECT_LOAD);
            }

            // 保存前の追加処理を行う
            PreSave();

            // The XML is built even when the list is empty. It is just not written in that case,
            // so an earlier layer file on disk is left as it was.
            string xml = this.ToXml();
            string filePath = Path.Combine(projectPath, xmlLowerPath);

            //空のLayerは保存しない
            if (_sourceLayerList.Count != 0) 
            { 
                // ファイル書き込み
                try
                {
                    // The folder of the layer file is created if it is missing. Any failure in
                    // this block becomes MdSystemException.
                    if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    }
                    // The file is overwritten (append is false) as UTF-16, the encoding InitSource
                    // reads back.
                    using (StreamWriter sw = new StreamWriter(filePath, false, Encoding.Unicode))
                    {
                        sw.Write(xml);
                        sw.Close();
                    }
                    fileExists = true;
                }
                catch (Exception ex)
                {
                    throw new MdSystemException(AuthorMiddleRsc.MSG_EX_SAVE_XML_FAIL + ex.Message, ex);
                }
            }
            // The two timeline exports run even when the layer file was skipped. In that case they
            // write timelines that are only blank or silent.
            SaveVideoSrc();
            SaveAudioSrc();
            SetDirty(false);
        }

        /// <summary>
        /// VideoSrc保存処理
        /// フォルダ：project\videoSrc.xml
        /// </summary>
        public void SaveVideoSrc()
        {
            // Flattens all video layers into one list of non-overlapping timeline pieces sorted by
            // start. Earlier layers in the list keep their time, and later layers fill only the
            // time still uncovered. Any remaining gap from 0 to GetAllDuration() is filled with a
            // piece that has an empty file path.
            string exportpath = Path.Combine(projectPath, "project\\videoSrc.xml");
            List<VideoSrc> videoSrc = new List<VideoSrc>();
            foreach (SourceLayerData sl in _sourceLayerList)
            {
                // Only non-narration layers with video output on and video present take part.
                // Dummy layers qualify only if they report video.
                if (sl.SourceType != SourceType.Narration
                    && sl.IsOutputVideo && sl.HasVideo)
                {
                    string fp = sl.SourceInfo.SourceData.Path;
                    // Paths inside the project folder are reduced to the file name. Paths outside
                    // it are kept in full.
                    if (fp.StartsWith(projectPath))
                    {
                        fp = Path.GetFileName(fp);
                    }
                    // The first qualifying layer goes in unchanged, with all of its ranges,
                    // because there is nothing yet for it to overlap.
                    if (videoSrc.Count == 0)
                    {
                        foreach (ValidateTimeInfo vti in sl.SourceInfo.ValidateTimeInfoList)
                        {
                            VideoSrc temp = new VideoSrc(fp, vti, sl.SourceInfo.SourceData);
                            videoSrc.Add(temp);
                            videoSrc.Sort(VideoSrcCompare);
                        }
                        continue;
                    }

                    foreach (ValidateTimeInfo vti in sl.SourceInfo.ValidateTimeInfoList)
                    {
                        List<VideoSrc> changeList = new List<VideoSrc>();
                        // Each range of a later layer is trimmed against every piece already
                        // placed. If it starts inside a piece, its start and source start move
                        // past that piece. If it encloses a piece, the part before the piece is
                        // emitted and the rest continues after it. With a placed piece [1000,
                        // 3000) and a new range [500, 4000) with source start 0, the result is
                        // [500, 1000) and [3000, 4000) with source start 2500.
                        ValidateTimeInfo newVti = vti.Clone();
                        foreach (VideoSrc vs in videoSrc)
                        {
                            if (vs.StartTime <= newVti.StartTime && newVti.StartTime < vs.EndTime)
                            {
                                long diff = vs.EndTime - newVti.StartTime;
                                newVti.StartTime = vs.EndTime;
                                // The source start moves by the same amount as the timeline start,
                                // so the footage stays in sync with the trimmed timeline position.
                                newVti.SourceStartTime += diff;
                            }
                            else if (newVti.StartTime < vs.StartTime && vs.EndTime < newVti.EndTime)
                            {
                                VideoSrc addVS = new VideoSrc(fp, newVti, sl.SourceInfo.SourceData);
                                addVS.EndTime = vs.StartTime;
                                if (addVS.Duration > 0)
                                {
                                    changeList.Add(addVS);
                                }
                                long diff = vs.EndTime - newVti.StartTime;
                                newVti.StartTime = vs.EndTime;
                                newVti.SourceStartTime += diff;

                            }
                            else if (!vs.IsTermStartTime(newVti.StartTime)
                                     && vs.IsTermEndTime(newVti.EndTime))
                            {
                                // A range that starts outside a piece but ends inside it is cut
                                // back to end where that piece begins.
                                newVti.EndTime = vs.StartTime;
                            }
                            // Once the range is used up, the remaining pieces are not checked.
                            if (newVti.Duration <= 0)
                            {
                                break;
                            }
                        }
                        if (newVti.Duration > 0)
                        {
                            VideoSrc addVS = new VideoSrc(fp, newVti, sl.SourceInfo.SourceData);
                            changeList.Add(addVS);
                        }
                        // The new pieces are added only after the inner loop, so the list being
                        // enumerated is not changed during the enumeration. It is re-sorted so
                        // that the next range is checked against pieces in order.
                        videoSrc.AddRange(changeList);

                        videoSrc.Sort(VideoSrcCompare);

                    }
                }
            }
            if (videoSrc.Count == 0)
            {
                // With no video at all, one blank piece covers the whole timeline from 0 to
                // GetAllDuration().
                VideoSrc temp = new VideoSrc();
                temp.FilePath = string.Empty;
                temp.StartTime = 0;
                temp.EndTime = GetAllDuration();
                temp.SourceStartTime = 0;
                videoSrc.Add(temp);
            }
            else
            {
                videoSrc.Sort(VideoSrcCompare);

                //素材なしの映像部分を生成
                List<VideoSrc> temp = new List<VideoSrc>();
                for (int i = 0; i < videoSrc.Count; i++)
                {
                    // Blank pieces fill the space before the first piece, between any two pieces
                    // whose end and start differ, and after the last piece up to GetAllDuration().
                    // For pieces [500, 1000), [1000, 3000) and [3000, 4000) on a 5000-long
                    // timeline, this adds [0, 500) and [4000, 5000).
                    if (i == 0 && videoSrc[0].StartTime > 0)
                    {
                        VideoSrc vs = new VideoSrc();
                        vs.FilePath = string.Empty;
                        vs.StartTime = 0;
                        vs.EndTime = videoSrc[0].StartTime;
                        vs.SourceStartTime = 0;
                        temp.Add(vs);
                    }
                    if (i == videoSrc.Count - 1)
                    {
                        long allEndTime = GetAllDuration();
                        // No trailing blank is needed when the last piece already reaches the end
                        // of the timeline.
                        if (videoSrc[i].EndTime >= allEndTime)
                        {
                            break;
                        }
                        VideoSrc addVS = new VideoSrc();
                        addVS.FilePath = string.Empty;
                        addVS.StartTime = videoSrc[i].EndTime;
                        addVS.EndTime = allEndTime;
                        addVS.SourceStartTime = 0;

                        temp.Add(addVS);
                        break;
                    }
                    // This pair check is never reached for the last index, because that index
                    // always breaks above, so i + 1 stays in range.
                    long diff = videoSrc[i + 1].StartTime - videoSrc[i].EndTime;
                    if (diff != 0)
                    {
                        VideoSrc addVS = new VideoSrc();
                        addVS.FilePath = string.Empty;
                        addVS.StartTime = videoSrc[i].EndTime;
                        addVS.EndTime = addVS.StartTime + diff;
                        addVS.SourceStartTime = 0;
                        temp.Add(addVS);
                    }
                }
                videoSrc.AddRange(temp);
                videoSrc.Sort(VideoSrcCompare);
            }
            XmlSerializer xmlSerializer = 
                new XmlSerializer(typeof(List<VideoSrc>));

            // FileMode.Create creates the file or truncates an existing one. Serialization errors
            // are wrapped as MdSystemException, and the stream is closed either way.
            FileStream fs = new FileStream(exportpath, FileMode.Create);
            try
            {
                xmlSerializer.Serialize(fs, videoSrc);
            }
            catch (Exception ex) 
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_SAVE_XML_FAIL + ex.Message, ex);
            }
            finally
            {
                fs.Close();
            }
        }

        
        /// <summary>
        /// AudioSrc保存処理
        /// フォルダ：project\audioSrc.xml
        /// </summary>
        public void SaveAudioSrc()
        {
            // Builds the audio timeline the same way as SaveVideoSrc. Earlier layers keep their
            // time, later ones fill the uncovered time, and blank gaps are filled. Each piece is
            // also marked as narration or not, and the start of the timeline is handled below.
            string exportpath = Path.Combine(projectPath,
                "project\\audioSrc.xml");
            List<AudioSrc> audioSrc = new List<AudioSrc>();
            foreach (SourceLayerData sl in _sourceLayerList)
            {
                if (sl.IsOutputAudio)
                {
                    // Audio-on layers take part if they are narration or dummy, or if they are
                    // video layers that report audio. A video layer without audio is left out even
                    // when its audio flag is on.
                    if (sl.SourceType != SourceType.Video || sl.HasAudio)
                    {
                        string fp = string.Empty;
                        if (sl.SourceType == SourceType.Narration)
                        {
                            // Narration paths are kept as stored. Only source paths inside the
                            // project folder are reduced to a file name.
                            fp = sl.SourceInfo.NarrationData.Path;
                        }
                        else
                        {
                            fp = sl.SourceInfo.SourceData.Path;
                            if (fp.StartsWith(projectPath))
                            {
                                fp = Path.GetFileName(fp);
                            }
                        }

                        if (audioSrc.Count == 0)
                        {
                            foreach (ValidateTimeInfo vti in sl.SourceInfo.ValidateTimeInfoList)
                            {
                                // The first qualifying layer is copied unchanged, and its pieces
                                // are flagged by the layer's type.
                                AudioSrc temp = new AudioSrc(fp, vti);
                                if (sl.SourceType == SourceType.Narration)
                                {
                                    temp.IsNarration = true;
                                }
                                else
                                {
                                    temp.IsNarration = false;
                                }
                                audioSrc.Add(temp);
                                audioSrc.Sort(AudioSrcCompare);
                            }
                            continue;
                        }
                        foreach (ValidateTimeInfo vti in sl.SourceInfo.ValidateTimeInfoList)
                        {
                            List<AudioSrc> changeList = new List<AudioSrc>();
                            // The same trimming as in SaveVideoSrc: moving past pieces it starts
                            // inside, splitting around pieces it encloses and cutting its end
                            // where it runs into a piece. The emitted parts carry the layer's
                            // narration flag.
                            ValidateTimeInfo newVti = vti.Clone();
                            foreach (AudioSrc vs in audioSrc)
                            {
                                if (vs.StartTime <= newVti.StartTime && newVti.StartTime < vs.EndTime)
                                {
                                    long diff = vs.EndTime - newVti.StartTime;
                                    newVti.StartTime = vs.EndTime;
                                    newVti.SourceStartTime += diff;
                                }
                                else if (newVti.StartTime < vs.StartTime && vs.EndTime < newVti.EndTime)
                                {
                                    AudioSrc addVS = new AudioSrc(fp, newVti);
                                    if (sl.SourceType == SourceType.Narration)
                                    {
                                        addVS.IsNarration = true;
                                    }
                                    else
                                    {
                                        addVS.IsNarration = false;
                                    }
                                    addVS.EndTime = vs.StartTime;
                                    if (addVS.Duration > 0)
                                    {
                                        changeList.Add(addVS);
                                    }
                                    long diff = vs.EndTime - newVti.StartTime;
                                    newVti.StartTime = vs.EndTime;
                                    newVti.SourceStartTime += diff;

                                }
                                else if (!vs.IsTermStartTime(newVti.StartTime)
                                         && vs.IsTermEndTime(newVti.EndTime))
                                {
                                    newVti.EndTime = vs.StartTime;
                                }
                                if (newVti.Duration <= 0)
                                {
                                    break;
                                }
                            }
                            if (newVti.Duration > 0)
                            {
                                AudioSrc addVS = new AudioSrc(fp, newVti);
                                if (sl.SourceType == SourceType.Narration)
                                {
                                    addVS.IsNarration = true;
                                }
                                else
                                {
                                    addVS.IsNarration = false;
                                }
                                changeList.Add(addVS);
                            }
                            audioSrc.AddRange(changeList);

                            audioSrc.Sort(AudioSrcCompare);
                        }
                    }
                }
            }
            if (audioSrc.Count == 0)
            {
                // With no audio at all, one blank piece covers the whole timeline. The silent-lead
                // handling below is skipped in this case.
                AudioSrc temp = new AudioSrc();
                temp.FilePath = string.Empty;
                temp.StartTime = 0;
                temp.EndTime = GetAllDuration();
                temp.SourceStartTime = 0;
                audioSrc.Add(temp);
            }
            else
            {
                audioSrc.Sort(AudioSrcCompare);

                //素材なしの音声部分を生成
                List<AudioSrc> temp = new List<AudioSrc>();
                // Blank gap filling, the same as for video. For pieces [1500, 4000) on a 6000-long
                // timeline, this adds [0, 1500) and [4000, 6000).
                for (int i = 0; i < audioSrc.Count; i++)
                {
                    if (i == 0 && audioSrc[0].StartTime > 0)
                    {
                        AudioSrc vs = new AudioSrc();
                        vs.FilePath = string.Empty;
                        vs.StartTime = 0;
                        vs.EndTime = audioSrc[0].StartTime;
                        vs.SourceStartTime = 0;
                        temp.Add(vs);
                    }
                    if (i == audioSrc.Count - 1)
                    {
                        long allEndTime = GetAllDuration();
                        if (audioSrc[i].EndTime >= allEndTime)
                        {
                            break;
                        }
                        AudioSrc addVS = new AudioSrc();
                        addVS.FilePath = string.Empty;
                        addVS.StartTime = audioSrc[i].EndTime;
                        addVS.EndTime = allEndTime;
                        addVS.SourceStartTime = 0;

                        temp.Add(addVS);
                        break;
                    }
                    long diff = audioSrc[i + 1].StartTime - audioSrc[i].EndTime;
                    if (diff != 0)
                    {
                        AudioSrc addVS = new AudioSrc();
                        addVS.FilePath = string.Empty;
                        addVS.StartTime = audioSrc[i].EndTime;
                        addVS.EndTime = addVS.StartTime + diff;
                        addVS.SourceStartTime = 0;
                        temp.Add(addVS);
                    }
                }
                audioSrc.AddRange(temp);
                audioSrc.Sort(AudioSrcCompare);

                // 先頭が空白の場合には、スピーカからノイズが発生するため
                // 先頭1000ミリ秒を無音ファイルにします。
                if (string.IsNullOrEmpty(audioSrc[0].FilePath))
                {
                    // A blank first piece is given a silent file for at least its first 1000 of
                    // time. A blank first piece shorter than 1000 just takes the silent file as
                    // its path.
                    string soundlessFileName = Path.Combine(
                        projectPath, "web\\narration\\soundless.wav");
                    if (audioSrc[0].EndTime < 1000)
                    {
                        audioSrc[0].FilePath = soundlessFileName;
                    }
                    else
                    {
                        // A longer blank first piece is split. For a blank [0, 2500), the result
                        // is silent [0, 1000) followed by blank [1000, 2500).
                        AudioSrc addVS = new AudioSrc();
                        addVS.FilePath = soundlessFileName;
                        addVS.StartTime = 0;
                        addVS.EndTime = 1000;
                        addVS.IsNarration = false;

                        // The blank piece is shortened to start at 1000 before the silent piece is
                        // put in front of it, so the two do not overlap.
                        audioSrc[0].StartTime = 1000;

                        audioSrc.Insert(0, addVS);
                    }
                }
                
            }
            XmlSerializer xmlSerializer =
                new XmlSerializer(typeof(List<AudioSrc>));

            // As in SaveVideoSrc, the file is created or truncated, and serialization errors
            // become MdSystemException.
            FileStream fs = new FileStream(exportpath, FileMode.Create);
            try
            {
                xmlSerializer.Serialize(fs, audioSrc);
            }
            catch (Exception ex)
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_SAVE_XML_FAIL + ex.Message, ex);
            }
            finally
            {
                fs.Close();
            }
        }
        #endregion


        /// <summary>
        /// 先頭位置に素材が配置されているか否かをしらべる
        /// </summary>
        /// <returns>先頭位置に素材が配置：true</returns>
        public bool HasAudioOutputToStartPosition()
        {
            // True when any audio-on layer has a range starting exactly at time 0. Sources or
            // layers with audio off are not considered.
            foreach (SourceLayerData layerData in this.SourceLayerList)
            {
                if (layerData.IsOutputAudio) {
                    foreach (ValidateTimeInfo validateTimeInfo in
                        layerData.SourceInfo.ValidateTimeInfoList)
                    {
                        if (validateTimeInfo.StartTime == 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Orders pieces by timeline start only, with equal starts comparing as 0. List.Sort is not
        /// stable, so pieces with the same start may end up in either order.
        /// </summary>
        private int VideoSrcCompare(VideoSrc x, VideoSrc y)
        {
            if (x.StartTime < y.StartTime)
            {
                return -1;
            }
            else if (x.StartTime > y.StartTime)
            {
                return 1;
            }
            else
            {
                return 0;
            }

        }
        /// <summary>
        /// Same ordering as VideoSrcCompare, used for the audio timeline.
        /// </summary>
        private int AudioSrcCompare(AudioSrc x, AudioSrc y)
        {
            if (x.StartTime < y.StartTime)
            {
                return -1;
            }
            else if (x.StartTime > y.StartTime)
            {
                return 1;
            }
            else
            {
                return 0;
            }

        }


        /// <summary>
        /// 素材がある音声出力有りのトラックがあるかどうかをしらべる
        /// </summary>
        /// <returns>見つかった場合：true</returns>
        public bool HasAudioOutputLayer()
        {
            // Checks the source and the audio flag only, not whether the source really carries
            // audio, which SaveAudioSrc does check for video layers.
            foreach (SourceLayerData layerData in this.SourceLayerList)
            {
                if (layerData.HasSource && layerData.IsOutputAudio)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// 素材がある映像出力有りのトラックがあるかどうかをしらべる
        /// </summary>
        /// <returns>見つかった場合：true</returns>
        public bool HasVideoOutputLayer()
        {
            // Checks the source and the video flag only. Unlike SaveVideoSrc and
            // GetVideoOutputLayerId, it does not require the layer to report video.
            foreach (SourceLayerData layerData in this.SourceLayerList)
            {
                if (layerData.HasSource && layerData.IsOutputVideo)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion Publicメソッド
    }
}
