/*
 * Holds one user's registration record: contact details, login preferences, an encrypted password
 * and report key, and lists of products and product types. The record is saved to and loaded from
 * an XML file with XmlSerializer. Password and ReportKey are plain-text views that encrypt into
 * and decrypt from the CryptoPassword and CryptoReportKey attributes, and only those attributes
 * are written to the file. Products are matched case-insensitively by model and serial, and the
 * methods that change or search the collections lock on the collection's SyncRoot.
 * SetRegInformation merges an incoming record into this one and keeps locally known products
 * unless the contact email changed.
 */
namespace TaldaVo.ConnectLink.Common.Registration
{
    #region Using

    using Jobs;
    using Products;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;
    using Utilities = Utilities;

    #endregion

    public class RegistrationInformation : INotifyPropertyChanged
    {
        #region Private Fields

        private string _industry;
        private bool _fromLocalCache;

        /// <summary>
        /// Holds the ciphertext behind Password. It starts empty, so the Password getter returns an
        /// empty string without calling Decrypt until a value is set.
        /// </summary>
        private string _encryptedPassword = String.Empty;
        private string _cryptoReportKey = String.Empty;
        private bool _hasInfo;
        private bool _loggedIn;
        /// <summary>
        /// RememberLogin and AutoLogin default to true. XmlSerializer runs the constructor first,
        /// so a file that lacks these attributes also loads them as true.
        /// </summary>
        private bool _rememberLogin = true;
        private bool _autoLogin = true;
        /// <summary>
        /// Set to the creation time. A loaded record keeps this value unless the file has a
        /// RegisterDate attribute.
        /// </summary>
        private DateTime _regDate = DateTime.Now;

        private bool _allowProductEmail = true;

        private bool _allowDevEmail = true;

        #endregion

        #region Properties.

        /// <summary>
        /// Contact is written as a child element, while most scalar settings below are written as
        /// attributes.
        /// </summary>
        [XmlElement("Contact")]
        public Contact Contact
        {
            get { return _contact; }
            set
            {
                _contact = value;
                OnPropertyChanged("Contact");
            }
        }

        private Contact _contact;

        /// <summary>
        /// Setting this replaces the list object. AddProduct, RemoveProduct and the other product
        /// methods then work on the new object, because they read the backing field.
        /// </summary>
        public ObservableCollection<Product> ProductList
        {
            get { return _productList; }
            set
            {
                _productList = value;
                OnPropertyChanged("ProductList");
            }
        }

        public ObservableCollection<ProductType> ProductTypes
        {
            get { return _productTypes; }
            set
            {
                _productTypes = value;
                OnPropertyChanged("ProductTypes");
            }
        }

        /// <summary>
        /// This is not persisted. Deserialize sets it to true only when it actually read a file.
        /// </summary>
        [XmlIgnore]
        public bool FromLocalCache
        {
            get { return _fromLocalCache; }
            set
            {
                _fromLocalCache = value;
                OnPropertyChanged("FromLocalCache");
            }
        }

