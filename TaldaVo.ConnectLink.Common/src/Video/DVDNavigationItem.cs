/*
 * Holds one entry of a DVD navigation structure: file paths, display text, selection flags, a
 * segment index, a kind from the nested enum, a thumbnail and an untyped payload.
 */
using System.Windows.Media.Imaging;

namespace TaldaVo.ConnectLink.Common.Video
{
  public class DVDNavigationItem
  {
    public DVDNavigationItem()
    {
      ImageFilePath = string.Empty;
      // New items start selected, with no check mark shown.
      IsSelected = true;
      ShowCheck = false;
      Key = string.Empty;
      Text = string.Empty;
      Type = DvdNavigationItemType.Unknown;
      // Starts at -1, so an item with no segment set is not mistaken for segment 0.
      SegmentIndex = -1;
      VideoFilePath = string.Empty;
      AudioFilePath = string.Empty;
      // The thumbnail and Data start null, while every string property starts empty.
      ThumbImageFileSource = null;
      Data = null;
    }

    public enum DvdNavigationItemType
    {
      Unknown = 0,
      Intro = 1,
      Menu = 2,
      SegmentVideo = 3,
      SegmentAutologVideo = 4,
      SegmentSlideshow = 5
    }

    public string ImageFilePath { get; set; }
    public string VideoFilePath { get; set; }
    public string AudioFilePath { get; set; }
    public string Key { get; set; }
    public string Text { get; set; }
    public bool IsSelected { get; set; }
    public bool ShowCheck { get; set; }
    public int SegmentIndex { get; set; }
    public DvdNavigationItemType Type { get; set; }
    public BitmapSource ThumbImageFileSource { get; set; }
    public object Data { get; set; }
  }
}
