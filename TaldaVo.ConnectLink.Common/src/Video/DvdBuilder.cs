/*
 * Builds an authored DVD folder from video, still-image and ready DVD files by driving ffmpeg
 * through a Transcoder and by running spumux and dvdauthor as child processes. A caller constructs
 * it with a tools folder, adds features, renders menu pages with CreateMenu and then calls
 * FinalizeContent. FinalizeContent reads MenuPages as CreateMenu left them, so menus must be
 * rendered first. Every intermediate file goes into one per-instance temp folder, which is also
 * the tools' working directory. The result folder is exposed through DvdImageFolder once Status is
 * BuildComplete, and the temp folder is removed on Dispose.
 */
namespace TaldaVo.ConnectLink.Common.Video {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Diagnostics;
  using System.Drawing.Imaging;
  using System.IO;
  using System.Text;
  using System.Windows.Media.Imaging;
  using System.Reflection;

  using TaldaVo.Common;
  using TaldaVo.ConnectLink;

  /// <summary>
  /// Holds the feature list, the menu pages and the build settings for one DVD. Each instance owns
  /// its temp folder and its Transcoder, and releases both in Dispose.
  /// </summary>
  public class DvdBuilder : IDisposable {

    #region Public Properties

    /// <summary>
    /// Entries are kept in play order. CreateMenu numbers menu buttons in this order, and
    /// FinalizeContentTask writes the files into a single title in this order. The append methods
    /// lock this list while they add to it.
    /// </summary>
    public readonly List<DvdFeature> Features = new List<DvdFeature>();
    /// <summary>
    /// Filled by CreateMenu and emptied by DestroyMenu. FinalizeContentTask replaces it with a new
    /// list whose pages carry their generated menu vob paths.
    /// </summary>
    public List<DvdMenuPage> MenuPages = new List<DvdMenuPage>();


    /// <summary>
    /// Null until SetMenuBackgroundImage succeeds. CreateMenu draws the bitmap loaded at that time,
    /// not the file at this path.
    /// </summary>
    public string MenuBackgroundImagePath {
      get { return m_backgroundImagePath; }
    }
    
    
    /// <summary>
    /// Returns the copy inside the temp folder, not the path that was passed to SetIntroVideo.
    /// </summary>
    public string IntroVideo {
      get { return m_introVobFile; }
    }


    public DvdBuilderStatus Status {
      get { return m_status; }
    }


    public DvdBuilderBuildAction CurrentBuildAction {
      get { return m_currentBuildStep; }
    }


    /// <summary>
    /// Reading this property has a side effect. Whenever Status is not BuildComplete, the stored
    /// folder is cleared to an empty string. Callers therefore get "" before a successful build, or
    /// after Status later moves to Error or Cancelled.
    /// </summary>
    public string DvdImageFolder {
      get {
        if (m_status != DvdBuilderStatus.BuildComplete) {
          m_authoredDvdFolder = "";
        }
        return m_authoredDvdFolder;
      }
    }


    /// <summary>
    /// This is the instance created in the constructor. It is null after Dispose.
    /// </summary>
    public Transcoder Transcoder {
      get { return m_transcoder; }
    }

    /// <summary>
    /// Length, in seconds, of the video made from an image feature. ImportImageAsVideo lengthens it
    /// to match an attached audio file when that audio runs longer.
    /// </summary>
    public int DefaultSlideLength = 10;

    #endregion

    #region Constructor, Destructors, IDispose

    /// <summary>
    /// The tools check runs first, so a missing tool throws before any temp folder is created. Each
    /// instance gets its own GUID-named subfolder, so two builders sharing one base path never
    /// share files.
    /// </summary>
    public DvdBuilder(string toolsPath, string tempPathBase) {
      SetToolsFolder(toolsPath);

      //If an existing temp directory was provided, use it, otherwise create a default one
      m_tempDir = Path.Combine(
        String.IsNullOrEmpty(tempPathBase) ? Path.Combine(Path.GetTempPath(), "DraraRio") : tempPathBase,
        Guid.NewGuid().ToString());

      if (!Directory.Exists(m_tempDir)) {
        DirectoryEx.CreateDirectory(m_tempDir);
      }
      // The Transcoder is given the same temp folder, so its intermediate output lands beside this
      // class's own files.
      m_transcoder = new Transcoder(toolsPath, m_tempDir);
    }


    /// <summary>
    /// Runs Dispose so that the temp folder is also removed when the caller never disposes the
    /// builder.
    /// </summary>
    ~DvdBuilder() {
      Dispose();
    }

    /// <summary>
    /// The flag makes repeated calls return at once. If deleting fails, for example because a file
    /// in the folder is still open, the exception is swallowed and the folder stays on disk.
    /// </summary>
    public void Dispose() {
      if (m_IsDisposed) {
        return;
      }
      m_IsDisposed = true;
      
      // clean up if we made it where the OS is ok to do so
      try {
        m_transcoder.Dispose();
        m_transcoder = null;
        Directory.Delete(m_tempDir, true);
      }
      catch (Exception) {
      }
    }

    #endregion


    #region Events

    public delegate void CommandCompleteEvent(object sender, DvdBuilderCommandCompleteEventArgs args);
    /// <summary>
    /// Raised only when an asynchronous FinalizeContent run ends, whether by success, cancellation
    /// or exception. A synchronous run does not raise it.
    /// </summary>
    public event CommandCompleteEvent OnCommandComplete = null;

    /// <summary>
    /// ReturnCode is 0 for every completion raised by this class. Error carries any exception
    /// thrown by the background run.
    /// </summary>
    public struct DvdBuilderCommandCompleteEventArgs {
      public readonly DvdBuilderCommandType CommandType;
      public readonly int ReturnCode;
      public readonly Exception Error;

      public DvdBuilderCommandCompleteEventArgs(DvdBuilderCommandType commandType, int commandReturnCode) {
        this.CommandType = commandType;
        this.ReturnCode = commandReturnCode;
        this.Error = null;
      }

      public DvdBuilderCommandCompleteEventArgs(DvdBuilderCommandType commandType, int commandReturnCode, Exception exception) {
        this.CommandType = commandType;
        this.ReturnCode = commandReturnCode;
        this.Error = exception;
      }
    }


    public delegate void CommandRawOutputEvent(object sender, DvdBuilderCommandRawOutputEventArgs args);
    /// <summary>
    /// Carries each stdout and stderr line from spumux and dvdauthor. It is raised on the threads
    /// the Process class uses for asynchronous reads, not on the caller's thread.
    /// </summary>
    public event CommandRawOutputEvent OnCommandRawOutput = null;

    public struct DvdBuilderCommandRawOutputEventArgs {
      public readonly DvdBuilderCommandRawOutputType OutputType;
      public readonly string OutputLine;
      public readonly DvdBuilderCommandType CommandType;


      public DvdBuilderCommandRawOutputEventArgs(DvdBuilderCommandType type, DvdBuilderCommandRawOutputType outputType, string textLine) {
        this.OutputType = outputType;
        this.OutputLine = textLine;
        this.CommandType = type;
      }
    }


    public delegate void StatusChangedEvent(object sender, DvdBuilderStatusChangedEventArgs args);
    /// <summary>
    /// Raised synchronously by SetCurrentStatus, so in an asynchronous build it fires on the
    /// background worker's thread.
    /// </summary>
    public event StatusChangedEvent OnStatusChanged = null;

    public struct DvdBuilderStatusChangedEventArgs {
      public readonly DvdBuilderStatus Status;
      public readonly DvdBuilderBuildAction CurrentAction;
      public readonly int PercentDone;

