namespace TaldaVo.ConnectLink.Common.Video {

  /// <summary>
  /// State of a DvdBuilder, raised through DvdBuilder.OnStatusChanged.
  /// </summary>
  public enum DvdBuilderStatus {
    Uninitialized,
    Initialized,
    Building,
    BuildComplete,
    Cancelled,
    Error
  }

  /// <summary>
  /// Steps of a DVD build in the order DvdBuilder runs them. The value is the step number:
  /// DvdBuilderStatusChangedEventArgs.PercentDone and DvdReportMaker's item count divide it by 9,
  /// so Complete is 9.
  /// </summary>
  public enum DvdBuilderBuildAction {
    NotStarted = 0,
    RenderingMenuBackgrounds = 1,
    ImportingMenus = 2,
    CalculatingMenus = 3,
    GeneratingMenus = 4,
    MenusCreated = 5,
    CalculatingDvdContents = 6,
    CreatingDvdImage = 7,
    Complete = 9
  }

  public enum DvdBuilderCommandType {
    FinalizeContent
  }

  public enum DvdBuilderCommandRawOutputType {
    StdOut,
    StdErr
  }

  /// <summary>
  /// What a feature shows on the DVD: the job overview (Video) or a part of a segment.
  /// </summary>
  public enum DvdFeatureType {
    Video,
    SegmentSlideIntro,
    SegmentSlide,
    SegmentVideoIntro,
    SegmentVideo,
    SegmentAutologVideo
  }

  /// <summary>
  /// Format of a feature's source file, which decides how DvdBuilder.FinalizeFeature turns it into
  /// a DVD vob: DvdVideo is copied as it is, Image becomes a slide, Video is transcoded.
  /// </summary>
  public enum DvdFeatureFormat {
    DvdVideo,
    Image,
    Video
  }
}
