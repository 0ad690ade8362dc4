/*
 * Chooses which WPF data template shows the details of a job tab. WPF calls SelectTemplate for
 * each item, and the template properties are assigned from outside, typically in XAML. The tab's
 * type is checked first, then the kind of object in ContentData, and UnknownTemplate is the
 * fallback. The order matters: recycle, search and removable tabs get their templates whatever
 * content they hold.
 */
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.JobLocation;
using TaldaVo.ConnectLink.Common.JobTabs;
using TaldaVo.ConnectLink.Common.Products;

namespace ConnectLink.Controls
{
  public class DetailsTemplateSelector : DataTemplateSelector
  {
    public DataTemplate ProductTemplate { get; set; }
    public DataTemplate JobsTemplate { get; set; }
    public DataTemplate RecycleTemplate { get; set; }
    public DataTemplate WorkspaceTemplate { get; set; }
    public DataTemplate SearchTemplate { get; set; }
    public DataTemplate DvdTemplate { get; set; }
    public DataTemplate SignupTemplate { get; set; }
    public DataTemplate OfflineTemplate { get; set; }
    public DataTemplate ReadOnlyTemplate { get; set; }
    public DataTemplate RemovableTemplate { get; set; }
    public DataTemplate UnknownTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      // Any item that is not a JobTabView, including null, gets UnknownTemplate.
      if (!(item is JobTabView))
        return UnknownTemplate;

      var tab = item as JobTabView;

      if (tab.Type == TabType.RecyclingDirectory)
        return RecycleTemplate;

      if (tab.Type == TabType.Search)
        return SearchTemplate;

      if (tab.Type == TabType.RemovableDrive)
        return RemovableTemplate;
      
      if (tab.ContentData is Product)
      {
        var info = tab.ContentData as Product;

        // The signup template appears only when registration has no info, the product's lowercased
        // model equals Utilities.HqProductModel, and this system's serial matches the product's
        // serial ignoring case.
        if (!AppLauncher.Instance.Registration.HasInfo && info.ProductType.Model.ToLower() == Utilities.HqProductModel && Utilities.SystemData.SerialNumber.Serial.ToLower() == info.Serial.ToLower())
          return SignupTemplate;

        return ProductTemplate;
      }

      var workspace = tab.ContentData as WorkSpace;
      if (workspace != null)
      {
        // Offline is tested before read-only, and any other status uses the plain workspace
        // template.
        if (workspace.Status == WorkspaceStatus.Offline)
          return OfflineTemplate;

        if (workspace.Status == WorkspaceStatus.ReadOnly)
          return ReadOnlyTemplate;

        return WorkspaceTemplate;
      }

      var dvd = tab.ContentData as ConnectLink.Hardware.CdDvdDrive;
      if (dvd != null)
        return DvdTemplate;

      // The Jobs type is tested only after the content checks, so a Jobs tab holding a product or
      // workspace gets those templates instead.
      if (tab.Type == TabType.Jobs)
        return JobsTemplate;

      return UnknownTemplate;
    }
  }
}