      public DvdBuilderStatusChangedEventArgs(DvdBuilderStatus status, DvdBuilderBuildAction currentAction) {
        this.Status = status;
        this.CurrentAction = currentAction;
        // Integer arithmetic on the enum's numeric value. A value of 4 gives 400 / 9 = 44, and a
        // value of 9 gives 100.
        this.PercentDone = 100 * (int)currentAction / 9;
      }
    }

    #endregion


    #region Public Functions


    /// <summary>
    /// Checks for all four required files before storing the folder, so a failed call leaves the
    /// previous m_toolsDir in place. The Transcoder keeps the path given to the constructor; this
    /// method only changes m_toolsDir.
    /// </summary>
    public void SetToolsFolder(string toolsPath) {
      if (!File.Exists(Path.Combine(toolsPath, DvdAuthorTool))) {
        throw new FileNotFoundException("DvdBuilder.SetToolsFolder - Required file dvdauthor.exe not found in folder " + toolsPath);
      }

      if (!File.Exists(Path.Combine(toolsPath, MenuTool))) {
        throw new FileNotFoundException("DvdBuilder.SetToolsFolder - Required file spumux.exe not found in folder " + toolsPath);
      }

      if (!File.Exists(Path.Combine(toolsPath, VideoConverterTool))) {
        throw new FileNotFoundException("DvdBuilder.SetToolsFolder - Required file ffmpeg.exe not found in folder " + toolsPath);
      }

      if (!File.Exists(Path.Combine(toolsPath, MenuTemplatePngFile))) {
        throw new FileNotFoundException("DvdBuilder.SetToolsFolder - Required file menutemplate.png not found in folder " + toolsPath);
      }

      m_toolsDir = toolsPath;
      SetCurrentStatus(DvdBuilderStatus.Initialized);
    }


    /// <summary>
    /// Loads the image into a Bitmap right away. CreateMenu later clones this bitmap and stretches
    /// it to full frame size for each menu page.
    /// </summary>
    public void SetMenuBackgroundImage(string imagePath) {
      if (!File.Exists(imagePath)) {
        throw new FileNotFoundException("DvdBuilder.SetBackgroundImage: File not found.  Path=" + imagePath);
      }

      m_backgroundImagePath = imagePath;
      m_backgroundImage = new Bitmap(imagePath);
    }


    /// <summary>
    /// Bounds are exclusive at 720 by 486, and the area must be larger than 350 by 250. The default
    /// (30, 30, 685, 445) has Right 715 and Bottom 475, so it passes.
    /// </summary>
    public void SetMenuDrawingArea(Rectangle drawingRect) {
      if (drawingRect.Top < 0 || drawingRect.Left < 0 || drawingRect.Bottom >= 486 || drawingRect.Right >= 720) {
        throw new ArgumentOutOfRangeException("drawingRect", "DvdBuilder.SetMenuDrawingArea: area must be within bounds 0 0 720 486");
      }

      if (drawingRect.Width <= 350 || drawingRect.Height <= 250) {
        throw new ArgumentOutOfRangeException("drawingRect", "DvdBuilder.SetMenuDrawingArea: drawing area must be taller than 250 and wider than 350 pixels ");
      }

      if (drawingRect.Bottom <= drawingRect.Top || drawingRect.Right <= drawingRect.Left) {
        throw new ArgumentOutOfRangeException("drawingRect", "DvdBuilder.SetMenuDrawingArea: the rectangle is invalid. Inverted or empty rectangles are not allowed.");
      }

      m_menuDrawingArea = drawingRect;
    }


    // Imports a video file as a DVD vob file and appends it to the features list.
    // thumbnailPath: file to use as thumbnail.
    // smallThumbnail: small thumbnail for UI use.
    public DvdFeature AppendFeature(string videoFilePath, DvdFeatureType featureType, int segmentIndex, string thumbnailPath, BitmapSource smallThumbnail, object additionalData) {
      lock (Features) {
        string vobFilePath;
        ImportVideoFile(videoFilePath, out vobFilePath, false);
        if (videoFilePath.Length < 1 || !File.Exists(videoFilePath)) {
          throw new InvalidOperationException("DvdBuilder.AppendFeature - Vob file not found.");
        }

        DvdFeature feature = new DvdFeature(vobFilePath, featureType, segmentIndex);
        feature.ThumbImagePath = thumbnailPath;
        feature.SmallThumbImage = smallThumbnail;
        feature.Data = additionalData;
        Features.Add(feature);
        return feature;
      }
    }

    // Transcodes the feature's source into a DVD vob file and returns a finalized copy of the feature.
    public DvdFeature FinalizeFeature(DvdFeature feature) {
      string vobFilePath = "";

      DvdFeature finalizedFeature = new DvdFeature(feature.SourceFile, feature.Type, feature.SegmentIndex, feature.Format) { Bookmarks = feature.Bookmarks, ThumbImagePath = feature.ThumbImagePath, AudioPath = feature.AudioPath, Data = feature.Data, FormattedVideoSize = feature.FormattedVideoSize, SmallThumbImage = feature.SmallThumbImage };
      finalizedFeature.ThumbImagePath = feature.ThumbImagePath;

      m_logger.CreateLogEntry(ErrorSeverity.Information, MethodBase.GetCurrentMethod().Name, string.Format("Finalizing feature {0}.", finalizedFeature.SourceFile), "Finalizing DVD feature.");

      // A format other than these three leaves vobFilePath empty. In that case the copy is
      // returned without a new vob source.
      switch (finalizedFeature.Format) {
        case DvdFeatureFormat.DvdVideo: {
            ImportDvdVideoFile(finalizedFeature.SourceFile, out vobFilePath);
            break;
          }
        case DvdFeatureFormat.Image: {
            ImportImageAsVideo(finalizedFeature.SourceFile, DefaultSlideLength, feature.AudioPath, out vobFilePath);
            break;
          }
        case DvdFeatureFormat.Video: {
            try {
              // The first attempt transcodes the source directly. Only an exception triggers the
              // second, repackaging attempt.
              ImportVideoFile(finalizedFeature.SourceFile, out vobFilePath, false);
            }
            catch (Exception e) {
              // Fraps and some other recording devices store video as uncompressed AVI
              // Some AVI files need to be repackaged in order to transcode properly into DVD format
              m_logger.CreateLogEntry(e, MethodBase.GetCurrentMethod().Name, "Exception occurred and caught.  Retrying ImportVideoFile with repackaging ON.", "Finalizing DVD feature retrying.");
              // An exception from this retry is not caught, so it propagates to the caller.
              ImportVideoFile(finalizedFeature.SourceFile, out vobFilePath, true);
            }
            break;
          }
      }
      // The copy is only pointed at an MPEG-2 vob when an import produced a path.
      if (!String.IsNullOrEmpty(vobFilePath)) {
        finalizedFeature.SetMpeg2VobSource(vobFilePath);
      }
      return finalizedFeature;
    }

    // Not finalized, has to be finalized later to succeed
    public DvdFeature AppendUnformattedFeature(string srcFilePath, DvdFeatureType featureType, int segmentIndex, DvdFeatureFormat featureFormat, string thumbnailPath, BitmapSource smallThumbnail, object additionalData) => this.AppendUnformattedFeature(srcFilePath, featureType, segmentIndex, featureFormat, thumbnailPath, smallThumbnail, null, additionalData);

