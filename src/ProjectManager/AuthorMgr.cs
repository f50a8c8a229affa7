/*
 * Drives authoring projects and narration audio. The async entry points run OpenDaf, CreateWave,
 * CreateWaves or ReCreateWaves on a delegate worker, guarded by the inherited usingAsync flag so
 * only one runs at a time, and each completion callback clears the flag before raising its event.
 * OpenDaf unpacks an archive into a work folder, reads its material XML to choose the project type
 * and mode, loads the project and swaps it in under lockProject. Narration for talkers whose
 * language is "ja-JP" goes through the AITalk engine, which must be initialized with
 * AITalkInitialize before GetKana or CreateWave and released with AITalkUnload afterwards. Every
 * other talker is voiced through System.Speech with SSML prosody built from the narration
 * settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Management;
using System.Reflection;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TalviTec.MediaDEPO.Author.ProjectDataManager;
using TalviTec.MediaDEPO.Server;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Author.SettingsManager;
using TalviTec.MediaDEPO.Author.TTSMiddle;

namespace TalviTec.MediaDEPO.Author.ProjectManager
{
    /// <summary>
    /// Extends ToolMgr, which supplies the shared project state used here: project, lockProject,
    /// currentProjectPath, usingAsync and projectLoadComplete.
    /// </summary>
    public class AuthorMgr : ToolMgr, IAuthorMgr, IDepoMgr
    {
        /// <summary>
        /// Set to null by the only constructor and never reassigned, so GetDafExtractor always
        /// falls back to a new DafExtractor.
        /// </summary>
        private readonly IDafExtractor _dafExtractor;
        /// <summary>
        /// Set to null by the constructor, so GetProjectPath always builds a fresh path with
        /// CreateProjectPath.
        /// </summary>
        private readonly string _dummyProjectPath;
        //for AITalk
        private const string TALKER_NAME = "akari_16";
        /// <summary>
        /// Default audio latency in milliseconds. The TTSMsecLatency app setting replaces it in
        /// AudioDeviceOpen.
        /// </summary>
        private const int MSEC_LATENCY = 100;
        private const int MSEC_TIMEOUT = 1000;
        private const string DIR_VOICE_DBS = "dic/voice";
        private const string DIR_LANG_PATH = "dic/lang";
        private const string LICENSE_PATH = "aitalk_win.lic";
        private const string WORD_DIC_PATH = "word.wdic";
        private const string SYMBOL_DIC_PATH = "symbol.sdic";
        private const string PHRASE_DIC_PATH = "phrase.pdic";

        /// <summary>
        /// Engine parameter block read and written back in place on every AITalk CreateWave call.
        /// This instance field is shared across those calls.
        /// </summary>
        private AITalk_TTtsParam _TTSParam;
        /// <summary>
        /// AITalk engine handle. It is null until AITalkInitialize runs for a ja-JP talker and is
        /// set back to null by AITalkUnload, and any AITalk call made while it is null fails.
        /// </summary>
        protected AITalkUtil aitalk;

        /// <summary>
        /// Each buffer size equals its sample rate times 8 (16000 × 8 = 128000, 22050 × 8 =
        /// 176400). The "_16" suffix of the talker name picks between the two sets.
        /// </summary>
        private const int LEN_BUFFER_BYTES_16 = 128000;
        private const int LEN_BUFFER_BYTES_22 = 176400;
        private const int HZ_SAMPLES_PER_SEC_16 = 16000;
        private const int HZ_SAMPLES_PER_SEC_22 = 22050;
        private const int HZ_VOICE_DB_16 = 16000;
        private const int HZ_VOICE_DB_22 = 22050;
        /// <summary>
        /// Maps each talker key to its language tag. A value other than "ja-JP" sends that talker
        /// through System.Speech instead of AITalk.
        /// </summary>
        protected Dictionary<string, string> talker_language;
        /// <summary>
        /// Maps each talker key to a gender string. It is used in the SSML voice element and to
        /// match an installed System.Speech voice by name.
        /// </summary>
        protected Dictionary<string, string> talker_gender;
        /// <summary>
        /// Lowest major OS version that CheckOSVersion accepts for System.Speech narration.
        /// </summary>
        private const int TARGET_MINIMUM_VERSION = 10;

        /// <summary>
        /// Character limits applied in CreateWaves: 1000 for AITalk (ja-JP) talkers and 3000 for
        /// System.Speech talkers.
        /// </summary>
        private const int MAX_TEXTSIZE_JP = 1000;
        private const int MAX_TEXTSIZE_EN = 3000;

        /// <summary>
        /// Set to 1 when System.Speech narration fails the OS or installed-voice check and to 0
        /// when it passes. The AITalk path leaves it unchanged, and GetCreateWaveResult returns it.
        /// </summary>
        private int createWaveStatus;

        /// <summary>
        /// Builds the talker tables from three comma-separated resource lists that are paired by
        /// position. All three lists must have the same number of entries, the talker keys must be
        /// unique, and a duplicate key makes Dictionary.Add throw.
        /// </summary>
        public AuthorMgr()
        {
            _dafExtractor = null;
            _dummyProjectPath = null;

            // Example: keys "a_16,b" with languages "ja-JP,en-US" map a_16 to ja-JP and b to
            // en-US.
            var tempTalkerList = AuthorMiddleRsc.TTS_TALKER_LIST_KEY.Split(',');
            var tempLanguageList = AuthorMiddleRsc.TTS_TALKER_LIST_LANGUAGE.Split(',');
            var tempGenderList = AuthorMiddleRsc.TTS_TALKER_LIST_GENDER.Split(',');
            this.talker_language = new Dictionary<string, string>();
            // Loops over the talker list's length, so a shorter language or gender list throws
            // IndexOutOfRangeException here.
            for (var i = 0; i < tempTalkerList.Length; i++)
            {
                this.talker_language.Add(tempTalkerList[i], tempLanguageList[i]);
            }
            this.talker_gender = new Dictionary<string, string>();
            for (var i = 0; i < tempTalkerList.Length; i++)
            {
                this.talker_gender.Add(tempTalkerList[i], tempGenderList[i]);
            }
        }

        #region "Async Event"
        /// <summary>
        /// Raised from the async worker's callback thread, not the caller's thread.
        /// AsyncCompletedEventArgs.Error carries any exception the work threw.
        /// </summary>
        public event AsyncCompletedEventHandler OpenDafCompleted;
        public event AsyncCompletedEventHandler CreateWaveCompleted;
        public event AsyncCompletedEventHandler CreateWavesCompleted;
        public event AsyncCompletedEventHandler ReCreateWavesCompleted;

        /// <summary>
        /// Private delegates whose BeginInvoke/EndInvoke run the matching synchronous methods on a
        /// worker.
        /// </summary>
        private delegate void OpenDafCaller(string dafFilePath);
        private delegate void CreateWaveCaller(NarrationData narrationData);
        private delegate void CreateWavesCaller(List<string> str, string talkerName);
        private delegate void ReCreateWavesCaller(List<NarrationData> narrationDataList);
        #endregion

        #region "Method"
        /// <summary>
        /// Starts OpenDaf on a worker and returns at once. OpenDafCompleted reports the result.
        /// </summary>
        public void OpenDafAsync(string dafFilePath)
        {
            // Interlocked.Exchange sets the flag to 1 and returns its previous value, so only a
            // caller that saw 0 may start work. The flag is shared by all four async methods, so
            // any one of them blocks the others until its callback runs.
            if (Interlocked.Exchange(ref this.usingAsync, 1) == 0)
            {
                OpenDafCaller c = new OpenDafCaller(OpenDaf);
                // The delegate itself is passed as the async state so the callback can call
                // EndInvoke on it.
                c.BeginInvoke(dafFilePath, new AsyncCallback(this.OpenDafCallback), c);
            }
            else
            {
                // Another async operation is still running. The flag was already 1, so overwriting
                // it with 1 leaves it unchanged.
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        public void CreateWaveAsync(NarrationData narrationData)
        {
            if (Interlocked.Exchange(ref this.usingAsync, 1) == 0)
            {
                CreateWaveCaller c = new CreateWaveCaller(CreateWave);
                c.BeginInvoke(narrationData, new AsyncCallback(this.CreateWaveCallback), c);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }


        public void CreateWavesAsync(List<string> str, string talkerName)
        {
            if (Interlocked.Exchange(ref this.usingAsync, 1) == 0)
            {
                CreateWavesCaller c = new CreateWavesCaller(CreateWaves);
                c.BeginInvoke(str, talkerName, new AsyncCallback(this.CreateWavesCallback), c);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        public void ReCreateWavesAsync(List<NarrationData> narrationDataList)
        {
            if (Interlocked.Exchange(ref this.usingAsync, 1) == 0)
            {
                ReCreateWavesCaller c = new ReCreateWavesCaller(ReCreateWaves);
                c.BeginInvoke(narrationDataList, new AsyncCallback(this.ReCreateWavesCallback), c);
            }
            else
            {
                throw new InvalidOperationException(AuthorMiddleRsc.MSG_EX_INVALID_ASYNC_OPERATION);
            }
        }

        

        /// <summary>
        /// Creates a video project titled "Title_" plus the current time in the resource date
        /// format, then marks it clean.
        /// </summary>
        public void CreateNewVideoProject()
        {
            // CreateNewProject and Project come from ToolMgr. Project is cast to IVideoProject, so
            // it must return a video project after this call.
            this.CreateNewProject((int)ProjectType.VideoProject, VideoProjectMode.VideoOnly);

            IVideoProject project = (IVideoProject)this.Project;
            MetaDataItem metaData = project.MetaData.MetaDataItem;
            metaData.Title = "Title_" + DateTime.Now.ToString(AuthorMiddleRsc.DATE_TIME_FORMAT2);
            project.MetaData.UpdateMetaDataItem(metaData);
            // Clears the dirty flag after the title update so that a brand-new project does not
            // count as having unsaved changes.
            SetDirty(false);
        }

        /// <summary>
        /// Same sequence as CreateNewVideoProject, but for a document project.
        /// </summary>
        public void CreateNewDocumentProject()
        {
            this.CreateNewProject((int)ProjectType.DocumentProject, VideoProjectMode.VideoOnly);
            IDocumentProject project = (IDocumentProject)this.Project;
            MetaDataItem metaData = project.MetaData.MetaDataItem;
            metaData.Title = "Title_" + DateTime.Now.ToString(AuthorMiddleRsc.DATE_TIME_FORMAT2);
            project.MetaData.UpdateMetaDataItem(metaData);
            SetDirty(false);
        }
        #endregion

        #region "Async Callback"
        /// <summary>
        /// Collects OpenDaf's outcome and releases the async slot. An exception thrown by the work
        /// is captured, not rethrown, and is reported through the event's Error property.
        /// </summary>
        private void OpenDafCallback(IAsyncResult ar)
        {
            var t = (OpenDafCaller)ar.AsyncState;
            Exception error = null;

            try
            {
                // EndInvoke rethrows any exception raised inside OpenDaf.
                t.EndInvoke(ar);
            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                // The flag is reset in finally, before the event is raised, so an OpenDafCompleted
                // handler can start the next async operation without getting
                // InvalidOperationException.
                Interlocked.Exchange(ref this.usingAsync, 0);
            }

            // Events are raised with Cancelled set to false because none of these operations can
            // be cancelled.
            if (OpenDafCompleted != null)
            {
                OpenDafCompleted(this, new AsyncCompletedEventArgs(error, false, null));
            }
        }

        /// <summary>
        /// Same completion pattern as OpenDafCallback, for CreateWave.
        /// </summary>
        private void CreateWaveCallback(IAsyncResult ar)
        {
            var t = (CreateWaveCaller)ar.AsyncState;
            Exception error = null;

            try
            {
                t.EndInvoke(ar);
            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                Interlocked.Exchange(ref this.usingAsync, 0);
            }

            if (CreateWaveCompleted != null)
            {
                CreateWaveCompleted(this, new AsyncCompletedEventArgs(error, false, null));
            }
        }

        /// <summary>
        /// Same completion pattern as OpenDafCallback, for CreateWaves.
        /// </summary>
        private void CreateWavesCallback(IAsyncResult ar)
        {
            var t = (CreateWavesCaller)ar.AsyncState;
            Exception error = null;

            try
            {
                t.EndInvoke(ar);
            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                Interlocked.Exchange(ref this.usingAsync, 0);
            }

            if (CreateWavesCompleted != null)
            {
                CreateWavesCompleted(this, new AsyncCompletedEventArgs(error, false, null));
            }
        }

        /// <summary>
        /// Same completion pattern as OpenDafCallback, for ReCreateWaves.
        /// </summary>
        private void ReCreateWavesCallback(IAsyncResult ar)
        {
            var t = (ReCreateWavesCaller)ar.AsyncState;
            Exception error = null;

            try
            {
                t.EndInvoke(ar);
            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                Interlocked.Exchange(ref this.usingAsync, 0);
            }

            if (ReCreateWavesCompleted != null)
            {
                ReCreateWavesCompleted(this, new AsyncCompletedEventArgs(error, false, null));
            }
        }
        #endregion




        #region "Private region"

        /// <summary>
        /// Loads an archive as the current project. The order matters: release the old state,
        /// extract, detect the type, register the type, load, fix up video options, then publish.
        /// The loaded project replaces the current one only after it has fully loaded.
        /// </summary>
        private void OpenDaf(string dafFilePath)
        {
            var allowUnload = true;

            // Dispose is inherited and releases the current project before its replacement is
            // extracted.
            Dispose();

            var workFolder = GetWorkFolder();
            var projectPath = GetProjectPath(workFolder);

            // Extract unpacks the archive into projectPath, and every later step reads files from
            // that folder.
            var dafExtractor = GetDafExtractor();
            dafExtractor.Extract(dafFilePath, projectPath);

            // Starting value only. GetProjectTypeFromDaf overwrites it through the ref parameter.
            var mode = VideoProjectMode.VideoOnly;
            var projectType = GetProjectTypeFromDaf(projectPath, ref mode);
            // SetProjectType is inherited and receives the folder, type, mode and allowUnload
            // (always true here) before the project object is created.
            SetProjectType(projectPath, projectType, mode, allowUnload);

            var newProject = GetProject(projectType);
            newProject.Load(projectPath);

            // InspectDeliveryType runs for every video project. The SyncSlide flag is then
            // switched on only when the video file exists, the mode is WithSlide and the flag is
            // not already set.
            if (newProject is IVideoProject)
            {
                var videoProject = (IVideoProject)newProject;
                videoProject.InspectDeliveryType();
                if (videoProject.VideoData.FileExists && videoProject.Mode == VideoProjectMode.WithSlide && !videoProject.VideoData.GetOptionFlag(OptionFlag.SyncSlide))
                {
                    videoProject.VideoData.SetOptionFlag(OptionFlag.SyncSlide, true);
                }
            }

            // The new project is assigned, its dirty state copied and its change handler attached
            // under lockProject, so code that reads project under the same lock never sees a
            // project without its handler.
            lock (lockProject)
            {
                project = newProject;
                SetDirty(project.IsDirty);
                project.IsDirtyPropertyChanged += Project_IsDirtyPropertyChanged;
                currentProjectPath = projectPath;
            }

            // Signals that loading has finished. It is set after the lock is released and only if
            // no earlier step threw.
            Interlocked.Exchange(ref this.projectLoadComplete, 1);
        }

        private IDafExtractor GetDafExtractor()
        {
            return this._dafExtractor ?? (new DafExtractor());
        }

        private string GetProjectPath(string workFolder)
        {
            return _dummyProjectPath ?? CreateProjectPath(workFolder);
        }

        /// <summary>
        /// Returns a DocumentProject only for the DocumentProject type. Any other value, including
        /// an unknown one, gets a VideoProject.
        /// </summary>
        protected override IProject GetProject(int projectType)
        {
            if (projectType == (int)ProjectType.DocumentProject)
            {
                return new DocumentProject();
            }

            return new VideoProject();
        }

        protected override IDepoSettings GetDepoSettings()
        {
            return new DepoSettings();
        }

        /// <summary>
        /// Works out the project type and mode from the extracted folder. It throws
        /// MdApplicationException when the material XML is missing, is not well formed, or has a
        /// MaterialType other than 1 or 2, and MdSystemException when the file cannot be read.
        /// </summary>
        protected int GetProjectTypeFromDaf(string projectPath, ref VideoProjectMode mode)
        {
            var materialXmlPath = AuthorMiddleRsc.MATERIAL_XML_LOWER_PATH;
            var projectType = 0;
            var returnValue = -1;

            string xmlString;

            // The material XML path comes from a resource and is combined with the extraction
            // folder.
            var xmlPath = Path.Combine(projectPath, materialXmlPath);
            if (!File.Exists(xmlPath))
            {
                throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_GET_PROJECT_TYPE_FROM_DAF_FAIL + AuthorMiddleRsc.MSG_EX_INVALID_DAF);
            }

            try
            {
                // The file is read as UTF-16 (Encoding.Unicode). A file saved in another encoding
                // is read as garbled text and then fails the XML check below.
                using (var reader = new StreamReader(xmlPath, Encoding.Unicode))
                {
                    xmlString = reader.ReadToEnd();
                    reader.Close();
                }
            }
            catch (Exception xmlException)
            {
                throw new MdSystemException(AuthorMiddleRsc.MSG_EX_GET_PROJECT_TYPE_FROM_DAF_FAIL + xmlException.Message, xmlException);
            }

            try
            {
                // The XmlUtility instance is created only to test that the text parses. Any
                // exception from it is reported as an invalid archive instead of a system error.
                var util = new XmlUtility(xmlString);
            }
            catch
            {
                throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_GET_PROJECT_TYPE_FROM_DAF_FAIL + AuthorMiddleRsc.MSG_EX_INVALID_DAF);
            }

            // MdMaterial.Parse supplies MaterialType and OptionFlag for the decisions below.
            var projectXml = new MdMaterial();
            projectXml.Parse(xmlString);

            projectType = projectXml.MaterialType;

            mode = VideoProjectMode.VideoOnly;
            // WithSlide wins if option bit 0x10 is set or a sync XML file exists. Otherwise an
            // easy-capture XML file gives EasyCapture, and VideoOnly remains when neither applies.
            if ((projectXml.OptionFlag & 0x10) != 0 || File.Exists(Path.Combine(projectPath, AuthorMiddleRsc.SYNC_XML_LOWER_PATH)))
            {
                mode = VideoProjectMode.WithSlide;
            }
            else if (File.Exists(Path.Combine(projectPath, AuthorMiddleRsc.EASY_CAPTURE_XML_LOWER_PATH)))
            {
                mode = VideoProjectMode.EasyCapture;
            }

            // Type 1 always gives a video project.
            switch (projectType)
            {
                case 1:
                    returnValue = (int)ProjectType.VideoProject;
                    break;
                // Type 2 gives a document project unless the mode is EasyCapture. Example: type 2
                // with only the easy-capture file present returns VideoProject with mode
                // EasyCapture.
                case 2:
                    {
                        if (mode == VideoProjectMode.EasyCapture)
                        {
                            returnValue = (int)ProjectType.VideoProject;
                        }
                        else
                        {
                            returnValue = (int)ProjectType.DocumentProject;
                        }
                        break;
                    }
                default:
                    throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_GET_PROJECT_TYPE_FROM_DAF_FAIL + AuthorMiddleRsc.MSG_EX_INVALID_DAF);
            }

            return returnValue;
        }
        #endregion

        #region "TTS Function"
        /// <summary>
        /// Brings the AITalk engine up in a fixed order: engine init, language, voice, the three
        /// dictionaries, then the audio device. Talkers that do not use AITalk return immediately.
        /// Init may report SUCCESS or ALREADY_INITIALIZED, and the language and voice loads SUCCESS
        /// or RECONNECT_SUCCEEDED; any other code throws MdApplicationException with that code in
        /// the message.
        /// </summary>
        public void AITalkInitialize(string talkerName)
        {
            // An unknown talker key makes the dictionary lookup in UseSystemSpeechAPI throw
            // KeyNotFoundException.
            if (UseSystemSpeechAPI(talkerName)) return;

            aitalk = AITalkUtil.GetInstance();

            AITalkResultCode ret = AITalkInit(talkerName);
            switch (ret)
            {
                case AITalkResultCode.SUCCESS:
                case AITalkResultCode.ALREADY_INITIALIZED:
                    {
                        ret = LangLoad();
                        switch (ret)
                        {
                            case AITalkResultCode.SUCCESS:
                            case AITalkResultCode.RECONNECT_SUCCEEDED:
                                {
                                    ret = VoiceLoad(talkerName);
                                    switch (ret)
                                    {
                                        case AITalkResultCode.SUCCESS:
                                        case AITalkResultCode.RECONNECT_SUCCEEDED:
                                            {
                                                // Each dictionary load also accepts SUCCESS and
                                                // RECONNECT_SUCCEEDED. The two codes -1001 and -1012
                                                // are tolerated as well, so initialization carries
                                                // on without that dictionary instead of throwing.
                                                ret = LoadWordDic();
                                                switch (ret)
                                                {
                                                    case AITalkResultCode.SUCCESS:
                                                        break;
                                                    case AITalkResultCode.RECONNECT_SUCCEEDED:
                                                        break;
                                                    default:
                                                        if ((int)ret != (-1001) && (int)ret != (-1012))
                                                        {
                                                            throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_NARRATION_INIT_FAIL, ret));
                                                        }
                                                        break;

                                                }
                                                ret = LoadSymbolDic();
                                                switch (ret)
                                                {
                                                    case AITalkResultCode.SUCCESS:
                                                        break;
                                                    case AITalkResultCode.RECONNECT_SUCCEEDED:
                                                        break;
                                                    default:
                                                        if ((int)ret != (-1001) && (int)ret != (-1012))
                                                        {
                                                            throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_NARRATION_INIT_FAIL, ret));
                                                        }
                                                        break;
                                                }
                                                ret = LoadPhraseDic();
                                                switch (ret)
                                                {
                                                    case AITalkResultCode.SUCCESS:
                                                        break;
                                                    case AITalkResultCode.RECONNECT_SUCCEEDED:
                                                        break;
                                                    default:
                                                        if ((int)ret != (-1001) && (int)ret != (-1012))
                                                        {
                                                            throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_NARRATION_INIT_FAIL, ret));
                                                        }
                                                        break;
                                                }
                                                // Initialization succeeds only if the audio device
                                                // opens or reconnects. That return is the sole
                                                // normal exit from this cascade, and every other
                                                // path throws.
                                                AIAudioResultCode ret2 = AudioDeviceOpen(talkerName);
                                                switch (ret2)
                                                {
                                                    case AIAudioResultCode.RESULT_SUCCEEDED:
                                                    case AIAudioResultCode.RESULT_RECONNECT_SUCCEEDED:
                                                        return;
                                                    default:
                                                        throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_AUDIO_DEVICE_INIT_FAIL, ret2));
                                                }

                                            }
                                        default:
                                            throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_NARRATION_INIT_FAIL, ret));
                                    }
                                }
                            default:
                                throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_NARRATION_INIT_FAIL, ret));
                        }

                    }
                default:
                    throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_NARRATION_INIT_FAIL, ret));
            }
        }

        /// <summary>
        /// Shuts the engine down in roughly the reverse order of AITalkInitialize, then clears the
        /// handle. The null check makes a second call, or a call for a System.Speech talker, do
        /// nothing.
        /// </summary>
        public void AITalkUnload()
        {
            if (aitalk == null) return;
            AudioDeviceClose();
            LangClear();
            VoiceClear();
            aitalk.End();
            aitalk = null;
        }

        /// <summary>
        /// Switches the AITalk voice by disposing the current engine object and running the full
        /// initialization again. A non-ja-JP talker returns before any of this, so the existing
        /// engine stays as it is.
        /// </summary>
        public void SetTalker(string talkerName)
        {
            if (UseSystemSpeechAPI(talkerName)) return;
            if (aitalk != null)
            {
                aitalk.Dispose();
            }
            AITalkInitialize(talkerName);
        }

        /// <summary>
        /// Converts narration text to the kana input used by CreateWave on the AITalk path. For
        /// System.Speech talkers the text comes back unchanged. For ja-JP talkers AITalkInitialize
        /// must already have run, because aitalk is used without a null check.
        /// </summary>
        public string GetKana(string talkText, string talkerName)
        {
            string kana = "";

            if (UseSystemSpeechAPI(talkerName))
            {
                return talkText;
            }
            AITalkResultCode ret = aitalk.TextToKana(talkText, out kana);
            // An empty result counts as invalid text even when the engine reports success, because
            // this check runs before the SUCCESS test.
            if (ret == AITalkResultCode.INVALID_ARGUMENT || String.IsNullOrEmpty(kana))
            {
                throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_INVALID_NARRATION_TEXT));
            }
            // Any other non-success code is reported with the code in the message.
            if (ret == AITalkResultCode.SUCCESS)
            {
                return kana;
            }
            throw new MdApplicationException(string.Format(AuthorMiddleRsc.MSG_EX_CREATE_NARRATION, ret));
        }

        /// <summary>
        /// Reads the data-chunk size of the WAV file at narrationData.Path and stores the playing
        /// time in milliseconds in narrationData.Duration. It returns true only when a duration was
        /// set. A missing file, a wrong header or any read error returns false and leaves Duration
        /// unchanged, because every exception is swallowed.
        /// </summary>
        public bool ReadWaveHeader(NarrationData narrationData)
        {

            bool Flag = false;

            try
            {
                if (System.IO.File.Exists(narrationData.Path))
                {
                    System.IO.FileStream fs = new System.IO.FileStream(narrationData.Path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    try
                    {
                        System.IO.BinaryReader br = new System.IO.BinaryReader(fs);

                        // The first 16 bytes are read as three four-byte tags around the RIFF
                        // size. Comparing the third tag after Trim accepts "fmt " with its
                        // trailing space.
                        string riff = System.Text.Encoding.GetEncoding(20127).GetString(br.ReadBytes(4));
                        int datasize = System.BitConverter.ToInt32(br.ReadBytes(4), 0);
                        string wave = System.Text.Encoding.GetEncoding(20127).GetString(br.ReadBytes(4));
                        string fmt = System.Text.Encoding.GetEncoding(20127).GetString(br.ReadBytes(4));

                        if (riff.ToUpper() == "RIFF" && wave.ToUpper() == "WAVE" && fmt.ToLower().Trim() == "fmt")
                        {

                            // These six fields are read in order from the standard WAVEfmt chunk
                            // layout. Only the sample rate (osthz) and block align are used later.
                            int fmtsize = System.BitConverter.ToInt32(br.ReadBytes(4), 0);
                            short psmode = System.BitConverter.ToInt16(br.ReadBytes(2), 0);
                            short ost = System.BitConverter.ToInt16(br.ReadBytes(2), 0);
                            int osthz = System.BitConverter.ToInt32(br.ReadBytes(4), 0);
                            int oavr = System.BitConverter.ToInt32(br.ReadBytes(4), 0);
                            short blockalign = System.BitConverter.ToInt16(br.ReadBytes(2), 0);
                            short bit = System.BitConverter.ToInt16(br.ReadBytes(2), 0);
                            bool dFlag = false;

                            // Small state machine that scans byte by byte for the letters d, a, t,
                            // a, case-insensitively. The state is the number of letters matched so
                            // far, and a "d" at any point restarts the match at state 1. When the
                            // final "a" arrives, dFlag is set and the next four bytes are read as
                            // the data length.
                            int searchState = 0;
                            string nowString = "";

                            // The loop counter only caps the number of iterations at the file
                            // length. Reading starts right after the fmt fields, and ReadBytes(1)
                            // at end of stream returns an empty array, which simply resets the
                            // state.
                            for (int j = 0; j < br.BaseStream.Length; j++)
                            {
                                nowString = System.Text.Encoding.GetEncoding(20127).GetString(br.ReadBytes(1));
                                switch (searchState)
                                {
                                    case 1:
                                        if (nowString.ToLower() == "a")
                                        {
                                            searchState++;
                                        }
                                        else if (nowString.ToLower() == "d")
                                        {
                                            searchState = 1;
                                        }
                                        else
                                        {
                                            searchState = 0;
                                        }
                                        break;
                                    case 2:
                                        if (nowString.ToLower() == "t")
                                        {
                                            searchState++;
                                        }
                                        else if (nowString.ToLower() == "d")
                                        {
                                            searchState = 1;
                                        }
                                        else
                                        {
                                            searchState = 0;
                                        }
                                        break;
                                    // At state 3 a match sets dFlag. The state is then reset as
                                    // well, which does not matter because the loop exits below.
                                    case 3:
                                        if (nowString.ToLower() == "a")
                                        {
                                            dFlag = true;
                                        }
                                        if (nowString.ToLower() == "d")
                                        {
                                            searchState = 1;
                                        }
                                        else
                                        {
                                            searchState = 0;
                                        }
                                        break;
                                    default:
                                        if (nowString.ToLower() == "d")
                                        {
                                            searchState = 1;
                                        }
                                        else
                                        {
                                            searchState = 0;
                                        }
                                        break;
                                }
                                if (dFlag)
                                {
                                    int datalength = System.BitConverter.ToInt32(br.ReadBytes(4), 0);
                                    // The block align already counts every channel's bytes.
                                    int bytesPerSec = osthz * blockalign;
                                    // Example: 22050 Hz with block align 2 gives 44100 bytes per
                                    // second, so a data length of 88200 yields 2000 ms. The
                                    // quotient is truncated by the int cast.
                                    narrationData.Duration = (int)((double)datalength / (double)bytesPerSec * 1000);
                                    Flag = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Reached whether or not the inner block threw, because its catch is empty.
                    // The stream is still closed on a bad header.
                    fs.Close();
                }
            }
            catch
            {
            }
            return Flag;
        }

        /// <summary>
        /// Loads the language files from the TTSDirLangPath app setting, or "dic/lang" when the
        /// setting is empty. A relative path is resolved against the entry assembly's folder, so
        /// "dic/lang" ends up under the executable's directory.
        /// </summary>
        private AITalkResultCode LangLoad()
        {
            aitalk.LangClear();
            // GetEntryAssembly is used instead of the current directory, so relative paths do not
            // depend on where the process was started.
            string assemblyDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string dirLangPath = DIR_LANG_PATH;
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TTSDirLangPath"]))
            {
                dirLangPath = ConfigurationManager.AppSettings["TTSDirLangPath"];
            }
            if (!System.IO.Path.IsPathRooted(dirLangPath))
            {
                dirLangPath = System.IO.Path.Combine(assemblyDir, dirLangPath);
            }

            return aitalk.LangLoad(dirLangPath);
        }

        /// <summary>
        /// Clears any loaded voice before loading the voice named by the full talker key.
        /// </summary>
        private AITalkResultCode VoiceLoad(string talkerName)
        {
            aitalk.VoiceClear();
            return aitalk.VoiceLoad(talkerName);
        }

        /// <summary>
        /// Same path resolution as LangLoad, using TTSWordDicPath with "word.wdic" as the default.
        /// </summary>
        private AITalkResultCode LoadWordDic()
        {
            string pathWordDic = WORD_DIC_PATH;
            string assemblyDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TTSWordDicPath"]))
            {
                pathWordDic = ConfigurationManager.AppSettings["TTSWordDicPath"];
            }
            if (!System.IO.Path.IsPathRooted(pathWordDic))
            {
                pathWordDic = System.IO.Path.Combine(assemblyDir, pathWordDic);
            }

            // The engine is called first with null and then with the resolved path, and only the
            // second result is returned.
            aitalk.ReloadWordDic(null);
            return aitalk.ReloadWordDic(pathWordDic);
        }

        /// <summary>
        /// Same path resolution as LangLoad, using TTSSymbolDicPath with "symbol.sdic" as the
        /// default.
        /// </summary>
        private AITalkResultCode LoadSymbolDic()
        {
            string pathSymbolDic = SYMBOL_DIC_PATH;
            string assemblyDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TTSSymbolDicPath"]))
            {
                pathSymbolDic = ConfigurationManager.AppSettings["TTSSymbolDicPath"];
            }
            if (!System.IO.Path.IsPathRooted(pathSymbolDic))
            {
                pathSymbolDic = System.IO.Path.Combine(assemblyDir, pathSymbolDic);
            }

            return aitalk.ReloadSymbolDic(pathSymbolDic);
        }

        /// <summary>
        /// Same path resolution as LangLoad, using TTSPhraseDicPath with "phrase.pdic" as the
        /// default.
        /// </summary>
        private AITalkResultCode LoadPhraseDic()
        {
            string pathPhraseDic = PHRASE_DIC_PATH;
            string assemblyDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TTSPhraseDicPath"]))
            {
                pathPhraseDic = ConfigurationManager.AppSettings["TTSPhraseDicPath"];
            }
            if (!System.IO.Path.IsPathRooted(pathPhraseDic))
            {
                pathPhraseDic = System.IO.Path.Combine(assemblyDir, pathPhraseDic);
            }

            return aitalk.ReloadPhraseDic(pathPhraseDic);
        }

        /// <summary>
        /// Opens AITalk audio output with a PCM configuration whose rate and buffer size depend on
        /// the talker's suffix.
        /// </summary>
        private AIAudioResultCode AudioDeviceOpen(string talkerName)
        {

            AIAudio_TConfig audioConfig = new AIAudio_TConfig();

            uint msecLatency = MSEC_LATENCY;
            // UInt32.Parse throws FormatException or OverflowException when the setting is not a
            // valid unsigned number. The same applies to the timeout and auth-seed length settings
            // in AITalkInit.
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TTSMsecLatency"]))
            {
                msecLatency = UInt32.Parse(ConfigurationManager.AppSettings["TTSMsecLatency"]);
            }
            audioConfig.msecLatency = msecLatency;

            // Only the text after the last underscore counts. "akari_16" yields "16" and the 16
            // kHz settings, while a key without "_16", such as "name" or "name_22", falls to the
            // 22050 Hz branch.
            string[] talkerNames = talkerName.Split('_');
            if (talkerNames[talkerNames.Length - 1] == "16")
            {
                audioConfig.lenBufferBytes = LEN_BUFFER_BYTES_16;
                audioConfig.hzSamplesPerSec = HZ_SAMPLES_PER_SEC_16;
            }
            else
            {
                audioConfig.lenBufferBytes = LEN_BUFFER_BYTES_22;
                audioConfig.hzSamplesPerSec = HZ_SAMPLES_PER_SEC_22;
            }

            audioConfig.formatTag = AIAudioFormatType.PCM;
            audioConfig.__reserved__ = 0;

            return aitalk.OpenAudio(ref audioConfig);
        }

        private void AudioDeviceClose()
        {
            aitalk.CloseAudio();
        }

        private void LangClear()
        {
            aitalk.LangClear();
        }

        private void VoiceClear()
        {
            aitalk.VoiceClear();
        }

        /// <summary>
        /// Returns false only when the talker's language entry equals "ja-JP" exactly, and those
        /// talkers use AITalk. Every other language returns true and uses System.Speech. A key
        /// missing from talker_language throws KeyNotFoundException.
        /// </summary>
        public bool UseSystemSpeechAPI(string talkerName)
        {
            if (talker_language[talkerName].Equals("ja-JP"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the engine's start-up configuration. The voice DB rate follows the same "_16"
        /// suffix rule as AudioDeviceOpen, and the voice DB folder and license path follow the same
        /// override-then-resolve rule as LangLoad. The timeout defaults to 1000 ms.
        /// </summary>
        private AITalkResultCode AITalkInit(string talkerName)
        {
            AITalk_TConfig paramTConfig = new AITalk_TConfig();

            string assemblyDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string[] talkerNames = talkerName.Split('_');
            if (talkerNames[talkerNames.Length - 1] == "16")
            {
                paramTConfig.hzVoiceDB = HZ_VOICE_DB_16;
            }
            else
            {
                paramTConfig.hzVoiceDB = HZ_VOICE_DB_22;
            }

            string dirVoiceDBS = DIR_VOICE_DBS;
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TTSDirVoiceDBS"]))
            {
                dirVoiceDBS = ConfigurationManager.AppSettings["TTSDirVoiceDBS"];
            }
            if (!System.IO.Path.IsPathRooted(dirVoiceDBS))
            {
                dirVoiceDBS = System.IO.Path.Combine(assemblyDir, dirVoiceDBS);
            }
            paramTConfig.dirVoiceDBS = dirVoiceDBS;

            string pathLicense = LICENSE_PATH;
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TTSPathLicense"]))
            {
                pathLicense = ConfigurationManager.AppSettings["TTSPathLicense"];
            }
            if (!System.IO.Path.IsPathRooted(pathLicense))
            {
                pathLicense = System.IO.Path.Combine(assemblyDir, pathLicense);
            }
            paramTConfig.pathLicense = pathLicense;

            uint msecTimeout = MSEC_TIMEOUT;
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TTSMsecTimeout"]))
            {
                msecTimeout = UInt32.Parse(ConfigurationManager.AppSettings["TTSMsecTimeout"]);
            }
            paramTConfig.msecTimeout = msecTimeout;

            // Copied as read from the config. A missing TTSCodeAuthSeed setting gives null, and
            // the seed length stays 0 unless TTSLenAuthSeed is set.
            paramTConfig.codeAuthSeed = ConfigurationManager.AppSettings["TTSCodeAuthSeed"];

            uint lenAuthSeed = 0;
            if (!String.IsNullOrEmpty(ConfigurationManager.AppSettings["TTSLenAuthSeed"]))
            {
                lenAuthSeed = UInt32.Parse(ConfigurationManager.AppSettings["TTSLenAuthSeed"]);
            }
            paramTConfig.lenAuthSeed = lenAuthSeed;

            return aitalk.Init(paramTConfig);
        }

        /// <summary>
        /// Writes one narration WAV to narrationData.Path. AITalk talkers need an initialized
        /// engine and narrationData.Kana already filled in by GetKana. System.Speech talkers need
        /// the OS check, a matching installed voice and valid break tags in NarrationText.
        /// </summary>
        public void CreateWave(NarrationData narrationData)
        {
            // The AITalk branch applies the narration's volume, speed, pitch and range to every
            // speaker slot in the engine parameters, then writes that parameter block back before
            // synthesis.
            if (!UseSystemSpeechAPI(narrationData.TalkerName))
            {
                //パラメータ取得
                aitalk.GetParam(ref _TTSParam);

                // Set the speech parameters
                for (int j = 0; j < _TTSParam.numSpeakers; j++)
                {
                    _TTSParam.Speaker[j].volume = narrationData.Volume;
                    _TTSParam.Speaker[j].speed = narrationData.Speed;
                    _TTSParam.Speaker[j].pitch = narrationData.Pitch;
                    _TTSParam.Speaker[j].range = narrationData.Range;
                }
                aitalk.SetParam(ref _TTSParam);

                ////波形生成
                short[] speechData;
                // Synthesis reads the kana, not NarrationText, so kana that is stale or empty
                // produces audio that does not match the text.
                aitalk.KanaToWave(narrationData.Kana, out speechData);

                //波形保存
                //PCMデータ付きヘッダーを指定
                AIAudio_TWaveFormat fmt;
                fmt.header = 1;

                // The saved file uses the same suffix rule: 16000 Hz for "_16" talkers and 22050
                // Hz for all others.
                string[] talkerNames = narrationData.TalkerName.Split('_');
                if (talkerNames[talkerNames.Length - 1] == "16")
                {
                    fmt.hzSamplesPerSec = 16000;
                }
                else
                {
                    fmt.hzSamplesPerSec = 22050;
                }

                AIAudioFormatType[] formats = new AIAudioFormatType[] { AIAudioFormatType.PCM, AIAudioFormatType.PCM_MULAW, AIAudioFormatType.PCM_ALAW };

                fmt.formatTag = formats[0];

                aitalk.SaveWave(narrationData.Path, ref fmt, speechData);
            }
            else
            {
                // A failed environment check records status 1 for GetCreateWaveResult before
                // throwing. This is how callers tell a missing voice or an old OS apart from other
                // errors, because the exception carries no message.
                if (!CheckOSVersion() || !CheckInstalledVoices(this.talker_language[narrationData.TalkerName], this.talker_gender[narrationData.TalkerName]))
                {
                    this.createWaveStatus = 1;
                    throw new MdSystemException();
                }
                else
                {
                    createWaveStatus = 0;
                }
                // Break tags are validated before any file is opened, so bad timing aborts without
                // creating a WAV.
                if (!CheckSoundlessString(narrationData.NarrationText))
                {
                    throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_INVALID_BREAK_TIME);
                }
                //waveを作る
                string gender = this.talker_gender[narrationData.TalkerName];

                // -1 means use the neutral value 1. Otherwise the value is rounded to one decimal
                // place, for example 1.25 becomes 1.3 with AwayFromZero rounding.
                double volume = narrationData.Volume == -1 ? 1 :Math.Round(narrationData.Volume, 1, MidpointRounding.AwayFromZero) ;
                double speed = narrationData.Speed == -1 ? 1 : Math.Round(narrationData.Speed, 1, MidpointRounding.AwayFromZero) ;
                double pitch = narrationData.Pitch == -1 ? 1 : Math.Round(narrationData.Pitch, 1, MidpointRounding.AwayFromZero) ;
                double range = narrationData.Range == -1 ? 1 : Math.Round(narrationData.Range, 1, MidpointRounding.AwayFromZero) ;

                // The SSML is assembled as strings: a voice element with the talker's language and
                // gender, then a prosody element. Volume is scaled ×50 and speed becomes a
                // percentage ×100, so the defaults give volume "50" and rate "100%", and speed 1.2
                // gives "120%".
                PromptBuilder builder = new PromptBuilder();
                string voiceXML = "<voice ";
                voiceXML = voiceXML + "xml:lang=\"" + this.talker_language[narrationData.TalkerName] + "\" ";
                voiceXML = voiceXML + "gender=\"" + gender + "\" ";
                voiceXML = voiceXML + ">";
                
                string optionSetting = "<prosody ";
                //option setting3
                optionSetting = optionSetting  + "volume=\"" + volume * 50 + "\" ";
                //option setting4
                optionSetting = optionSetting + "rate=\"" + speed * 100 + "%\" ";
                //option setting6
                string convertedPitch = "";
                // Pitch bands after rounding: exactly 0.5 is x-low, above 0.5 and below 1 is low,
                // 1 up to 1.4 is medium, 1.4 up to 1.8 is high, and the remaining values are
                // x-high. Example: pitch 1.23 rounds to 1.2 and maps to "medium".
                if (pitch == 0.5)
                {
                    convertedPitch = "x-low";
                }
                else if (pitch > 0.5 && pitch < 1)
                {
                    convertedPitch = "low";
                }
                else if (pitch >= 1 && pitch < 1.4)
                {
                    convertedPitch = "medium";
                }
                else if (pitch >= 1.4 && pitch < 1.8)
                {
                    convertedPitch = "high";
                }
                else
                {
                    convertedPitch = "x-high";
                }
                optionSetting = optionSetting + "pitch=\"" + convertedPitch + "\" ";
                //option setting7
                string convertedRange = "";
                // Range bands: 0 up to 0.6 is x-low, 0.6 up to 1 is low, 1 up to 1.4 is medium,
                // 1.4 up to 1.8 is high, and the remaining values are x-high.
                if (range >= 0 && range < 0.6)
                {
                    convertedRange = "x-low";
                }
                else if (range >= 0.6 && range < 1)
                {
                    convertedRange = "low";
                }
                else if (range >= 1 && range < 1.4)
                {
                    convertedRange = "medium";
                }
                else if (range >= 1.4 && range < 1.8)
                {
                    convertedRange = "high";
                }
                else
                {
                    convertedRange = "x-high";
                }
                optionSetting = optionSetting + "range=\"" + convertedRange + "\" ";
                
                optionSetting = optionSetting + ">";
                string voiceEndXML = "</prosody></voice>";

                // A new synthesizer per call. It is disposed after a successful Speak, and in the
                // catch block on failure.
                SpeechSynthesizer synth = new SpeechSynthesizer();

                try
                {
                    // Output is fixed at 48 kHz, 16-bit mono, whatever rate the talker name
                    // suggests.
                    synth.SetOutputToWaveFile(narrationData.Path, new SpeechAudioFormatInfo(48000, AudioBitsPerSample.Sixteen, AudioChannel.Mono));
                    builder.AppendSsmlMarkup(voiceXML + optionSetting);
                    builder.AppendPromptBuilder(makePromptBuilder(narrationData.NarrationText));
                    builder.AppendSsmlMarkup(voiceEndXML);
                    // The opening markup, the text with breaks and the closing tags are appended
                    // as three pieces, so together they must form well-formed SSML when Speak
                    // runs.
                    synth.Speak(builder);
                    // Switching output away from the file before disposal releases the WAV file.
                    synth.SetOutputToNull();
                    // Speak is synchronous and raises no SpeakCompleted, so the synthesizer is released here.
                    synthesizerUnload(synth);
                }
                catch(Exception e)
                {
                    synth.Dispose();
                    throw e;
                }
            }
        }

        /// <summary>
        /// Disposes the synthesizer passed in.
        /// </summary>
        private void synthesizerUnload(SpeechSynthesizer speechSynthesizer)
        {
            speechSynthesizer.Dispose();
        }

        /// <summary>
        /// Reads the OS version through WMI's Win32_OperatingSystem class and returns true when its
        /// major number is at least TARGET_MINIMUM_VERSION. Example: "10.0.19045" gives major 10
        /// and passes, while "6.3.9600" gives 6 and fails.
        /// </summary>
        public bool CheckOSVersion()
        {
            var version = "";
            using (ManagementClass c = new ManagementClass("Win32_OperatingSystem"))
            using (ManagementObjectCollection moc = c.GetInstances())
            {
                // If several instances come back, the last one's Version is kept.
                foreach (ManagementObject mo in moc)
                {
                    version = mo["Version"].ToString();
                }
            }
            if (string.IsNullOrEmpty(version) || version.Split('.').Length == 0)
            {
                return false;
            }

            // int.Parse throws FormatException if the first dot-separated part is not a number.
            if (int.Parse(version.Split('.')[0]) < TARGET_MINIMUM_VERSION)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true as soon as an installed System.Speech voice matches on both the first two
        /// characters of its culture's NativeName and its Gender name. Both comparisons ignore
        /// case.
        /// </summary>
        public bool CheckInstalledVoices(string nativeName, string gender)
        {
            using (System.Speech.Synthesis.SpeechSynthesizer synth = new System.Speech.Synthesis.SpeechSynthesizer()) 
            {
                foreach (InstalledVoice iv in synth.GetInstalledVoices())
                {
                    VoiceInfo voice = iv.VoiceInfo;
                    // Substring(0, 2) throws ArgumentOutOfRangeException if either string is
                    // shorter than two characters.
                    if (voice.Culture.NativeName.Substring(0,2).Equals(nativeName.Substring(0, 2), StringComparison.OrdinalIgnoreCase) )
                    {
                        if (voice.Gender.ToString().Equals(gender, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks every break tag in the narration text. The text is split on "&lt;break", and each
        /// piece after the first must contain a time attribute in whole milliseconds that the regex
        /// can find, with a value from 1 to 30000. Text before the first tag is not checked, and
        /// text with no tags passes.
        /// </summary>
        public bool CheckSoundlessString(string text)
        {
            // Expects whitespace, then time="<digits>ms", then optional whitespace and "/>". The
            // match is not anchored, so it may appear anywhere in the piece.
            string tagMatchingPattern = "\\s+time\\s*=\\s*\"(?<time>\\d+)ms\"\\s*/>";
            string[] separator = new string[] { "<break" };
            string[] texts = text.Split(separator,StringSplitOptions.None);
            bool first = true;
            foreach (string textCell in texts)
            {
                if (first)
                {
                    first = false;
                    continue;
                }
                // If nothing matches, the group value is empty, TryParse fails and the method
                // returns false. Example: a bare "<break/>" is rejected.
                string tempTime = System.Text.RegularExpressions.Regex.Match(textCell, tagMatchingPattern).Groups["time"].Value;
                int intTime = 0;
                if (!int.TryParse(tempTime, out intTime))
                {
                    return false;
                }
                // Example: time="500ms" passes, time="0ms" and time="40000ms" fail.
                if (intTime <= 0 || intTime > 30000)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns the narration text into a PromptBuilder with a timed pause wherever a break tag
        /// stood. It relies on CheckSoundlessString having passed first, because an unmatched tag
        /// is not rejected here and simply adds a zero-length break.
        /// </summary>
        private System.Speech.Synthesis.PromptBuilder makePromptBuilder(string text)
        {
            System.Speech.Synthesis.PromptBuilder builder = new System.Speech.Synthesis.PromptBuilder();
            string tagMatchingPattern = "\\s+time\\s*=\\s*\"(?<time>\\d+)ms\"\\s*/>";
            string[] separator = new string[] { "<break" };
            string[] texts = text.Split(separator,StringSplitOptions.None);
            bool first = true;
            foreach (string textCell in texts)
            {
                if (first)
                {
                    // Text before the first "<break" is spoken as is.
                    builder.AppendText(textCell);
                    first = false;
                    continue;
                }
                string tempTime = System.Text.RegularExpressions.Regex.Match(textCell, tagMatchingPattern).Groups["time"].Value;
                int intTime = 0;
                int.TryParse(tempTime, out intTime);
                // One millisecond is 10000 ticks, so 500 ms becomes 5,000,000 ticks. The 30000 ms
                // cap from CheckSoundlessString keeps the int product at 300,000,000, well inside
                // the int range.
                TimeSpan span = new TimeSpan(intTime * 10000);
                builder.AppendBreak(span);
                // Removes every tag tail matching the pattern from the piece, so only the spoken
                // text that follows the tag is appended.
                String convertedText = Regex.Replace(textCell, tagMatchingPattern, "");
                builder.AppendText(convertedText);

            }
            return builder;
        }


        /// <summary>
        /// Generates a narration WAV for each string using one talker and stores the resulting list
        /// in the project's PPTNarrationDataList. The engine is initialized once at the start and
        /// unloaded at the end. The current project must be a video project, because Project is
        /// cast to IVideoProject.
        /// </summary>
        public void CreateWaves(List<string> comment, string talkerName)
        {
            // A null list returns before the engine is touched. An empty list still initializes
            // and unloads it.
            if (comment == null)
            {
                return;
            }

            AITalkInitialize(talkerName);

            //wave作成時に参照されるsettings
            var settings = (DepoSettings)GetDepoSettings();

            // NarrationData作成前にリスト構築 後で再設定するので、同じリストを再設定する
            var narrationDataList = new List<NarrationData>();

            // GetDepoSettings returns a new DepoSettings on every call. Its narration values are
            // range-checked per item below.
            var videoProject = (IVideoProject)this.Project;

            foreach (string str in comment)
            {
                var narrationData = new NarrationData();

                string convertString = str;
                // Texts are cut to the limit for the engine in use. Example: a 1500-character text
                // with a ja-JP talker keeps its first 1000 characters.
                if (!UseSystemSpeechAPI(talkerName) && convertString.Length > MAX_TEXTSIZE_JP)
                {
                    convertString = str.Substring(0, MAX_TEXTSIZE_JP);
                }
                else if(UseSystemSpeechAPI(talkerName) && convertString.Length > MAX_TEXTSIZE_EN)
                {
                    convertString = str.Substring(0, MAX_TEXTSIZE_EN);
                }

                narrationData.NarrationText = convertString;

                //kana取得
                narrationData.Kana = GetKana(convertString, talkerName);

                narrationData.TalkerName = talkerName;

                // The file name is the extension-less part of a random file name plus ".wav",
                // placed in the project's narration temp folder, so each item gets a distinct
                // path.
                narrationData.Path = System.IO.Path.Combine(videoProject.NarrationDatas.GetNarrationTempFolderPath(), System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName())) + ".wav";

                // A setting outside its allowed range is ignored, and the item keeps
                // NarrationData's own default. The ranges are volume 0–2, speed 0.5–4, pitch 0.5–2
                // and range 0–2.
                if (0.0f <= settings.NarrationVolume && settings.NarrationVolume <= 2.0f)
                {
                    narrationData.Volume = settings.NarrationVolume;
                }

                if (0.5 <= settings.NarrationSpeed && settings.NarrationSpeed <= 4.0f)
                {
                    narrationData.Speed = settings.NarrationSpeed;
                }

                if (0.5 <= settings.NarrationPitch && settings.NarrationPitch <= 2.0f)
                {
                    narrationData.Pitch = settings.NarrationPitch;
                }

                if (0.0f <= settings.NarrationRange && settings.NarrationRange <= 2.0f)
                {
                    narrationData.Range = settings.NarrationRange;
                }

                narrationDataList.Add(narrationData);
            }

            // The list is stored on the project before any audio exists, and CreateWave fills in
            // the files afterwards.
            videoProject.NarrationDatas.PPTNarrationDataList = narrationDataList;

            // Items are voiced in order. The first exception stops the loop and skips
            // AITalkUnload.
            foreach (NarrationData narrationData in narrationDataList)
            {
                CreateWave(narrationData);
            }

            AITalkUnload();
        }

        /// <summary>
        /// Rebuilds the audio for existing narrations, records each new duration on the project and
        /// then refreshes the source layers from the project's narration list. Each item may name a
        /// different talker, so the engine is initialized again for every item.
        /// </summary>
        public void ReCreateWaves(List<NarrationData> narrationDataList)
        {
            IVideoProject project = (IVideoProject)this.Project;

            // Pause付きの時間取得するのに、ナレーション情報のみで再算出し直す
            foreach (var narrationData in narrationDataList)
            {
                // For System.Speech talkers this returns at once, and CreateWave then takes its
                // System.Speech branch.
                AITalkInitialize(narrationData.TalkerName);
                CreateWave(narrationData);
                // The return value is ignored. If the header cannot be read, Duration keeps its
                // previous value, and that value is what SetDuration receives.
                ReadWaveHeader(narrationData);
                // The duration is stored against the narration's id, so the id must already exist
                // in the project's narration data.
                project.NarrationDatas.SetDuration(narrationData.NarrationId, narrationData.Duration);
            }

            // Sources are rebuilt from the project's full narration list, not just the items
            // passed in.
            List<NarrationData> narrationList = project.NarrationDatas.GetNarrationDataList();
            project.SourceLayers.SetSources(narrationList);

            // Called once after all items, not after each re-initialization.
            AITalkUnload();
        }

        /// <summary>
        /// Creates a shared "soundless.wav" in the narration temp folder with the fixed default
        /// talker, unless that file already exists, and loads and unloads the engine around that
        /// single file.
        /// </summary>
        [Obsolete("Don't use for deprecated")]
        public void CreateSoundlessWave()
        {
            // AITalkを使って、無音コンテンツのWAVが存在していない場合に生成する（wavファイルは共有でよいので、中のナレーション文章についてはオーサリング時よりの仕様が存在していればOKです）。
            var soundlessFilePath = Path.Combine(((IVideoProject)this.project).NarrationDatas.GetNarrationTempFolderPath(), "soundless.wav");

            // An existing file is reused as is, without checking its content.
            if (File.Exists(soundlessFilePath))
            {
                return;
            }

            AITalkInitialize(TALKER_NAME);
            var narrationData = new NarrationData();
            narrationData.Path = soundlessFilePath;
            narrationData.TalkerName = TALKER_NAME;
            // This fixed markup goes to GetKana as the narration text. No NarrationText is set on
            // this item.
            var textToKana = "<{&Pau MSEC=1000&}>";

            narrationData.Kana = GetKana(textToKana, narrationData.TalkerName);
            CreateWave(narrationData);
            AITalkUnload();
        }

        /// <summary>
        /// Returns the status recorded by the most recent System.Speech CreateWave check: 1 after a
        /// failed OS or voice check, 0 after a passing one. Before any such check it returns the
        /// field's initial value.
        /// </summary>
        public int GetCreateWaveResult()
        {
            return this.createWaveStatus;
        }

        #endregion
    }
}