        /// <summary>
        /// This is not serialized. Each read decrypts CryptoPassword again. An empty ciphertext
        /// gives an empty string, and so does a failed decryption, because Decrypt returns empty on
        /// error. The setter raises a notification for Password only, not for CryptoPassword.
        /// </summary>
        [XmlIgnore]
        public String Password
        {
            get
            {
                if (!String.IsNullOrEmpty(CryptoPassword))
                    return Decrypt(CryptoPassword);
                return string.Empty;
            }
            set
            {
                CryptoPassword = Encrypt(value);
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// This is the serialized form. The setter raises no notification; the XML serializer and
        /// SetRegInformation set it directly.
        /// </summary>
        [XmlAttribute("CryptoPassword")]
        public String CryptoPassword
        {
            get { return _encryptedPassword; }
            set { _encryptedPassword = value; }
        }

        [XmlAttribute("RememberLogin")]
        public bool RememberLogin
        {
            get { return _rememberLogin; }
            set
            {
                _rememberLogin = value;
                OnPropertyChanged("RememberLogin");
            }
        }

        [XmlAttribute("AutoLogin")]
        public bool AutoLogin
        {
            get { return _autoLogin; }
            set
            {
                _autoLogin = value;
                OnPropertyChanged("AutoLogin");
            }
        }

        [XmlAttribute("RegisterDate")]
        public DateTime RegisterDate
        {
            get { return _regDate; }
            set
            {
                _regDate = value;
                OnPropertyChanged("RegisterDate");
            }
        }

        [XmlAttribute("Industry")]
        public string Industry
        {
            get { return _industry; }
            set
            {
                _industry = value;
                OnPropertyChanged("Industry");
            }
        }

        [XmlAttribute("AllowProductEmail")]
        public bool AllowProductEmail
        {
            get { return _allowProductEmail; }
            set
            {
                _allowProductEmail = value;
                OnPropertyChanged("AllowProductEmail");
            }
        }

        [XmlAttribute("AllowDevEmail")]
        public bool AllowDevEmail
        {
            get { return _allowDevEmail; }
            set
            {
                _allowDevEmail = value;
                OnPropertyChanged("AllowDevEmail");
            }
        }

        [XmlIgnore]
        public bool IsComplete
        {
            // A record counts as complete only when Contact reports itself non-empty and the
            // password decrypts to a non-empty string.
            get { return (!Contact.IsNullOrEmpty() && !String.IsNullOrEmpty(Password)); }
        }

        [XmlIgnore]
        public bool LoggedIn
        {
            get { return _loggedIn; }
            set
            {
                _loggedIn = value;
                OnPropertyChanged("LoggedIn");
            }
        }

        /// <summary>
        /// This is not persisted. Serialize and Deserialize set it to true when the contact has a
        /// non-empty email address.
        /// </summary>
        [XmlIgnore]
        public bool HasInfo
        {
            get { return _hasInfo; }
            set
            {
                _hasInfo = value;
                OnPropertyChanged("HasInfo");
            }
        }

        /// <summary>
        /// This is not persisted. The constructor starts it at RegStatus.None, and Deserialize
        /// replaces it with RegStatus.New.
        /// </summary>
        [XmlIgnore]
        public RegistrationMessage Selection
        {
            get { return _regStatus; }
            set
            {
                _regStatus = value;
                OnPropertyChanged("Selection");
            }
        }

        private RegistrationMessage _regStatus;

        /// <summary>
        /// This follows the same scheme as Password, backed by CryptoReportKey, with the same empty
        /// result on missing or undecryptable data.
        /// </summary>
        [XmlIgnore]
        public string ReportKey
        {
            get
            {
                if (!String.IsNullOrEmpty(CryptoReportKey))
                    return Decrypt(CryptoReportKey);
                return string.Empty;
            }
            set
            {
                CryptoReportKey = Encrypt(value);
                OnPropertyChanged("ReportKey");
            }
        }

        [XmlAttribute("CryptoReportKey")]
        public string CryptoReportKey
        {
            get { return _cryptoReportKey; }
            set { _cryptoReportKey = value; }
        }

        private ObservableCollection<Product> _productList;

        private ObservableCollection<ProductType> _productTypes;

        #endregion

        #region Constructor.

        /// <summary>
        /// Creates non-null contact, status and collections, so property getters and the product
        /// methods work on a fresh record and on a missing file in Deserialize.
        /// </summary>
        public RegistrationInformation()
        {
            _contact = new Contact();
            _regStatus = new RegistrationMessage(RegStatus.None);
            _productTypes = new ObservableCollection<ProductType>();
            _productList = new ObservableCollection<Product>();
        }

        #endregion

        #region Public Methods.

        /// <summary>
        /// Sets any registration data.
        /// </summary>
        /// <param name="reg"></param>
        public void SetRegInformation(RegistrationInformation reg)
        {
            //keep track of if there contact email has changed.
            var contactChanged = (!string.IsNullOrEmpty(Contact.EmailAddress) &&
                                    reg.Contact.EmailAddress != Contact.EmailAddress);
            // contactChanged is true only when the local email was non-empty and differs from the
            // incoming one. A first fill counts as unchanged: a local "" and an incoming "a@x"
            // give false, so local products are merged.
            HasInfo = reg.HasInfo;
            AllowDevEmail = reg.AllowDevEmail;
            AllowProductEmail = reg.AllowProductEmail;
            AutoLogin = reg.AutoLogin;
            Contact = reg.Contact;
            CryptoPassword = reg.CryptoPassword;
            CryptoReportKey = reg.CryptoReportKey;
            FromLocalCache = reg.FromLocalCache;
            HasInfo = reg.HasInfo;
            Industry = reg.Industry;
            LoggedIn = reg.LoggedIn;
            // This decrypts the source's password and encrypts it again into CryptoPassword,
            // replacing the ciphertext copied a few lines above.
            Password = reg.Password;
            ProductTypes = reg.ProductTypes;
            RegisterDate = reg.RegisterDate;
            RememberLogin = reg.RememberLogin;
            Selection = reg.Selection;
            if (contactChanged)
            {
                // The email changed, so the incoming list replaces the local one and the local
                // products are discarded.
                ProductList = reg.ProductList;
            }
            else
            {
                //We copy the list because the source(Read: HQ server) has not previously been aware
                //Of locally known units when transfering products earlier in the process.
                var newProds = new List<Product>(_productList);
                ProductList = reg.ProductList;
                foreach (var product in newProds)
                {
                    AddProduct(product);
                }
            }
        }

        /// <summary>
        /// Points each product at the registered type whose model matches case-insensitively. If
        /// several types match, the last one wins. This method takes no lock.
        /// </summary>
        public void UpdateProductTypeChanges()
        {
            foreach (var prod in ProductList)
            {
                foreach (var prodType in ProductTypes)
                {
                    if (prod.ProductType.Model.ToLower() == prodType.Model.ToLower())
                    {
                        prod.ProductType = prodType;
                    }
                }
            }
        }

        #region Encryption/Decryption

        /// <summary>
        /// Creates and disposes a crypto object on every call. Any exception is logged and an empty
        /// string is returned, so callers cannot tell a failure from empty data.
        /// </summary>
        private string Decrypt(string value)
        {
            var rtn = String.Empty;
            try
            {
                using (var crypto = Crypto.CreateCrypto(String.Empty))
                {
                    rtn = crypto.Decrypt(value);
                }
            }
            catch (Exception ex)
            {
                var logger = new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.Server, "RegistrationInformation");

                logger.CreateLogEntry(
                    ex.GetBaseException(), "Encrypt", "Error encrypting password", ex.Message);
            }
            return rtn;
        }

        /// <summary>
        /// On failure this logs and returns an empty string. A failed Password or ReportKey set
        /// therefore stores empty ciphertext, and the property later reads back as empty.
        /// </summary>
        private string Encrypt(string value)
        {
            var rtn = String.Empty;
            try
            {
                using (var crypto = Crypto.CreateCrypto(String.Empty))
                {
                    rtn = crypto.Encrypt(value);
                }
            }
            catch (Exception ex)
            {
                var logger = new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.Server, "RegistrationInformation");

                logger.CreateLogEntry(
                    ex.GetBaseException(), "Encrypt", "Error decrypting password", ex.Message);
            }
            return rtn;
        }