    // Not finalized, has to be finalized later to succeed
    public DvdFeature AppendUnformattedFeature(string srcFilePath, DvdFeatureType featureType, int segmentIndex, DvdFeatureFormat featureFormat, string thumbnailPath, BitmapSource smallThumbnail, string audioFilePath, object additionalData) {
      lock (Features) {
        if (!File.Exists(srcFilePath)) {
          throw new InvalidOperationException("DvdBuilder.AppendFeature - Source file not found.  " + srcFilePath);
        }

        DvdFeature feature = new DvdFeature(srcFilePath, featureType, segmentIndex, featureFormat);
        feature.ThumbImagePath = thumbnailPath;
        feature.SmallThumbImage = smallThumbnail;
        feature.Data = additionalData;
        feature.AudioPath = audioFilePath;
        Features.Add(feature);
        return feature;
      }
    }

    // Set the intro video.  If called more than once, the latest video set will be used.  
    // Intros are NOT automatically added to the features list; at the time of finalizing 
    // it is played (if set) before the menu.
    public void SetIntroVideo(string videoFilePath) {
      if (videoFilePath.Length < 1 || !File.Exists(videoFilePath)) {
        throw new InvalidOperationException("DvdBuilder.SetIntroVideo - Vob file not found.");
      }

      string introVobFile = Path.Combine(m_tempDir, Path.GetFileName(videoFilePath));
      File.Copy(videoFilePath, introVobFile, true);

      m_introVobFile = introVobFile;
    }

    // if waitUntilComplete is true, this method will block until encoding is complete.  if it is false, 
    // FinalizeContent will run asynchronously, so monitor the Status property or listen for the events to 
    // determine when it is complete.   
    public void FinalizeContent(bool waitUntilComplete) {
      if (String.IsNullOrEmpty(m_toolsDir)) {
        throw new InvalidOperationException("DvdBuilder.FinalizeContent - Tools folder has not been set.");
      }

      if (Features.Count == 0) {
        throw new InvalidOperationException("DvdBuilder.FinalizeContent:  No video features available to prepare DVD.  Use AppendFeature()");
      }

      if (waitUntilComplete) {
        // if we're waiting, the call the worker function directly and discard the return value
        m_worker = null;
        FinalizeContentTask(null);
      }
      else {
        // Create a background worker to execute an asynchronous command if needed.
        m_worker = new BackgroundWorker();
        m_worker.WorkerSupportsCancellation = true;
        m_worker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
        m_worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
        m_worker.RunWorkerAsync();
      }
    }


    // Aborts encoding a dvd image.  Status will change to a cancelled/error state and will not be
    // changed again until the next call to FinalizeContent
    public void CancelFinalize() {
      if (m_worker != null && m_worker.IsBusy) {
        m_worker.CancelAsync();
      }
    }


    // Deletes generated objects for a dvd menu.
    public void DestroyMenu() {
      foreach (DvdMenuPage page in MenuPages) {
        try {
          System.IO.File.Delete(page.HighlightedImagePath);
          System.IO.File.Delete(page.NormalImagePath);
          System.IO.File.Delete(page.ActivatedImagePath);
          System.IO.File.Delete(page.BackgroundImagePath);
        }
        catch (Exception) { }
      }
      MenuPages.Clear();
    }


