/*
 * Keeps a video project's data on top of Project: eight sub-data managers reached by fixed index,
 * a source video, an edit mode and an image-delivery flag. Load reads the base data and moves
 * non-live source media into the source layers. It then recomputes sync-command, capture-command
 * and time-index state, and whether a DAF file can be made. HookSubDataManagersEvent wires
 * handlers that re-check dependent items against SourceLayers.GetAllDuration, re-raise the
 * project's state events and mostly end with CheckDafCreatable. Mode and the delivery flag are int
 * fields swapped with Interlocked.Exchange, so their change events fire only on a real change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>ビデオプロジェクトのデータを保持するクラスです。</summary>
	public class VideoProject : Project, IVideoProject
	{

		#region メソッド

        /// <summary>指定されたパスのファイルからプロジェクトのデータを読み込みます。</summary>
        /// <param name="projectPath">プロジェクトのパス</param>
        public override void Load(string projectPath)
        {
            // 基本クラスの処理を呼び出します
            base.Load(projectPath);

            // ライブプロジェクトの場合
            if (this is ILiveProject)
            {
                // For a live project, the source video is kept only while its file is still on
                // disk. A stored entry whose path no longer exists is dropped through
                // InitSourceVideo, which nulls the field. If nothing was stored, nothing happens.
                if (sourceVideo != null && File.Exists(sourceVideo.Path) == false)
                {
                    InitSourceVideo();
                }
            }
            else
            {
                // 入力ソース配列
                this.SourceLayers.InitSource(sourceVideo, projectPath, IsDapx);
                // Non-live projects hold their source media only in SourceLayers from here on, so
                // SourceVideo returns null for them after loading. VideoExists does not read this
                // field outside live projects.
                this.sourceVideo = null;    // transfer

                // 配列が空で終わらないように
                if (this.SourceLayers.Count == 0)
                {
                    this.SourceLayers.AddSourceLayer(false);
                }

                // ナレーションデータを展開
                if (this.NarrationDatas.Count > 0)
                {
                    // Only runs when narrations were loaded; their entries are pushed into the
                    // source layers so layer timing and the narration manager describe the same
                    // items.
                    List<NarrationData> narrations = this.NarrationDatas.GetNarrationDataList();

                    // SetNarrationState later pulls the list back from SourceLayers into
                    // NarrationDatas, so the layers are the side that stays authoritative once
                    // this has run.
                    this.SourceLayers.SetSources(narrations);
                }

                // ダゲレオの場合
                if (this.Mode == VideoProjectMode.EasyCapture && !IsDapx && this.VoiceImageData.VoiceImageAudio != null)
                {
                    // Only non-dapx EasyCapture projects get the voice image audio added as a
                    // source, once the easy-capture file has given one.
                    this.SourceLayers.SetSource(this.VoiceImageData.VoiceImageAudio);
                }
            }

            // SourceLayer保存パスを格納
            this.sourceLayersFilePath = System.IO.Path.Combine(projectPath, AuthorMiddleRsc.SOURCELAYERS_XML_LOWER_PATH);

            // These refreshes run after the layers are filled, so every duration check uses the
            // loaded sources. The sync refresh passes false, so loading does not raise
            // SyncCommandStateUpdated. SetCurrentCaptureCommandState still raises
            // CaptureCommandStateUpdated when anyone listens.
            SetCurrentSyncCommandState(false, null);
            // Also resets every capture command's duration to the current total duration before
            // the list is broadcast.
            SetCurrentCaptureCommandState();

            // タイムインデックスの状態を更新する
            SetCurrentTimeIndexState();

            // DAFを作成できるかチェックする
            CheckDafCreatable();
        }

        #endregion

        #region プロパティ

		#region 管理対象プロパティ

		/// <summary>配信時の画像のタイプ(フルサイズ or サムネイル)を取得または設定します。</summary>
		public bool LimitsImageDeliveryType
		{
			// The flag is stored as an int so Interlocked.Exchange can swap it. 0 reads as false
			// and any other value reads as true.
			get
			{
				if (this.limitsImageDeliveryType == 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			// Order of steps: push the value to every slide, re-validate sync commands with an
			// event, re-check DAF, and only then store the field. The slide update and sync
			// refresh run even when the value does not change. Dirty marking and
			// LimitsImageDeliveryTypeChanged happen only when the stored value really flips.
			set
			{
                // 包含される個々のスライドにも反映。
                this.SyncData.SetAllSlideLimitsImageDeliveryType(value);
                SetCurrentSyncCommandState(true, null);
                
                // DAFを作成できるかチェックする
                CheckDafCreatable();

                // プロパティを設定する。
                SetLimitsImageDeliveryType(value);
			}
		}

		#endregion

		#region 管理対象プロパティイベント

        /// <summary>管理対象プロパティが更新された時に発生します。</summary>
        public event LimitsImageDeliveryTypeChangedEventHandler LimitsImageDeliveryTypeChanged;

        #endregion 
 
		#region 参照プロパティ

        /// <summary>SyncCommand配列の状態が更新された時に発生します。</summary>
        public event SyncCommandsUpdatedEventHandler SyncCommandStateUpdated;
	
		#endregion

        /// <summary>スライドデータを調べて配信時の画像のタイプを設定します。</summary>
        public void InspectDeliveryType()
        {
            // Becomes true as soon as any slide's first page is an IMG page; the loop stops at
            // that slide. With no slides, or none starting with an image page, the flag is set to
            // false. Unlike the property setter, this does not push the value down to the slides.
            bool temp = false;
            // スライドデータを調べる(イメージページを含んでいればOK)
            foreach (ISyncSlide slide in this.SyncData.Slides)
            {
                // Only page 0 of each slide is inspected, so every slide here is expected to have
                // at least one page. An image page later in a slide does not count.
                if (slide.Pages[0].PageType == SlidePageType.IMG)
                {
                    temp = true;
                    break;
                }
            }

            // プロパティを設定する(イメージを含んだスライドがなければfalse)。
            SetLimitsImageDeliveryType(temp);

        }

		#region 参照プロパティイベント

        /// <summary>タイムインデックスの状態が更新された時に発生します。</summary>
        public event TimeIndexesUpdatedEventHandler TimeIndexStateUpdated;

        /// <summary>ソースレイヤーの状態が更新された時に発生します。</summary>
        public event SourceLayersUpdatedEventHandler SourceLayerStateUpdated;

        /// <summary>キャプションの状態が更新された時に発生します。</summary>
        public event CaptionDataStateUpdatedEventHandler CaptionStateUpdated;

        /// <summary>キャプチャコマンドの状態が更新された時に発生します。</summary>
        public event CaptureCommandsUpdatedEventHandler CaptureCommandStateUpdated;

        /// <summary>ナレーションデータが更新された時に発生します。</summary>
        public event NarrationDatasUpdatedEventHandler NarrationRefresh;


		#endregion		

		#region ドキュメント ビュー データ モデル参照プロパティ

        /// <summary>ソースビデオが変更された時に発生します。</summary>
        public event SourceVideoChangedEventHandler SourceVideoChanged;

        /// <summary>編集モードが変更された時に発生します。</summary>
        public event ModePropertyChangedEventHandler ModePropertyChanged;

        

        /// <summary>
        /// Returns the stored instance itself. Handlers of SourceVideoChanged get a separate copy
        /// instead.
        /// </summary>
        public VideoInfo SourceVideo { get { return this.sourceVideo; } }
		
		#endregion // ドキュメント ビュー データ モデル参照プロパティ

		#region ビデオプロジェクト 独自プロパティ
        /// <summary>独自プロパティ : 編集モードを取得または設定します。</summary>
        public virtual VideoProjectMode Mode
        {
            // The enum is kept in an int field so SetMode can use Interlocked.Exchange; it is cast
            // back on read.
            get { return (VideoProjectMode)this.mode; }
            // The setter goes through SetMode, which raises ModePropertyChanged only on a real
            // change. That event in turn re-runs CheckDafCreatable through ModeProperty_Changed.
            set { SetMode(value); }
        }
		#endregion // ビデオプロジェクト 独自プロパティ

		#region ビデオプロジェクト サブデータマネージャプロパティ

        /// <summary>ビデオデータを取得します。</summary>
        public IVideoData VideoData { get { return (IVideoData)this.subDataManagers[0]; } }

        /// <summary>メタデータを取得します。</summary>
        public IMetaData MetaData { get { return (IMetaData)this.subDataManagers[1]; } }

        /// <summary>タイムインデックステーブルを取得します。</summary>
        public ITimeIndexTable TimeIndexTable { get { return (ITimeIndexTable)this.subDataManagers[2]; } }

        /// <summary>スライドデータを取得します。</summary>
        public ISyncData SyncData { get { return (ISyncData)this.subDataManagers[3]; } }

        /// <summary>ソースレイヤーを取得します。</summary>
        public SourceLayers SourceLayers { get { return (SourceLayers)this.subDataManagers[4]; } }

        /// <summary>ナレーションデータを取得します。</summary>
        public NarrationDatas NarrationDatas { get { return (NarrationDatas)this.subDataManagers[5]; } }

        /// <summary>キャプションデータテーブルを取得します。</summary>
        public CaptionDataTable CaptionDataTable { get { return (CaptionDataTable)this.subDataManagers[6]; } }

        /// <summary>EasyCaptureモードのデータを取得します。</summary>
        public VoiceImageData VoiceImageData { get { return (VoiceImageData)this.subDataManagers[7]; } }
        #endregion // ビデオプロジェクト サブデータマネージャプロパティ
		
		#region ビデオプロジェクト データ モデル プロパティ入力用メソッド
        /// <summary>
        /// ビデオプロジェクトのデータを設定する。
        /// </summary>
        /// <param name="sourceVideoInfo">ソースビデオの情報</param>
        public void SetSourceVideo(VideoInfo sourceVideoInfo)
        {
            // 入力パラメタを確認
            if (sourceVideoInfo == null)
            {// ビデオが存在しない場合
                // Clearing only acts when a video was set, so a second null call raises no event
                // and does not mark the project dirty.
                if (this.sourceVideo != null)
                {
                    this.sourceVideo = null;
                    OnSourceVideoChanged(this.sourceVideo);
                    SetDirty(true);
                }
            }
            else
            { // ビデオが指定された場合
                // Keeps its own VideoInfo built from the caller's path and duration rather than
                // the caller's object. A non-null call always notifies and marks dirty, even when
                // the path is the same as before.
                this.sourceVideo = new VideoInfo(sourceVideoInfo.Path, sourceVideoInfo.Duration);
                OnSourceVideoChanged(this.sourceVideo);

                // A new source video discards any existing streaming video. OnSourceVideoChanged
                // runs first, so SourceVideo_Changed re-validates sync commands while that
                // streaming file still exists.
                if (StreamingVideoExists())
                {
                    this.VideoData.ClearStreamingVideo();
                }

                SetDirty(true);
            }
        }
		#endregion // ビデオプロジェクト データ モデル プロパティ入力用メソッド

        #endregion // プロパティ
 
        #region メソッドバッキングフィールド

		#region ドキュメント データ モデル メソッドバッキングフィールド

		#endregion // ドキュメント データ モデル メソッドバッキングフィールド

		#region ビデオプロジェクト イベント発行用メソッドバッキングフィールド

        #region 管理プロパティのイベント発行用メソッド

		/// <summary>管理プロパティを設定する。</summary>
		/// <param name="limitsImageDeliveryType">新しい値</param>
		protected void SetLimitsImageDeliveryType(bool limitsImageDeliveryType)
		{
			// Exchange returns the previous value, so side effects happen only on a real flip.
			// Example: with the field at 0, passing true returns 0, so the project is marked dirty
			// and the event fires. Passing true again returns 1, so nothing happens. The false
			// branch mirrors this from 1 to 0.
			if (limitsImageDeliveryType)
			{
                // フィールド値：0を1にセットし変更があった場合に処理を行う
                if (Interlocked.Exchange(ref this.limitsImageDeliveryType, 1) == 0)
				{
					SetDirty(true);
                    OnLimitsImageDeliveryTypeChanged(limitsImageDeliveryType);
				}
			}
			else
			{
                // フィールド値：1を0にセットし変更があった場合に処理を行う
                if (1 == Interlocked.Exchange(ref this.limitsImageDeliveryType, 0))
				{
					SetDirty(true);
                    OnLimitsImageDeliveryTypeChanged(limitsImageDeliveryType);
				}
			}
		}

        /// <summary>
        /// 管理属性変更通知。
        /// </summary>
        /// <param name="limitsImageDeliveryType">新しい値</param>
        protected void OnLimitsImageDeliveryTypeChanged(bool limitsImageDeliveryType)
        {
            // Raises the event only when it has subscribers; they receive the new bool.
            if (LimitsImageDeliveryTypeChanged != null)
            {
                LimitsImageDeliveryTypeChanged(this, new LimitsImageDeliveryTypeChangedEventArgs(limitsImageDeliveryType));
            }
        }

        #endregion // 管理プロパティのイベント発行用メソッド

        #region 参照プロパティのイベント発行用メソッド

        /// <summary>編集モードを設定する。</summary>
        /// <param name="mode">新しい編集モード</param>
        protected void SetMode(VideoProjectMode mode)
        {
            // Same pattern as above: the event fires only when the stored mode really changes.
            if (Interlocked.Exchange(ref this.mode, (int)mode) != (int)mode)
            {
                // Exchange stores the new mode and returns the old one; the event fires only when
                // they differ. Setting the same mode twice raises nothing the second time. Unlike
                // the delivery flag, a mode change does not mark the project dirty here.
                OnModePropertyChanged(mode);
            }
        }

        /// <summary>
        /// 編集モード変更通知。
        /// </summary>
        /// <param name="mode">新しい値</param>
        protected void OnModePropertyChanged(VideoProjectMode mode)
        {
            if (ModePropertyChanged != null)
            {
                ModePropertyChanged(this, new ModePropertyChangedEventArgs(mode));
            }
        }

        /// <summary>
        /// ソースビデオ変更通知。
        /// </summary>
        /// <param name="sourceVideoInfo">新しい値</param>
        protected void OnSourceVideoChanged(VideoInfo sourceVideoInfo)
        {
            // Nothing is built when no handler is attached.
            if (SourceVideoChanged != null)
            {
                if (sourceVideoInfo != null)
                {
                    // Each handler receives a fresh VideoInfo copy, so changing the event argument
                    // cannot alter the project's sourceVideo.
                    SourceVideoChanged(this, new SourceVideoChangedEventArgs(new VideoInfo(sourceVideoInfo.Path, sourceVideoInfo.Duration)));
                }
                else
                {
                    // A cleared video is reported as null.
                    SourceVideoChanged(this, new SourceVideoChangedEventArgs(null));
                }
            }
        }

        #endregion // 参照プロパティのイベント発行用メソッド

        #endregion // ビデオプロジェクト イベント発行用メソッドバッキングフィールド

        #region ビデオプロジェクト 独自メソッドバッキングフィールド

        #region 初期化

        /// <summary>ビデオフォルダ外のソースビデオを保持するプロパティを初期化する。</summary>
        protected void InitSourceVideo()
        {
            // ビデオ
            this.sourceVideo = null;
        }

        #endregion // 初期化

        #region 内部処理

        /// <summary>ソースビデオの変更イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void SourceVideo_Changed(object sender, SourceVideoChangedEventArgs e)
        {
            // Subscribed to this object's own SourceVideoChanged. It re-validates sync commands,
            // raising SyncCommandStateUpdated, and then re-checks DAF.
            SetCurrentSyncCommandState(true, null);
            CheckDafCreatable();
        }

        /// <summary>メタデータ 内の変更済みイベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void MetaDataItem_Updated(object sender, MetaDataItemUpdatedEventArgs e)
        {
            // DAF readiness depends on the metadata title, so any metadata change re-checks it.
            CheckDafCreatable();
        }

        /// <summary>編集モードの変更イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void ModeProperty_Changed(object sender, ModePropertyChangedEventArgs e)
        {
            // The DAF rules differ per mode, so a mode change re-checks them.
            CheckDafCreatable();
        }
        #endregion // 内部処理

        #region イベント捕捉・伝搬

        /// <summary>スライドデータ 内の変更予告イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void SyncData_SyncCommandAdded(object sender, SyncCommandUpdatedEventArgs e)
        {
            // An added command re-runs the full sync validation with an event, so the new command
            // may be removed at once if it breaks the timing rules. When a streaming video file
            // exists, VideoData's last-modified stamp is refreshed.
            SetCurrentSyncCommandState(true, e.SyncCommand);
            CheckDafCreatable();
            if (StreamingVideoExists())
            {
                VideoData.UpdateLastModified();
            }
        }

        /// <summary>スライドデータ 内の変更予告イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void SyncData_SyncCommandUpdated(object sender, SyncCommandUpdatedEventArgs e)
        {
            // Same sequence as for an added command. The changed command is passed along, but the
            // validation re-evaluates every command.
            SetCurrentSyncCommandState(true, e.SyncCommand);

            CheckDafCreatable();

            if (StreamingVideoExists())
            {
                VideoData.UpdateLastModified();
            }
        }

        /// <summary>スライドデータ 内の変更予告イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void SyncData_SyncCommandRemoved(object sender, SyncCommandUpdatedEventArgs e)
        {
            // Same as add and update, but no specific command is passed on removal.
            SetCurrentSyncCommandState(true, null);

            CheckDafCreatable();

            if (StreamingVideoExists())
            {
                VideoData.UpdateLastModified();
            }
        }

        /// <summary>スライドデータ 内の変更予告イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void SyncData_SyncCommandCleared(object sender, EventArgs e)
        {
            // After a clear, the refresh passes false, so no SyncCommandStateUpdated event comes
            // from this path.
            SetCurrentSyncCommandState(false, null);

            CheckDafCreatable();

            if (StreamingVideoExists())
            {
                VideoData.UpdateLastModified();
            }
        }

        /// <summary>スライドデータから送られたアニメーションを調整されたかの通知</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void SyncData_SyncCommandOffset(object sender, EventArgs e)
        {
            // Offset moves command positions, so validity is recomputed without an event.
            // VideoData is stamped when a streaming file exists.
            SetCurrentSyncCommandState(false, null);

            CheckDafCreatable();

            if (StreamingVideoExists())
            {
                VideoData.UpdateLastModified();
            }
        }

        /// <summary>スライドデータ 内の変更予告イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void SyncData_SyncCommandScriptImported(object sender, ScriptImportedEventArgs e)
        {
            // Imported scripts replace commands in bulk. The state is rebuilt quietly and DAF is
            // re-checked.
            SetCurrentSyncCommandState(false, null);

            CheckDafCreatable();

            if (StreamingVideoExists())
            {
                VideoData.UpdateLastModified();
            }
        }

        /// <summary>スライドデータ 内のスライド削除イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected virtual void SyncData_SlideDeleted(object sender, EventArgs e)
        {
            // Virtual, so derived projects can change slide-deletion handling.
            SetCurrentSyncCommandState(false, null);

            CheckDafCreatable();

            if (StreamingVideoExists())
            {
                // When the last slide is gone and the SyncSlide option is still on, the flag is
                // switched off instead of stamping last-modified. If slides remain, or the flag is
                // already off, only the stamp is updated. Example: SlideCount 0 with the flag
                // already false goes to the stamp branch.
                if (this.SyncData.SlideCount == 0 && this.VideoData.GetOptionFlag(OptionFlag.SyncSlide))
                {
                    this.VideoData.SetOptionFlag(OptionFlag.SyncSlide, false);
                }
                else
                {
                    this.VideoData.UpdateLastModified();
                }
            }
        }

        /// <summary>スライドデータ 内のインポート進捗イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected virtual void SyncData_ImportSlideProgressChanged(object sender, ImportSlideProgressChangedEventArgs e)
        {
            // Imports that report an exception are ignored entirely.
            if (e.Exception == null)
            {
                // ファイルの配信方式を反映
                if (this.LimitsImageDeliveryType)
                {
                    // The project's delivery type is copied onto the newly imported slide only
                    // when the project limits delivery; a false project value is not pushed here.
                    this.SyncData.SetSlideLimitsImageDeliveryType(e.Slide.SlideId, this.LimitsImageDeliveryType);
                }

                // DAF設定ファイルのオプションフラグを設定
                if (StreamingVideoExists())
                {
                    // The first successful import with a streaming file present turns SyncSlide
                    // on. Later imports, with the flag already set, only refresh last-modified.
                    // This mirrors the slide-deletion handler.
                    if (this.VideoData.GetOptionFlag(OptionFlag.SyncSlide))
                    {
                        this.VideoData.UpdateLastModified();
                    }
                    else
                    {
                        this.VideoData.SetOptionFlag(OptionFlag.SyncSlide, true);
                    }
                }
            }

        }

        /// <summary>タイムインデックスデータ 内のタイムインデックス追加イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void TimeIndexTable_TimeIndexAdded(object sender, TimeIndexUpdatedEventArgs e)
        {
            // Time-index state is rebuilt first, which also drops indexes past the total duration.
            // The first index added while a streaming file exists turns the TimeIndex option on;
            // later ones only stamp.
            SetCurrentTimeIndexState();
            CheckDafCreatable();

            if (StreamingVideoExists())
            {
                if (this.VideoData.GetOptionFlag(OptionFlag.TimeIndex))
                {
                    this.VideoData.UpdateLastModified();
                }
                else
                {
                    this.VideoData.SetOptionFlag(OptionFlag.TimeIndex, true);
                }
            }
        }

        /// <summary>タイムインデックスデータ 内のタイムインデックス更新イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void TimeIndexTable_TimeIndexUpdated(object sender, TimeIndexUpdatedEventArgs e)
        {
            // An update only stamps VideoData; the TimeIndex flag is left as it is.
            SetCurrentTimeIndexState();
            CheckDafCreatable();

            if (StreamingVideoExists())
            {
                this.VideoData.UpdateLastModified();
            }
        }

        /// <summary>タイムインデックスデータ 内のタイムインデックス削除イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void TimeIndexTable_TimeIndexRemoved(object sender, TimeIndexUpdatedEventArgs e)
        {
            SetCurrentTimeIndexState();
            CheckDafCreatable();

            if (StreamingVideoExists())
            {
                // Turns TimeIndex off once the table is empty and the flag is still on; otherwise
                // it only stamps. Example: removing the only index while the flag is on switches
                // the flag off and skips the stamp.
                if (this.TimeIndexTable.Count == 0 && this.VideoData.GetOptionFlag(OptionFlag.TimeIndex))
                {
                    this.VideoData.SetOptionFlag(OptionFlag.TimeIndex, false);
                }
                else
                {
                    this.VideoData.UpdateLastModified();
                }
            }
        }

        /// <summary>タイムインデックスデータ 内のタイムインデックスクリアイベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void TimeIndexTable_TimeIndexCleared(object sender, EventArgs e)
        {
            SetCurrentTimeIndexState();
            CheckDafCreatable();

            // A clear switches the flag off only if it is on. If the flag is already off nothing
            // is written, and no stamp is made either way.
            if (StreamingVideoExists() && this.VideoData.GetOptionFlag(OptionFlag.TimeIndex))
            {
                this.VideoData.SetOptionFlag(OptionFlag.TimeIndex, false);
            }
        }

        /// <summary>ビデオデータ 内のストリーミングビデオ削除イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void VideoData_StreamingVideoCleared(object sender, EventArgs e)
        {
            // Once the streaming video is gone, StreamingVideoExists becomes false. The VideoData
            // stamps and flags in the other handlers then stop until a streaming file exists
            // again.
            SetCurrentSyncCommandState(true, null);
            CheckDafCreatable();
        }

        /// <summary>ソースレイヤーデータ 内のソースレイヤー予告イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
		protected void SourceLayers_SourceLayerRemoved(object sender, SourceLayerUpdatedEventArgs e)
        {
            // A shorter timeline can leave items past its end. The sync and capture states are
            // refreshed first; the sync refresh is quiet. The Mold methods then trim captions,
            // time indexes, sync commands and capture commands, each broadcasting its list. DAF is
            // checked last, so it sees the command counts after trimming.
            SetCurrentSyncCommandState(false, null);
            SetCurrentCaptureCommandState();
            MoldCaption();
            MoldTimeIndex();
            MoldSyncCommand();

            MoldCaptureCommand();

            //EasyCapture
            if(this.Mode == VideoProjectMode.EasyCapture)
            {
                // In EasyCapture the playlist length follows the combined duration of all source
                // layers.
                this.VoiceImageData.PlayListDuration = this.SourceLayers.GetAllDuration();
            }

            CheckDafCreatable();
        }

        /// <summary>ソースレイヤーデータ 内のソース変更イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void SourceLayers_SourceChanged(object sender, SourceLayerUpdatedEventArgs e)
        {
            // Unlike layer removal, a source change first resyncs NarrationDatas from the layers
            // and raises NarrationRefresh. After that comes the same trim-and-broadcast chain.
            SetNarrationState();

            SetCurrentSyncCommandState(false, null);
            SetCurrentCaptureCommandState();
            MoldCaption();
            MoldTimeIndex();
            MoldSyncCommand();

            MoldCaptureCommand();

            //EasyCapture
            if (this.Mode == VideoProjectMode.EasyCapture)
            {
                this.VoiceImageData.PlayListDuration = this.SourceLayers.GetAllDuration();
            }

            CheckDafCreatable();
        }

		/// <summary>ソースレイヤーデータ 内の時間情報削除イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
		protected void SourceLayers_ValidateTimeInfoRemoved(object sender, SourceLayerUpdatedEventArgs e)
		{
            // Same chain as SourceLayers_SourceChanged; the removed timing info can shorten the
            // total duration.
            SetNarrationState();

			SetCurrentSyncCommandState(false, null);
			SetCurrentCaptureCommandState();
			MoldCaption();
			MoldTimeIndex();
			MoldSyncCommand();

			MoldCaptureCommand();

            //EasyCapture
            if (this.Mode == VideoProjectMode.EasyCapture)
            {
                this.VoiceImageData.PlayListDuration = this.SourceLayers.GetAllDuration();
            }

			CheckDafCreatable();
		}

		/// <summary>ソースレイヤーデータ 内の時間情報更新イベント処理。</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
		protected void SourceLayers_ValidateTimeInfoUpdated(object sender, SourceLayerUpdatedEventArgs e)
		{
            // Same chain as for removed timing info; updated timing can shrink the total, and
            // items past the new end are trimmed.
            SetNarrationState();

			SetCurrentSyncCommandState(false, null);
			SetCurrentCaptureCommandState();
			MoldCaption();
			MoldTimeIndex();
			MoldSyncCommand();

			MoldCaptureCommand();

            //EasyCapture
            if (this.Mode == VideoProjectMode.EasyCapture)
            {
                this.VoiceImageData.PlayListDuration = this.SourceLayers.GetAllDuration();
            }

			CheckDafCreatable();
		}

        /// <summary>
        /// Clearing all timing info empties time indexes, captions, sync commands and layer-held
        /// narrations. This handler does not call CheckDafCreatable itself.
        /// </summary>
        protected void SourceLayers_ValidateTimeCleared(object sender, EventArgs e)
        {
            //FiefTreeの直上出力を動かしていた時に出力トラックを全部消したい場合
            //scriptのtimeIndexデータも消す
            this.TimeIndexTable.ClearTimeIndex();

            //FiefTreeの直上出力を動かしていた時に出力トラックを全部消したい場合
            //Captionデータも消す
            this.CaptionDataTable.ClearCaptionData();

            //FiefTreeの直上出力を動かしていた時に出力トラックを全部消したい場合
            //SyncData、NarrationDataもCaptureCommandも消す
            this.SyncData.ClearSyncCommand();
            // Only narrations tied to source layers are cleared here.
            this.NarrationDatas.ClearNarrationDataForSourceLayers();
            // Capture commands are cleared only in EasyCapture mode.
            if (this.Mode == VideoProjectMode.EasyCapture)
            {
                this.VoiceImageData.ClearCaptureCommand();
            }
        }

        /// <summary>ソースレイヤーが取り消された時の処理</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void SourceLayers_SourceLayerUndo(object sender, SourceLayerUpdatedEventArgs e)
        {
            // An undo refreshes sync and capture state and the EasyCapture playlist length, but
            // runs no Mold trimming and no DAF check.
            SetCurrentSyncCommandState(false, null);
            SetCurrentCaptureCommandState();

            if (this.Mode == VideoProjectMode.EasyCapture)
            {
                this.VoiceImageData.PlayListDuration = this.SourceLayers.GetAllDuration();
            }

            // Broadcasting the layers also runs SetNarrationState, so narrations are resynced from
            // the restored layers before listeners see them.
            OnSourceLayerUpdated(this.SourceLayers.GetSourceLayers());
        }

        /// <summary>ナレーション追加時の処理</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void NarrationData_NarrationDataAdded(object sender, NarrationUpdatedEventArgs e)
        {
            // Wired to both NarrationAdded and NarrationUpdated. In both cases the narration is
            // written into the source layers, which then raise their own change events.
            this.SourceLayers.SetSource(e.NarrationData);

            CheckDafCreatable();
        }

        /// <summary>ナレーション削除時の処理</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void NarrationData_NarrationRemoved(object sender, NarrationDeletedEventArgs e)
        {
            // Removes the timing info of the narration type for the deleted narration id.
            this.SourceLayers.RemoveValidateTimeInfo(e.NarrationId, (int)SourceType.Narration);

            // Only the timing info of the narration source type is removed, matched by the deleted
            // narration's id.
            CheckDafCreatable();
        }

        /// <summary>ナレーションクリア時の処理</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void NarrationData_NarrationCleared(object sender, EventArgs e)
        {
            // Removes every narration from the source layers.
            this.SourceLayers.ClearNarrationData();

            CheckDafCreatable();
        }

        /// <summary>キャプション追加・更新時の処理</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void CaptionDataTable_CaptionUpdated(object sender, CaptionDataUpdatedEventArgs e)
        {
            // Both added and updated captions broadcast the whole current caption list, not just
            // the changed item.
            OnCaptionStateUpdated(this.CaptionDataTable.GetCaptionDataList());
            CheckDafCreatable();
        }

        /// <summary>ナレーション用SyncCommand追加時の処理</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void SyncData_SyncCommandForNarrationAdded(object sender, EventArgs e)
        {
            // The layers are broadcast first, which also resyncs narrations. Then sync commands
            // are re-validated with an event, capture durations are reset, and DAF is checked.
            OnSourceLayerUpdated(this.SourceLayers.GetSourceLayers());
            SetCurrentSyncCommandState(true, null);
            SetCurrentCaptureCommandState();
            CheckDafCreatable();
        }

        /// <summary>総再生時間を超えるタイムインデックスを削除する。</summary>
        protected void MoldTimeIndex()
        {
            // Works on a snapshot array, so removals inside the loop do not disturb iteration. An
            // index at exactly the total duration counts as past the end: with a total of 60000,
            // an index at 60000 is removed and one at 59999 is kept. A total of 0 removes every
            // index.
            TimeIndexItem[] timeIndexItems = this.TimeIndexTable.GetTimeIndexes();
            long allDuration = this.SourceLayers.GetAllDuration();

            foreach (TimeIndexItem item in timeIndexItems)
            {
                //ビデオ総時間＜＝タイムインデックスの場合
                if (item.Position >= allDuration)
                {
                    //削除
                    this.TimeIndexTable.RemoveTimeIndex(false, item.IndexId);
                }
            }

            // The list is fetched again after the removals, so listeners get only the survivors.
            OnTimeIndexStateUpdated(this.TimeIndexTable.GetTimeIndexes());
        }

        /// <summary>総再生時間を超えるSyncCommandを削除する。</summary>
        protected void MoldSyncCommand()
        {
            // Same rule as MoldTimeIndex: commands at or after the total duration are removed
            // quietly, and the remaining list is broadcast.
            ISyncCommand[] syncCommands = this.SyncData.Commands;
            long allDuration = this.SourceLayers.GetAllDuration();

            foreach (ISyncCommand item in syncCommands)
            {
                //最大再生時間＜＝アニメーションコマンドの場合
                if (item.Position >= allDuration)
                {
                    //削除
                    this.SyncData.RemoveSyncCommand(false, item.CommandId);
                }
            }

            OnSyncCommandStateUpdated(this.SyncData.Commands);
        }

        /// <summary>総再生時間に合わせてキャプションを調整する。</summary>
        protected void MoldCaption()
        {
            // Captions starting at or after the total are removed; captions straddling the end are
            // clipped to it. Example with total 10000: a caption from 8000 to 12000 ends at 10000;
            // one from 10000 to 11000 is removed; one from 3000 to 5000 is untouched. A caption
            // ending exactly at 10000 is not changed.
            List<CaptionData> captionDatas = this.CaptionDataTable.GetCaptionDataList();
            long allDuration = this.SourceLayers.GetAllDuration();

            foreach (CaptionData item in captionDatas)
            {
                //カプション開始位置>＝最大再生時間
                if (item.StartTime >= allDuration)
                {
                    //削除
                    this.CaptionDataTable.RemoveCaptionData(false, item.CaptionId);
                }
                //カプション開始位置<最大再生時間＜カプション終了位置
                else if (item.StartTime < allDuration && allDuration < item.EndTime)
                {
                    // The stored caption is fetched by id, its end time is set, and it is written
                    // back through UpdateCaptionData.
                    CaptionData tempCaption = this.CaptionDataTable.GetCaptionData(item.CaptionId);
                    tempCaption.EndTime = allDuration;
                    this.CaptionDataTable.UpdateCaptionData(false, tempCaption);
                }
            }

            OnCaptionStateUpdated(this.CaptionDataTable.GetCaptionDataList());
        }

        /// <summary>総再生時間を超えるキャプチャコマンドを削除する。</summary>
        protected void MoldCaptureCommand()
        {
            // Capture commands are judged only by their start position; one that starts before the
            // end but runs past it is kept.
            List<ICaptureCommand> captureCommandList = this.VoiceImageData.GetCaptureCommandList();
            long allDuration = this.SourceLayers.GetAllDuration();

            foreach (ICaptureCommand captureCommand in captureCommandList)
            {
                if (captureCommand.StartPosition >= allDuration)
                {
                    this.VoiceImageData.RemoveCaptureCommand(captureCommand.CommandId ,true);
                }
            }
            // The list is re-read after removals so the event carries only the remaining capture
            // commands.
            captureCommandList = this.VoiceImageData.GetCaptureCommandList();

            OnCaptureCommandStateUpdated(captureCommandList);
        }

        #endregion // イベント捕捉・伝搬

        #region その他

        /// <summary>ビデオプロジェクト配下のDAF設定ファイルが生成できるかチェックする。</summary>
        protected override void CheckDafCreatable()
        {
            // WithSlide mode needs video, a title and at least one sync command. EasyCapture needs
            // video, a title and at least one capture command. Any other mode needs only video and
            // a title. The result goes to SetDafCreatable.
            if (VideoProjectMode.WithSlide == this.Mode)
            {
                if (this.VideoExists() && this.MetaTitleExists() && this.SyncData.CommandCount > 0)
                {
                    SetDafCreatable(true);
                }
                else
                {
                    SetDafCreatable(false);
                }
            }
            else if (VideoProjectMode.EasyCapture == this.Mode)
            {
                if (this.VideoExists() && this.MetaTitleExists() && this.VoiceImageData.CaptureCommandCount > 0)
                {
                    SetDafCreatable(true);
                }
                else
                {
                    SetDafCreatable(false);
                }
            }
            else
            {
                if (this.VideoExists() && this.MetaTitleExists())
                {
                    SetDafCreatable(true);
                }
                else
                {
                    SetDafCreatable(false);
                }
            }
        }

        /// <summary>ソースビデオが存在しているかどうかを調べる。</summary>
        /// <returns></returns>
        protected bool SourceVideoExists()
        {
            // True only when the field is set. For non-live projects Load clears it, so this is
            // mainly meaningful for live projects.
            return (this.sourceVideo != null);
        }

        /// <summary>ストリーミングビデオが存在しているかどうかを調べる。</summary>
        /// <returns></returns>
        protected bool StreamingVideoExists()
        {
            // Reflects whether VideoData reports its streaming video file as present.
            return this.VideoData.FileExists;
        }

		/// <summary>VideoSourceまたはストリーミングビデオどちらかが存在するかチェックする</summary>
		/// <returns></returns>
		protected bool VideoExists()
		{
		    // ライブプロジェクトかどうかのチェック
		    if (this is ILiveProject)
		    {
		        // A live project has video when it has either a kept source video or a streaming
		        // file; source layers are not consulted.
		        return (SourceVideoExists() || StreamingVideoExists());
		    }

            // A single Dummy source anywhere in the layer list makes a non-live project count as
            // having no video.
            bool isDummy = false;

            bool hasVideoLayers = this.SourceLayers.HasVideoOutputLayer();
            bool hasAudioLayers = this.SourceLayers.HasAudioOutputLayer();

            foreach (SourceLayerData sourceData in SourceLayers.SourceLayerList)
            {
                if (sourceData.SourceType == SourceType.Dummy)
                {
                    isDummy = true;
                    break;
                }
            }

			// Every part must hold: sources present, a positive total duration, no Dummy source,
			// and at least one video or audio output layer. Example: one video layer whose sources
			// add up to 0 gives false, as does an audio-only project with no output layer.
			return (this.SourceLayers.HasSource && this.SourceLayers.GetAllDuration() > 0 && !isDummy) && ( hasVideoLayers || hasAudioLayers);
		}

		/// <summary>MetaDataプロジェクトのタイトルが存在しているかどうかを調べる。</summary>
		/// <returns></returns>
		protected bool MetaTitleExists()
		{
			// The title must be non-null and non-empty; a title made only of spaces, such as " "
			// with length 1, still counts as present.
			TalviTec.MediaDEPO.Server.MetaDataItem item = this.MetaData.MetaDataItem;

			if (item.Title != null && 0 < item.Title.Length)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

        /// <summary>参照プロパティのCommands(SyncCommand配列)を更新する</summary>
        protected void SetCurrentSyncCommandState(bool raisesEvent, ISyncCommand updatedCommand)
        {
            // Only WithSlide mode touches sync commands. In any other mode this returns without
            // removing anything or raising an event.
            if (this.Mode == VideoProjectMode.WithSlide)
            {
                long totalDuration = this.SourceLayers.GetAllDuration();
                //Overwrite Pointer Command Timestamp (except WMV)
                if (!(this is ILiveProject))
                {
                    // For non-live projects the pointer commands are first adjusted against the
                    // total duration, and only then are the commands read and checked.
                    this.SyncData.CheckPointerCommand(totalDuration);
                }

                //Check Sync Command
                ISyncCommand[] tempCommands = this.SyncData.Commands;
                List<ISyncCommand> validCommands = new List<ISyncCommand>();
                CommandStatus[] oldCommandStates = new CommandStatus[0];
                if (raisesEvent == true)
                {
                    oldCommandStates = CreateCommandStatusArray(tempCommands);
                }

                //check command validity
                long[] nowDuration = new long[tempCommands.Length];
                ISyncCommand lastValidCommand = null;
                long lastCommandDuration = 0;
                ISyncPage tmpPage=null;
                ISyncSlide tmpSlide=null;
                // Walks the commands in array order and keeps a single last valid command. Gaps
                // are measured from that command's position, not from the previous array entry,
                // because rejected commands never move it. Every command that ends up not Valid is
                // removed from SyncData.
                for (int i = 0; i < tempCommands.Length; i++)
                {
                    //delete command exceeded total duration
                    if ((this is ILiveProject) == false && totalDuration <= tempCommands[i].Position)
                    {
                        this.SyncData.RemoveSyncCommand(false, tempCommands[i].CommandId);
                    }
                    //delete invalid command from array
                    else if (tempCommands[i].Type != SyncCommandType.Page && tempCommands[i].Type != SyncCommandType.Pointer)
                    {
                        this.SyncData.RemoveSyncCommand(false, tempCommands[i].CommandId);
                    }
                    else
                    {
                        ((SyncCommand)tempCommands[i]).SetStatus(CommandStatus.Unknown);

                        //get command duration
                        nowDuration[i] = tempCommands[i].Position;

                        //check first command duration
                        if (lastValidCommand == null)
                        {
                            ((SyncCommand)tempCommands[i]).SetStatus(CommandStatus.Valid);
                            lastValidCommand = tempCommands[i];
                            lastCommandDuration = nowDuration[i];
                        }
                        else
                            if (nowDuration[i] - lastCommandDuration <= 500)
                            {
                                ((SyncCommand)tempCommands[i]).SetStatus(CommandStatus.InvalidDisableTime);
                            }
                            //check each command status
                            else
                            {
                                switch (tempCommands[i].Type)
                                {
                                    case SyncCommandType.Page:
                                        ((SyncCommand)tempCommands[i]).SetStatus(CommandStatus.Valid);
                                        lastValidCommand = tempCommands[i];
                                        lastCommandDuration = nowDuration[i];
                                        break;
                                    case SyncCommandType.Pointer:
                                        // Resolves the pointer's page and then that page's slide,
                                        // so both ids are expected to resolve.
                                        tmpPage = SyncData.GetSyncPage(tempCommands[i].ReferencePageId);
                                        tmpSlide = SyncData.GetSyncSlide(tmpPage.ParentSlideId);
                                        if (tmpSlide.SlideType == SlidePageType.URL || tmpSlide.SlideType == SlidePageType.WMV)
                                        {
                                            ((SyncCommand)tempCommands[i]).SetStatus(CommandStatus.InvalidDisableInSelectedMode);// can't deal in pointer command too
                                        }
                                        else if (lastValidCommand.ReferencePageId != tempCommands[i].ReferencePageId)
                                        {
                                            ((SyncCommand)tempCommands[i]).SetStatus(CommandStatus.InvalidPageIDConflicting);
                                        }
                                        else if (
                                            (i != tempCommands.Length - 1) 
                                                    && (tempCommands[i + 1].Type == SyncCommandType.Page)
                                                    && (tempCommands[i + 1].Position - tempCommands[i].Position <= 500)
                                        )
                                        {
                                            //pass,PointerCommand is disable
                                            ((SyncCommand)tempCommands[i]).SetStatus(CommandStatus.InvalidDisableTime);
                                        }
                                        else
                                        {
                                            ((SyncCommand)tempCommands[i]).SetStatus(CommandStatus.Valid);
                                            lastValidCommand = tempCommands[i];
                                            lastCommandDuration = nowDuration[i];
                                        }
                                        break;
                                    // Types other than Page and Pointer were removed above, so
                                    // this case is not reached.
                                    default:
                                        break;
                                }
                            }

                        //add valid command to array
                        if (((SyncCommand)tempCommands[i]).Status == CommandStatus.Valid)
                        {
                            validCommands.Add(tempCommands[i]);
                        }
                        //delete invalid command
                        else
                        {
                            this.SyncData.RemoveSyncCommand(false, tempCommands[i].CommandId);
                        }
                    }
                }

                //set && refresh duration
                tempCommands = validCommands.ToArray();
                // Durations are recomputed only for survivors, from their id, their type and the
                // current total duration, so they reflect the trimmed set.
                for (int i = 0; i < tempCommands.Length; i++)
                {
                    tempCommands[i].Duration = this.SyncData.GetCommandDuration(tempCommands[i].CommandId, tempCommands[i].Type, this.SourceLayers.GetAllDuration());
                }

                // With raisesEvent false the commands are still pruned and re-timed, but listeners
                // are not told.
                if (raisesEvent == true)
                {
                    List<ISyncCommand> updatedCommandList = new List<ISyncCommand>();
                    //add valid command to array
                    for (int i = 0; i < tempCommands.Length; i++)
                    {
                        updatedCommandList.Add(tempCommands[i]);
                    }
                    ISyncCommand[] updatedCommands = new ISyncCommand[updatedCommandList.Count];
                    updatedCommandList.CopyTo(updatedCommands);
                    // Listeners receive a new array that holds only the valid commands.
                    this.OnSyncCommandStateUpdated(updatedCommands);
                }
            }
        }

        // Create Command Status Array Method
        private CommandStatus[] CreateCommandStatusArray(ISyncCommand[] commands)
        {
            // Returns each command's current status in the same order as the input array.
            CommandStatus[] commandsStatus = new CommandStatus[commands.Length];
            for (int i = 0; i < commands.Length; i++)
                commandsStatus[i] = commands[i].Status;
            return commandsStatus;
        }

        /// <summary>参照プロパティ変更通知。</summary>
        /// <param name="updatedCommands">新しい値</param>
        protected void OnSyncCommandStateUpdated(ISyncCommand[] updatedCommands)
        {
            if (this.SyncCommandStateUpdated != null)
            {
                // 値が変更された時
                this.SyncCommandStateUpdated(this, new SyncCommandsUpdatedEventArgs(updatedCommands));
            }
        }
        /// <summary>参照プロパティのTimeIndexes(TimeIndexItem配列)を更新する</summary>
        protected void SetCurrentTimeIndexState()
        {
            // Indexes at or after the total duration are removed. All others are marked Valid in
            // the table, and only those are broadcast. The cast needs the concrete TimeIndexTable
            // that GetSubDataManagers puts at index 2.
            TimeIndexItem[] timeIndexes = this.TimeIndexTable.GetTimeIndexes();
            List<TimeIndexItem> updatedTimeIndexes = new List<TimeIndexItem>();

            long totalDuration = this.SourceLayers.GetAllDuration();

            for (int i = 0; i < timeIndexes.Length; i++)
            {
                //ビデオ総時間＜＝タイムインデックスの場合
                if (totalDuration <= timeIndexes[i].Position)
                {
                    //削除
                    this.TimeIndexTable.RemoveTimeIndex(false, timeIndexes[i].IndexId);
                }
                else
                {
                    //有効化
                    ((TimeIndexTable)this.TimeIndexTable).UpdateTimeIndexStatus(timeIndexes[i].IndexId, TimeIndexStatus.Valid);
                    // The status is also set on the local item, so the event payload shows Valid
                    // whether or not GetTimeIndexes returns the table's own items.
                    timeIndexes[i].Status = TimeIndexStatus.Valid;
                    updatedTimeIndexes.Add(timeIndexes[i]);
                }
            }

            TimeIndexItem[] tempTimeIndexes = updatedTimeIndexes.ToArray();
            this.OnTimeIndexStateUpdated(tempTimeIndexes);
        }

        protected void OnTimeIndexStateUpdated(TimeIndexItem[] updatedTimeIndexes)
        {
            if (this.TimeIndexStateUpdated != null)
            {
                this.TimeIndexStateUpdated(this, new TimeIndexesUpdatedEventArgs(updatedTimeIndexes));
            }
        }

        /// <summary>ソースレイヤー更新通知。</summary>
        /// <param name="sourceLayerDatas">新しい値</param>
        protected void OnSourceLayerUpdated(SourceLayerData[] sourceLayerDatas)
        {
            // Every layer broadcast first resyncs narrations from the layers, so NarrationRefresh
            // is raised before SourceLayerStateUpdated.
            SetNarrationState();

            if (this.SourceLayerStateUpdated != null)
            {
                this.SourceLayerStateUpdated(this, new SourceLayersUpdatedEventArgs(sourceLayerDatas));
            }
        }

        /// <summary>キャプション更新通知。</summary>
        /// <param name="captionDataList">新しい値</param>
        protected void OnCaptionStateUpdated(List<CaptionData> captionDataList)
        {
            if (this.CaptionStateUpdated != null)
            {
                this.CaptionStateUpdated(this, new CaptionDatasUpdatedEventArgs(captionDataList));
            }
        }

        /// <summary>キャプチャコマンド更新時の処理</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void VoiceImageData_CaptureCommandUpdated(object sender, CaptureCommandUpdatedEventArgs e)
        {
            // Capture durations are reset against the total and rebroadcast, then DAF is
            // re-checked, because EasyCapture readiness depends on the capture command count.
            SetCurrentCaptureCommandState();
            CheckDafCreatable();
        }

        private void VoiceImageData_CaptureCommandRemoved(object sender, EventArgs e)
        {
            // Same refresh as for an updated capture command.
            SetCurrentCaptureCommandState();
            CheckDafCreatable();
        }

        private void VoiceImageData_CaptureCommandCleared(object sender, EventArgs e)
        {
            // After a clear, the empty list is broadcast and DAF readiness is re-checked.
            SetCurrentCaptureCommandState();
            CheckDafCreatable();
        }
        /// <summary>キャプチャコマンド配列更新時の処理</summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントパラメータ</param>
        protected void VoiceImageData_CaptureCommandsUpdated(object sender, CaptureCommandsUpdatedEventArgs e)
        {
            // Durations are reset first, but the event forwards the list carried by the incoming
            // arguments, not a freshly read one.
            this.VoiceImageData.ResetCaptureCommandDuration(this.SourceLayers.GetAllDuration());

            OnCaptureCommandStateUpdated(e.CaptureCommandList);
            CheckDafCreatable();
        }

        /// <summary>キャプチャコマンドの状態を更新する。</summary>
        protected void SetCurrentCaptureCommandState()
        {
            // Resetting durations before reading the list ensures the broadcast durations match
            // the current total.
            this.VoiceImageData.ResetCaptureCommandDuration(this.SourceLayers.GetAllDuration());

            List<ICaptureCommand> captureCommandList = this.VoiceImageData.GetCaptureCommandList();

            OnCaptureCommandStateUpdated(captureCommandList);
        }

        /// <summary>ナレーションデータの状態を更新する。</summary>
        protected void SetNarrationState()
        {
            // SourceLayers is the source of narration data: NarrationDatas is overwritten with the
            // layer list, and that same list is broadcast.
            List<NarrationData> narrationDataList = this.SourceLayers.GetNarrationDataList();

            this.NarrationDatas.RefreshNarrationDataList(narrationDataList);

            OnNarrationRefresh(narrationDataList);
        }

        /// <summary>キャプチャコマンド更新通知。</summary>
        /// <param name="captureCommandList">新しい値</param>
        protected void OnCaptureCommandStateUpdated(List<ICaptureCommand> captureCommandList)
        {
            if (this.CaptureCommandStateUpdated != null)
            {
                this.CaptureCommandStateUpdated(this, new CaptureCommandsUpdatedEventArgs(captureCommandList));
            }
        }

        /// <summary>ナレーション更新通知。</summary>
        /// <param name="narrationDataList">新しい値</param>
        protected void OnNarrationRefresh(List<NarrationData> narrationDataList)
        {
            if (this.NarrationRefresh != null)
            {
                this.NarrationRefresh(this, new NarrationsUpdatedEventArgs(narrationDataList));
            }
        }
        #endregion // その他

        #region ビデオプロジェクト サブデータマネージャ初期化

		/// <summary>サブデータマネージャの配列を生成します。</summary>
		protected override IDataManagerBase[] GetSubDataManagers()
        {
            // The array order fixes the indexes 0 to 7 used by the typed properties such as
            // VideoData and SyncData. Reordering these entries would make those casts read the
            // wrong manager.
            return new IDataManagerBase[]{new VideoData(),
                                          new MetaData(),
                                          new TimeIndexTable(),
                                          new SyncData(), 
                                          new SourceLayers(),
                                          new NarrationDatas(),
                                          new CaptionDataTable(),
                                          new VoiceImageData()
                                         };
        }

        #endregion

        /// <summary>派生クラスのデータマネージャイベント処理をフックします。</summary>
        protected override void HookSubDataManagersEvent()
        {
            // 基本クラスの処理を呼び出します
            base.HookSubDataManagersEvent();

            // The project subscribes to its own SourceVideoChanged and ModePropertyChanged events,
            // so any change made through SetSourceVideo or SetMode also re-runs the dependent
            // checks.
            this.SourceVideoChanged += new SourceVideoChangedEventHandler(SourceVideo_Changed);
            this.ModePropertyChanged += new ModePropertyChangedEventHandler(ModeProperty_Changed);
            this.MetaData.MetaDataItemUpdated += new MetaDataItemUpdatedEventHandler(MetaDataItem_Updated);
            this.SyncData.ImportSlideProgressChanged += new ImportSlideProgressChangedEventHandler(SyncData_ImportSlideProgressChanged);
            this.SyncData.SlideDeleted += new EventHandler(SyncData_SlideDeleted);
            this.SyncData.SyncCommandAdded += new SyncCommandUpdatedEventHandler(SyncData_SyncCommandAdded);
            this.SyncData.SyncCommandUpdated += new SyncCommandUpdatedEventHandler(SyncData_SyncCommandUpdated);
            this.SyncData.SyncCommandRemoved += new SyncCommandUpdatedEventHandler(SyncData_SyncCommandRemoved);
            this.SyncData.SyncCommandCleared += new EventHandler(SyncData_SyncCommandCleared);
            this.SyncData.SyncCommandOffset += new EventHandler(SyncData_SyncCommandOffset);
            this.SyncData.SyncCommandScriptImported += new ScriptImportedEventHandler(SyncData_SyncCommandScriptImported);
            this.TimeIndexTable.TimeIndexAdded += new TimeIndexUpdatedEventHandler(TimeIndexTable_TimeIndexAdded);
            this.TimeIndexTable.TimeIndexUpdated += new TimeIndexUpdatedEventHandler(TimeIndexTable_TimeIndexUpdated);
            this.TimeIndexTable.TimeIndexRemoved += new TimeIndexUpdatedEventHandler(TimeIndexTable_TimeIndexRemoved);
            this.TimeIndexTable.TimeIndexCleared += new EventHandler(TimeIndexTable_TimeIndexCleared);
            this.VideoData.StreamingVideoCleared += new EventHandler(VideoData_StreamingVideoCleared);
            this.SourceLayers.SourceLayerRemoved += new SourceLayerUpdatedEventHandler(SourceLayers_SourceLayerRemoved);
            this.SourceLayers.SourceChanged += new SourceLayerUpdatedEventHandler(SourceLayers_SourceChanged);
			this.SourceLayers.ValidateTimeInfoRemoved += new SourceLayerUpdatedEventHandler(SourceLayers_ValidateTimeInfoRemoved);
			this.SourceLayers.ValidateTimeInfoUpdated += new SourceLayerUpdatedEventHandler(SourceLayers_ValidateTimeInfoUpdated);
            this.SourceLayers.ValidateTimeInfoCleared += new EventHandler(SourceLayers_ValidateTimeCleared);
            this.SourceLayers.SourceLayerUndo += new SourceLayerUpdatedEventHandler(SourceLayers_SourceLayerUndo);

            this.NarrationDatas.NarrationAdded += new NarrationDataUpdatedEventHandler(NarrationData_NarrationDataAdded);
            // Updated narrations go through the same handler as added ones and are rewritten into
            // the source layers.
            this.NarrationDatas.NarrationUpdated += new NarrationDataUpdatedEventHandler(NarrationData_NarrationDataAdded);
            this.NarrationDatas.NarrationRemoved += new NarrationDataDeletedEventHandler(NarrationData_NarrationRemoved);
            this.NarrationDatas.NarrationCleared += new EventHandler(NarrationData_NarrationCleared);

            this.CaptionDataTable.CaptionAdded += new CaptionDataUpdatedEventHandler(CaptionDataTable_CaptionUpdated);
            // Added and updated captions share one handler that broadcasts the full list.
            this.CaptionDataTable.CaptionUpdated += new CaptionDataUpdatedEventHandler(CaptionDataTable_CaptionUpdated);
            this.SyncData.SyncCommandForNarrationAdded += new EventHandler(SyncData_SyncCommandForNarrationAdded);
            this.VoiceImageData.CaptureCommandUpdated += new CaptureCommandUpdatedEventHandler(VoiceImageData_CaptureCommandUpdated);
            this.VoiceImageData.CaptureCommandRemoved += new EventHandler(VoiceImageData_CaptureCommandRemoved);
            this.VoiceImageData.CaptureCommandCleared += new EventHandler(VoiceImageData_CaptureCommandCleared);
            this.VoiceImageData.CaptureCommandsUpdated += new CaptureCommandsUpdatedEventHandler(VoiceImageData_CaptureCommandsUpdated);
            // Output audio or video changes affect VideoExists, so both only re-check DAF.
            this.SourceLayers.OutputAudioChanged += new SourceLayerUpdatedEventHandler(SourceLayers_OutputAudioChanged);
            this.SourceLayers.OutputVideoChanged += new SourceLayerUpdatedEventHandler(SourceLayers_OutputVideoChanged);
        }

        protected void SourceLayers_OutputVideoChanged(object sender, SourceLayerUpdatedEventArgs e)
        {
            // The output video layers feed the video-or-audio condition in VideoExists.
            CheckDafCreatable();
        }

        protected void SourceLayers_OutputAudioChanged(object sender, SourceLayerUpdatedEventArgs e)
        {
            // The output audio layers feed the same condition as the output video layers.
            CheckDafCreatable();
        }

        #endregion // ビデオプロジェクト 独自メソッドバッキングフィールド

		#endregion // メソッドバッキングフィールド
	}
}