        #endregion

        /// <summary>
        /// Returns the registered type whose model matches case-insensitively. Otherwise it builds
        /// a new ProductType from the model string alone; that new type is not added to
        /// _productTypes.
        /// </summary>
        private ProductType GetKnownProduct(string model)
        {
            var type = new ProductType(model, model);

            foreach (var productType in _productTypes)
            {
                if (productType.Model.ToUpperInvariant() == model.ToUpperInvariant())
                {
                    return productType;
                }
            }
            return type;
        }

        #region Product Collection Maintenance.

        public void AddProductType(ProductType type)
        {
            var exists = false;
            // The lock makes the duplicate check and the Add a single step for every caller that
            // locks the same SyncRoot.
            lock (((ICollection)_productTypes).SyncRoot)
            {
                // Duplicates are decided by model only, ignoring case. The first type added for a
                // model is kept.
                if (_productTypes.Any(productType => productType.Model.ToUpperInvariant() == type.Model.ToUpperInvariant()))
                {
                    exists = true;
                }
                if (exists)
                {
                    return;
                }

                _productTypes.Add(type);
            }
        }

        public void AddProduct(Product product)
        {
            if (product == null)
                return;
            var exists = false;
            // Products are keyed by model plus serial, ignoring case. Example: an existing
            // "ABC"/"s1" matches an incoming "abc"/"S1", so only PendingVersion is copied across
            // and nothing is added.
            lock (((ICollection)_productList).SyncRoot)
            {
                foreach (var prod in _productList)
                {
                    if (prod.ProductType.Model.ToUpperInvariant() == product.ProductType.Model.ToUpperInvariant() &&
                        prod.Serial.ToUpperInvariant() == product.Serial.ToUpperInvariant())
                    {
                        exists = true;
                        prod.PendingVersion = product.PendingVersion;
                        break;
                    }
                }
                if (exists)
                    return;
                _productList.Add(product);
            }
        }