    // Creates a menu based on the provided bookmarks and appends them to the Menus property.
    // This method needs the tools dir set, as well as at least one DvdFeatureFeature and DvdFeature 
    // with at least one DvdBookmark.
    public void CreateMenu() {
      DvdMenuPage thisMenu = new DvdMenuPage();

      // A random number from 0 to 99998 is added to the file names, so a rebuilt menu normally
      // writes new file names instead of reusing those of an earlier build.
      string tempFileExtensionSuffix = string.Format("_{0}", new System.Random().Next(99999));

      // if menus were created already, destroy them before rebuilding.
      if (MenuPages.Count > 0) {
        DestroyMenu();
      }

      // These layers are replaced by template-based bitmaps when the first page starts.
      Bitmap highlightedButtonLayer = this.DvdTvFormat == DvdTvFormat.NTSC ? new Bitmap(720, 480) : new Bitmap(720, 576);
      Bitmap normalStateButtonLayer = this.DvdTvFormat == DvdTvFormat.NTSC ? new Bitmap(720, 480) : new Bitmap(720, 576);
      Bitmap activatedStateButtonLayer = this.DvdTvFormat == DvdTvFormat.NTSC ? new Bitmap(720, 480) : new Bitmap(720, 576);

      SetCurrentStatus(DvdBuilderBuildAction.RenderingMenuBackgrounds);

      // Without a chosen background, a plain WhiteSmoke frame of the current TV format's size is
      // used.
      if (m_backgroundImage == null) {
        m_backgroundImage = this.DvdTvFormat == DvdTvFormat.NTSC ? new Bitmap(720, 480) : new Bitmap(720, 576);
        using (Graphics gBack = Graphics.FromImage(m_backgroundImage)) {
          Brush backBrush = new SolidBrush(Color.WhiteSmoke);
          gBack.FillRectangle(backBrush, 0, 0, 719, this.DvdTvFormat == DvdTvFormat.NTSC ? 485 : 575);
        }
      }

      // Uses the generic sans-serif family at size 12 when MenuFontName is null or empty.
      Font menuFont = String.IsNullOrEmpty(MenuFontName) ? new Font(FontFamily.GenericSansSerif, 12) : new Font(MenuFontName, 12);

      //figure out how many cells will fit based on text height and the drawing area size
      int BUTTON_WIDTH = 120 + 5 + 160;
      // Height is 80 for the thumbnail plus 20 and 5, giving 105. The last 25 of it become spacing
      // between rows.
      int BUTTON_HEIGHT = 80 + 20 + 5;

      // With the default area of 685 by 445, there are 685 / 310 = 2 cells per row and (445 - 75)
      // / 105 = 3 rows, so 6 buttons fit on a page.
      int CELLS_PER_ROW = m_menuDrawingArea.Width / (BUTTON_WIDTH + 25);
      int ROWS_PER_PAGE = (m_menuDrawingArea.Height - 25 - 50) / BUTTON_HEIGHT;

      // A narrow or short area still gets one cell and one row, so the paging loop below always
      // ends.
      if (CELLS_PER_ROW < 1) { CELLS_PER_ROW = 1; }
      if (ROWS_PER_PAGE < 1) { ROWS_PER_PAGE = 1; }

      // Calculate total pages of menu required to handle all the buttons
      int menusRequired = 0;
      // Despite its use elsewhere, this holds the total number of bookmarks across all features
      // and only sizes the menu.
      int featureChapterOffset = 0;
      foreach (DvdFeature f in this.Features) {
        featureChapterOffset += f.Bookmarks.Count;
      }
      // At least one page is counted. With 6 buttons per page and 14 bookmarks, the count becomes
      // 3, because 6 and 12 are below 14 and 18 is not.
      do {
        menusRequired++;
      } while (menusRequired * ROWS_PER_PAGE * CELLS_PER_ROW < featureChapterOffset);

      // Colors and pens for drawing the buttons in various states
      Brush textBrush = new SolidBrush(this.TextColor);
      Pen Pen_Unselected = new Pen(this.UnselectedColor, 4);
      Pen Pen_Highlighted = new Pen(this.HighlightColor, 4);
      Pen Pen_Activated = new Pen(this.ActivatedColor, 4);

      int pageCounter = 0;
      //these are for positioning menu items
      int buttonCounter = 0;
      int currColumn = 0;
      int currRow = 0;
      int bookmarkCounter = 0;

      Bitmap backgroundImage = null;
      Graphics rendering = null;
      Graphics hiliteRender = null;
      Graphics normRender = null;
      Graphics activeRender = null;
      bool pageIsComplete = false;

      foreach (DvdFeature feature in Features) {

        // Counts the features seen so far that have no bookmarks. Each of these still gets one
        // chapter in dvd.xml, so later buttons shift their chapter numbers by this count.
        if (feature.Bookmarks.Count == 0) {
          bookmarkCounter++;
        }
        // Sorts in place using the bookmark type's own ordering. This also fixes the order of the
        // chapter times written into dvd.xml later.
        feature.Bookmarks.Sort();

        foreach (DvdBookmark bookmark in feature.Bookmarks) {

          // If we're on the first cell of a page, create a new menu page with a clone of the
          // background image and generated menus
          if (currRow == 0 && currColumn == 0) {
            // The background is cloned and then drawn stretched to 720x576 for PAL, or to 720x480
            // for any other format.
            Bitmap background = new Bitmap(m_backgroundImage);
            if (this.DvdTvFormat == DvdTvFormat.PAL) {
              backgroundImage = new Bitmap(720, 576);
              rendering = Graphics.FromImage(backgroundImage);
              rendering.DrawImage(background, 0, 0, 720, 576);
            }
            else {
              backgroundImage = new Bitmap(720, 480);
              rendering = Graphics.FromImage(backgroundImage);
              rendering.DrawImage(background, 0, 0, 720, 480);
            }
            background.Dispose();

            // create new button layers from the template
            highlightedButtonLayer = new Bitmap(System.IO.Path.Combine(m_toolsDir, MenuTemplatePngFile));
            normalStateButtonLayer = new Bitmap(System.IO.Path.Combine(m_toolsDir, MenuTemplatePngFile));
            activatedStateButtonLayer = new Bitmap(System.IO.Path.Combine(m_toolsDir, MenuTemplatePngFile));
            hiliteRender = Graphics.FromImage(highlightedButtonLayer);
            normRender = Graphics.FromImage(normalStateButtonLayer);
            activeRender = Graphics.FromImage(activatedStateButtonLayer);
            pageIsComplete = false; //wait to save these files until we've filled a page

            buttonCounter = 0;

            // A page is added to MenuPages only when the next page starts, or after the loop for
            // the last page.
            if (pageCounter != 0) {
              MenuPages.Add(thisMenu);
            }

            thisMenu = new DvdMenuPage(
              pageCounter,
              Path.Combine(m_tempDir, "menu" + pageCounter + tempFileExtensionSuffix + ".jpg"),
              Path.Combine(m_tempDir, "normal" + pageCounter + tempFileExtensionSuffix + ".png"),
              Path.Combine(m_tempDir, "hlite" + pageCounter + tempFileExtensionSuffix + ".png"),
              Path.Combine(m_tempDir, "active" + pageCounter + tempFileExtensionSuffix + ".png")
            );
          }

          // Builds an outline whose right and bottom edges sit 4 px outside the cell. The fifth
          // point ends 2 px above the first. For the default first cell, the points are (30,30),
          // (319,30), (319,114), (30,114) and (30,28).
          Point[] buttonShape = new Point[5];
          int _x1 = m_menuDrawingArea.Left + currColumn * (BUTTON_WIDTH + 25);
          int _y1 = m_menuDrawingArea.Top + currRow * BUTTON_HEIGHT;
          buttonShape[0] = new Point(_x1, _y1);					                          //top left point
          buttonShape[1] = new Point(_x1 + BUTTON_WIDTH, _y1);                          //right shadow
          buttonShape[1].Offset(4, 0);
          buttonShape[2] = new Point(_x1 + BUTTON_WIDTH, _y1 + BUTTON_HEIGHT - 25);      //bottom right corner
          buttonShape[2].Offset(4, 4);
          buttonShape[3] = new Point(_x1, _y1 + BUTTON_HEIGHT - 25);							      //bottom shadow
          buttonShape[3].Offset(0, 4);
          buttonShape[4] = new Point(_x1, _y1 + 0);					                        //top, see first point
          buttonShape[4].Offset(0, -2);

          // Places the caption to the right of the thumbnail: 4 + 120 + 5 px in from the cell's
          // left edge, 160 wide and 80 high.
          Rectangle bookmarkTextRect = new Rectangle(buttonShape[0].X + 4 + 120 + 5, buttonShape[0].Y + 4, 160, BUTTON_HEIGHT - 25);

          DvdBookmark menuBookmark;

          // Locks the source thumbnail while cloning it, so the menu bookmark owns a separate
          // image.
          lock (bookmark.ThumbImage) {
            menuBookmark = new DvdBookmark(bookmark.CaptionText, bookmark.TimeMark, (Image)bookmark.ThumbImage.Clone(), bookmark.ThumbImagePath);
          }

          // The button rectangle runs from the first point to the offset bottom-right point, for
          // example 289 by 84 px. tabIndex is the button's position on this page, and
          // FinalizeContentTask uses it for the button names Btn0, Btn1 and so on.
          menuBookmark.MenuLocation = new DvdBookmark.DvdBookmarkMenuLocation(
            pageCounter, new Rectangle(buttonShape[0], new Size(buttonShape[2].X - buttonShape[0].X, buttonShape[2].Y - buttonShape[0].Y)), buttonCounter);
          // Stores how many bookmark-less features came before this one. FinalizeContentTask adds
          // this to the running chapter count.
          menuBookmark.ChapterIdxOffset = bookmarkCounter;

          thisMenu.Bookmarks.Add(menuBookmark);
          if (rendering != null) {
            rendering.DrawImage(menuBookmark.ThumbImage, buttonShape[0].X + 4, buttonShape[0].Y + 4, 120, 80);
            rendering.DrawString(menuBookmark.CaptionText, menuFont, textBrush, bookmarkTextRect);
            activeRender.DrawLines(Pen_Activated, buttonShape);
            hiliteRender.DrawLines(Pen_Highlighted, buttonShape);
            normRender.DrawLines(Pen_Unselected, buttonShape);
          }
          buttonCounter++; //keep track of thumbs for table navigation

          currColumn++;
          // Fills the grid row by row. Moving past the last column goes to column 0 of the next
          // row.
          if (currColumn >= CELLS_PER_ROW) {
            currColumn = 0;
            currRow++;
            // A full page gets its navigation buttons, its four images written to disk, and its
            // drawing objects released.
            if (currRow >= ROWS_PER_PAGE) {
              // draw navigation buttons!  a forward button if there are still features in the buffer
              if (menusRequired > pageCounter + 1 && rendering != null) {
                
                SizeF nextLblSz = rendering.MeasureString("NEXT >>", menuFont);
                // Places the NEXT box near the bottom right of the drawing area, 25 px in from
                // each edge, padded 10 px around the measured text.
                Rectangle nextRect = new Rectangle((int)(m_menuDrawingArea.Right - 10 - nextLblSz.Width - 25), (m_menuDrawingArea.Bottom - 10 - (int)nextLblSz.Height) - 25, (int)nextLblSz.Width + 10, (int)nextLblSz.Height + 10);
                thisMenu.NextButtonRect = nextRect;

                activeRender.DrawRectangle(Pen_Activated, nextRect);
                hiliteRender.DrawRectangle(Pen_Highlighted, nextRect);
                normRender.DrawRectangle(Pen_Unselected, nextRect);
                // Moves the text 5 px inside its box. The stored rectangle has already been saved
                // unshifted as the button's hit area.
                nextRect.Offset(5, 5);
                rendering.DrawString("NEXT >>", menuFont, textBrush, nextRect);
              }

              // draw a prev button if applicable.
              if (pageCounter > 0 && rendering != null) {
                SizeF prevLblSz = rendering.MeasureString("<< PREVIOUS", menuFont);
                Rectangle prevRect = new Rectangle(m_menuDrawingArea.Left + 25, (m_menuDrawingArea.Bottom - 10 - (int)prevLblSz.Height) - 25, 10 + (int)prevLblSz.Width, 10 + (int)prevLblSz.Height);
                thisMenu.PrevButtonRect = prevRect;

                activeRender.DrawRectangle(Pen_Activated, prevRect);
                hiliteRender.DrawRectangle(Pen_Highlighted, prevRect);
                normRender.DrawRectangle(Pen_Unselected, prevRect);

                prevRect.Offset(5, 5);
                rendering.DrawString("<< PREVIOUS", menuFont, textBrush, prevRect);
              }

              // Marks the page as saved, so the code after the loop does not write this page a
              // second time.
              if (rendering != null) {
                pageIsComplete = true;
                backgroundImage.Save(thisMenu.BackgroundImagePath, ImageFormat.Jpeg);
                backgroundImage.Dispose();
                backgroundImage = null;

                highlightedButtonLayer.Save(thisMenu.HighlightedImagePath);
                highlightedButtonLayer.Dispose();
                highlightedButtonLayer = null;

                normalStateButtonLayer.Save(thisMenu.NormalImagePath);
                normalStateButtonLayer.Dispose();
                normalStateButtonLayer = null;

                activatedStateButtonLayer.Save(thisMenu.ActivatedImagePath);
                activatedStateButtonLayer.Dispose();
                activatedStateButtonLayer = null;
              }
              if (rendering != null) {
                rendering.Dispose();
                hiliteRender.Dispose();
                activeRender.Dispose();
                normRender.Dispose();
                normRender = null;
                activeRender = null;
                hiliteRender = null;
                rendering = null;
              }

              // Column is already 0 at this point. Resetting the row starts a new page on the next
              // bookmark.
              currRow = 0;
              buttonCounter = 0;
              pageCounter++;
            }
          }
        }
      }

      // Handles a partly filled final page. It gets only a PREVIOUS button, because no page
      // follows it.
      if (!pageIsComplete) {

        if (pageCounter > 0 && rendering != null) {
          SizeF prevLblSz = rendering.MeasureString("<< PREVIOUS", menuFont);
          Rectangle prevRect = new Rectangle(m_menuDrawingArea.Left + 25, (m_menuDrawingArea.Bottom - 10 - (int)prevLblSz.Height) - 25, 10 + (int)prevLblSz.Width, 10 + (int)prevLblSz.Height);
          thisMenu.PrevButtonRect = prevRect;

          activeRender.DrawRectangle(Pen_Activated, prevRect);
          hiliteRender.DrawRectangle(Pen_Highlighted, prevRect);
          normRender.DrawRectangle(Pen_Unselected, prevRect);

          prevRect.Offset(5, 5);
          rendering.DrawString("<< PREVIOUS", menuFont, textBrush, prevRect);
        }

        if (rendering != null) {
          backgroundImage.Save(thisMenu.BackgroundImagePath, ImageFormat.Jpeg);
          backgroundImage.Dispose();

          highlightedButtonLayer.Save(thisMenu.HighlightedImagePath);
          highlightedButtonLayer.Dispose();

          normalStateButtonLayer.Save(thisMenu.NormalImagePath);
          normalStateButtonLayer.Dispose();

          activatedStateButtonLayer.Save(thisMenu.ActivatedImagePath);
          activatedStateButtonLayer.Dispose();
        }
        if (rendering != null) {
          rendering.Dispose();
          hiliteRender.Dispose();
          activeRender.Dispose();
          normRender.Dispose();
        }
      }
      // Adds the last page. If there are no bookmarks at all, the default page created at the top
      // is the one added.
      MenuPages.Add(thisMenu);
    }
    #endregion


