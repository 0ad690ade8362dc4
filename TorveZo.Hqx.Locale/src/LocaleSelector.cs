/*
 * Keeps one shared instance that holds the current locale, its string table and the list of
 * available locales for a WPF application. The static constructor sets up a built-in English - US
 * default, and LoadDataPath adds more locales by scanning a folder of XML files. Setting Locale
 * fills the shared table, either from that locale's Text entries or from the built-in English set,
 * then raises "Locale" and "Strings" and refreshes the registered elements. Lookups go through the
 * table's indexer, which falls back to the built-in English text and then to the key itself.
 * Elements are registered through an attached UpdateBindings property and held as weak references.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;

namespace TorveZo.Hqx.Locale
{
    // ReSharper disable InconsistentNaming
    public class LocaleSelector : INotifyPropertyChanged
    {
        /// <summary>
        /// The one instance; it is created in the static constructor, and the private constructor
        /// keeps other code from making more.
        /// </summary>
        private static readonly LocaleSelector MemberInstance;
        /// <summary>
        /// Elements that have UpdateBindings set to true. The references are weak, so registering
        /// an element does not keep it alive, and dead entries are pruned whenever the list is
        /// walked.
        /// </summary>
        private static List<WeakReference> mUpdateBindings;

        /// <summary>
        /// The Locale setter compares against this by reference to decide that the built-in English
        /// table is used instead of a file.
        /// </summary>
        public LocaleItem DefaultLocale;
        private LocaleItem mLocale;


        /// <summary>
        /// Defaults to false. Every change is routed to UpdateBindingsPropertyChanged, which adds
        /// or removes the element from mUpdateBindings.
        /// </summary>
        public static readonly DependencyProperty UpdateBindingsProperty = DependencyProperty.RegisterAttached("UpdateBindings",
                                                                                                          typeof(Boolean),
                                                                                                          typeof(LocaleSelector),
                                                                                                          new PropertyMetadata(false, UpdateBindingsPropertyChanged));

        static LocaleSelector()
        {
            MemberInstance = new LocaleSelector();

           
            // This must be assigned before Locale is set below, because the setter ends in
            // CheckUpdateBindings, which reads mUpdateBindings.Count.
            mUpdateBindings = new List<WeakReference>();

            MemberInstance.DefaultLocale = new LocaleItem("us", "en", "English - US", "", "English - US");
            MemberInstance.Locales.Add(MemberInstance.DefaultLocale);
            // The default is in Locales and equals DefaultLocale, so the setter takes the
            // GenerateDefaultStrings path and fills mStrings with the built-in English. The
            // binding list is still empty, so no refresh happens.
            MemberInstance.Locale = MemberInstance.DefaultLocale;
        }

        /// <summary>
        /// This one dictionary object lives as long as the instance. Loading clears and refills it
        /// in place, so any reference taken through Strings always sees the current locale's text.
        /// </summary>
        private readonly StringDictionary mStrings = new StringDictionary();
        private readonly ObservableCollection<LocaleItem> mLocales = new ObservableCollection<LocaleItem>();

        private LocaleSelector()
        {
        }

        /// <summary>
        /// Only files matching *.xml directly in dataPath are read, and one file may add several
        /// locales. A file that fails to parse is traced and skipped. If the directory itself
        /// cannot be listed, the method returns with Locales unchanged. Entries are appended
        /// without checking FullName against existing ones.
        /// </summary>
        public void LoadDataPath(string dataPath)
        {
            try
            {
                string[] filesInDir = Directory.GetFiles(dataPath, "*.xml");

                foreach (string file in filesInDir)
                {
                    try
                    {
                        // This reads only the attributes of each Locale element. The Text entries
                        // are read later by LoadLocaleDictionary, when that locale is selected.
                        IEnumerable<LocaleItem> items = QuickParseLocaleFile(file);
                        foreach (LocaleItem item in items)
                        {
                            Locales.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Error reading locale text setting. " + ex.Message);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void DumpEnglishLocaleToFile(String file)
        {
            // This replaces the current table with the built-in English and sets mLocale to
            // DefaultLocale without raising PropertyChanged, so the active locale changes as a
            // side effect of dumping.
            GenerateDefaultStrings();

            var doc = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(xmldecl);

            // The layout is a LocaleDatabase root with a Locale child carrying Language, Region
            // and FullName, plus one Text child per key with Name and Value. These are the
            // attributes QuickParseLocaleFile and LoadLocaleDictionary read. NativeName is not
            // written, so reloading this file yields the native name "[English - US]".
            XmlNode root = doc.CreateElement("LocaleDatabase");
            doc.AppendChild(root);

            var locale = doc.CreateElement("Locale");
            locale.SetAttribute("Language", "en");
            locale.SetAttribute("Region", "us");
            locale.SetAttribute("FullName", "English - US");
            root.AppendChild(locale);

            foreach (var kvp in mStrings)
            {
                var stringNode = doc.CreateElement("Text");
                stringNode.SetAttribute("Name", kvp.Key);
                stringNode.SetAttribute("Value", kvp.Value);
                // The Hash attribute is taken from string.GetHashCode. The loading methods here do
                // not read it.
                stringNode.SetAttribute("Hash", kvp.Value.GetHashCode().ToString());
                locale.AppendChild(stringNode);
            }
            doc.Save(file);
        }

        /// <summary>
        /// This reads the Text entries of one locale from its file into the shared table. If the
        /// file cannot be loaded, the catch falls back to the built-in English, which also resets
        /// mLocale to DefaultLocale.
        /// </summary>
        public void LoadLocaleDictionary(LocaleItem locale)
        {
            var doc = new XmlDocument();
            // With no resolver, loading the document does not fetch external resources, such as a
            // DTD, that the file refers to.
            doc.XmlResolver = null;

            try
            {
                doc.Load(locale.FileName);

                // The table is cleared only after Load has succeeded. If no Locale element's
                // FullName matches exactly, the table stays empty, and every lookup then falls
                // back to English through the indexer.
                mStrings.Clear();

                XmlNode localeNode = null;
                // The //Locale query matches Locale elements at any depth. The first one whose
                // FullName equals the requested locale's FullName is used.
                XmlNodeList candidateNodes = doc.SelectNodes("//Locale");
                if (candidateNodes != null)
                {
                    foreach (XmlNode candidate in candidateNodes)
                    {
                        if (candidate.Attributes != null && candidate.Attributes["FullName"] != null &&
                            candidate.Attributes["FullName"].Value == locale.FullName)
                        {
                            localeNode = candidate;
                            break;
                        }
                    }
                }

                if (localeNode != null)
                {
                    // Children other than Text, such as comments or other elements, are skipped.
                    // If the same Name appears twice, the later Value overwrites the earlier one.
                    foreach (XmlNode textNode in localeNode.ChildNodes)
                    {
                        try
                        {
                            if (textNode.Name == "Text")
                            {
                                if (textNode.Attributes != null)
                                {
                                    // If a Text node lacks Name or Value, dereferencing the
                                    // missing attribute throws. The inner catch traces the error
                                    // and moves on to the next node.
                                    mStrings[textNode.Attributes["Name"].Value] = textNode.Attributes["Value"].Value;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("Error reading locale text setting. " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error loading locale file: " + locale.FileName + " " + e.Message);
                GenerateDefaultStrings();
            }
        }

        /// <summary>
        /// The first locale in list order whose FullName matches wins. On no match the method
        /// returns false and leaves the locale unchanged. If the match is already current, the
        /// setter does nothing but the method still returns true.
        /// </summary>
        public bool SetLocaleByFullName(String fullname)
        {
            foreach (var l in Locales)
            {
                if (l.FullName == fullname)
                {
                    Locale = l;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Exceptions thrown here, such as the missing-file exception or an XML parse error,
        /// propagate to the per-file catch in LoadDataPath.
        /// </summary>
        private IEnumerable<LocaleItem> QuickParseLocaleFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException("fileName");
            if (!File.Exists(fileName)) throw new Exception("File does not exist");

            var localeList = new List<LocaleItem>(1);

            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileName);

            XmlNodeList localeNodes = doc.SelectNodes("//Locale");

            if (localeNodes != null)
            {
                foreach (XmlNode localeNode in localeNodes)
                {
                    if (localeNode.Attributes != null)
                    {
                        // Region defaults to an empty string. NativeName defaults to the FullName
                        // in brackets, so FullName "German" with no NativeName yields "[German]".
                        string region = localeNode.Attributes["Region"] != null ? localeNode.Attributes["Region"].Value : "";
                        string language = localeNode.Attributes["Language"] != null ? localeNode.Attributes["Language"].Value : null;
                        string fullName = localeNode.Attributes["FullName"] != null ? localeNode.Attributes["FullName"].Value : null;
                        string nativeName = localeNode.Attributes["NativeName"] != null ? localeNode.Attributes["NativeName"].Value : string.Format("[{0}]", fullName);

                        // Language and FullName are both required, because FullName is the key
                        // that LoadLocaleDictionary and SetLocaleByFullName match on.
                        if (string.IsNullOrEmpty(language) || string.IsNullOrEmpty(fullName))
                        {
                            Trace.WriteLine("Invalid Locale Entry in: " + fileName);
                        }
                        else
                        {
                            localeList.Add(new LocaleItem(region, language, fullName, fileName, nativeName));
                        }
                    }
                }
            }

            return localeList;
        }

        /// <summary>
        /// CopyFrom clears mStrings before copying, so no keys from the previous locale survive.
        /// mLocale is set directly rather than through the setter, so nothing is raised here. The
        /// setter raises its notifications itself after calling this.
        /// </summary>
        private void GenerateDefaultStrings()
        {
            mStrings.CopyFrom(GetEnglishDictionary());

            mLocale = DefaultLocale;
        }

        /// <summary>
        /// The template comes through the indexer, so a missing key still yields English or the key
        /// itself. For "ProductUpdatedText" with ("App", "2.0") the result is "App has been updated
        /// to version 2.0". With only one value, String.Format throws and the raw template is
        /// returned. A null key throws from the lookup, which sits outside the try.
        /// </summary>
        public static string FormatString(string key, params object[] values)
        {
            string fmt = MemberInstance.Strings[key];
            try
            {
                return String.Format(fmt, values);
            }
            catch
            {
                return fmt;
            }
        }

        /// <summary>
        /// A missing key never throws here. It yields the English text, or the key itself if
        /// English has none.
        /// </summary>
        public static string GetValue(string key)
        {
            return MemberInstance.Strings[key];
        }

        /// <summary>
        /// The cache is built on first use. Here the key is looked up with TryGetValue rather than
        /// the indexer, so a miss returns the key instead of recursing back into the indexer.
        /// </summary>
        public static string GetEnglishValue(String key)
        {
            if (mInternalEnglishStrings == null)
            {
                GetEnglishDictionary();
            }

            string val;
            if (mInternalEnglishStrings != null && mInternalEnglishStrings.TryGetValue(key, out val))
            {
                return val;
            }

            return key;
        }

        public static LocaleSelector Instance
        {
            get
            {
                return MemberInstance;
            }
        }

        /// <summary>
        /// This always returns the same object, which is why Notify("Strings") is raised after
        /// loading: the reference does not change, only its contents do.
        /// </summary>
        public StringDictionary Strings
        {
            get { return mStrings; }
        }

        public ObservableCollection<LocaleItem> Locales
        {
            get { return mLocales; }
        }

        /// <summary>
        /// A null value or the current instance is ignored. mLocale is assigned before the branches
        /// run, so a failed load or a missing entry can still move it to DefaultLocale.
        /// </summary>
        public LocaleItem Locale
        {
            get { return mLocale; }
            set
            {
                if (value == null) return;
                if (value == mLocale) return;

                mLocale = value;

                // Contains uses LocaleItem's equality. If the value is not in the list, the setter
                // switches to a listed entry with the same FullName, so the stored locale is
                // always an instance from Locales.
                if (!Locales.Contains(mLocale))
                {
                    foreach (var l in Locales)
                    {
                        if (l.FullName == mLocale.FullName)
                        {
                            mLocale = l;

                            LoadLocaleDictionary(mLocale);
                            
                            Notify("Locale");
                            Notify("Strings");

                            // The setter returns here, so CheckUpdateBindings is not reached on
                            // this path.
                            return;
                        }
                    }

                    // This trace runs before GenerateDefaultStrings, so it still names the
                    // requested locale. The stored locale then becomes DefaultLocale.
                    Trace.WriteLine("No locale data for setting " + mLocale + ". Using Default.");
                    GenerateDefaultStrings();                    
                }
                else if (mLocale == DefaultLocale)
                {
                    GenerateDefaultStrings();
                }
                else
                {
                    LoadLocaleDictionary(mLocale);
                }

                Notify("Locale");
                Notify("Strings");

                // This runs after both notifications, so the refreshed elements read the newly
                // loaded table.
                CheckUpdateBindings();                
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// The Get/Set pair follows the naming WPF requires for an attached property to be set from
        /// XAML.
        /// </summary>
        public static Boolean GetUpdateBindings(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(UpdateBindingsProperty);
        }

        public static void SetUpdateBindings(DependencyObject obj, Boolean value)
        {
            obj.SetValue(UpdateBindingsProperty, value);
        }

        /// <summary>
        /// Only UIElements are tracked, and other objects are ignored. A false value removes the
        /// element's entry, and a true value adds the element once; the elementFound scan keeps
        /// duplicates out. Both branches also collect dead references.
        /// </summary>
        private static void UpdateBindingsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {

            var elmt = dependencyObject as UIElement;
            // Removals are collected here and applied after the loop, because changing a List
            // while a foreach walks it throws InvalidOperationException.
            var dead = new List<WeakReference>();
            if (elmt != null)
            {
                if (e.NewValue == null || (bool)e.NewValue == false)
                {
                    foreach (var uiw in mUpdateBindings)
                    {
                        if (!uiw.IsAlive)
                        {

                            dead.Add(uiw);
                            continue;
                        }

                        var ui = uiw.Target as UIElement;
                        // Target can be null even after IsAlive returned true if the element was
                        // collected in between, so that case is also treated as dead.
                        if (ui == null || Object.Equals(ui, elmt))
                        {

                            dead.Add(uiw);
                        }
                    }
                }
                else
                {
                    bool elementFound = false;
                    foreach (var uiw in mUpdateBindings)
                    {
                        if (!uiw.IsAlive)
                        {
                            dead.Add(uiw);
                            continue;
                        }

                        var ui = uiw.Target as UIElement;
                        if (ui == null)
                        {
                            dead.Add(uiw);
                        }

                        if (Object.Equals(ui, elmt))
                        {
                            elementFound = true;
                        }
                    }

                    if (!elementFound)
                    {
                        mUpdateBindings.Add(new WeakReference(elmt));
                    }
                }

                // clean up dead references
                foreach (var d in dead)
                {
                    mUpdateBindings.Remove(d);
                }
            }
        }

        private void CheckUpdateBindings()
        {
            // With nothing registered, as happens during static construction, no element types are
            // touched.
            if (mUpdateBindings.Count == 0)
            {
                return;
            }

            // The element work is a method of its own, so this one runs where WPF is absent.
            RefreshUpdateBindings();
        }

        /// <summary>
        /// Each live element has its binding on one property refreshed: Text for TextBlock and
        /// TextBox, Content for Label, ContentPresenter and RadioButton. UpdateTarget makes the
        /// element re-read the bound source value. Elements of other types stay registered but are
        /// not refreshed.
        /// </summary>
        private void RefreshUpdateBindings()
        {
            // clean up and find dead references
            var dead = new List<WeakReference>();
            foreach (var uiw in mUpdateBindings)
            {
                // The try wraps each element separately, so an exception from one element moves on
                // to the next instead of ending the pass.
                try
                {

                    if (!uiw.IsAlive)
                    {
                        dead.Add(uiw);
                        continue;
                    }

                    var elmt = uiw.Target as UIElement;
                    if (elmt == null)
                    {
                        dead.Add(uiw);
                        continue;
                    }

                    BindingExpression be = null;
                    if (elmt is TextBlock)
                    {
                        be = BindingOperations.GetBindingExpression(elmt, TextBlock.TextProperty);
                    }
                    else if (elmt is Label)
                    {
                        be = BindingOperations.GetBindingExpression(elmt, Label.ContentProperty);
                    }
                    else if (elmt is TextBox)
                    {
                        be = BindingOperations.GetBindingExpression(elmt, TextBox.TextProperty);
                    }
                    else if (elmt is ContentPresenter)
                    {
                        be = BindingOperations.GetBindingExpression(elmt, ContentPresenter.ContentProperty);
                    }
                    else if (elmt is RadioButton)
                    {
                        be = BindingOperations.GetBindingExpression(elmt, RadioButton.ContentProperty);
                    }

                    if (be != null)
                    {
                        be.UpdateTarget();
                    }
                }
                catch (Exception)
                {
                }
            }

            foreach (var d in dead)
            {
                try
                {
                    mUpdateBindings.Remove(d);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Built-in English built once on first use. GenerateDefaultStrings copies its entries into
        /// mStrings, so later writes through Strings do not change this cache.
        /// </summary>
        private static StringDictionary mInternalEnglishStrings = null;

        /// <summary>
        /// The {0} and {1} placeholders in these templates are filled by FormatString.
        /// </summary>
        private static StringDictionary GetEnglishDictionary()
        {
            if (mInternalEnglishStrings != null)
            {
                return mInternalEnglishStrings;
            }

            var ret = new StringDictionary();

            ret["TaskWindowName"] = "Tasks";

            ret["ProductUpdatedTitle"] = "Product updated";
            ret["ProductUpdatedText"] = "{0} has been updated to version {1}";
            ret["ProductUpToDateText"] = "There is no software currently available, your software is up to date";

            ret["TaskIcon_NotifyUpdates"] = "Notify on updates";
            ret["TaskIcon_CheckUpdates"] = "Check for updates";
            ret["TaskIcon_Exit"] = "Exit";

            ret["HQxTaskBalloon_FtpUploadStarted"] = "Uploading {0} started at {1}";
            ret["HQxTaskBalloon_FtpUploadStartedTitle"] = "Upload added";
            ret["HQxTaskBalloon_FtpUploadCancelled"] = "Uploading {0} cancelled at {1}";
            ret["HQxTaskBalloon_FtpUploadCancelledTitle"] = "Upload Cancelled";
            ret["HQxTaskBalloon_FtpUploadFailed"] = "Uploading {0} failed with error: {1}";
            ret["HQxTaskBalloon_FtpUploadFailedTitle"] = "Upload Error";
            ret["HQxTaskBalloon_FtpUploadComplete"] = "Uploading {0} completed at {1}";
            ret["HQxTaskBalloon_FtpUploadCompleteTitle"] = "Upload Complete";

            ret["HQxTaskBalloon_YouTubeUploadStarted"] = "Uploading {0} started at {1}";
            ret["HQxTaskBalloon_YouTubeUploadStartedTitle"] = "Upload added";
            ret["HQxTaskBalloon_YouTubeUploadCancelled"] = "Uploading {0} cancelled at {1}";
            ret["HQxTaskBalloon_YouTubeUploadCancelledTitle"] = "Upload Cancelled";
            ret["HQxTaskBalloon_YouTubeUploadFailed"] = "Uploading {0} failed with error: {1}";
            ret["HQxTaskBalloon_YouTubeUploadFailedTitle"] = "Upload Error";
            ret["HQxTaskBalloon_YouTubeUploadComplete"] = "Uploading {0} completed at {1}";
            ret["HQxTaskBalloon_YouTubeUploadCompleteTitle"] = "Upload Complete";

            ret["HQxTaskBalloon_FileDownloadStarted"] = "Downloading {0} started at {1}";
            ret["HQxTaskBalloon_FileDownloadStartedTitle"] = "Download started";
            ret["HQxTaskBalloon_FileDownloadCancelled"] = "Downloading {0} cancelled at {1}";
            ret["HQxTaskBalloon_FileDownloadCancelledTitle"] = "Download Cancelled";
            ret["HQxTaskBalloon_FileDownloadFailed"] = "Downloading {0} failed with error: {1}";
            ret["HQxTaskBalloon_FileDownloadFailedTitle"] = "Downloar Error";
            ret["HQxTaskBalloon_FileDownloadComplete"] = "Downloading {0} completed at {1}";
            ret["HQxTaskBalloon_FileDownloadCompleteTitle"] = "Download Complete";

            ret["HQxTaskBalloon_DropBoxUploadStarted"] = "Uploading {0} started at {1}";
            ret["HQxTaskBalloon_DropBoxUploadStartedTitle"] = "Upload added";
            ret["HQxTaskBalloon_DropBoxUploadCancelled"] = "Uploading {0} cancelled at {1}";
            ret["HQxTaskBalloon_DropBoxUploadCancelledTitle"] = "Upload Cancelled";
            ret["HQxTaskBalloon_DropBoxUploadFailed"] = "Uploading {0} failed with error: {1}";
            ret["HQxTaskBalloon_DropBoxUploadFailedTitle"] = "Upload Error";
            ret["HQxTaskBalloon_DropBoxUploadComplete"] = "Uploading {0} completed at {1}";
            ret["HQxTaskBalloon_DropBoxUploadCompleteTitle"] = "Upload Complete";

            ret["HQxTaskBalloon_GoogleDriveUploadStarted"] = "Uploading {0} started at {1}";
            ret["HQxTaskBalloon_GoogleDriveUploadStartedTitle"] = "Upload added";
            ret["HQxTaskBalloon_GoogleDriveUploadCancelled"] = "Uploading {0} cancelled at {1}";
            ret["HQxTaskBalloon_GoogleDriveUploadCancelledTitle"] = "Upload Cancelled";
            ret["HQxTaskBalloon_GoogleDriveUploadFailed"] = "Uploading {0} failed with error: {1}";
            ret["HQxTaskBalloon_GoogleDriveUploadFailedTitle"] = "Upload Error";
            ret["HQxTaskBalloon_GoogleDriveUploadComplete"] = "Uploading {0} completed at {1}";
            ret["HQxTaskBalloon_GoogleDriveUploadCompleteTitle"] = "Upload Complete";

            ret["HQxTaskBalloon_RunHQText"] = "Run HQ";

            ret["HQxTaskBalloon_UpdateDisplayName"] = "{0} update {1}";
            ret["HQxTaskBalloon_LinkText"] = "Click to install";
            ret["HQxTaskBalloon_LinkTextDefault"] = "Click to open";

            ret["HQxNotifyWindow_UpdateReadyTitle"] = "Update Available";
            ret["HQxNotifyWindow_ChangeListTitle"] = "Change list";
            ret["HQxNotifyWindow_DontNotifyText"] = "Don't notify me again";
            ret["HQxNotifyWindow_CloseButtonText"] = "Postpone";
            ret["HQxNotifyWindow_InstallButtonText"] = "Install";

            ret["HQxConfirmation_Title"] = "Service is busy";
            ret["HQxConfirmation_ServiceBusyMessage"] = "There are operations running that are not complete. If you proceed, any running operations will be cancelled any you will have to start them manually.\r\n\r\nAre you sure you want to proceed?";
            ret["HQxConfirmation_Confirm"] = "Yes";
            ret["HQxConfirmation_Cancel"] = "No";

            ret["HQxMessageBox_Okay"] = "Ok";
            ret["HQxMessageBox_NoUpdateTitle"] = "Software up to date";

            mInternalEnglishStrings = ret;

            return ret;
        }

        /// <summary>
        /// CopyFrom clears the dictionary before adding. The source is itself a dictionary, so its
        /// keys are unique and Add cannot hit a duplicate.
        /// </summary>
        public class StringDictionary : Dictionary<string, string>
        {
            public void CopyFrom(StringDictionary other)
            {
                Clear();

                foreach (var kvp in other)
                {
                    Add(kvp.Key, kvp.Value);
                }
            }


            /// <summary>
            /// This indexer hides the base one only for references typed as StringDictionary.
            /// Through a Dictionary&lt;string, string&gt; reference, a missing key throws
            /// KeyNotFoundException instead. For example, "TaskIcon_Exit" missing from a loaded
            /// table is traced and returns "Exit" from the built-in English.
            /// </summary>
            public new String this[String key]
            {
                get
                {
                    string retStr;

                    if (TryGetValue(key, out retStr))
                    {
                        return retStr;
                    }

                    Trace.WriteLine("Missing Locale key: " + key);
                    return GetEnglishValue(key);
                }
                // The setter adds a new key or overwrites an existing one, as the base indexer
                // does.
                set { base[key] = value; }
            }
        }
    }

    // ReSharper restore InconsistentNaming
}
