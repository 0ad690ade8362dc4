/*
 * Groups the styles for the parts of a segment: a header style for the name, an address style, and
 * four text styles for purpose, quote, summary and action. The constructor gives each part its own
 * instance, so editing one part's settings does not affect another. Each setter raises
 * PropertyChanged only when a whole child style is replaced; changes made inside a child are
 * reported by that child alone. All six properties are public and not ignored, so they serialize
 * as nested elements.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace TaldaVo.ConnectLink.Common.JobStyles
{
    public class SegmentStyle : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #region Segment
        HeaderStyle mSegmentNameStyle;
        AddressStyle mSegmentAddressStyle;
        TextStyle mSegmentPurposeStyle;
        TextStyle mSegmentQuoteStyle;
        TextStyle mSegmentSummaryStyle;
        TextStyle mSegmentActionStyle;

        public HeaderStyle SegmentNameStyle
        {
            get { return mSegmentNameStyle; }
            // Stored as given, including null, without any checks.
            set
            {
                mSegmentNameStyle = value;
                OnPropertyChanged("SegmentNameStyle");
            }
        }

        public AddressStyle SegmentAddressStyle
        {
            get { return mSegmentAddressStyle; }
            set
            {
                mSegmentAddressStyle = value;
                OnPropertyChanged("SegmentAddressStyle");
            }
        }

        public TextStyle SegmentPurposeStyle
        {
            get { return mSegmentPurposeStyle; }
            set
            {
                mSegmentPurposeStyle = value;
                OnPropertyChanged("SegmentPurposeStyle");
            }
        }

        public TextStyle SegmentQuoteStyle
        {
            get { return mSegmentQuoteStyle; }
            set
            {
                mSegmentQuoteStyle = value;
                OnPropertyChanged("SegmentQuoteStyle");
            }
        }

        public TextStyle SegmentSummaryStyle
        {
            get { return mSegmentSummaryStyle; }
            set
            {
                mSegmentSummaryStyle = value;
                OnPropertyChanged("SegmentSummaryStyle");
            }
        }

        public TextStyle SegmentActionStyle
        {
            get { return mSegmentActionStyle; }
            set
            {
                mSegmentActionStyle = value;
                OnPropertyChanged("SegmentActionStyle");
            }
        }

        public SegmentStyle()
        {
            mSegmentNameStyle = new HeaderStyle();
            mSegmentAddressStyle = new AddressStyle();

            // Separate TextStyle objects, each starting bold, visible and left aligned with the
            // Normal style.
            mSegmentPurposeStyle = new TextStyle();
            mSegmentQuoteStyle = new TextStyle();
            mSegmentSummaryStyle = new TextStyle();
            mSegmentActionStyle = new TextStyle();
        }

        #endregion
    }
}
