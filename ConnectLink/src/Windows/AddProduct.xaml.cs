/*
 * A modal dialog that builds one Product from a chosen product type, a serial and a nickname. The
 * constructor takes the distinct categories from the supplied types and shows them in the category
 * box. Picking a category fills the product box with that category's types. Add stores the new
 * Product in a static field, and ShowWindow returns that field after ShowDialog ends, giving null
 * when the dialog is cancelled or closed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Documents;
using System.Diagnostics;

using TaldaVo.ConnectLink.Common;
using TaldaVo.ConnectLink.Common.Products;

namespace ConnectLink.Windows
{
    /// <summary>
    /// Interaction logic for AddProduct.xaml
    /// </summary>
    public partial class AddProduct : Window
    {

        /// <summary>
        /// Static, so the result is still readable after the window closes; the constructor clears
        /// it on each new dialog.
        /// </summary>
        static Product mProduct;
        static IEnumerable<ProductType> mTypes;
        static IEnumerable<ProductCategory> mCategories;

        public AddProduct(Window owner, ObservableCollection<ProductType> types)
        {
            InitializeComponent();
            Owner = owner;
            // Clearing here keeps a previous dialog's product from being returned when this one is
            // cancelled.
            mProduct = null;
            mTypes = types;
            mCategories = GetCategories(types);

            cbCategories.ItemsSource = mCategories;
        }

        public static Product ShowWindow(Window owner, ObservableCollection<ProductType> products)
        {
            AddProduct addProduct = new AddProduct(owner, products);
            addProduct.ShowDialog();

            return mProduct;
        }

        private IEnumerable<ProductCategory> GetCategories(IEnumerable<ProductType> types)
        {
            List<ProductCategory> categories = new List<ProductCategory>();

            foreach (ProductType type in types)
            {
                // Contains compares with Equals and keeps the first-seen order, so categories A,
                // B, A give the list A, B.
                if (!categories.Contains(type.Category))
                {
                    categories.Add(type.Category);
                }
            }

            return categories;
        }

        private IEnumerable<ProductType> GetTypesByCategory(ProductCategory category)
        {
            // The filter keeps types whose Category is the same object as the one selected, and it
            // runs each time the product box enumerates it.
            return mTypes.Where(display => object.ReferenceEquals(display.Category, category));
        }

        private void cbCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbCategories.SelectedItem is ProductCategory)
            {
                ProductCategory selected = cbCategories.SelectedItem as ProductCategory;

                cbProducts.ItemsSource = GetTypesByCategory(selected);
                // Preselects the first type in the category, so Add works without a second choice.
                cbProducts.SelectedIndex = 0;
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // With no type selected, Add does nothing and the dialog stays open.
            if (!(cbProducts.SelectedItem is ProductType)) return;

            mProduct = new Product(tbSerial.Text, tbNick.Text, (ProductType)cbProducts.SelectedItem);

            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The address is opened in a new process, and Handled stops the hyperlink from
            // navigating the window itself.
            Process.Start(new ProcessStartInfo(Utilities.RegistrationBenefitsAddress));
            e.Handled = true;
        }

    }
}
