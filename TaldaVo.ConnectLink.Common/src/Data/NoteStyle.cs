/*
 * Holds four text values for a note style (name, note text, image and code), and each setter
 * stores its value and then raises PropertyChanged with that property's name so bound views can
 * refresh.
 */
using System;
using System.ComponentModel;

namespace TaldaVo.ConnectLink.Common.Data
{
    public class NoteStyle : INotifyPropertyChanged
    {
        private string mName;
        private string mNote;
        private string mImage;
        private string mCode;

        /// <summary>
        /// 样式名
        /// </summary>
        public string StyleName { get => mName; set { mName = value; OnPropertyChanged(nameof(StyleName)); } }

        /// <summary>
        /// 提示语
        /// </summary>
        public string Note { get => mNote; set { mNote = value; OnPropertyChanged(nameof(Note)); } }

        /// <summary>
        /// 图片
        /// </summary>
        public string Image { get => mImage; set { mImage = value; OnPropertyChanged(nameof(Image)); } }

        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get => mCode; set { mCode = value; OnPropertyChanged(nameof(Code)); } }

        /// <summary>
        /// Puts the attribute on the event's backing delegate field, so attached handlers are left
        /// out when the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised while no handler is attached, and every set raises the event, even
            // when the value is unchanged.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