        /// <summary>
        /// Removes a product from the list.
        /// </summary>
        /// <param name="product"></param>
        public void RemoveProduct(Product product)
        {
            if (product == null)
                return;
            lock (((ICollection)_productList).SyncRoot)
            {
                // The check matches on model and serial. Remove is then called with the passed
                // instance, so what gets removed depends on how Product compares for equality, not
                // on this match.
                if(_productList.Where(prod =>
                        prod.ProductType.Model.ToUpperInvariant() == product.ProductType.Model.ToUpperInvariant()).Any(prod =>
                            prod.Serial.ToUpperInvariant() == product.Serial.ToUpperInvariant()))
                {
                    _productList.Remove(product);
                }
            }
        }

        /// <summary>
        /// Copies Registered, Beta, Nickname and ProductType onto the product with the same model
        /// and serial, then calls ResetChanged on it. If no product matches, nothing happens.
        /// </summary>
        public void UpdateProduct(Product product)
        {
            lock (((ICollection)_productList).SyncRoot)
            {
                foreach (var prod in _productList)
                {
                    if (prod.ProductType.Model.ToUpperInvariant() == product.ProductType.Model.ToUpperInvariant() &&
                        prod.Serial.ToUpperInvariant() == product.Serial.ToUpperInvariant())
                    {
                        prod.Registered = product.Registered;
                        prod.Beta = product.Beta;
                        prod.Nickname = product.Nickname;
                        prod.ProductType = product.ProductType;
                        prod.ResetChanged();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The source argument is compared with the product model, and "hq" in any case is treated
        /// as "syvivex". Example: FindProduct("S1", "HQ") returns a product with model "SYVIVEX"
        /// and serial "s1". It returns null when nothing matches.
        /// </summary>
        public Product FindProduct(string serial, string source)
        {
            lock (((ICollection)_productList).SyncRoot)
            {
                foreach (var prod in _productList)
                {
                    if (source.ToLower() == "hq")
                    {
                        source = "syvivex";
                    }
                    if (prod.ProductType.Model.ToLowerInvariant() == source.ToLowerInvariant() &&
                        prod.Serial.ToLowerInvariant() == serial.ToLowerInvariant())
                    {
                        return prod;
                    }
                }
            }
            return null;
        }

        public Product  AddEquipmentToProducts(string model, string serial, string name, string version)
        {
            Product prod;
            // "hq" in any case is mapped to Utilities.HqProductModel before matching and before
            // any new product is created.
            if (model.ToLower() == "hq")
            {
                model = Utilities.HqProductModel;
            }
            lock (((ICollection)_productList).SyncRoot)
            {
                foreach (var product in _productList)
                {
                    if (model.ToLower() == "hq")
                    {
                        model = Utilities.HqProductModel;
                    }
                    // Unlike the other methods, this compares serials with case sensitivity, so
                    // "s1" and "S1" count as different products here.
                    if (product.ProductType.Model.ToLowerInvariant() == model.ToLowerInvariant() &&
                        product.Serial == serial)
                    {
                        // When an existing match has an unknown category ("UNK" abbreviation or
                        // "UNKNOWN" name), its type is resolved again from the registered types
                        // before the product is returned.
                        if (product.ProductType.Category.Abbreviation.ToUpperInvariant() == "UNK" ||
                            product.ProductType.Category.Name.ToUpperInvariant() == "UNKNOWN")
                        {
                            product.ProductType = GetKnownProduct(model);
                        }
                        return product;
                    }
                }
                // No match was found, so a new product is built from the resolved type's
                // SoftwareVersion, stamped with the current time, added, and returned.
                var type = GetKnownProduct(model);
                prod = new Product(serial, name, version, type.SoftwareVersion, type)
                {
                    DateLastUsed = DateTime.Now
                };

                _productList.Add(prod);
            }
            return prod;
        }

        #endregion

        #endregion

        #region Serialization Methods.

        public void Serialize(string location)
        {
            // HasInfo is ignored by the serializer, so this only updates the in-memory flag before
            // the save.
            if (!Contact.IsNullOrEmpty() && !string.IsNullOrEmpty(Contact.EmailAddress))
            {
                HasInfo = true;
            }

            Stream stream = null;

            try
            {
                var serial = new XmlSerializer(GetType());

                var info = new FileInfo(location);
                // A missing file is created and an existing one is truncated, so each save
                // replaces the whole file.
                stream = !(info.Exists) ? info.Create() : info.Open(FileMode.Truncate);

                serial.Serialize(stream, this);
            }
            catch (Exception ex)
            {
                var logger = new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.Server, "RegistrationInformation");

                logger.CreateLogEntry(
                    ex.GetBaseException(), "Serialize", "Error serializing registration info", ex.Message);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        public static RegistrationInformation Deserialize(string location)
        {
            Stream stream = null;
            // Starts from a default record, so a missing file returns defaults with FromLocalCache
            // still false. If reading throws, this default record is returned.
            RegistrationInformation reg = new RegistrationInformation();
            try
            {
                var serial = new XmlSerializer(typeof (RegistrationInformation));

                var regInfo = new FileInfo(location);
                if (regInfo.Exists)
                {
                    stream = regInfo.OpenRead();
                    // If the cast fails, reg becomes null. The null checks below then skip the
                    // fix-ups, and null is returned.
                    reg = serial.Deserialize(stream) as RegistrationInformation;
                    if (reg != null)
                    {
                        reg.FromLocalCache = true;
                    }
                }
            }
            catch (Exception ex)
            {
                var logger = new TaldaVo.Common.ClassLogger(TaldaVo.Common.LoggingLibrary.Server, "RegistrationInformation");

                logger.CreateLogEntry(
                    ex.GetBaseException(), "Deserialize", "Error deserializing registration info", ex.Message);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            if (reg != null)
            {
                if (!reg.Contact.IsNullOrEmpty() && !String.IsNullOrEmpty(reg.Contact.EmailAddress))
                {
                    reg.HasInfo = true;
                }
                // Every loaded record starts with RegStatus.New, whatever status it had before.
                reg.Selection = new RegistrationMessage(RegStatus.New);
            }

            // Products to drop are collected first and removed afterwards, because removing items
            // from an ObservableCollection while enumerating it throws InvalidOperationException.
            var removeProducts = new ObservableCollection<Product>();
            if (reg != null)
                foreach (var product in reg.ProductList)
                {
                    if (product.ProductType.Model.ToLower() == "cs6pak")
                    {
                        var serial = product.Serial.Split('-');
                        if (serial.Length > 0)
                        {
                            // A "cs6pak" product is kept only when the part of its serial before
                            // the first dash is "157". For example, "157-0001" stays and
                            // "200-0001" is removed. A serial with no dash is compared whole.
                            if (serial[0] != "157")
                            {
                                removeProducts.Add(product);
                            }
                        }
                    }
                }
            foreach (var product in removeProducts)
            {
                if (reg != null)
                    reg.ProductList.Remove(product);
            }

            return reg;
        }

        #endregion

        #region Property Notification
        /// <summary>
        /// Every notifying setter raises this event with its own property name, for data binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null check skips raising the event when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
