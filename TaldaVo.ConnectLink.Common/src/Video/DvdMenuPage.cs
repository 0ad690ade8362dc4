namespace TaldaVo.ConnectLink.Common.Video {
  using System.Collections.Generic;
  using System.Drawing;

  /// <summary>
  /// One page of the DVD menu made by DvdBuilder.CreateMenu: its background and button layer
  /// images, its buttons, and the vob files made from them in FinalizeContent.
  /// </summary>
  public class DvdMenuPage {

    public DvdMenuPage() {
      Bookmarks = new List<DvdBookmark>();
    }

    public DvdMenuPage(int pageNumber, string backgroundImagePath, string normalImagePath, string highlightedImagePath, string activatedImagePath)
      : this() {
      PageNumber = pageNumber;
      BackgroundImagePath = backgroundImagePath;
      NormalImagePath = normalImagePath;
      HighlightedImagePath = highlightedImagePath;
      ActivatedImagePath = activatedImagePath;
    }

    public int PageNumber { get; private set; }

    public string BackgroundImagePath { get; private set; }

    public string NormalImagePath { get; private set; }

    public string HighlightedImagePath { get; private set; }

    public string ActivatedImagePath { get; private set; }

    public List<DvdBookmark> Bookmarks { get; private set; }

    public Rectangle NextButtonRect { get; set; }

    public Rectangle PrevButtonRect { get; set; }

    /// <summary>
    /// The background rendered as video, before the buttons are multiplexed in.
    /// </summary>
    public string MenuBackgroundVobPath { get; set; }

    /// <summary>
    /// The finished menu vob with its button subpictures.
    /// </summary>
    public string MenuVobPath { get; set; }
  }
}
