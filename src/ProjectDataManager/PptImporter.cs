/*
 * Imports a PowerPoint file into slide and page models by driving a late-bound PowerPoint instance
 * through reflection calls on COM objects. Import copies the file into the work folder, starts
 * PowerPoint and opens the copy. It then lets ExtractAnimation expand each animated slide into one
 * slide per animation step, so the slide count, titles, text, notes and exported JPEG thumbnails
 * read afterwards all describe the expanded deck. GetShapeText and GetGroupItemsText recurse
 * through grouped shapes to gather text, while GetGCD and SetImageSize choose image sizes from the
 * slide's aspect ratio. Once PowerPoint is started, a finally block closes the deck if still open
 * and releases the COM object, and any exception makes the outer catch try to delete every entry
 * of the work folder before it is rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TalviTec.MediaDEPO.Framework;
using TalviTec.MediaDEPO.Server;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    /// <summary>
    /// パワーポイントのインポート専用クラス
    /// </summary>
    public class PptImporter : FileImporter, ISlideImporter
    {
        /// <summary>
        /// スライドの種類:PowerPointファイル
        /// </summary>
        private const int SLIDE_PAGE_PPT = 0;
        /// <summary>
        /// PowerPoint用の-1
        /// </summary>
        private const int MSO_TRUE = -1;
        /// <summary>
        /// PowerPoint用の0
        /// </summary>
        private const int MSO_FALSE = 0;
        /// <summary>
        /// MsoScreenSize.msoScreenSize800x600
        /// </summary>
        private const int MSOSCREENSIZE800X600 = 3;
        /// <summary>
        /// 画像の短辺の上限値
        /// </summary>
        private const int MAX_SHORT_SIDE = 720;
        /// <summary>
        /// 画像の長辺の上限値(4:3)
        /// </summary>
        private const int MAX_LONG_SIDE_STANDARD = 960;
        /// <summary>
        /// 画像の長辺の上限値(16:9など)
        /// </summary>
        private const int MAX_LONG_SIDE_WIDE = 1280;
        /// <summary>
        /// 4:3の長辺の比
        /// </summary>
        private const int ASPECT_LONG_STANDARD = 4;
        /// <summary>
        /// 4:3の短辺の比
        /// </summary>
        private const int ASPECT_SHORT_STANDARD = 3;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="destFolderPath">作業場所</param>
        public PptImporter(string destFolderPath)
            : base(destFolderPath)
        {
        }

        /// <summary>
        /// インポート処理
        /// </summary>
        /// <param name="syncSlide">スライド情報</param>
        /// <param name="maxCount">プレージャーの最大ページ機</param>
        /// <returns>スライド</returns>
        public ISyncSlide Import(ISyncSlide syncSlide, int maxCount)
        {
            // Everything below runs under this try, so any exception reaches the catch at the end
            // of the method. That includes the MdApplicationException instances thrown on purpose.
            // The catch clears the work folder and rethrows the same exception.
            try
            {
                //作業場所への相対パス取得
                string strUrl = syncSlide.Url;

                //作業場所にコピー
                string strFileName = Copy(strUrl, DestinationFolderPath);
                
                //コピー先ファイル名設定
                string strDestinationFilePath = DestinationFolderPath + "/" + strFileName + System.IO.Path.GetExtension(strUrl);
                
                //スライド情報設定
                SyncSlideOption screenSlide = new SyncSlideOption();
                screenSlide.CanDownload = true;
                // The slide model always gets id 1 and the PowerPoint slide type. Each page built
                // in the loop copies this id into RefernceSlideId, so every page points back to
                // this one slide.
                screenSlide.SlideId = 1;
                screenSlide.SlideTypeId = SLIDE_PAGE_PPT;
                screenSlide.Title = syncSlide.Title;
                // Relative URL of the copied file: the folder name rather than the full path, plus
                // the name Copy returned, plus the source extension. It is rebuilt after the loop
                // once the copy has been renamed.
                screenSlide.URL = DestinationFolderName + "/" + strFileName + System.IO.Path.GetExtension(strUrl);
                
                // パワーポイントインスタンス生成
                #region get Powerpoint Object
                Object objPowerPoint = null;
                try
                {
                    // PowerPoint is created late-bound from its ProgID, so every later call goes
                    // through InvokeMember on plain objects. Any failure here, whatever its cause,
                    // is reported as PowerPoint not being installed.
                    objPowerPoint = Microsoft.VisualBasic.Interaction.CreateObject("PowerPoint.Application");
                }
                catch
                {
                    throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_PPT_NOT_INSTALLED);
                }

                // Declared before the try so the finally can see it. It stays null until Open
                // succeeds and is set back to null after the normal Close, which tells the finally
                // whether a Close is still owed.
                Object pptPresentation = null;

                // Everything from here on is inside the try whose finally closes the presentation
                // and releases PowerPoint.
                try
                {
                    // The version arrives as a dotted string. The integer before the first dot is
                    // taken as the major version, and any value below 10 is rejected with the same
                    // not-installed message as a failed start.
                    string pptVersion = (String)objPowerPoint.GetType().InvokeMember(
                        "Version",
                        BindingFlags.GetProperty,
                        null,
                        objPowerPoint,
                        new Object[]{}
                        );

                    //バージョンが10以前のものはインストールされていない
                    int version = int.Parse(pptVersion.Substring(0,pptVersion.IndexOf('.')));
                    if (version < 10)
                    {
                        throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_PPT_NOT_INSTALLED);
                    }
                    #endregion

                    //オブジェクトチェック
                    Object pptPresentations = objPowerPoint.GetType().InvokeMember(
                        "Presentations",
                        BindingFlags.GetProperty,
                        null,
                        objPowerPoint,
                        new Object[] { }
                        );

                    //プレゼンテーションファイルが開けなかった場合の判定処理を追加
                    try
                    {
                        // Opens the working copy, not the source file. The arguments follow
                        // PowerPoint's Open order of file name, ReadOnly, Untitled and WithWindow,
                        // so the deck is opened writable, untitled and without a window. It has to
                        // be writable because ExtractAnimation adds and deletes slides and shapes
                        // in it, and this code never saves it.
                        pptPresentation = pptPresentations.GetType().InvokeMember(
                                "Open", BindingFlags.InvokeMethod,
                            null,
                            pptPresentations,
                            new Object[] { strDestinationFilePath, MSO_FALSE, MSO_TRUE, MSO_FALSE }
                            );
                    }
                    catch (System.Reflection.TargetInvocationException)
                    {
                        // Best-effort close before the failure is reported. Any error from this
                        // call is swallowed, so the open-failure message below is what propagates.
                        try
                        {
                            pptPresentation.GetType().InvokeMember(
                                "Close", BindingFlags.InvokeMethod,
                            null,
                            pptPresentation,
                            new Object[] { }
                            );
                        }
                        catch
                        {
                            // 無視
                        }

                        // Every TargetInvocationException from Open, which is how a COM error
                        // surfaces through InvokeMember, becomes this one open-failure message.
                        // Other exception types pass unchanged to the outer catch.
                        throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_PPT_OPEN_FAIL);
                    }

                    //アニメーション読込
                    List<bool> animeFlag = new List<bool>();

                    try
                    {
                        // This must run before the slide count and the per-slide reads below. It
                        // rewrites the open deck, turning each animated slide into one slide per
                        // animation step, and returns one flag per resulting slide, true for each
                        // added step slide.
                        animeFlag = ExtractAnimation(pptPresentation);
                    }
                    catch
                    {
                        // Any exception raised while expanding animations, of whatever type, is
                        // replaced by the invalid-animation message, and the inner exception is
                        // not kept.
                        throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_PPT_INVALID_ANIMATION);
                    }

                    //スライド数取得
                    Object pptSlides = pptPresentation.GetType().InvokeMember(
                    "Slides",
                    BindingFlags.GetProperty,
                    null,
                    pptPresentation,
                    new Object[] { }
                    );

                    // Read after the expansion. With maxCount 50, a 30-slide deck whose animations
                    // add 25 step slides counts 55 here and is rejected as too many pages.
                    Int32 pptSlideCount = (System.Int32)pptSlides.GetType().InvokeMember(
                        "Count",
                        BindingFlags.GetProperty,
                        null,
                        pptSlides,
                        new Object[] { }
                        );

                    //スライド枚数チェック
                    if (pptSlideCount == 0 || pptSlideCount > maxCount)
                    {
                        // The deck is closed before either error is thrown, and a failure of this
                        // Close is ignored. The finally still sees a non-null pptPresentation and
                        // attempts its own Close, whose failure is ignored as well.
                        try
                        {
                            pptPresentation.GetType().InvokeMember(
                            "Close", BindingFlags.InvokeMethod,
                             null,
                             pptPresentation,
                             new Object[] { }
                             );
                        }
                        catch
                        {
                            // 無視
                        }

                        // Too many pages is tested first, so a count of zero can only reach the
                        // second branch. For any count from 1 to maxCount the whole block is
                        // skipped.
                        if (pptSlideCount > maxCount)
                        {
                            throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_IMPORT_PAGE_OVER);
                        }
                        else if (pptSlideCount == 0)
                        {
                            throw new MdApplicationException(AuthorMiddleRsc.MSG_EX_PPT_INCLUDE_NO_SLIDE);
                        }
                    }
                    //ページ設定取得
                    Object pptPageSetup = pptPresentation.GetType().InvokeMember(
                        "PageSetup",
                        BindingFlags.GetProperty,
                        null,
                        pptPresentation,
                        new Object[] { }
                        );


                    //スライドサイズ取得
                    float pptSlideWidth = (float)pptPageSetup.GetType().InvokeMember(
                        "SlideWidth",
                        BindingFlags.GetProperty,
                        null,
                        pptPageSetup,
                        new Object[] { }
                        );

                    float pptSlideHeight = (float)pptPageSetup.GetType().InvokeMember(
                       "SlideHeight",
                        BindingFlags.GetProperty,
                        null,
                        pptPageSetup,
                        new Object[] { }
                        );

               
                    int standardWidth = 0;//画像の幅
                    int standardHeight = 0;//画像の高さ
                    // The small image is fixed at 160 on its longer side, or on both sides for a
                    // square slide. The other side is scaled from the slide size below, with no
                    // cap check.
                    int largeWidth = 160;
                    int largeHeight = 160;

                    //縦横比の幅側の値
                    int witeOrStandardSide = 0;

                    // Slide sizes are rounded to whole points and then reduced by their greatest
                    // common divisor. A 720 by 540 slide gives a GCD of 180 and a ratio of 4:3,
                    // 960 by 540 gives 60 and 16:9, and 720 by 450 gives 90 and 8:5.
                    int gcd = GetGCD(Convert.ToInt32(pptSlideWidth), Convert.ToInt32(pptSlideHeight));
                    witeOrStandardSide = Convert.ToInt32(pptSlideWidth) / gcd;

                    int standardRate = Convert.ToInt32(pptSlideHeight) / gcd;

                    // Only an exact 4:3 or 3:4 ratio after reduction selects the 960 cap; every
                    // other ratio, including 16:9, 8:5 and 1:1, selects 1280. Rounded sizes of 721
                    // by 540 share no divisor, so they no longer reduce to 4:3 and fall into the
                    // wide class.
                    if ((witeOrStandardSide == ASPECT_LONG_STANDARD && standardRate == ASPECT_SHORT_STANDARD) ||
                        (witeOrStandardSide == ASPECT_SHORT_STANDARD && standardRate == ASPECT_LONG_STANDARD))
                    {
                        //4:3
                        standardWidth = MAX_LONG_SIDE_STANDARD;
                        // Both sides start at the cap. The branch below keeps the cap on the
                        // longer slide side and recomputes the shorter one from the slide
                        // proportions, so the value set here for the shorter side is always
                        // overwritten.
                        standardHeight = MAX_LONG_SIDE_STANDARD;
                    }
                    else
                    {
                        //16:9など
                        standardWidth = MAX_LONG_SIDE_WIDE;
                        standardHeight = MAX_LONG_SIDE_WIDE;
                    }

                    //標準サイズ
                    if (0 < pptSlideWidth - pptSlideHeight)                       
                    {
                        // Landscape: the height is scaled from the capped width. A 720 by 540
                        // slide gives 960 × 540 / 720 = 720, and a 960 by 540 slide gives 1280 ×
                        // 540 / 960 = 720, both within MAX_SHORT_SIDE.
                        standardHeight = Convert.ToInt32(standardWidth * pptSlideHeight / pptSlideWidth);
                        if (standardHeight > MAX_SHORT_SIDE)
                        {
                            // The pair is rescaled only when the short side exceeds 720, and then
                            // so that it becomes exactly 720. A 720 by 450 slide first gives 1280
                            // × 450 / 720 = 800, and SetImageSize turns 1280 by 800 into 1152 by
                            // 720.
                            SetImageSize(ref standardWidth,ref standardHeight);
                        }
                        // The small image keeps width 160 and takes the slide proportions: 160 ×
                        // 540 / 720 = 120 for 4:3 and 160 × 540 / 960 = 90 for 16:9.
                        largeHeight = Convert.ToInt32(largeWidth * pptSlideHeight / pptSlideWidth);
                    }
                    else //width <= height
                    {
                        // Portrait and square slides: the width is scaled from the capped height,
                        // and the long and short arguments to SetImageSize are swapped to match. A
                        // 540 by 720 slide gives 960 × 540 / 720 = 720 and is kept as is.
                        standardWidth = Convert.ToInt32(standardHeight * pptSlideWidth / pptSlideHeight);
                        if (standardWidth > MAX_SHORT_SIDE)
                        {
                            // A square slide reduces to 1:1, takes the 1280 cap and gets width
                            // 1280, and is rescaled here to 720 by 720. Its small image is 160 by
                            // 160.
                            SetImageSize(ref standardHeight,ref standardWidth);
                        }
                        largeWidth = Convert.ToInt32(largeHeight * pptSlideWidth / pptSlideHeight);
                    }


                    // PageCount is the slide count after animation expansion, one page per
                    // exported slide.
                    screenSlide.PageCount = pptSlideCount;
                        
                    // The three arrays are filled in step, with slot i - 1 holding PowerPoint
                    // slide i. They are combined into PptPage objects only after the loop.
                    SyncPageOption[] pageCollection = new SyncPageOption[pptSlideCount];
                    SyncPageExtra[] extra = new SyncPageExtra[pptSlideCount];
                    ISyncPage[] objSyncPage = new ISyncPage[pptSlideCount];
                    

                    //スライドごとにサムネイル画像出力
                    Object pptSlide = null;
                    Object pptShapes = null;

                    //画像ファイル名
                    string imageStandardFileName = null;
                    string imageLargeFileName = null;

                    //ファイル名用文字列
                    string imageFormatName = "page{0}_{1}x{2}.jpg";

                    // PowerPoint collections are 1-based, so i is used directly as the slide index
                    // and i - 1 as the array slot.
                    for (int i = 1; i <= pptSlideCount; i++)
                    {
                        //ページモデルの設定
                        pageCollection[i - 1] = new SyncPageOption();
                        pageCollection[i - 1].CanDisplay = true;
                        // Page id, page number and, below, page order all equal the slide position
                        // in the expanded deck.
                        pageCollection[i - 1].PageId = i;
                        pageCollection[i - 1].PageNumber = i;

                        pageCollection[i - 1].RefernceSlideId = screenSlide.SlideId;
                        pageCollection[i - 1].PageTypeId = SLIDE_PAGE_PPT;
                        // Pages get no URL of their own; their images are reached through the two
                        // thumbnail URLs set at the end of the loop.
                        pageCollection[i - 1].URL = "";

                        //ページ情報用クラスのインスタンスと設定
                        extra[i - 1] = new SyncPageExtra();

                        extra[i - 1].PageId = i;
                        extra[i - 1].PageOrder = i;
                        // Count >= i guards the index. AnimationCount is set to 1 only on slides
                        // flagged as added animation steps; on every other slide it keeps whatever
                        // value SyncPageExtra starts with.
                        if (animeFlag.Count >= i && animeFlag[i - 1])
                        {
                            extra[i - 1].AnimationCount = 1;
                        }

                        //スライドの取得
                        pageCollection[i - 1].Title = "";
  
                        pptSlide = pptSlides.GetType().InvokeMember(
                            "Item", BindingFlags.InvokeMethod,
                            null,
                            pptSlides,
                            new Object[] { i }
                            );

                        pptShapes = pptSlide.GetType().InvokeMember(
                            "Shapes",
                            BindingFlags.GetProperty,
                            null,
                            pptSlide,
                            new Object[] { }
                            );

                        // HasTitle and the other Has* properties return a PowerPoint tri-state
                        // integer, -1 for true and 0 for false. Convert.ToBoolean maps any
                        // non-zero value to true.
                        int hasTitle = (int)pptShapes.GetType().InvokeMember(
                            "HasTitle",
                            BindingFlags.GetProperty,
                            null,
                            pptShapes,
                            new Object[] { }
                            );

                        Object pptShape = null;
                        Object pptTextFrame = null;
                        Object pptTextRange = null;

                        if (Convert.ToBoolean(hasTitle))
                        {
                            pptShape = pptShapes.GetType().InvokeMember(
                                "Title",
                                BindingFlags.GetProperty,
                                null,
                                pptShapes,
                                new Object[] { }
                                );

                            //スライドのタイトルを設定
                            if (Convert.ToBoolean((int)pptShape.GetType().InvokeMember(
                                "HasTextFrame",
                                BindingFlags.GetProperty,
                                null,
                                pptShape,
                                new Object[] { }
                                )))
                            {
                                pptTextFrame = pptShape.GetType().InvokeMember(
                                    "TextFrame",
                                    BindingFlags.GetProperty,
                                    null,
                                    pptShape,
                                    new Object[] { }
                                    );

                                // Title text is read only when the slide has a title placeholder,
                                // that placeholder has a text frame, and the frame holds text. In
                                // every other case Title stays the empty string set above.
                                if (Convert.ToBoolean((int)pptTextFrame.GetType().InvokeMember(
                                    "HasText",
                                    BindingFlags.GetProperty,
                                    null,
                                    pptTextFrame,
                                    new Object[] { }
                                    )))
                                {
                                    pptTextRange = pptTextFrame.GetType().InvokeMember(
                                        "TextRange",
                                        BindingFlags.GetProperty,
                                        null,
                                        pptTextFrame,
                                        new Object[] { }
                                        );

                                    String title = (String)pptTextRange.GetType().InvokeMember(
                                        "Text",
                                        BindingFlags.GetProperty,
                                        null,
                                        pptTextRange,
                                        new Object[] { }
                                        );

                                    // Leading vertical-tab characters (char 11) are stripped from
                                    // the title; those elsewhere in the title are kept.
                                    title = title.TrimStart((Char)('\v'));
                                    pageCollection[i - 1].Title = title;
                                }
                            }
                        }

                        //スライドのテキストを設定
                        pageCollection[i - 1].Text = "";

                        Object pptShapeTmp = null;

                        {
                            // Every shape on the slide contributes to the page text, including the
                            // title placeholder whose text was read above, so the title appears in
                            // Text as well.
                            Int32 pptShapeCount = (System.Int32)pptShapes.GetType().InvokeMember(
                                "Count",
                                BindingFlags.GetProperty,
                                null,
                                pptShapes,
                                new Object[] { }
                                );

                            for (int j = 1; j <= pptShapeCount; j++)
                            {
                                pptShapeTmp = pptShapes.GetType().InvokeMember(
                                    "Item", BindingFlags.InvokeMethod,
                                    null,
                                    pptShapes,
                                    new Object[] { j }
                                    );

                                // GetShapeText ends the text of each text-bearing shape with CRLF
                                // and recurses into groups. Shapes without text add nothing, so a
                                // slide with no text keeps an empty Text.
                                pageCollection[i - 1].Text += GetShapeText(pptShapeTmp);
                            }
                        }

                        //スライドのノートを設定
                        //Note
                        pageCollection[i - 1].Note = "";

                        //絞り込みしている
                        Object pptNotePage = pptSlide.GetType().InvokeMember(
                            "NotesPage",
                            BindingFlags.GetProperty,
                            null,
                            pptSlide,
                            new Object[] { }
                            );

                        //絞り込みしている
                        Object pptNotePageShape = pptNotePage.GetType().InvokeMember(
                            "Shapes",
                            BindingFlags.GetProperty,
                            null,
                            pptNotePage,
                            new Object[] { }
                            );

                        //絞り込みしている
                        Object pptNotePlaceHolders = pptNotePageShape.GetType().InvokeMember(
                            "Placeholders",
                            BindingFlags.GetProperty,
                            null,
                            pptNotePageShape,
                            new Object[] { }
                            );

                        //プレースホルダー数
                        int noteHolderCount = (int)pptNotePlaceHolders.GetType().InvokeMember(
                            "Count",
                            BindingFlags.GetProperty,
                            null,
                            pptNotePlaceHolders,
                            new Object[] { }
                            );

                        Object pptPlaceHolder = null;
                        Object pptTextFrame2 = null;
                        Object pptTextRange2 = null;
                        // Notes text comes from at most the first two placeholders of the notes
                        // page. With one placeholder only that one is read, with two or more the
                        // first two, and with none the note stays empty.
                        if (noteHolderCount >= 1)
                        {
                            int holderCheckCount = 2;

                            if (noteHolderCount == 1)
                            {
                                holderCheckCount = 1;
                            }

                            //第2プレースホルダーまでtextをつなげる
                            for (int j = 1; j <= holderCheckCount; j++)
                            {
                                pptPlaceHolder = pptNotePlaceHolders.GetType().InvokeMember(
                                    "Item", BindingFlags.InvokeMethod,
                                    null,
                                    pptNotePlaceHolders,
                                    new Object[] { j }
                                    );

                                pptTextFrame2 = pptPlaceHolder.GetType().InvokeMember(
                                    "TextFrame2",
                                    BindingFlags.GetProperty,
                                    null,
                                    pptPlaceHolder,
                                    new Object[] { }
                                    );

                                if (Convert.ToBoolean((int)pptTextFrame2.GetType().InvokeMember(
                                    "HasText",
                                    BindingFlags.GetProperty,
                                    null,
                                    pptTextFrame2,
                                    new Object[] { }
                                    )))
                                {
                                    pptTextRange2 = pptTextFrame2.GetType().InvokeMember(
                                        "TextRange",
                                        BindingFlags.GetProperty,
                                        null,
                                        pptTextFrame2,
                                        new Object[] { }
                                        );

                                    // The texts of the checked placeholders are appended directly,
                                    // with no separator between them. A placeholder whose frame
                                    // has no text adds nothing.
                                    pageCollection[i - 1].Note += (String)pptTextRange2.GetType().InvokeMember(
                                        "Text",
                                        BindingFlags.GetProperty,
                                        null,
                                        pptTextRange2,
                                        new Object[] { }
                                        );
                                }
                            }

                        }

                        //画像ファイル名
                        imageStandardFileName = string.Format(imageFormatName, i, standardWidth, standardHeight);
                        // File names carry the slide number and pixel size, so slide 3 of a 4:3
                        // deck produces page3_960x720.jpg and page3_160x120.jpg in the work
                        // folder.
                        imageLargeFileName = string.Format(imageFormatName, i, largeWidth, largeHeight);
                        // Each slide is exported twice as JPEG through Slide.Export with explicit
                        // pixel sizes. A COM failure in either export closes the deck and is
                        // reported as a file-write error.
                        try
                        {
                            //スライドを画像ファイルで出力
                            pptSlide.GetType().InvokeMember("Export", BindingFlags.InvokeMethod,
                                                                null, pptSlide, new Object[] { 
                                                                DestinationFolderPath + "\\" + imageStandardFileName, 
                                                                "jpg", 
                                                                standardWidth, 
                                                                standardHeight }
                                                                );

                            // The small image is written after the standard one. If this export
                            // fails, the standard image already written stays on disk until the
                            // outer catch clears the folder.
                            pptSlide.GetType().InvokeMember("Export", BindingFlags.InvokeMethod,
                                                                null, pptSlide, new Object[] { 
                                                                DestinationFolderPath + "\\" + imageLargeFileName, 
                                                                "jpg", 
                                                                largeWidth, 
                                                                largeHeight }
                                                                );



                        }
                        catch (System.Reflection.TargetInvocationException te)
                        {
                            try
                            {
                                pptPresentation.GetType().InvokeMember(
                                    "Close", BindingFlags.InvokeMethod,
                                    null,
                                    pptPresentation,
                                    new Object[] { }
                                    );
                            }
                            catch
                            {
                                // 無視
                            }

                            // The inner exception's message is appended to the resource text, and
                            // the inner exception is kept as the cause.
                            throw new Framework.MdApplicationException(AuthorMiddleRsc.MSG_EX_FILE_NOT_WRITTEN +

                                        te.InnerException.Message, te.InnerException);
                        }
                        //スライドの幅高さ設定
                        pageCollection[i - 1].Width = standardWidth;
                        pageCollection[i - 1].Height = standardHeight;
                        // LargeThumbnailURL points to the standard-size image and
                        // SmallThumbnailURL to the 160-based image, both as folder-name-relative
                        // paths. Width and Height describe the standard image.
                        pageCollection[i - 1].LargeThumbnailURL = DestinationFolderName + "/" + imageStandardFileName;
                        pageCollection[i - 1].SmallThumbnailURL = DestinationFolderName + "/" + imageLargeFileName;
                    }


                    // On this path the presentation is closed here; on any exception it is closed
                    // in finally.
                    pptPresentation.GetType().InvokeMember(
                        "Close", BindingFlags.InvokeMethod,
                        null,
                        pptPresentation,
                        new Object[] { }
                        );
                    // Clearing the reference tells the finally that the deck is already closed, so
                    // it is not closed a second time.
                    pptPresentation = null;

                    if (pptSlideCount > 0)
                    {
                        //日本語ファイル名から英語ファイル名への変更（ロック用）
                        string lockFileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
                        // The working copy is renamed to a random name that keeps its extension,
                        // and the slide URL is rebuilt for the new name. This happens only after
                        // the deck has been closed above, so PowerPoint no longer has the file
                        // open. Path.GetRandomFileName returns a dotted name, and only the part
                        // before the dot is kept.
                        File.Move(
                            DestinationFolderPath + "\\" + strFileName + System.IO.Path.GetExtension(strUrl),
                            DestinationFolderPath + "\\" + lockFileName + System.IO.Path.GetExtension(strUrl));
                        //スライドのURL変更
                        screenSlide.URL = DestinationFolderName + "/" + lockFileName + System.IO.Path.GetExtension(strUrl);
                    }


                    for (int k = 0; k < objSyncPage.Length; k++)
                    {
                        // FitPageProperty, inherited from the base class, is applied to each page
                        // model before it is wrapped. Each PptPage also receives the page order
                        // and the animation count, which is 1 for step slides.
                        FitPageProperty(pageCollection[k]);
                        objSyncPage[k] = new PptPage(pageCollection[k], extra[k].PageOrder, extra[k].AnimationCount);
                    }
                    // The returned slide is given the parent directory of the work folder, not the
                    // work folder itself.
                    return new SyncSlide(screenSlide, objSyncPage, Path.GetDirectoryName(DestinationFolderPath));
                }
                finally
                {
                    // The Close here acts only when an exception left pptPresentation set. Errors
                    // are ignored so the COM release below still runs.
                    try
                    {
                        if (pptPresentation != null)
                        {
                            pptPresentation.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, pptPresentation, new Object[] { });
                        }
                    }
                    catch
                    {
                        // 無視
                    }
                    try
                    {
                        // The PowerPoint COM reference is released whatever happened above. A
                        // failed release is ignored, and the local reference is cleared in either
                        // case.
                        Marshal.ReleaseComObject(objPowerPoint);
                    }
                    catch
                    {
                        // 無視
                    }
                    finally
                    {
                        objPowerPoint = null;
                    }
                }
            }
            catch
            {
                // On any failure, the top-level entries of the work folder are deleted, including
                // the copied deck and any exported images. An entry that fails to delete, such as
                // a locked file or a folder that still has contents, has its error swallowed.
                DirectoryInfo workDir = new DirectoryInfo(DestinationFolderPath);

                foreach (FileSystemInfo file in workDir.GetFileSystemInfos())
                {
                    try
                    {
                        file.Delete();
                    }
                    catch
                    {
                        // 無視
                    }
                }
                // throw; rethrows the caught exception with its stack trace, so callers see the
                // MdApplicationException or other error raised above rather than a cleanup error.
                throw;
            }
        }
        
        /// <summary>
        /// スライドが持つShapeの中にGroupItemsを持つ場合は再帰関数でテキストを取得する
        /// </summary>
        /// <param name="groupItems">GroupItems</param>
        /// <returns>スライドが保持するテキスト</returns>
        private string GetGroupItemsText(Object groupItems)
        {
            // Concatenates GetShapeText for each member of a GroupItems collection in index order.
            // GetShapeText calls back here for nested groups, so the recursion depth follows the
            // nesting of the groups, and an empty collection yields an empty string.
            string result = "";
            int count = (int)groupItems.GetType().InvokeMember(
                "Count",
                BindingFlags.GetProperty,
                null,
                groupItems,
                new Object[] { }
                );
            Object pptShapeTemp = null;

            for (int index = 1; index <= count; index++)
            {
                pptShapeTemp = groupItems.GetType().InvokeMember(
                    "Item", BindingFlags.InvokeMethod,
                    null,
                    groupItems,
                    new Object[] { index }
                    );

                result += GetShapeText(pptShapeTemp);
            }
            return result;
        }

        /// <summary>
        /// スライドが持つShapeからテキスト情報を取得する
        /// </summary>
        /// <param name="shape">Shape</param>
        /// <returns>スライドが保持するテキスト</returns>
        private string GetShapeText(Object shape)
        {
            // A shape's text is built in two parts: first its own text frame, if it has one, then
            // the text of its group members, if it is a group. A shape with neither returns an
            // empty string.
            string result = "";
            int pptShapeGroup = 0;
            Object pptTextFrame = null;
            Object pptTextRange = null;

            // HasTextFrame is read as a tri-state integer. Shapes that cannot hold text skip
            // straight to the group check.
            if (Convert.ToBoolean((int)shape.GetType().InvokeMember(
                "HasTextFrame",
                BindingFlags.GetProperty,
                null,
                shape,
                new Object[] { }
                )))
            {
                // TextFrame2 is used here, while Import reads the slide title through TextFrame.
                pptTextFrame = shape.GetType().InvokeMember(
                    "TextFrame2",
                    BindingFlags.GetProperty,
                    null,
                    shape,
                    new Object[] { }
                    );

                if (Convert.ToBoolean((int)pptTextFrame.GetType().InvokeMember(
                    "HasText",
                    BindingFlags.GetProperty,
                    null,
                    pptTextFrame,
                    new Object[] { }
                    )))
                {
                    pptTextRange = pptTextFrame.GetType().InvokeMember(
                        "TextRange",
                        BindingFlags.GetProperty,
                        null,
                        pptTextFrame,
                        new Object[] { }
                        );

                    //テキスト数
                    int count = (int)pptTextRange.GetType().InvokeMember(
                        "Count",
                        BindingFlags.GetProperty,
                        null,
                        pptTextRange,
                        new Object[] { }
                        );
                    object pptText = null;

                    // With a Count of 1 the whole range text is taken. For larger counts the text
                    // of each item is joined with CRLF, so items One and Two give One CRLF Two.
                    // Either way a CRLF is appended after the shape's text.
                    if (1 == count)
                    {
                        result += (String)pptTextRange.GetType().InvokeMember(
                       "Text",
                       BindingFlags.GetProperty,
                       null,
                       pptTextRange,
                       new Object[] { }
                       );
                    }
                    else
                    {
                        //テキストをつなげる
                        for (int index = 1; index <= count; index++)
                        {
                            if (index > 1)
                            {
                                result += "\r\n";
                            }

                            pptText = pptTextRange.GetType().InvokeMember(
                                "Item", BindingFlags.InvokeMethod,
                                null,
                                pptTextRange,
                                new Object[] { index }
                                );

                            result += (String)pptText.GetType().InvokeMember(
                            "Text",
                            BindingFlags.GetProperty,
                            null,
                            pptText,
                            new Object[] { }
                            );
                        }
                    }
                    result += "\r\n";
                }
            }

            //グループ情報が存在する場合は、そのアイテムにアクセスしてテキストの抜き取りを行う
            //GroupItemが存在しない場合はエラーとなる
            object item = null;

            // Any exception from either read leaves pptShapeGroup at 0. The group step is then
            // skipped, and only the frame text, possibly empty, is returned.
            try
            {
                item = shape.GetType().InvokeMember(
                       "GroupItems",
                       BindingFlags.GetProperty,
                       null,
                       shape,
                       new Object[] { }
                       );
                pptShapeGroup = (int)item.GetType().InvokeMember(
                        "Count",
                        BindingFlags.GetProperty,
                        null,
                        item,
                        new Object[] { }
                        );
            }
            catch
            {
                //基本的に Groupが存在しない場合通過する
            }
           
            if (pptShapeGroup > 0)
            {
                // The text of the group members follows the shape's own text, and each member ends
                // with its own CRLF.
                result += GetGroupItemsText(item);
            }

            return result;
        }

        /// <summary>
        /// パワーポイントに適応されているアニメーションの情報を取得する
        /// </summary>
        /// <param name="pptPresentation">パワーポイントプレゼンテーションを設定</param>
        /// <returns>アニメーションの回数を表したリスト</returns>
        private List<bool> ExtractAnimation(Object pptPresentation)
        {
            #region
            // Rewrites the open deck so that each slide with main-sequence effects becomes a run
            // of slides, one per animation step, each showing the state after that many steps. For
            // each animated slide it builds a step-by-effect status table, duplicates the slide,
            // and removes or blanks what should not be visible on each copy. It then deletes
            // copies equal to their predecessor and moves the cursor past the run. The list has
            // one flag per slide of the rewritten deck.
            Object pptSlides = pptPresentation.GetType().InvokeMember(
                "Slides",
                BindingFlags.GetProperty,
                null,
                pptPresentation,
                new Object[] { }
                );

            int pptSlideCount = (int)pptSlides.GetType().InvokeMember(
                "Count",
                BindingFlags.GetProperty,
                null,
                pptSlides,
                new Object[] { }
                );

            Object pptSlide = null;
            Object pptTimeLine = null;
            Object pptMainSequence = null;
            Object pptEffect = null;
            Object objShape = null;
            Object objShap = null;
            Object objShape2 = null;
            Object objSlide = null;
            Object objTextFrame = null;
            Object objTextRange = null;
            Object objTextEffects = null;
            Object objChars = null;
            Object objChar = null;
            Object objTextEffectCharts = null;
            Object objEffectCharts = null;

            // itoro is the 1-based position of the slide being processed. It jumps over the copies
            // made for each animated slide, so those copies are never processed themselves.
            int itoro = 1;
            // slideCount2 counts the current slide's effects that IsAninmation accepts, which is
            // the number of animation steps and so the number of copies to make.
            int slideCount2 = 0;
            int duplicateCount = 0;
            int[] seqID, shapeID;
            int[,] status,restatus;

            int ds = 0;
            // da numbers the distinct targets, meaning a shape or a shape plus a paragraph, in the
            // order each first appears in the sequence.
            int da = 0;
            int inExitCount = 0;
            int exitTag = -1;
            int exitTagFirst = -1;
            int exitTag2 = 0;
            string chars = null;
            int charsCount = 0;
            bool exitTagCheck = false;  // Entrance check pferformed

            int deleteCount = 0;

            List<bool> animationFlags = new List<bool>();

            // pptSlideCount grows as copies are added and shrinks as duplicate copies are deleted.
            // The loop bound therefore tracks the current deck while itoro moves past each
            // processed run.
            while (itoro <= pptSlideCount)
            {
                // The first slide of every run, and every slide without effects, is flagged false.
                animationFlags.Add(false);

                pptSlide = pptSlides.GetType().InvokeMember(
                "Item",
                BindingFlags.InvokeMethod,
                null,
                pptSlides,
                new Object[] { itoro }
                );

                pptTimeLine = pptSlide.GetType().InvokeMember(
                "TimeLine",
                BindingFlags.GetProperty,
                null,
                pptSlide,
                new Object[] { }
                );

                pptMainSequence = pptTimeLine.GetType().InvokeMember(
                "MainSequence",
                BindingFlags.GetProperty,
                null,
                pptTimeLine,
                new Object[] { }
                );

                int seqNum = (int)pptMainSequence.GetType().InvokeMember(
                    "Count",
                    BindingFlags.GetProperty,
                    null,
                    pptMainSequence,
                    new Object[] { }
                    );

                // If there no animation, next. go back top
                if (seqNum <= 0)
                {
                    // for "while" end
                    itoro++;
                    // A slide with no main-sequence effects keeps its single false flag and is not
                    // duplicated.
                    continue;
                }

                // seqID maps each effect to a target group number and shapeID maps each effect to
                // its step number. Both are indexed by effect position minus 1.
                seqID = new int[seqNum];
                shapeID = new int[seqNum];
                slideCount2 = 0;
                da = 0;
                exitTagCheck = false;

                for (int se = 1; se <= seqNum; se++)
                {
                    // Each effect starts with its own position as a placeholder group number. The
                    // check below treats an effect whose value still equals its position as the
                    // first effect of a new target.
                    seqID[se - 1] = se;
                }

                // (check1) Accordion and animeID are set to the ShapeID, and seqID analyzes the same thing
                for (int se = 1; se <= seqNum; se++)
                {
                    pptEffect = pptMainSequence.GetType().InvokeMember(
                        "Item",
                        BindingFlags.InvokeMethod,
                        null,
                        pptMainSequence,
                        new Object[] { se }
                        );

                    // Each accepted effect starts a new step, so with all effects accepted shapeID
                    // runs 1, 2, 3 and so on, even for effects set to start with the previous one.
                    // A rejected effect shares the step number of the accepted effect before it,
                    // or 0 if no effect was accepted earlier.
                    if (IsAninmation(pptEffect))
                    {
                        slideCount2++;
                    }
                    shapeID[se - 1] = slideCount2;

                    exitTag = -1;
                    try
                    {
                        // The effect's Paragraph is read to tell paragraph-level effects apart. If
                        // the read throws, exitTag stays -1 and the target is matched by shape
                        // alone.
                        exitTag = (int)pptEffect.GetType().InvokeMember(
                        "Paragraph",
                        BindingFlags.GetProperty,
                        null,
                        pptEffect,
                        new Object[] { }
                        );
                    }
                    catch
                    {

                    }

                    // An effect already claimed by an earlier target holds that target's number,
                    // which is smaller than its own position. Only the first effect of each target
                    // therefore gets here and opens a new group number.
                    if (se == seqID[se - 1])
                    {
                        da++;
                        objShape = pptEffect.GetType().InvokeMember(
                            "Shape",
                            BindingFlags.GetProperty,
                            null,
                            pptEffect,
                            new Object[] { }
                            );
                        seqID[se - 1] = da;

                        // Every later effect on the same shape joins this group, and when a
                        // paragraph was read it must target the same paragraph too. For effects 1:
                        // A enters, 2: B enters, 3: A exits, with equal paragraph readings for A,
                        // seqID ends as 1, 2, 1.
                        for (int sea = se + 1; sea <= seqNum; sea++)
                        {
                            objShap = pptMainSequence.GetType().InvokeMember(
                                "Item",
                                BindingFlags.InvokeMethod,
                                null,
                                pptMainSequence,
                                new Object[] { sea }
                                );

                            objShape2 = objShap.GetType().InvokeMember(
                                "Shape",
                                BindingFlags.GetProperty,
                                null,
                                objShap,
                                new Object[] { }
                                );

                            if (exitTag == -1)
                            {
                                if (objShape.Equals(objShape2))
                                {
                                    seqID[sea - 1] = da;
                                }
                            }
                            else
                            {

                                exitTag2 = -1;
                                try
                                {
                                    exitTag2 = (int)objShap.GetType().InvokeMember(
                                    "Paragraph",
                                    BindingFlags.GetProperty,
                                    null,
                                    objShap,
                                    new Object[] { }
                                    );
                                }
                                catch
                                {

                                }

                                if (objShape.Equals(objShape2) && exitTag == exitTag2)
                                {
                                    seqID[sea - 1] = da;
                                }
                            }

                        }
                    }

                }

                // (check2) Exit and Entrance ... Separation, preparation 0 board
                status = new int[slideCount2, seqNum];

                // status has one row per step and one column per effect. A 1 means the effect's
                // target is shown after step sc, a 0 means it is hidden, and a -1 (set further
                // down) means this effect does not decide that row. Every cell starts at 1.
                for (int sc = 1; sc <= slideCount2; sc++)
                {
                    for (int se = 1; se <= seqNum; se++)
                    {
                        status[sc - 1, se - 1] = 1;
                    }
                }

                pptEffect = pptMainSequence.GetType().InvokeMember(
            "Item",
            BindingFlags.InvokeMethod,
            null,
            pptMainSequence,
            new Object[] { 1 }
            );

                // Whether the very first effect is an exit is remembered for row 0 of restatus,
                // the state before any step has played.
                inExitCount = (int)pptEffect.GetType().InvokeMember(
                "Exit",
                BindingFlags.GetProperty,
                null,
                pptEffect,
                new Object[] { }
                );

                // Whether Exit to the first shape
                if (inExitCount == MSO_TRUE)
                {
                    exitTagCheck = true;
                }

                // The middle loop only matches each effect to its own step. A cell becomes 0 when
                // the effect is an entrance whose step comes after sc (not shown yet) or an exit
                // whose step is sc or earlier (already gone). In the A-enters, B-enters, A-exits
                // example, row 1 reads 1, 0, 1 before marking.
                for (int sc = 1; sc <= slideCount2; sc++)
                {
                    for (int se = 1; se <= slideCount2; se++)
                    {
                        for (int sea = 1; sea <= seqNum; sea++)
                        {
                            pptEffect = pptMainSequence.GetType().InvokeMember(
                            "Item",
                            BindingFlags.InvokeMethod,
                            null,
                            pptMainSequence,
                            new Object[] { sea }
                            );

                            inExitCount = (int)pptEffect.GetType().InvokeMember(
                            "Exit",
                            BindingFlags.GetProperty,
                            null,
                            pptEffect,
                            new Object[] { }
                            );

                            // Exit series to the first shape is	0 animeID target less than the current shape (sc)	angeID current shape (se) matches the Entrance series and greater than the current shape (sc),0 board
                            if (((shapeID[sea - 1] == se) && (sc < se) && inExitCount
                            == MSO_FALSE) ||
                            ((shapeID[sea - 1] == se) && (sc >= se) && inExitCount
                             == MSO_TRUE))
                            {
                                status[sc - 1, sea - 1] = 0;
                            }
                        }
                    }
                }

                // 投げたスライド内に含まれているアニメーション（図形）を同一shape(seqID)の図形を範囲外の版-1にする　

                for (int sc = 1; sc <= slideCount2; sc++)
                {
                    // For each step and effect, the other effects on the same target are set to -1
                    // in that step's row. That means all of them when the effect is this step's
                    // own, the earlier ones when it has already played, and the later ones when it
                    // has not played yet. In the example, row 1 becomes 1, 0, -1.
                    for (int se = 1; se <= seqNum; se++)
                    {
                        // まず自分自身が何番目の動きかを考える
                        if (shapeID[se - 1] == sc)
                        {
                            //Belongs to itself, Currently regular (0, 1, etc.) switch the board status here (Belonging to or not)

                            //もし同じ種族を探して、その中でも自分以外であれば、-1にする
                            for (int sea = 1; sea <= seqNum; sea++)
                            {
                                //自分
                                if (se != sea)
                                {
                                    //同じもの
                                    if (seqID[se - 1] == seqID[sea - 1])
                                    {
                                        // board status -1
                                        //Individually, if same kind or (select) for different kinds, and yet, since it is (itself) only originally(separated into 0 and 1)
                                        status[sc - 1, sea - 1] = -1;
                                    }
                                }
                            }
                        }
                        else if (shapeID[se - 1] < sc)
                        {
                            for (int seb = 1; seb <= seqNum; seb++)
                            {
                                if (se > seb)
                                {
                                    //同じもの
                                    if (seqID[se - 1] == seqID[seb - 1])
                                    {
                                        // board status -1
                                        status[sc - 1, seb - 1] = -1;
                                    }
                                }
                            }
                        }
                        else if (shapeID[se - 1] > sc)
                        {
                            for (int seb = 1; seb <= seqNum; seb++)
                            {
                                if (se < seb)
                                {
                                    //同じもの
                                    if (seqID[se - 1] == seqID[seb - 1])
                                    {
                                        // board status -1
                                        status[sc - 1, seb - 1] = -1;
                                    }
                                }
                            }
                        }
                    }
                }

                // Same as the top animation number, and the same shape is included in + 1, but group overlapping animation is based on sequence (existing), the shape in the group WeedOut - (-1) When assuming Furomiten
                for (int sc = 1; sc <= slideCount2; sc++)
                {
                    // Each row is scanned from the last effect back, and a 0 is turned into -1
                    // when an earlier effect in the sequence has the same target. In each row,
                    // only the first effect of a target can therefore keep a 0.
                    for (int se = seqNum; se > 0; se--)
                    {
                        if (status[sc - 1, se - 1] == 0)
                        {
                            for (int sea = se - 1; sea >= 1; sea--)
                            {
                                if (seqID[se - 1] == seqID[sea - 1])
                                {
                                    status[sc - 1, se - 1] = -1;
                                }
                            }
                        }
                    }
                }


                // restatus has one extra leading row: row 0 is the state before any step, and rows
                // 1 to slideCount2 copy status.
                restatus = new int[slideCount2 + 1, seqNum];

                for (int sc = 1; sc <= slideCount2; sc++)
                {
                    for (int se = 1; se <= seqNum; se++)
                    {
                        restatus[sc, se - 1] = status[sc - 1, se - 1];
                    }
                }

                // 投影対象が0	アニメーションID*（-1）+1の板に変更							
                // Row 0 is row 1 before the first effect: its target is left as it is before an
                // exit (-1) and hidden before an entrance (0).
                for (int se = 1; se <= seqNum; se++)
                {
                    restatus[0, se - 1] = restatus[1, se - 1];
                }
                // Only the column of effect 1 is overridden; the other columns keep the values of
                // row 1.
                restatus[0, 0] = exitTagCheck ? -1 : 0;


                for (int sc = 1; sc <= slideCount2; sc++)
                {
                    // The slide is duplicated once per step, giving slideCount2 + 1 identical
                    // slides starting at itoro, and the slide at itoro + k then takes the state of
                    // restatus row k. With three steps, one slide becomes four.
                    pptSlide.GetType().InvokeMember(
                    "Duplicate",
                    BindingFlags.InvokeMethod,
                    null,
                    pptSlide,
                    new Object[] { }
                    );
                    duplicateCount++;
                    // Keeps the while bound in step with the deck as it grows.
                    pptSlideCount++;
                }

                for (int sc = 1; sc <= slideCount2 + 1; sc++)
                {
                    for (int se = seqNum; se > 0; se--)
                    {
                        // Only 0 cells act, by removing or blanking that effect's target on the
                        // slide for that row; -1 and 1 cells leave the slide unchanged. Effects
                        // are visited from last to first within each row.
                        if (restatus[sc - 1, se - 1] == 0)
                        {
                            //Check the paragraph number in the same way as status
                            exitTagFirst = -1;
                            try
                            {
                                // The Paragraph is read from that copy's own main sequence at the
                                // same effect index. Any failure, including an index that no
                                // longer exists, leaves exitTagFirst at -1.
                                objSlide = pptSlides.GetType().InvokeMember(
                                "Item",
                                BindingFlags.InvokeMethod,
                                null,
                                pptSlides,
                                new Object[] { itoro + sc - 1 }
                                );

                                pptTimeLine = objSlide.GetType().InvokeMember(
                                    "TimeLine",
                                    BindingFlags.GetProperty,
                                    null,
                                    objSlide,
                                    new Object[] { }
                                    );

                                pptMainSequence = pptTimeLine.GetType().InvokeMember(
                                    "MainSequence",
                                    BindingFlags.GetProperty,
                                    null,
                                    pptTimeLine,
                                    new Object[] { }
                                    );

                                objShape = pptMainSequence.GetType().InvokeMember(
                                    "Item",
                                    BindingFlags.InvokeMethod,
                                    null,
                                    pptMainSequence,
                                    new Object[] { se }
                                    );

                                exitTagFirst = (int)objShape.GetType().InvokeMember(
                                    "Paragraph",
                                    BindingFlags.GetProperty,
                                    null,
                                    objShape,
                                    new Object[] { }
                                    );

                            }
                            catch
                            {

                            }

                            try
                            {
                                // GetShap resolves the target shape of effect se on that copy. If
                                // it throws, this effect is skipped for this row.
                                pptEffect = GetShap(pptSlides, itoro + sc - 1, se);
                            }
                            catch
                            {
                                continue;
                            }

                            // A -1 means no paragraph number was obtained, so the whole target
                            // shape is deleted from that slide. Otherwise only the numbered
                            // paragraph of its text is blanked.
                            if (exitTagFirst == -1)
                            {
                                pptEffect.GetType().InvokeMember(
                                     "Delete",
                                     BindingFlags.InvokeMethod,
                                     null,
                                     pptEffect,
                                     new Object[] { }
                                     );

                                //paragraph number -1 delete					
                            }
                            else
                            {
                                //Set to target the paragraph			
                                objTextFrame = pptEffect.GetType().InvokeMember(
                                    "TextFrame2",
                                    BindingFlags.GetProperty,
                                    null,
                                    pptEffect,
                                    new Object[] { }
                                    );

                                objTextRange = objTextFrame.GetType().InvokeMember(
                                    "TextRange",
                                    BindingFlags.GetProperty,
                                    null,
                                    objTextFrame,
                                    new Object[] { }
                                    );

                                objTextEffects = objTextRange.GetType().InvokeMember(
                                    "Paragraphs",
                                    BindingFlags.GetProperty,
                                    null,
                                    objTextRange,
                                    new Object[] { }
                                    );

                                objTextEffectCharts = objTextEffects.GetType().InvokeMember(
                                    "Item",
                                    BindingFlags.InvokeMethod,
                                    null,
                                    objTextEffects,
                                    new Object[] { exitTagFirst }
                                    );

                                // The character walk starts at the first character of the targeted
                                // paragraph.
                                ds = 1;

                                objChars = objTextEffectCharts.GetType().InvokeMember(
                                    "Characters",
                                    BindingFlags.GetProperty,
                                    null,
                                    objTextEffectCharts,
                                    new Object[] { }
                                    );
                                charsCount = (int)objChars.GetType().InvokeMember(
                                    "Count",
                                    BindingFlags.GetProperty,
                                    null,
                                    objChars,
                                    new Object[] { }
                                    );

                                for (; ds <= charsCount; ds++)
                                {

                                    objChar = objChars.GetType().InvokeMember(
                                        "Item",
                                        BindingFlags.InvokeMethod,
                                        null,
                                        objChars,
                                        new Object[] { ds }
                                        );


                                    chars = (string)objChar.GetType().InvokeMember(
                                         "Text",
                                         BindingFlags.GetProperty,
                                         null,
                                         objChar,
                                         new Object[] { }
                                         );

                                    // Every character of the paragraph except carriage return (13)
                                    // and vertical tab (11) is overwritten with a space. The text
                                    // disappears while its line breaks stay, so the surrounding
                                    // text keeps its place.
                                    if (Char.Parse(chars) != (char)(13) && Char.Parse(chars)
                                        != ((char)(11)))
                                    {
                                        objChar.GetType().InvokeMember(
                                            "Text",
                                            BindingFlags.SetProperty,
                                            null,
                                            objChar,
                                            new Object[] { " " }
                                            );
                                    }
                                }

                                //Delete bullets as well
                                objEffectCharts = objTextEffectCharts.GetType().InvokeMember(
                                    "ParagraphFormat",
                                    BindingFlags.GetProperty,
                                    null,
                                    objTextEffectCharts,
                                    new Object[] { }
                                    );

                                objTextEffectCharts = objEffectCharts.GetType().InvokeMember(
                                    "Bullet",
                                    BindingFlags.GetProperty,
                                    null,
                                    objEffectCharts,
                                    new Object[] { }
                                    );

                                // The bullet character is set to 160, the no-break space code, so
                                // the blanked paragraph shows no visible bullet either.
                                objTextEffectCharts.GetType().InvokeMember(
                                    "Character",
                                    BindingFlags.SetProperty,
                                    null,
                                    objTextEffectCharts,
                                    new Object[] { 160 }
                                );
                                //paragraph number 1 or more VSBlank text (same as the white ground of PP) has been replaced by remarks out of the bullet.
                            }
                        }
                    }

                    
                }

                //重複スライドの削除
                deleteCount = DeleteOverlapSlide(pptSlides, itoro, slideCount2, seqNum, restatus);

                // Deleted copies are taken off both the copy count and the deck size. Each
                // remaining copy then gets a true flag, after the false flag already added for the
                // slide at itoro.
                duplicateCount = duplicateCount - deleteCount;
                pptSlideCount = pptSlideCount - deleteCount;

                for (int incount = 0; incount < duplicateCount; incount++)
                {
                    animationFlags.Add(true);
                }
                // The cursor moves past the slide at itoro and its remaining copies. For a slide
                // with three steps where one copy matched its predecessor, that is 3 duplicates, 1
                // deletion and 2 true flags, and itoro advances by 3.
                itoro = itoro + duplicateCount + 1;
                duplicateCount = 0;
            }
            return animationFlags;
            #endregion
        }

        /// <summary>
        /// 重複スライドの削除-ステータス再利用
        /// </summary>
        /// <param name="objSlides">パワーポイントスライド</param>
        /// <param name="slideCount">スライド開始位置</param>
        /// <param name="objIndexNum">アニメーション数</param>
        /// <param name="animeNum">アニメーション数</param>
        /// <param name="status">ステータス</param>
        /// <returns>重複数</returns>
        private int DeleteOverlapSlide(Object objSlides, int slideCount, int objIndexNum, int animeNum, int[,] status)
        {
            #region
            // Each status row becomes a signature string built from the absolute values of its
            // cells, so -1 and 1 compare equal. Rows 0 to objIndexNum correspond to the slides of
            // the run starting at position slideCount.
            string[] statusVal = new string[objIndexNum + 1];
            bool[] delFlg = new bool[objIndexNum + 1];
            Object objDellSlide = null;
            int deleteCount = 0;
            int tmpCount = 0;

            for (int i = 1; i <= objIndexNum + 1; i++)
            {
                statusVal[i-1] = "";
                delFlg[i - 1] = false;
                for (int j = 1; j <= animeNum; j++)
                {
                    statusVal[i-1] = statusVal[i-1] + Math.Abs(status[i - 1, j - 1]);
                }
            }

            //2つ以上ならば
            objDellSlide = null;
            tmpCount = 0;

            // Adjacent rows are compared, and when a row that was not itself deleted equals the
            // next one, every following row in that unbroken run of equal signatures has its slide
            // deleted. Signatures 011, 111, 111 delete the third slide of the run and return 1;
            // signatures 111, 111, 111 delete the second and third.
            for (int i = 1; i < objIndexNum + 1; i++)
            {
                if (!delFlg[i-1] && statusVal[i - 1] == statusVal[i])
                {
                    for (int j = i + 1; j <= objIndexNum + 1; j++)
                    {
                        if (statusVal[i-1] != statusVal[j - 1])
                        {
                            break;
                        }
                        // tmpCount subtracts the slides already deleted, since each deletion
                        // shifts the later slides up one position. In the 111, 111, 111 case both
                        // deletions hit position slideCount + 1.
                        objDellSlide = objSlides.GetType().InvokeMember(
                              "Item",
                              BindingFlags.InvokeMethod,
                              null,
                              objSlides,
                              new Object[] { slideCount + j - 1 - tmpCount }
                              );

                        objDellSlide.GetType().InvokeMember(
                         "Delete",
                         BindingFlags.InvokeMethod,
                         null,
                         objDellSlide,
                         new Object[] { }
                         );
                        delFlg[j - 1] = true;
                        tmpCount++;
                    }
                }
            }

            deleteCount = tmpCount;
            // The return value is the number of slides deleted, which ExtractAnimation subtracts
            // from its copy count and deck size.
            return deleteCount;
            #endregion
        }

        /// <summary>
        ///指定されたスライドに存在する、アニメーション要素がアニメーションを要するか
        /// </summary>
        /// <param name="objSequence">アニメーション要素</param>
        /// <returns>結果確認用フラグ</returns>
        private bool IsAninmation(Object objSequence)
        {
            // An effect counts as its own step when its timing trigger is on page click (1), with
            // previous (2) or after previous (3). Any other trigger value returns false.
            bool result = false;
            Object pptTiming = null;
            int triggerType = 0;
            const int msoAnimTriggerAfterPrevious = 3;
            const int msoAnimTriggerOnPageClick = 1;
            const int msoAnimTriggerWithPrevious = 2;

            // continueはマルチできないので、settingするところがない。(objSequence.Timimg)	
            pptTiming = objSequence.GetType().InvokeMember(
            "Timing",
            BindingFlags.GetProperty,
            null,
            objSequence,
            new Object[] { }
            );

            // TriggerType Obtain continue Object
            triggerType = (int)pptTiming.GetType().InvokeMember(
            "TriggerType",
            BindingFlags.GetProperty,
            null,
            pptTiming,
            new Object[] { }
            );

            // If interrupted, to move, probably in the case of rare the same or move to stay a series of animations, clicks are necessary so..	1 or more proceeded to trigger. 	Typically there is no interruption.		Trigger (click) in this case、it may be a movement of the complex.	
            if (triggerType == msoAnimTriggerOnPageClick ||
                triggerType == msoAnimTriggerWithPrevious ||
                triggerType == msoAnimTriggerAfterPrevious)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// スライドが所持しているシェイプを取得する
        /// </summary>
        /// <param name="objSlides">pptのスライド</param>
        /// <param name="slideID">スライドID</param>
        /// <param name="seqID">seqID</param>
        /// <returns>パワーポイントシェイプ</returns>
        private Object GetShap(Object objSlides, int slideID, int seqID)
        {
            // Resolves slide slideID, then effect seqID of that slide's main sequence, and returns
            // the effect's target shape. An index out of range on either collection surfaces as an
            // exception to the caller.
            Object pptSlide = null;
            Object pptTimeline = null;
            Object pptMainSequence = null;
            Object pptEffect = null;

            pptSlide = objSlides.GetType().InvokeMember(
                "Item",
                BindingFlags.InvokeMethod,
                null,
                objSlides,
                new Object[] { slideID }
                );

            // インスタンス生成：連続
            pptTimeline = pptSlide.GetType().InvokeMember(
                "TimeLine",
                BindingFlags.GetProperty,
                null,
                pptSlide,
                new Object[] { }
                );

            pptMainSequence = pptTimeline.GetType().InvokeMember(
                "MainSequence",
                BindingFlags.GetProperty,
                null,
                pptTimeline,
                new Object[] { }
                );

            pptEffect = pptMainSequence.GetType().InvokeMember(
                "Item",
                BindingFlags.InvokeMethod,
                null,
            pptMainSequence,
            new Object[] { seqID }
            );

            return pptEffect.GetType().InvokeMember(
                "Shape",
                BindingFlags.GetProperty,
                null,
                pptEffect,
                new Object[] { }
                );
        }

        /// <summary>
        /// GCDを取得する
        /// </summary>
        /// <param name="width">HD横の大きさ</param>
        /// <param name="height">HD縦の大きさ</param>
        /// <returns>GCD</returns>
        private int GetGCD(int width, int height)
        {
            // Euclid's algorithm with the larger value first. GetGCD(540, 720) swaps to (720,
            // 540); then 720 mod 540 = 180 and 540 mod 180 = 0, so the result is 180.
            if (width < height)
            {
                return GetGCD(height, width);
            }
            while (height != 0)
            {
                int amari = width % height;
                width = height;
                height = amari;
            }
            // With a zero second argument the loop does not run and the first argument is
            // returned, so GetGCD(x, 0) gives x.
            return width;
        }
        /// <summary>
        /// 縦・横の比率を維持し画像サイズを設定する
        /// </summary>
        /// <param name="longSide">long-side</param>
        /// <param name="shortSide">short-side</param>
        private void SetImageSize(ref int longSide,ref int shortSide)
        {
            // Scales the pair so the short side becomes exactly MAX_SHORT_SIDE and the long side
            // keeps the ratio, computed in decimal. For 1280 by 800: 720 / 800 × 1280 = 1152,
            // giving 1152 by 720.
            decimal tmpLongSide =(decimal)longSide;
            decimal tmpShortSide = (decimal)shortSide;
            tmpLongSide = Convert.ToDecimal(MAX_SHORT_SIDE) / tmpShortSide * tmpLongSide;
            tmpShortSide = MAX_SHORT_SIDE;

            // Convert.ToInt32 on a decimal rounds to the nearest integer, with halves going to the
            // even neighbour.
            longSide = Convert.ToInt32(tmpLongSide);
            shortSide = Convert.ToInt32(tmpShortSide);

        }
    }
}