    #region Private Functions

    /// <summary>
    /// Changes the status while keeping the current build step. Like the overload below, it
    /// forwards to the three-argument version that raises OnStatusChanged.
    /// </summary>
    private void SetCurrentStatus(DvdBuilderStatus status) {
      this.SetCurrentStatus(status, m_currentBuildStep);
    }

    /// <summary>
    /// Changes the build step while keeping the current status.
    /// </summary>
    private void SetCurrentStatus(DvdBuilderBuildAction buildAction) {
      this.SetCurrentStatus(m_status, buildAction);
    }

    private void SetCurrentStatus(DvdBuilderStatus status, DvdBuilderBuildAction buildStep) {
      m_status = status;
      m_currentBuildStep = buildStep;

      if (OnStatusChanged != null) {
        DvdBuilderStatusChangedEventArgs args = new DvdBuilderStatusChangedEventArgs(m_status, m_currentBuildStep);
        OnStatusChanged(this, args);
      }
    }

    /// <summary>
    /// Turns a still image into a vob of the current TV format. When a readable audio file is
    /// given, it then muxes that audio into a second vob and returns the second vob's path.
    /// </summary>
    private void ImportImageAsVideo(string imageFilePath, int duration, string audioFilePath, out string vobFilePath) {
      if (imageFilePath.Length < 1 || !File.Exists(imageFilePath)) {
        throw new FileNotFoundException("DvdBuilder.ImportImageAsVideo - File to import not found: " + imageFilePath);
      }

      if (String.IsNullOrEmpty(m_toolsDir)) {
        throw new InvalidOperationException("DvdBuilder.ImportImageAsVideo - Tools folder has not been set.");
      }

      // we have to recompress it, but can't know the format or bitrate of the source.  just do a best guess at what to expect for the target.
      vobFilePath = Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension() + ".vob");

      int resultCode = 0;

      // The length grows to the audio's whole seconds. For example, a slide length of 10 with 23.7
      // s of audio gives 23.
      int assumedDuration = duration;

      bool hasAudio = false;
      if (!String.IsNullOrEmpty(audioFilePath) && File.Exists(audioFilePath)) {
        hasAudio = true;
        TimeSpan audioDuration = this.Transcoder.GetDuration(audioFilePath);
        if (assumedDuration < (int)audioDuration.TotalSeconds) {
          assumedDuration = (int)audioDuration.TotalSeconds;
        }
      }

      resultCode = this.Transcoder.CreateVideoFromImage(imageFilePath, vobFilePath, this.DvdTvFormat == DvdTvFormat.NTSC ? Transcoder.FormatType.ImageToVobRaw_NTSC : Transcoder.FormatType.ImageToVobRaw_PAL, assumedDuration);

      // Returns the silent vob when there is no audio, and also when the image conversion returned
      // a nonzero code.
      if (resultCode != 0 || !hasAudio) {
        return;
      }

      // The silent file stays in the temp folder, and a new GUID name is used for the muxed
      // output.
      string videoWithoutAudio = vobFilePath;

      vobFilePath = Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension() + ".vob");

