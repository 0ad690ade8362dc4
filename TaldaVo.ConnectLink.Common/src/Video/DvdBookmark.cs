namespace TaldaVo.ConnectLink.Common.Video {
  using System;
  using System.Drawing;

  /// <summary>
  /// A chapter of a DVD feature, shown as a button with a thumbnail and a caption in the menu.
  /// Bookmarks sort by their time mark.
  /// </summary>
  public class DvdBookmark : IComparable<DvdBookmark> {

    public DvdBookmark(string captionText, DvdTimeMark timeMark, Image thumbImage, string thumbImagePath) {
      CaptionText = captionText;
      TimeMark = timeMark;
      ThumbImage = thumbImage;
      ThumbImagePath = thumbImagePath;
    }

    public string CaptionText { get; private set; }

    public DvdTimeMark TimeMark { get; private set; }

    public Image ThumbImage { get; private set; }

    public string ThumbImagePath { get; private set; }

    /// <summary>
    /// Set once CreateMenu has placed the bookmark on a menu page.
    /// </summary>
    public DvdBookmarkMenuLocation? MenuLocation { get; set; }

    /// <summary>
    /// Number of earlier features without bookmarks, each of which still takes a chapter.
    /// </summary>
    public int ChapterIdxOffset { get; set; }

    public int CompareTo(DvdBookmark other) {
      return other == null ? 1 : TimeMark.CompareTo(other.TimeMark);
    }

    /// <summary>
    /// Position of a chapter within its feature. ToString gives the form that dvdauthor reads in
    /// a vob's chapters list.
    /// </summary>
    public struct DvdTimeMark : IComparable<DvdTimeMark> {
      public readonly int Minutes;
      public readonly int Seconds;

      public DvdTimeMark(int minutes, int seconds) {
        Minutes = minutes;
        Seconds = seconds;
      }

      public int TotalSeconds {
        get { return Minutes * 60 + Seconds; }
      }

      public int CompareTo(DvdTimeMark other) {
        return TotalSeconds.CompareTo(other.TotalSeconds);
      }

      public override string ToString() {
        return string.Format("{0}:{1:00}", TotalSeconds / 60, TotalSeconds % 60);
      }
    }

    /// <summary>
    /// Where CreateMenu put the bookmark's button: page, button rectangle and tab order on the page.
    /// </summary>
    public struct DvdBookmarkMenuLocation {
      public readonly int pageNumber;
      public readonly Rectangle buttonRect;
      public readonly int tabIndex;

      public DvdBookmarkMenuLocation(int pageNumber, Rectangle buttonRect, int tabIndex) {
        this.pageNumber = pageNumber;
        this.buttonRect = buttonRect;
        this.tabIndex = tabIndex;
      }
    }
  }
}
