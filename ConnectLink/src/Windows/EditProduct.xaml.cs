/*
 * Shows a modal dialog that edits a copy of a Product, built from its serial, nickname, software
 * versions, type and Registered and Beta flags, so the caller's original is not touched here. The
 * copy lives in a static field, which lets ShowWindow read it after ShowDialog returns. OnClosing
 * sets it to null unless the add button set mSaved first, so Cancel or closing the window returns
 * null.
 */
using System.Windows;
using System.ComponentModel;
using TaldaVo.ConnectLink.Common.Products;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for EditProduct.xaml
    /// </summary>
    public partial class EditProduct : Window
    {
        static Product mProduct;
        bool mSaved;
        /// <summary>
        /// Edit a <c>Product</c>
        /// </summary>
        /// <param name="product"></param>
        public EditProduct(Window owner, Product product)
        {
            InitializeComponent();
            Owner = owner;
            mProduct = new Product(product.Serial, product.Nickname, product.SoftwareVersion, product.LatestSoftwareVersion, product.ProductType) { Registered=product.Registered, Beta = product.Beta };
            // This runs after the initializer has set Registered and Beta, so the reset happens
            // once every copied value is in place.
            mProduct.ResetChanged();
            this.DataContext = mProduct;
        }
        /// <summary>
        /// Show dialog and return value
        /// </summary>
        /// <returns></returns>
        public static Product ShowWindow(Window owner, Product product)
        {
            EditProduct win = new EditProduct(owner, product);
            win.ShowDialog();
            return mProduct;
        }
        // buttons
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            mSaved = true;
            Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!mSaved)
                mProduct = null;// cancel, no changes
            base.OnClosing(e);
        }
    }
}