      this.Transcoder.MixVideoAudio(videoWithoutAudio, audioFilePath, this.DvdTvFormat == DvdTvFormat.NTSC ? Transcoder.FormatType.ImageToVobRaw_NTSC : Transcoder.FormatType.ImageToVobRaw_PAL, vobFilePath, VideoBitRate);
    }

    // Other types may import by this method since the vob file is an mpeg 2 container format, but a 
    // video converter called via FinalizeContent() may still be unable to convert it.
    private void ImportVideoFile(string videoFilePath, out string vobFilePath, bool repackageOriginal) {
      if (videoFilePath.Length < 1 || !File.Exists(videoFilePath)) {
        throw new FileNotFoundException("DvdBuilder.ImportVideoFile - File to import not found");
      }

      if (String.IsNullOrEmpty(m_toolsDir)) {
        throw new InvalidOperationException("DvdBuilder.ImportVideoFile - Tools folder has not been set.");
      }

      vobFilePath = Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension() + ".vob");

      if (repackageOriginal) {
        // then copy frame settings, resave and retranscode.

        string repackagedVideoPath = Path.Combine(m_tempDir, Path.ChangeExtension(GenerateTempFileNameWithoutExtension(), Path.GetExtension(videoFilePath)));

        // Copies the video stream without re-encoding it, which rewrites only the container.
        this.Transcoder.Transcode(videoFilePath, repackagedVideoPath, Video.Transcoder.FormatType.VideoCodec_Copy, VideoBitRate);

        this.Transcoder.Transcode(repackagedVideoPath, vobFilePath, this.DvdTvFormat == DvdTvFormat.NTSC ? Video.Transcoder.FormatType.NtscVideo : Video.Transcoder.FormatType.PalVideo);
        return;
      }

      this.Transcoder.Transcode(videoFilePath, vobFilePath, this.DvdTvFormat == DvdTvFormat.NTSC ? Video.Transcoder.FormatType.NtscVideo : Video.Transcoder.FormatType.PalVideo, VideoBitRate);
    }


    /// <summary>
    /// No conversion takes place: the file is copied byte for byte into the temp folder under a new
    /// GUID name with a .vob extension.
    /// </summary>
    private void ImportDvdVideoFile(string videoFilePath, out string vobFilePath) {
      if (videoFilePath.Length < 1 || !File.Exists(videoFilePath)) {
        throw new FileNotFoundException("DvdBuilder.ImportDvdVideoFile - File to import not found");
      }

      if (String.IsNullOrEmpty(m_toolsDir)) {
        throw new InvalidOperationException("DvdBuilder.ImportDvdVideoFile - Tools folder has not been set.");
      }

      vobFilePath = Path.Combine(m_tempDir, GenerateTempFileNameWithoutExtension() + ".vob");

      File.Copy(videoFilePath, vobFilePath, true);
    }


    // returns -1 if it was cancelled.
    private int FinalizeContentTask(BackgroundWorker thisWorker) {
      int valueOrError;
      List<DvdMenuPage> finalizedPages = new List<DvdMenuPage>();

      foreach (DvdMenuPage page in MenuPages) {

        SetCurrentStatus(DvdBuilderBuildAction.ImportingMenus);
        string menuBackgroundVideoFilePath = Path.Combine(m_tempDir, "menu" + page.PageNumber + ".mpg");

        // Makes a still-frame menu video from the page's background JPEG, using a duration
        // argument of 5.
        Transcoder.CreateVideoFromImage(
          page.BackgroundImagePath,
          menuBackgroundVideoFilePath,
          this.DvdTvFormat == DvdTvFormat.NTSC ? Transcoder.FormatType.ImageToVobRaw_NTSC : Transcoder.FormatType.ImageToVobRaw_PAL,
          5
          );

        string vobFile = Path.Combine(m_tempDir, "menutemplate" + page.PageNumber + ".vob");
        // The old file is deleted first because File.Move throws when the target already exists,
        // as it does on a rebuild.
        File.Delete(vobFile);
        File.Move(menuBackgroundVideoFilePath, vobFile);

        if (thisWorker != null && thisWorker.CancellationPending) {
          return FINALIZE_CANCELLED;
        }

        // step 2 - create xml for the mpeg2 file
        SetCurrentStatus(DvdBuilderBuildAction.CalculatingMenus);
        string xmlFilePath = Path.Combine(m_tempDir, "menu" + page.PageNumber + ".xml");

        // Only file names are written, which works because spumux runs with the temp folder as its
        // working directory.
        StringBuilder xml = new StringBuilder("<subpictures><stream><spu force=\"yes\" start=\"00:00:00.00\" ");
        xml.AppendFormat("image=\"{0}\" ", Path.GetFileName(page.NormalImagePath));
        xml.AppendFormat("select=\"{0}\" ", Path.GetFileName(page.ActivatedImagePath));
        xml.AppendFormat("highlight=\"{0}\" ", Path.GetFileName(page.HighlightedImagePath));
        xml.Append("outlinewidth=\"18\" >");

        // Button indices on a page are the bookmarks 0 to n-1, then PREVIOUS at n if present, then
        // NEXT at n+1 when PREVIOUS exists or at n otherwise.
        bool hasNextMenu = page.PageNumber + 1 < MenuPages.Count;
        bool hasPrevMenu = page.PageNumber != 0;

        foreach (DvdBookmark marker in page.Bookmarks) {
          if (thisWorker != null && thisWorker.CancellationPending) {
            return FINALIZE_CANCELLED;
          }

          if (!marker.MenuLocation.HasValue) {
            continue;
          }

          // Up-navigation wraps around. On a middle page with 6 bookmarks, Btn0 goes up to Btn7,
          // the NEXT button. On a single page, Btn0 goes up to Btn5.
          int prevButtonIdx;
          if (marker.MenuLocation.Value.tabIndex == 0) {
            if (hasNextMenu) {
              //return to "next"
              prevButtonIdx = (hasPrevMenu ? page.Bookmarks.Count + 1 : page.Bookmarks.Count);
            }
            else if (hasPrevMenu) {
              //return to "last"
              prevButtonIdx = page.Bookmarks.Count;
            }
            else {
              prevButtonIdx = page.Bookmarks.Count - 1;
            }
          }
          else {
            prevButtonIdx = marker.MenuLocation.Value.tabIndex - 1;
          }

          // Down from the last bookmark goes to PREVIOUS or NEXT when either exists. On a single
          // page it wraps to Btn0.
          int nextButtonIdx;
          if (marker.MenuLocation.Value.tabIndex == page.Bookmarks.Count - 1) { //last
            if (hasPrevMenu) {
              nextButtonIdx = page.Bookmarks.Count;
            }
            else {
              nextButtonIdx = hasNextMenu ? page.Bookmarks.Count : 0;
            }
          }
          else {
            nextButtonIdx = marker.MenuLocation.Value.tabIndex + 1;
          }

          // spumux takes the button's hit area as the corner pairs x0,y0 and x1,y1.
          xml.AppendFormat(
            "<button name=\"Btn{0}\" x0=\"{1}\" y0=\"{2}\" x1=\"{3}\" y1=\"{4}\" up=\"Btn{5}\" down=\"Btn{6}\" />",
            marker.MenuLocation.Value.tabIndex,
            marker.MenuLocation.Value.buttonRect.Left,
            marker.MenuLocation.Value.buttonRect.Top,
            marker.MenuLocation.Value.buttonRect.Right,
            marker.MenuLocation.Value.buttonRect.Bottom,
            prevButtonIdx, nextButtonIdx
            );
        }

        // PREVIOUS goes up to the last bookmark, and down to NEXT when there is one or to Btn0
        // otherwise.
        if (hasPrevMenu) {
          xml.AppendFormat(
            "<button name=\"Btn{0}\" x0=\"{1}\" y0=\"{2}\" x1=\"{3}\" y1=\"{4}\" up=\"Btn{5}\" down=\"Btn{6}\" />",
            page.Bookmarks.Count, //next to last one
            page.PrevButtonRect.Left,
            page.PrevButtonRect.Top,
            page.PrevButtonRect.Right,
            page.PrevButtonRect.Bottom,
            page.Bookmarks.Count - 1, //last!
            hasNextMenu ? page.Bookmarks.Count + 1 : 0 //next or movie
            );
        }

        // NEXT goes up to PREVIOUS, or to the last bookmark on the first page. Down wraps to Btn0,
        // closing the navigation loop.
        if (hasNextMenu) {
          xml.AppendFormat(
            "<button name=\"Btn{0}\" x0=\"{1}\" y0=\"{2}\" x1=\"{3}\" y1=\"{4}\" up=\"Btn{5}\" down=\"Btn{6}\" />",
            (hasPrevMenu ? page.Bookmarks.Count + 1 : page.Bookmarks.Count),
            page.NextButtonRect.Left,
            page.NextButtonRect.Top,
            page.NextButtonRect.Right,
            page.NextButtonRect.Bottom,
            (hasPrevMenu ? page.Bookmarks.Count : page.Bookmarks.Count - 1),
            0
            );
        }

        xml.Append("</spu></stream></subpictures>");

        FileInfo xmlFileSaveInfo = new FileInfo(xmlFilePath);
        using (StreamWriter xmlDataFile = xmlFileSaveInfo.CreateText()) {
          xmlDataFile.Write(xml.ToString());
        }

        if (thisWorker != null && thisWorker.CancellationPending) {
          return FINALIZE_CANCELLED;
        }

        SetCurrentStatus(DvdBuilderBuildAction.GeneratingMenus);
        string menuOutputFilePath = Path.Combine(m_tempDir, "menu" + page.PageNumber + ".vob");

        string menuTool = Path.Combine(m_toolsDir, MenuTool);
        // spumux reads the XML and the background vob and writes the menu vob, all by file name
        // relative to the temp folder.
        string menuArgs = Path.GetFileName(xmlFilePath) + " -i " + Path.GetFileName(vobFile) + " -o " + Path.GetFileName(menuOutputFilePath);

        // A cancellation during the run returns -1. That value is nonzero, so it also takes this
        // error path.
        valueOrError = this.WorkerRunProc(thisWorker, menuTool, menuArgs);
        if (valueOrError != 0) {
          SetCurrentStatus(DvdBuilderStatus.Error);
          throw new ApplicationException(String.Format("DvdBuilder.FinalizeContent - Command line failed: {0} {1}", menuTool, menuArgs));
        }

        DvdMenuPage finalizedPage = page;
        finalizedPage.MenuBackgroundVobPath = vobFile;
        finalizedPage.MenuVobPath = menuOutputFilePath;
        finalizedPages.Add(finalizedPage);
      }

      // The collected pages replace MenuPages, so these pages now carry their menu vob paths.
      MenuPages = finalizedPages;
      SetCurrentStatus(DvdBuilderBuildAction.MenusCreated);

      if (thisWorker != null && thisWorker.CancellationPending) {
        return FINALIZE_CANCELLED;
      }

      //step 3: create xml for all features and map menus
      SetCurrentStatus(DvdBuilderBuildAction.CalculatingDvdContents);

      string dvdDataFile = Path.Combine(m_tempDir, "dvd.xml");
      int currentChapter = 0;

      // The folder is assigned here, but DvdImageFolder reports it only once Status reaches
      // BuildComplete.
      m_authoredDvdFolder = Path.Combine(m_tempDir, DvdCreationFolderName);

      //root is root! now map all menus.
      StringBuilder s = new StringBuilder("");
      // The first-play menu plays the intro vob if one was set, then jumps to the first titleset
      // menu.
      s.AppendFormat("<dvdauthor dest=\"{0}\"><vmgm><menus><pgc entry=\"title\">", DvdCreationFolderName);
      if (!String.IsNullOrEmpty(m_introVobFile)) {
        s.AppendFormat("<vob file=\"{0}\" />", Path.GetFileName(m_introVobFile));
      }
      s.Append("<post>jump titleset 1 menu;</post>");
      s.Append("</pgc></menus></vmgm>");

      s.Append("<titleset><menus>");
      foreach (DvdMenuPage page in MenuPages) {

        if (thisWorker != null && thisWorker.CancellationPending) {
          return FINALIZE_CANCELLED;
        }

        // Page 0 is the titleset's root menu. Menu pgcs are numbered from 1, so page p is menu p +
        // 1.
        s.AppendFormat("<pgc{0}>", page.PageNumber == 0 ? " entry=\"root\"" : "");
        foreach (DvdBookmark marker in page.Bookmarks) {
          if (!marker.MenuLocation.HasValue) {
            continue;
          }
          // Chapters are numbered across all pages. If the first feature has no bookmarks and the
          // second has two, those two buttons jump to chapters 1+1 = 2 and 2+1 = 3, because
          // chapter 1 is the first feature's single chapter.
          s.AppendFormat("<button name=\"Btn{0}\"> jump title 1 chapter {1}; </button>", marker.MenuLocation.Value.tabIndex, ++currentChapter + marker.ChapterIdxOffset);
        }

        if (page.PageNumber != 0) {
          // PREVIOUS jumps to menu number PageNumber, which is the page before this one.
          s.AppendFormat("<button name=\"Btn{0}\"> jump menu {1}; </button>", page.Bookmarks.Count, page.PageNumber);

        }

        if (page.PageNumber + 1 < MenuPages.Count) {
          // NEXT jumps to menu PageNumber + 2, which is the page after this one.
          s.AppendFormat("<button name=\"Btn{0}\"> jump menu {1}; </button>", page.PageNumber != 0 ? page.Bookmarks.Count + 1 : page.Bookmarks.Count, page.PageNumber + 2);

        }
        s.AppendFormat("<vob file=\"{0}\" /></pgc>", Path.GetFileName(page.MenuVobPath));
      }

      s.Append("</menus>");
      s.AppendFormat("<titles><pgc>");


      // All features go into one title pgc. Their bookmark times, in sorted order, become its
      // comma-separated chapter list.
      foreach (DvdFeature feature in Features) {
        string chapterStr = "";
        foreach (DvdBookmark marker in feature.Bookmarks) {
          if (chapterStr.Length > 0) chapterStr += ",";
          chapterStr += marker.TimeMark;
        }

        // A feature without bookmarks still gets one chapter, at its start. This is what the
        // chapter offsets in the menu jumps rely on.
        if (chapterStr.Length == 0)
          chapterStr = "0";
        // Only the file name is written, so dvdauthor looks for the file in the temp folder.
        s.AppendFormat("<vob file=\"{0}\" chapters=\"{1}\" pause=\"0\" />", Path.GetFileName(feature.SourceFile), chapterStr);
      }
      // After the title finishes, playback returns to the menu.
      s.Append("<post> call menu; </post>");
      s.AppendFormat("</pgc></titles></titleset></dvdauthor>");

      FileInfo saveInfo = new FileInfo(dvdDataFile);
      using (StreamWriter dataFile = saveInfo.CreateText()) {
        dataFile.Write(s.ToString());
      }

      SetCurrentStatus(DvdBuilderBuildAction.CreatingDvdImage);

      // The video format argument follows DvdTvFormat: 720x480 for NTSC, 720x576 for any other
      // value, both at 4:3.
      string arguments = "-x " + Path.GetFileName(dvdDataFile) + (this.DvdTvFormat == DvdTvFormat.NTSC ? " -v ntsc+720x480+4:3" : " -v pal+720x576+4:3");
      string tool = Path.Combine(m_toolsDir, DvdAuthorTool);

      valueOrError = this.WorkerRunProc(thisWorker, tool, arguments);

      if (valueOrError != 0) {
        SetCurrentStatus(DvdBuilderStatus.Error);
        throw new ApplicationException(String.Format("DvdBuilder.FinalizeContent - Command line failed: {0} {1}", tool, arguments));
      }

      // The status change to BuildComplete is what makes DvdImageFolder return this path.
      m_authoredDvdFolder = Path.Combine(m_tempDir, DvdCreationFolderName);
      SetCurrentStatus(DvdBuilderStatus.BuildComplete, DvdBuilderBuildAction.Complete);
      return 0;
    }


    // Helper function to avoid redundant coding when procs get re-invoked.
    private int WorkerRunProc(BackgroundWorker thisWorker, string executablePath, string arguments) {
      Process proc = new Process();
      proc.StartInfo = new ProcessStartInfo {
        WorkingDirectory = m_tempDir,
        FileName = executablePath,
        CreateNoWindow = true,
        Arguments = arguments
      };
      proc.ErrorDataReceived += proc_ErrorDataReceived;
      proc.OutputDataReceived += proc_OutputDataReceived;
      proc.StartInfo.RedirectStandardError = true;
      proc.StartInfo.RedirectStandardOutput = true;
      proc.StartInfo.UseShellExecute = false;
      proc.Start();
      proc.BeginOutputReadLine();
      proc.BeginErrorReadLine();
      // Polling instead of one blocking wait lets a cancellation request be seen while the tool is
      // running.
      while (!proc.HasExited) {
        proc.WaitForExit(500);
        if (thisWorker != null && thisWorker.CancellationPending) {
          proc.Kill();
          proc.CancelErrorRead();
          proc.CancelOutputRead();
          proc.ErrorDataReceived -= proc_ErrorDataReceived;
          proc.OutputDataReceived -= proc_OutputDataReceived;
          return -1;
        }
      }
      // Stops the asynchronous reads and unhooks the handlers, so this Process object raises no
      // further output events.
      proc.CancelErrorRead();
      proc.CancelOutputRead();
      proc.ErrorDataReceived -= proc_ErrorDataReceived;
      proc.OutputDataReceived -= proc_OutputDataReceived;
      return proc.ExitCode;
    }

    /// <summary>
    /// A GUID string, so names created in the shared temp folder do not collide.
    /// </summary>
    private string GenerateTempFileNameWithoutExtension() {
      return Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Each line is forwarded tagged as FinalizeContent and StdOut. A null Data value, which the
    /// Process class sends at end of stream, is passed on unchanged.
    /// </summary>
    private void proc_OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e) {
      if (OnCommandRawOutput != null) {
        DvdBuilderCommandRawOutputEventArgs args = new DvdBuilderCommandRawOutputEventArgs(
          DvdBuilderCommandType.FinalizeContent, DvdBuilderCommandRawOutputType.StdOut, e.Data);
        OnCommandRawOutput(this, args);
      }
    }


    /// <summary>
    /// Works like the stdout handler, but tags the line as StdErr.
    /// </summary>
    private void proc_ErrorDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e) {
      if (OnCommandRawOutput != null) {
        DvdBuilderCommandRawOutputEventArgs args = new DvdBuilderCommandRawOutputEventArgs(
          DvdBuilderCommandType.FinalizeContent, DvdBuilderCommandRawOutputType.StdErr, e.Data);
        OnCommandRawOutput(this, args);
      }
    }


    /// <summary>
    /// An exception thrown here is captured by BackgroundWorker and shows up as e.Error in the
    /// completion handler.
    /// </summary>
    private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
      // run the worker function on the work thread indicated in the DoWork event args
      if (this.FinalizeContentTask((BackgroundWorker)sender) == FINALIZE_CANCELLED) {
        e.Cancel = true;
      }
    }


    /// <summary>
    /// Unhooks from the worker and clears m_worker, so CancelFinalize has no effect until the next
    /// FinalizeContent call. A cancelled run sets Status to Cancelled.
    /// </summary>
    private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
      // Remove event handlers on the background worker and set the object pointer to null so we don't unexpectedly
      // re-raise these events (because of the BackgroundWorker class eventing architecture)
      ((BackgroundWorker)sender).DoWork -= new DoWorkEventHandler(backgroundWorker_DoWork);
      ((BackgroundWorker)sender).RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
      m_worker = null;

      if (e.Cancelled) {
        SetCurrentStatus(DvdBuilderStatus.Cancelled);
      }

      // A failed run shows up only through Error. ReturnCode stays 0.
      if (OnCommandComplete != null) {
        DvdBuilderCommandCompleteEventArgs args = new DvdBuilderCommandCompleteEventArgs(
          DvdBuilderCommandType.FinalizeContent, 0, e.Error);
        OnCommandComplete(this, args);
      }
    }

    #endregion


    #region Private Data Members

    private string m_tempDir;                           // working directory, holds all intermediate files
    private string m_toolsDir;                          // folder holding command line tools

    /// <summary>
    /// Path of the copied intro inside the temp folder. When it is null or empty, no intro vob is
    /// written into dvd.xml.
    /// </summary>
    private string m_introVobFile = null;

    /// <summary>
    /// Set during FinalizeContentTask to the "dvd" subfolder of the temp folder.
    /// </summary>
    private string m_authoredDvdFolder;                 // holds final DVD mappings

    /// <summary>
    /// The loaded background, or a default frame created by CreateMenu when none was set.
    /// </summary>
    private Bitmap m_backgroundImage;
    private string m_backgroundImagePath;

    private DvdBuilderStatus m_status;
    private DvdBuilderBuildAction m_currentBuildStep = DvdBuilderBuildAction.NotStarted;
    private BackgroundWorker m_worker;
    
    /// <summary>
    /// Returned by FinalizeContentTask on cancellation. It has the same value WorkerRunProc returns
    /// after killing a tool.
    /// </summary>
    private const int FINALIZE_CANCELLED = -1;

    private ClassLogger m_logger = new ClassLogger(LoggingLibrary.ConnectLink, "DvdBuilder");

    private const string DvdAuthorTool = "dvdauthor.exe";
    private const string MenuTool = "spumux.exe";
    private const string VideoConverterTool = "ffmpeg.exe";
    private const string MenuTemplatePngFile = "menutemplate.png";
    private const string DvdCreationFolderName = "dvd";

    /// <summary>
    /// Default drawing area. It passes SetMenuDrawingArea's checks and holds 2 by 3 buttons.
    /// </summary>
    private Rectangle m_menuDrawingArea = new Rectangle(30, 30, 685, 445);

    /// <summary>
    /// Passed to the Transcoder for video imports and audio mixing.
    /// </summary>
    public long VideoBitRate = 6000;

    private bool m_IsDisposed = false;
    private Transcoder m_transcoder = null;
    #endregion

    #region Nested Types

    /// <summary>
    /// Almost every check compares against NTSC and treats any other value as PAL. The per-page
    /// menu background is the one exception, which compares against PAL.
    /// </summary>
    public DvdTvFormat DvdTvFormat;

    /// <summary>
    /// Null or empty selects the generic sans-serif family in CreateMenu.
    /// </summary>
    public string MenuFontName;

    /// <summary>
    /// Outline colours for the highlighted, normal and activated button layers, plus the colour of
    /// the caption and navigation text.
    /// </summary>
    public Color HighlightColor = Color.Red;
    public Color UnselectedColor = Color.LightGray;
    public Color ActivatedColor = Color.Yellow;
    public Color TextColor = Color.Black;

    #endregion
  }
}
