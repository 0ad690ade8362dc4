/*
 * A product category with a name and a short abbreviation that raises PropertyChanged when either
 * changes. ProductType holds one as its Category.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace TaldaVo.ConnectLink.Common.Products
{
    public class ProductCategory : INotifyPropertyChanged
    {
        private string mName;
        private string mAbbreviation;

        public string Name
        {
            get { return mName; }
            set { mName = value; OnPropertyChanged("Name"); }
        }

        public string Abbreviation
        {
            get { return mAbbreviation; }
            set { mAbbreviation = value; OnPropertyChanged("Abbreviation"); }
        }

        /// <summary>
        /// Assigns the fields directly, so no change events fire during construction.
        /// </summary>
        public ProductCategory(string name, string abbreviation)
        {
            mName = name;
            mAbbreviation = abbreviation;
        }

        /// <summary>
        /// Leaves both name and abbreviation null.
        /// </summary>
        public ProductCategory()
        { }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
