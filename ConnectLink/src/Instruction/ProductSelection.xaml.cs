/*
 * A two-level product picker. SetProducts loads the product types and fills the category list.
 * Choosing a category fills the product list, and choosing a product decides whether the select
 * button is enabled and whether an alternate-version checkbox appears. Models whose name contains
 * the filter suffix are kept out of the product list and offered only through that checkbox.
 * Pressing select builds a Product from the chosen type, stores it and reports it through the
 * ProductSelected event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TaldaVo.ConnectLink.Common.Products;

namespace ConnectLink.Instruction
{
    public partial class ProductSelection
    {
        /// <summary>
        /// Static, so the last selected product is shared by every ProductSelection instance; the
        /// constructor resets it to null.
        /// </summary>
        private static Product _product;
        /// <summary>
        /// Also static. SetProducts sets it and GetTypesByCategory reads it, so SetProducts must
        /// run before a category is chosen.
        /// </summary>
        private static IEnumerable<ProductType> _types;

        public Product Product
        {
            get { return _product; }
            set { _product = value; }
        }

        /// <summary>
        /// Holds the types that FilterSortProducts removes from the product list; both selection
        /// handlers search it for the alternate version of the chosen model.
        /// </summary>
        private readonly List<ProductType> _filteredTypes = new List<ProductType>();
        /// <summary>
        /// Suffix that marks an alternate model, matched case-insensitively. For example, a type
        /// whose model is X1 plus this suffix is hidden and offered as the alternate of X1.
        /// </summary>
        private string _filterName = "_slim";


        public ProductSelection()
        {
            InitializeComponent();

            // Nothing is selected yet, so select stays off until CbProducts_OnSelectionChanged
            // sees a type with software.
            btnSelect.IsEnabled = false;
            tbSoftwareAvailable.Visibility = System.Windows.Visibility.Collapsed;
            _product = null;
        }

        public void SetProducts(ObservableCollection<ProductType> types)
        {
            _types = types;
            var categories = GetCategories(types);

            cbCategories.ItemsSource = categories;
        }

        public void SetDefaults()
        {
            // Setting the category index fires cbCategories_SelectionChanged, which fills the
            // product list and selects its first entry.
            cbCategories.SelectedIndex = 0;
            cbProducts.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns each distinct category, compared by Abbreviation, that has at least one type
        /// with software, in first-seen order. The first category object seen for an abbreviation
        /// is the one kept.
        /// </summary>
        private IEnumerable<ProductCategory> GetCategories(IEnumerable<ProductType> types)
        {
            var categories = new List<ProductCategory>();

            foreach (var productType in types)
            {
                if (categories.Any(x => x.Abbreviation == productType.Category.Abbreviation) == false
                    && productType.HasSoftware)
                {
                    categories.Add(productType.Category);
                }
            }
            return categories;
        }

        /// <summary>
        /// Unlike GetCategories, this keeps types without software, so they are listed and then
        /// blocked by the select button state. A null category yields an empty list.
        /// </summary>
        private IEnumerable<ProductType> GetTypesByCategory(ProductCategory category)
        {
            var productTypes = new List<ProductType>();

            if (category == null)
            {
                return productTypes;
            }

            productTypes = _types.Where(display => display.Category.Abbreviation == category.Abbreviation).ToList();

            return FilterSortProducts(productTypes);

        }

        private IEnumerable<ProductType> FilterSortProducts(IEnumerable<ProductType> productTypes)
        {
            // Sorts newest DateCreated first.
            var filteredTypes = productTypes.OrderByDescending(a => a.DateCreated).ToList();

            // Walks backwards so that RemoveAt does not shift the items still to be visited.
            for (var i = filteredTypes.Count - 1; i > -1; i--)
            {
                if (filteredTypes[i].Model.ToLowerInvariant().Contains(_filterName.ToLowerInvariant()))
                {
                    _filteredTypes.Add(filteredTypes[i]);
                    filteredTypes.RemoveAt(i);
                }
            }

            return filteredTypes;
        }

        private void cbCategories_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The type check skips a null selection and leaves the product list unchanged.
            if (cbCategories.SelectedItem is ProductCategory)
            {
                var cat = cbCategories.SelectedItem as ProductCategory;
                cbProducts.ItemsSource = GetTypesByCategory(cat);
                // Selecting the first product fires CbProducts_OnSelectionChanged, which refreshes
                // the button and checkbox.
                cbProducts.SelectedIndex = 0;
            }
        }


        private void BtnSelect_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var selectedPt = (ProductType)cbProducts.SelectedItem;
            // When the alternate version is checked, the chosen type is swapped for the held-back
            // type whose model equals the selected model plus the filter suffix, compared
            // case-insensitively.
            if (CbAltVersion.IsChecked == true)
            {
                selectedPt =
                    _filteredTypes.FirstOrDefault(
                        i =>
                            i.Model.ToLowerInvariant()  == string.Format("{0}{1}", selectedPt.Model, _filterName).ToLowerInvariant());

            }

            // The first two constructor arguments are empty strings; the stored product is also
            // what the Product property returns.
            _product = new Product("", "", selectedPt);
            RaiseSelectedEvent(_product);
        }

        public delegate void ProductSelectedEventHandler(object sender, Product e);

        public void RaiseSelectedEvent(Product prod)
        {
            OnProductSelected(prod);
        }

        public event ProductSelectedEventHandler ProductSelected;

        /// <summary>
        /// Raises only when a handler is attached; otherwise the selection is dropped without
        /// notice.
        /// </summary>
        protected void OnProductSelected(Product e)
        {
            if (ProductSelected != null)
            {
                ProductSelected(this, e);
            }
        }

        private void CbProducts_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null item, as when the list is replaced, returns early and leaves the button and
            // checkbox as they were.
            var pt = cbProducts.SelectedItem as ProductType;

            if (pt == null)
            {
                return;
            }

            var hasMore = false;

            // hasMore becomes true when a held-back type matches this model plus the suffix. For
            // example, X1 matches X1_slim but not X1_slim2.
            foreach (var filteredType in _filteredTypes)
            {
                if (filteredType.Model.ToLowerInvariant() == string.Format("{0}{1}", pt.Model, _filterName).ToLowerInvariant())
                {
                    hasMore = true;
                    break;
                }
            }

            if (hasMore == false)
            {
                CbAltVersion.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Types without software can still be chosen in the list, but they disable select and
            // show the availability notice.
            if (pt.HasSoftware)
            {
                tbSoftwareAvailable.Visibility = System.Windows.Visibility.Collapsed;
                btnSelect.IsEnabled = true;
            }
            else
            {
                tbSoftwareAvailable.Visibility = System.Windows.Visibility.Visible;
                btnSelect.IsEnabled = false;
            }

            CbAltVersion.Visibility = hasMore ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // The checkbox is cleared on every product change, so a tick made for one product does
            // not carry over to the next.
            CbAltVersion.IsChecked = false;

        }
    }
}
