namespace TaldaVo.ConnectLink.Common
{
    using System.Windows;
    /// <summary>
    /// 附加性的数据
    /// </summary>
    public static class AttachableTagData
    {
        /// <summary>
        /// 起始数据
        /// </summary>
        public static readonly DependencyProperty StartTagProperty =
            DependencyProperty.RegisterAttached("StartTag", typeof(string), typeof(BindableRun), new UIPropertyMetadata(null));

        /// <summary>
        /// 获取起始数据
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetStartTag(DependencyObject obj)
        {
            // Returns null when the tag was never set, since the registered default is null; a
            // null obj throws NullReferenceException.
            return (string)obj.GetValue(AttachableTagData.StartTagProperty);
        }

        /// <summary>
        /// 设置起始数据
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetStartTag(DependencyObject obj, string value)
        {
            // The Get/Set pair named after "StartTag" is what lets XAML set it on any element; no
            // change callback is registered, so this only stores the value.
            obj.SetValue(AttachableTagData.StartTagProperty, value);
        }

        /// <summary>
        /// 末尾数据
        /// </summary>
        public static readonly DependencyProperty EndTagProperty =
            DependencyProperty.RegisterAttached("EndTag", typeof(string), typeof(BindableRun), new UIPropertyMetadata(null));

        /// <summary>
        /// 获取末尾数据
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetEndTag(DependencyObject obj)
        {
            // Null when unset, as with the start tag.
            return (string)obj.GetValue(AttachableTagData.EndTagProperty);
        }

        /// <summary>
        /// 设置末尾数据
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetEndTag(DependencyObject obj, string value)
        {
            obj.SetValue(AttachableTagData.EndTagProperty, value);
        }
    }
}
