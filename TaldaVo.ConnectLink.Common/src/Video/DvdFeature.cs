namespace TaldaVo.ConnectLink.Common.Video {
  using System.Collections.Generic;

  /// <summary>
  /// One title part of a DVD built by DvdBuilder: its source file, its kind, the segment it came
  /// from and the bookmarks that become its chapters and menu buttons.
  /// </summary>
  public class DvdFeature {

    public DvdFeature(string vobFilePath, DvdFeatureType type, int segmentIndex)
      : this(vobFilePath, type, segmentIndex, DvdFeatureFormat.DvdVideo) {
    }

    public DvdFeature(string sourceFilePath, DvdFeatureType type, int segmentIndex, DvdFeatureFormat format) {
      SourceFile = sourceFilePath;
      Type = type;
      SegmentIndex = segmentIndex;
      Format = format;
      Bookmarks = new List<DvdBookmark>();
    }

    public string SourceFile { get; private set; }

    public DvdFeatureType Type { get; private set; }

    /// <summary>
    /// Index of the job segment, or -1 for the job overview.
    /// </summary>
    public int SegmentIndex { get; private set; }

    public DvdFeatureFormat Format { get; private set; }

    public List<DvdBookmark> Bookmarks { get; set; }

    public string ThumbImagePath { get; set; }

    public string AudioPath { get; set; }

    /// <summary>
    /// The job, segment or bookmark the feature was made from.
    /// </summary>
    public object Data { get; set; }

    /// <summary>
    /// Estimated size in bytes of the feature once on the DVD.
    /// </summary>
    public long FormattedVideoSize { get; set; }

    /// <summary>
    /// The small thumbnail (a WPF BitmapSource) that the UI hands to AppendFeature. Untyped, so that
    /// FinalizeFeature, which copies it, also runs where WPF is absent.
    /// </summary>
    public object SmallThumbImage { get; set; }

    /// <summary>
    /// Points the feature at the MPEG-2 vob made from its source, which is then used as it is.
    /// </summary>
    public void SetMpeg2VobSource(string vobFilePath) {
      SourceFile = vobFilePath;
      Format = DvdFeatureFormat.DvdVideo;
    }

    public override string ToString() {
      return string.Format("{0} {1} ({2}, segment {3})", Type, SourceFile, Format, SegmentIndex);
    }
  }
}
