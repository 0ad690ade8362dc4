/*
 * Keeps one process-wide set of display strings for the current language and swaps it when the
 * Locale property changes. LoadDataPath reads XML files from a folder and adds a LocaleItem for
 * each valid Locale element. Assigning Locale, directly or through SetLocaleByFullName, refills
 * the shared Strings table from that item's file, or from the built-in English table when the item
 * is the default, unknown or unreadable. The selector then raises PropertyChanged for Locale and
 * Strings and, on most paths, re-reads one text binding on each element that set the
 * UpdateBindings attached property to true. Lookups through the nested StringDictionary fall back
 * to the cached English table and then to the key itself, and DumpEnglishLocaleToFile writes the
 * English table in the Locale/Text layout that the loaders read back.
 */
using System;
using System.Threading;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;

using TaldaVo.Common;

namespace TaldaVo.ConnectLink.Common.Locale
{
    /// <summary>
    /// Singleton reached through Instance; the private constructor means MemberInstance is the only
    /// object ever built. PropertyChanged is raised with the names Locale and Strings, so WPF
    /// bindings that go through either property are re-evaluated after a language switch.
    /// </summary>
    public class LocaleSelector : INotifyPropertyChanged
    {
        /// <summary>
        /// Built by the static field initializer, which runs before the static constructor body, so
        /// that body can already fill in DefaultLocale and Locales on this object.
        /// </summary>
        private static readonly LocaleSelector MemberInstance = new LocaleSelector();

        /// <summary>
        /// Created once and never replaced. Every reload clears and refills this same dictionary,
        /// so code holding the reference returned by Strings sees the new language without fetching
        /// it again.
        /// </summary>
        private readonly StringDictionary _strings;
        /// <summary>
        /// Starts with only DefaultLocale, added by the static constructor. LoadDataPath appends
        /// one item per valid Locale element it finds, and nothing in this class removes items, so
        /// scanning the same folder twice lists the same locales twice.
        /// </summary>
        private readonly ObservableCollection<LocaleItem> _locales;

        /// <summary>
        /// The Locale setter and GenerateDefaultStrings use this object by reference: assigning
        /// exactly this instance selects the built-in English table, and every fallback sets the
        /// current locale back to it. It is a public field, so replacing it changes which item
        /// counts as the default.
        /// </summary>
        public LocaleItem DefaultLocale;

        /// <summary>
        /// Backing field of Locale. GenerateDefaultStrings overwrites it without raising
        /// PropertyChanged, so any path that falls back to English must raise the notifications
        /// itself, as the setter does.
        /// </summary>
        private LocaleItem _locale;
        /// <summary>
        /// Attached bool property, false by default. Setting it to true on a UIElement adds that
        /// element to msUpdateBindings through UpdateBindingsPropertyChanged; setting it back to
        /// false removes it. Registered elements have one binding re-read after a language switch.
        /// </summary>
        public static readonly DependencyProperty UpdateBindingsProperty =
            DependencyProperty.RegisterAttached("UpdateBindings", typeof(bool), typeof(LocaleSelector),
            new PropertyMetadata(false, new PropertyChangedCallback(UpdateBindingsPropertyChanged)));

        /// <summary>
        /// Registry of elements whose bindings are refreshed after a language switch. It holds weak
        /// references, so a registered element that is no longer used elsewhere can still be
        /// garbage collected; entries whose target has died are removed whenever the attached
        /// property changes or a refresh runs. Being static, it is shared by the whole process.
        /// </summary>
        private static List<WeakReference> msUpdateBindings;

        /// <summary>
        /// Sets up the default English locale on the singleton. The order of its three steps
        /// matters: the registry list must exist before Locale is assigned, and DefaultLocale must
        /// be created and listed before the setter compares against it.
        /// </summary>
        static LocaleSelector()
        {
            // Must come first: the Locale assignment below ends in CheckUpdateBindings, which
            // reads Count on this list and would throw a NullReferenceException if the list were
            // still null.
            msUpdateBindings = new List<WeakReference>();
            // Arguments follow the order QuickParseLocaleFile uses: region, language, full name,
            // file name and native name. The full name here is the same one
            // DumpEnglishLocaleToFile writes as the FullName attribute.
            MemberInstance.DefaultLocale = new LocaleItem("us", "en", "English - US", "", "English - US");
            // Listing the default lets the Locale setter find it with Contains and take the branch
            // that copies the built-in English table instead of trying to load a file.
            MemberInstance.Locales.Add(MemberInstance.DefaultLocale);
            // Traced through the setter: the value is not null and differs from the still-null
            // _locale, Locales contains it, and it is DefaultLocale by reference, so
            // GenerateDefaultStrings fills Strings with the English table. Notify finds no
            // subscribers yet, and CheckUpdateBindings returns at once because the registry is
            // empty.
            MemberInstance.Locale = MemberInstance.DefaultLocale;
        }

        /// <summary>
        /// Private so that only the static initializer can create an instance. It only allocates
        /// the two collections; the static constructor fills in the default language and its
        /// strings.
        /// </summary>
        private LocaleSelector()
        {
            _strings = new StringDictionary();
            _locales = new ObservableCollection<LocaleItem>();
        }

        /// <summary>
        /// Returns the single selector. XAML and code reach Strings, Locales and Locale through
        /// this instance, and the static helpers FormatString and GetValue read the same object.
        /// </summary>
        public static LocaleSelector Instance
        {
            get { return MemberInstance; }
        }

        /// <summary>
        /// Always the same dictionary object, whose contents change on a locale switch. Read
        /// through this property's static type, the indexer is the StringDictionary one that falls
        /// back to English, so a missing key produces text instead of a KeyNotFoundException.
        /// </summary>
        public StringDictionary Strings
        {
            get { return _strings; }
        }

        /// <summary>
        /// An ObservableCollection, so a list control bound to it sees each locale as LoadDataPath
        /// appends it.
        /// </summary>
        public ObservableCollection<LocaleItem> Locales
        {
            get { return _locales; }
        }

        /// <summary>
        /// The current language. Reading it returns whatever the last switch settled on, which can
        /// be DefaultLocale even after a different item was assigned, because every fallback path
        /// resets the field to the default.
        /// </summary>
        public LocaleItem Locale
        {
            get { return _locale; }
            // Assigning a locale reloads Strings and notifies listeners. There are three cases: an
            // item Contains does not find is matched to a listed item by FullName or replaced by
            // English; the DefaultLocale instance copies the English table; any other listed item
            // is loaded from its file, which can still fall back to English.
            set
            {
                // Null is ignored, and so is the current object itself, so setting the same
                // instance twice reloads nothing and raises no events. A different object with the
                // same FullName is not stopped here and goes on to be reloaded.
                if (value == null || ReferenceEquals(value, _locale))
                {
                    return;
                }

                // Stored before the checks so LoadLocaleDictionary and the trace message below
                // work on the requested item; the branches may still replace it with a listed item
                // or with DefaultLocale.
                _locale = value;
                // Contains uses LocaleItem's Equals. When it reports no match, the value may still
                // be a separate object describing a language that is already listed, so the loop
                // below looks for a listed item by FullName.
                if (!Locales.Contains(_locale))
                {
                    // Takes the first listed item whose FullName equals the requested one,
                    // compared ordinally. For example, a new LocaleItem with FullName French that
                    // Contains did not match resolves to the French item LoadDataPath listed,
                    // together with that item's file name.
                    foreach (var item in Locales)
                    {
                        if (item.FullName == _locale.FullName)
                        {
                            // Swaps in the listed instance so that later ReferenceEquals checks,
                            // including the early return at the top of this setter, compare
                            // against the object stored in Locales.
                            _locale = item;
                            // Reads the listed item's file. On failure the method falls back to
                            // English and sets _locale to DefaultLocale, so the notifications
                            // below report the language actually in use.
                            LoadLocaleDictionary(_locale);
                            Notify("Locale");
                            Notify("Strings");
                            // Returns before the CheckUpdateBindings call at the end of the
                            // setter, so on this path registered elements are not asked to re-read
                            // their bindings; only the PropertyChanged notifications above reach
                            // listeners.
                            return;
                        }
                    }

                    // No listed item has the requested FullName. The message uses the LocaleItem's
                    // ToString text.
                    Trace.WriteLine("No locale data for setting " + _locale + ". Using Default.");
                    // Copies the English table and resets _locale to DefaultLocale, so reading
                    // Locale afterwards returns the default rather than the unknown value that was
                    // assigned.
                    GenerateDefaultStrings();
                }
                else if (ReferenceEquals(_locale, DefaultLocale))
                {
                    GenerateDefaultStrings();
                }
                else
                {
                    // A listed item other than the default: its file replaces the contents of
                    // Strings. If the file cannot be read, the method puts the English table in
                    // place and switches _locale to DefaultLocale.
                    LoadLocaleDictionary(_locale);
                }

                // Raised after Strings is refilled so bindings through Locale see the final item,
                // which may be DefaultLocale after a fallback.
                Notify("Locale");
                // The Strings object itself is unchanged, so this notification is what makes WPF
                // re-read bindings whose path goes through Strings and its indexer.
                Notify("Strings");
                // Covers elements registered through UpdateBindings: one text or content binding
                // on each is pulled again from its source so it shows the new language.
                CheckUpdateBindings();
            }
        }

        /// <param name="dataPath">The directory containing locale XML files</param>
        public void LoadDataPath(string dataPath)
        {
            // Scans one folder for locale files and appends their locales to Locales. An error
            // listing the folder, such as a missing directory or an invalid path, is logged by the
            // outer catch and leaves Locales unchanged; an error in one file is logged by the
            // inner catch and the remaining files are still read.
            try
            {
                //Scan directory and load all XML settings files into a dictionary
                var textFiles = Directory.GetFiles(dataPath, "*.xml");
                // Directory.GetFiles with a three-letter extension in the pattern also matches
                // longer extensions that begin with those letters, so a file ending in .xmlx is
                // scanned too. Each file is handled on its own, so one unreadable file does not
                // stop the rest.
                foreach (var textFile in textFiles)
                {
                    try
                    {
                        // QuickParseLocaleFile builds its whole list before returning, so a
                        // missing file or malformed XML throws here, inside this file's try block,
                        // rather than later during the loop.
                        var items = QuickParseLocaleFile(textFile);
                        // Items are appended without a duplicate check. Scanning the same folder
                        // twice, or two files naming the same FullName, lists that language twice,
                        // and the Locale setter's FullName search then picks the first one.
                        foreach (var item in items)
                        {
                            Locales.Add(item);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Trace output and a log entry record the failure; nothing from this file
                        // is added.
                        Trace.WriteLine("Error reading locale text setting. " + exc.Message);
                        var classLogger = new ClassLogger(LoggingLibrary.HqGeneralLogging, "LocaleSelector");
                        classLogger.CreateLogEntry(exc, "LoadDataPath", "caught exception reading locale text setting");
                    }
                }
            }
            catch (Exception exc)
            {
                // Reached when the folder itself cannot be listed, for example for a null, empty
                // or missing path.
                var classLogger = new ClassLogger(LoggingLibrary.HqGeneralLogging, "LocaleSelector");
                classLogger.CreateLogEntry(exc, "LoadDataPath", "caught exception loading locale data " + dataPath);
            }
        }

        /// <summary>
        /// Used internally for synchronizing the default English text between the hard-coded C# strings and data strings.
        /// </summary>
        /// <param name="file"></param>
        public void DumpEnglishLocaleToFile(string file)
        {
            // Fills _strings with the English table before writing it. This also makes
            // DefaultLocale current without raising PropertyChanged, so calling this method while
            // another language is active leaves the selector in English with no notification to
            // bound elements.
            GenerateDefaultStrings();
            
            // No XmlResolver is set here because the document is only built in memory and saved,
            // never loaded.
            var doc = new XmlDocument();
            // Declares UTF-8, so non-ASCII characters in values, such as the typographic
            // apostrophe in one tooltip, are saved as they are.
            var decl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(decl);
            
            // The root element's name is not checked by the loaders: LoadLocaleDictionary and
            // QuickParseLocaleFile both search for Locale elements at any depth.
            XmlNode root = doc.CreateElement("LocaleDatabase");
            doc.AppendChild(root);
            
            // Language, Region and FullName mirror DefaultLocale. No NativeName attribute is
            // written, so if QuickParseLocaleFile reads this file back, the native name becomes
            // the FullName in square brackets, [English - US].
            XmlElement eng = doc.CreateElement("Locale");
            eng.SetAttribute("Language", "en");
            eng.SetAttribute("Region", "us");
            eng.SetAttribute("FullName", "English - US");
            root.AppendChild(eng);
            
            // Writes one Text element per key in the dictionary's enumeration order. Each key
            // appears once, since a dictionary cannot hold duplicates; keys assigned more than
            // once in GetEnglishDictionary are written with their last value.
            foreach (var kvp in _strings)
            {
                var item = doc.CreateElement("Text");
                // SetAttribute values are escaped when the document is saved, so values containing
                // double quotes, ampersands or angle brackets come back unchanged when the file is
                // loaded again.
                item.SetAttribute("Name", kvp.Key);
                item.SetAttribute("Value", kvp.Value);
                // The Hash attribute is the string's GetHashCode as decimal text.
                // LoadLocaleDictionary reads only Name and Value, so the hash plays no part in
                // loading.
                item.SetAttribute("Hash", kvp.Value.GetHashCode().ToString());
                eng.AppendChild(item);
            }
            
            // Creates or overwrites the target file. This method has no try block, so an IO error
            // or an invalid path propagates to the caller.
            doc.Save(file);
        }

        /// <summary>
        /// Replaces the contents of Strings with the Text entries of the Locale element in
        /// locale.FileName whose FullName attribute matches. It raises no notifications and does
        /// not set Locale, so callers other than the Locale setter must notify themselves. When the
        /// file cannot be loaded, the English table is copied in and the current locale becomes
        /// DefaultLocale.
        /// </summary>
        public void LoadLocaleDictionary(LocaleItem locale)
        {
            var doc = new XmlDocument();
            // With no resolver, loading does not fetch DTDs or external entities named in the
            // file.
            doc.XmlResolver = null;
            try
            {
                // A missing file, a null or empty FileName, or malformed XML throws here and goes
                // to the outer catch before Strings is touched.
                doc.Load(locale.FileName);
                // Cleared only after the file has parsed. If no matching Locale element exists,
                // the table stays empty; each later lookup then misses, writes a trace line and
                // gets the English text through the StringDictionary indexer.
                _strings.Clear();
                // Selects the first Locale element at any depth whose FullName attribute equals
                // the item's FullName, so one file may hold several locales and only the matching
                // block is read.
                var rootNode = doc.SelectSingleNode("//Locale[@FullName='" + locale.FullName + "']");
                if (rootNode != null)
                {
                    // Only direct children are read; Text elements nested deeper are ignored.
                    foreach (XmlNode node in rootNode.ChildNodes)
                    {
                        try
                        {
                            // Non-element children such as comments fail the name test and are
                            // skipped, and the null check guards node types that carry no
                            // attribute collection.
                            if (node.Name == "Text" && node.Attributes != null)
                            {
                                // A Text element without a Name or Value attribute throws a
                                // NullReferenceException here, which the catch below logs while
                                // the loop moves on to the next node. A repeated Name keeps its
                                // last Value.
                                _strings[node.Attributes["Name"].Value] = node.Attributes["Value"].Value;
                            }
                        }
                        catch (Exception exc)
                        {
                            // One bad entry is logged and skipped; the rest of the locale still
                            // loads.
                            Trace.WriteLine("Error reading locale text setting. " + exc.Message);
                            var classLogger = new ClassLogger(LoggingLibrary.HqGeneralLogging, "LocaleSelector");
                            classLogger.CreateLogEntry(exc, "LoadLocaleDictionary", "caught exception");
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                // Whole-file failure: after logging, the English table replaces whatever Strings
                // held and _locale is set to DefaultLocale.
                Trace.WriteLine("Error loading locale file: " + locale.FileName + " " + exc.Message);
                var classLogger = new ClassLogger(LoggingLibrary.HqGeneralLogging, "LocaleSelector");
                classLogger.CreateLogEntry(exc, "LoadLocaleDictionary", "caught exception");
                GenerateDefaultStrings();
            }
        }

        /// <summary>
        /// Selects a listed locale by its exact, case-sensitive FullName. It returns true as soon
        /// as a match is assigned, even if loading that item's file falls back to English, and
        /// false when no listed item matches, leaving the current locale unchanged.
        /// </summary>
        public bool SetLocaleByFullName(string fullname)
        {
            foreach (var item in Locales)
            {
                if (item.FullName == fullname)
                {
                    // Goes through the setter, so an item that is already current causes no reload
                    // and no events, yet the method still returns true.
                    this.Locale = item;
                    return true;
                }
            }
            // No listed item matched; Strings and Locale are left as they were.
            return false;
        }

        /// <summary>
        /// Get the locale items defined in the given locale text file.
        /// </summary>
        private IEnumerable<LocaleItem> QuickParseLocaleFile(string fileName)
        {
            // Reads only the Locale elements' attributes from one file and returns a LocaleItem
            // for each element that has both a Language and a FullName; the Text entries are not
            // read until that locale is selected. A null or empty file name raises
            // ArgumentNullException.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // A path that does not exist raises a plain Exception, which LoadDataPath's per-file
            // catch logs.
            if (!File.Exists(fileName))
            {
                throw new Exception("File does not exist");
            }

            // A capacity of one is only the starting size; the list grows when a file holds more
            // than one Locale element.
            var list = new List<LocaleItem>(1);

            var doc = new XmlDocument();
            // As in LoadLocaleDictionary, DTDs and external entities referenced by the file are
            // not fetched.
            doc.XmlResolver = null;
            // Malformed XML throws an XmlException from here to the caller.
            doc.Load(fileName);
            // Matches Locale elements at any depth, so the root element may have any name.
            var nodeList = doc.SelectNodes("//Locale");
            // With no Locale elements the loop does nothing and an empty list is returned.
            if (nodeList != null)
                foreach (XmlNode node in nodeList)
                {
                    // Element nodes always have an attribute collection; the check guards the
                    // nullable property.
                    if (node.Attributes != null)
                    {
                        // Region is optional and defaults to an empty string. Language and
                        // FullName default to null so the validity check below can reject them.
                        var region = node.Attributes["Region"] != null ? node.Attributes["Region"].Value : "";
                        var lang = node.Attributes["Language"] != null ? node.Attributes["Language"].Value : null;
                        var name = node.Attributes["FullName"] != null ? node.Attributes["FullName"].Value : null;
                        // A missing NativeName falls back to the FullName in square brackets:
                        // FullName French with no NativeName gives [French]. If FullName is also
                        // missing the result is [], but that entry is rejected below anyway.
                        var native = node.Attributes["NativeName"] != null ? node.Attributes["NativeName"].Value : string.Format("[{0}]", name);

                        // Both language and full name are required; the full name is what the
                        // Locale setter, SetLocaleByFullName and LoadLocaleDictionary match on.
                        // Rejected entries are only traced and logged at Debug severity.
                        if (string.IsNullOrEmpty(lang) || string.IsNullOrEmpty(name))
                        {
                            Trace.WriteLine("Invalid Locale Entry in: " + fileName);
                            var classLogger = new ClassLogger(LoggingLibrary.HqGeneralLogging, "LocaleSelector");
                            classLogger.CreateLogEntry(ErrorSeverity.Debug, "QuickParseLocaleFile", "unable to parse " + fileName);
                        }
                        else
                        {
                            // The item keeps this file name, which LoadLocaleDictionary later
                            // reopens to read the Text entries for this FullName.
                            list.Add(new LocaleItem(region, lang, name, fileName, native));
                        }
                    }
                }

            return list;
        }

        /// <summary>
        /// Restores the built-in English text and makes DefaultLocale current. It raises no events:
        /// the Locale setter notifies on its own, while DumpEnglishLocaleToFile, and
        /// LoadLocaleDictionary's fallback when that method is called directly, leave listeners
        /// uninformed.
        /// </summary>
        private void GenerateDefaultStrings()
        {
            // CopyFrom clears _strings and then copies each pair, so later edits made through
            // Strings never reach the cached English table that serves as fallback.
            _strings.CopyFrom(GetEnglishDictionary());
            // Direct field write that bypasses the setter, so there is no reload loop and no
            // event.
            _locale = DefaultLocale;
        }

        /// <summary>
        /// Looks up a composite format string for the current locale and fills in the values. If
        /// string.Format rejects the pattern, for example when fewer values are supplied than the
        /// placeholders need, the raw looked-up text is returned instead of an exception.
        /// </summary>
        public static string FormatString(string key, params object[] values)
        {
            // Uses the fallback indexer, so a missing key yields the English text or the key
            // itself. A null key is not caught: Dictionary.TryGetValue throws
            // ArgumentNullException before the try block is reached.
            var value = MemberInstance.Strings[key];

            try
            {
                // Example: Not_Enough_Space with the value E gives "There is not enough available
                // free space on drive E to complete the operation." Text without placeholders,
                // such as a key missing everywhere, comes back unchanged.
                return string.Format(value, values);
            }
            catch
            {
                // Example: LoadingJobsDetails is "Loaded {0} of {1} jobs"; called with one value,
                // string.Format throws FormatException and the pattern is returned with both
                // placeholders still in it.
                return value;
            }
        }

        /// <summary>
        /// If possible use FormatString instead of concatenating localized values.
        /// If you do not care about the localized value use this method.
        /// Eg: Use FormatString(format, value) instead of GetValue("pre") + value + GetValue("post")
        /// Eg: Use GetValue(key) instead of "value" because this should be in a localized string
        /// </summary>
        public static string GetValue(string key)
        {
            // Same lookup as Strings[key] on the singleton: the current locale first, then
            // English, then the key text itself.
            return MemberInstance.Strings[key];
        }

        /// <summary>
        /// Get the string regardless of the current locale
        /// dictionary (which may be empty).  Useful when the value
        /// is only being compared to another and never displayed.
        /// </summary>
        public static string GetEnglishValue(string key)
        {
            // The return value is ignored; the call is made for its side effect of filling
            // _internalEnglishStrings, which is read just below.
            if (_internalEnglishStrings == null)
            {
                GetEnglishDictionary();
            }

            string value;
            // Uses the base TryGetValue rather than the StringDictionary indexer, so a missing key
            // neither traces nor recurses back into this method.
            if (_internalEnglishStrings != null && _internalEnglishStrings.TryGetValue(key, out value))
            {
                return value;
            }

            // A key absent from the English table is returned as it is, so GetEnglishValue of an
            // unknown key Foo yields Foo. A key stored with any value, even an empty one, counts
            // as found.
            return key;
        }

        // This is the master string list, the file: en-us.xml is generated from this by the DumpEnglishLocaleToFile function.
        // DO NOT set this class variable directly.  Call GetEnglishDictionary() to insure this has an actual dictionary.
        private static StringDictionary _internalEnglishStrings;

        /// <summary>
        /// Builds the master English dictionary on first use and caches it in "_internalEnglishStrings".
        /// </summary>
        private static StringDictionary GetEnglishDictionary()
        {
            // After the first call the cached table is returned, so the long build below runs once
            // per process. Callers receive the shared instance itself; GenerateDefaultStrings
            // copies out of it rather than exposing it as Strings.
            if (_internalEnglishStrings != null)
            {
                return _internalEnglishStrings;
            }
            // The assignments below go through the StringDictionary indexer, whose setter writes
            // base[key]; a key assigned twice keeps its later value instead of throwing as Add
            // would.
            var strings = new StringDictionary();
            {
                // The square-bracket token is plain text to string.Format, which treats only curly
                // braces as format items, and \r\n\r\n puts a blank line between the two
                // paragraphs.
                strings["Installer_WelcomeDlgDescription"] = "The Setup Wizard will install [ProductName] on your computer. Click Next to continue or Cancel to exit the Setup Wizard.\r\n\r\nIf you have a Galberix DraraRio LT1000 device, please unplug the device from your computer before installing this software.";  // Installer.WelcomeDlgDescription
                strings["Installer_HQ_InstallCompletePlugInLT1000"] = "If you have a Galberix DraraRio LT1000 device, you may plug it in to your computer now.";  // Installer.HQ.InstallCompletePlugInLT1000
                strings["Installer_UnplugLT1000"] = "It appears that your LT1000 device is currently plugged in to this computer.  Please unplug and power off your LT1000 device before continuing this installation.";  // Installer.UnplugLT1000
                strings["AutoRunInstall_Details"] = "This program will install HQ.  Before HQ can be installed, this program will install software that is required for HQ.  Press OK to begin installation.";  // AutoRunInstall.Details
                strings["AutoRunInstall_Title"] = "HQ Setup";  // AutoRunInstall.Title
                // %s is not a .NET format item: FormatString returns this text with %s left in
                // place, whatever values are passed.
                strings["AutoRunInstall_CouldNotFindPath"] = "HQ installer could not locate installation files.  File path %s not found.";  // AutoRunInstall.CouldNotFindPath
                strings["CA_CheckForSquid_LT1000PluggedIn"] = "It appears that your LT1000 device is currently plugged in.  Please power off and unplug your LT1000 device before continuing this installation.";  // CA.CheckForSquid.LT1000PluggedIn
                // Keys may contain spaces, hyphens, parentheses and colons. Matching is ordinal
                // and case-sensitive, so a lookup must pass the key exactly as written.
                strings["English - US"] = "English - US";  // NativeName
                strings["English (US)"] = "English (US)";  // English(US)
                strings["Spanish"] = "Spanish";  // Spanish
                strings["French"] = "French";  // French
                strings["Russian"] = "Russian";  // Russian
                strings["Thai"] = "Thai";  // Thai
                strings["Arabic"] = "Arabic";  // Arabic
                strings["Greek"] = "Greek";  // Greek
                strings["Italian"] = "Italian";  // Italian
                strings["Dutch"] = "Dutch";  // Dutch
                strings["German"] = "German";  // German
                strings["Portuguese (Brazil)"] = "Portuguese (Brazil)";  // Portuguese(Brazil)
                strings["Portuguese"] = "Portuguese";  // Portuguese
                strings["Finnish"] = "Finnish";  // Finnish
                strings["Japanese"] = "Japanese";  // Japanese
                strings["Chinese"] = "Chinese";  // Chinese
                strings["Swedish"] = "Swedish";  // Swedish
                strings["Danish"] = "Danish";  // Danish
                strings["Turkish"] = "Turkish";  // Turkish
                strings["Norwegian"] = "Norwegian";  // Norwegian
                strings["Romanian"] = "Romanian";  // Romanian
                strings["Polish"] = "Polish";  // Polish
                strings["Serbian"] = "Serbian";  // Serbian
                strings["Hungarian"] = "Hungarian";  // Hungarian
                strings["Czech"] = "Czech";  // Czech
                strings["Croatian"] = "Croatian";  // Croatian
                strings["Kazakh"] = "Kazakh";  // Kazakh
                strings["CS1000"] = "CS1000";  // CS1000
                strings["CS10"] = "CS10";  // CS10
                strings["LT1000"] = "LT1000";  // LT1000
                // From C code
                strings["TaldaVo.ConnectLink.Common.ViewType.Large"] = "Large";  // Large
                strings["TaldaVo.ConnectLink.Common.ViewType.Medium"] = "Medium";  // Medium
                strings["TaldaVo.ConnectLink.Common.ViewType.Small"] = "Small";  // Small
                strings["TaldaVo.ConnectLink.Common.DistanceDisplayUnits.Feet"] = "Feet";  // Feet
                strings["TaldaVo.ConnectLink.Common.DistanceDisplayUnits.Inches"] = "Inches";  // Inches
                strings["TaldaVo.ConnectLink.Common.DistanceDisplayUnits.Meters"] = "Meters";  // Meters
                strings["TaldaVo.ConnectLink.Common.DistanceDisplayUnits.Centimeters"] = "Centimeters";  // Centimeters
                strings["TaldaVo.ConnectLink.Common.BookmarkSortType.Distance"] = "Distance";  // Distance
                strings["TaldaVo.ConnectLink.Common.BookmarkSortType.Time"] = "Time";  // Time
                strings["TaldaVo.ConnectLink.Common.DecimalPointPrecision.Zero"] = "Zero";  // Zero
                strings["TaldaVo.ConnectLink.Common.DecimalPointPrecision.One"] = "One";  // One
                strings["TaldaVo.ConnectLink.Common.DecimalPointPrecision.Two"] = "Two";  // Two
                strings["TaldaVo.ConnectLink.Common.DecimalPointPrecision.Three"] = "Three";  // Three
                strings["TaldaVo.ConnectLink.Common.DecimalPointPrecision.Mixed"] = "Mixed";  // Mixed
                strings["TaldaVo.ConnectLink.Common.AddressType.Home"] = "Home";  // Home
                strings["TaldaVo.ConnectLink.Common.AddressType.Business"] = "Business";  // Business
                strings["TaldaVo.ConnectLink.Common.AddressType.Billing"] = "Billing";  // Billing
                strings["TaldaVo.ConnectLink.Common.AddressType.Other"] = "Other";  // Other
                strings["TaldaVo.ConnectLink.Common.WorkspaceType.Default"] = "Default";  // Default
                strings["TaldaVo.ConnectLink.Common.WorkspaceType.Jobs"] = "Jobs";  // Jobs
                strings["TaldaVo.ConnectLink.Common.WorkspaceType.Archive"] = "Archive";  // Archive
                strings["TaldaVo.ConnectLink.Common.WorkspaceType.External"] = "External";  // External
                // The member name and the displayed text need not match; here the text is two
                // words.
                strings["TaldaVo.ConnectLink.Common.WorkspaceType.DataLog"] = "Data Logs";  // DataLog
                strings["TaldaVo.ConnectLink.Common.WorkspaceStatus.Online"] = "Online";  // Online
                strings["TaldaVo.ConnectLink.Common.WorkspaceStatus.Offline"] = "Offline";  // Offline
                strings["TaldaVo.ConnectLink.Common.WorkspaceStatus.ReadOnly"] = "Read-Only";  // ReadOnly
                strings["TaldaVo.ConnectLink.Common.WorkspaceStatus.Removable"] = "Removable";  // Removable
                // From Generic XAML
                strings["ButtonText_Save"] = "Save";  // ButtonText_Save
                strings["ButtonText_SendTestEmail"] = "Send Test Email";  // ButtonText_SendTestEmail
                strings["ButtonText_VerifyTestEmail"] = "Verify Email";  // ButtonText_VerifyTestEmail
                strings["Job"] = "Job";  // Job
                strings["JobDisplayControl_ReportButtonText"] = "Create Report";  // JobDisplayControl.ReportButtonText
                strings["JobDisplayControl_UploadMediaText"] = "Upload Media";  // JobDisplayControl.UploadMediaText
                strings["JobDisplayControl_ReportType"] = "Report Type";  // JobDisplayControl.ReportType
                strings["Settings_Accounts"] = "Accounts";  // Settings.Accounts
                strings["Settings_EmailAddress"] = "Email Address";  // Settings.EmailAddress
                // The apostrophe needs no escaping in the C# literal, and the XML writer handles
                // it when the table is dumped.
                strings["Settings_GmailText1"] = "Don't have a Gmail account?";  // Settings.GmailText1
                // "signupLink span" is style "textBlockLightLink (link to gmail signup)"
                strings["SignupLink"] = "Signup here";  // SignupLink
                strings["Settings_TestEmailText"] = "Press the 'Send Test Email' button below to verify the email client is configured correctly.  This will attempt to send a sample email to the address entered.";  // Settings.TestEmailText
                strings["Settings_VerifyEmailText"] = "Press the 'Verify Email' button below to authorize DraraRio HQ to send email from your account. This will bring up a browser window asking you to login and accept permissions";  // Settings.VerifyEmailText
                strings["Settings_Password"] = "Password";  // Settings.Password
                strings["Settings_ConfirmPassword"] = "Confirm Password";  // Settings.ConfirmPassword
                strings["Settings_PortNumber"] = "Port";  // Settings.PortNumber
                strings["Settings_ServerAddress"] = "Server Address";  // Settings.ServerAddress
                strings["Settings_UseGmail"] = "Configure your Gmail Account";  // Settings.UseGmail
                strings["Settings_UseMapi"] = "Configure Outlook";  // Settings.UseMapi
                strings["Settings_UsePOP"] = "Configure email using an SMTP server";  // Settings.UsePOP
                strings["Settings_UserName"] = "Username";  // Settings.UserName
                strings["Settings_UseSSL"] = "Use SSL";  // Settings.UseSSL
                strings["Validation_Email"] = "Enter a valid email address";  // Validation.Email
                strings["Validation_EmptyField"] = "Field cannot be empty";  // Validation.EmptyField
                strings["Validation_Number"] = "Field must be a number";  // Validation.Number
                strings["Validation_Phone"] = "Field must be a valid phone number";  // Validation.Phone
                strings["Validation_Password"] = "Password must be at least 6 digits";  // Validation.Password
                strings["Validation_Match"] = "Passwords do not match";  // Validation.Match
                // ExportHtmlWindow.xaml
                strings["CaptureSettings"] = "Capture Settings";  // CaptureSettings
                // From VideoSettingsWindow.xaml
                strings["DVDFormatStandard"] = "DVD Format Standard";  // DVDFormatStandard
                // From ContactEditor.xaml
                strings["AddEquipmentItem"] = "Add Equipment";  // AddEquipmentItem
                strings["RemoveEquipmentItem"] = "Remove Equipment";  // RemoveEquipmentItem
                strings["AddContact"] = "Add a new contact";  // AddContact
                strings["AddCustomer"] = "Add a new customer";  // AddCustomer
                strings["AddInspector"] = "Add a new inspector";  // AddInspector
                strings["NewContact"] = "New Contact";  // NewContact
                strings["NewCompany"] = "New Company";  // NewCompany
                strings["ContactEditor"] = "Edit Contact";  // ContactEditor
                strings["ContactViewer"] = "View Contact";  // ContactViewer
                strings["SetDefaultInspector"] = "Set as default inspector";  // SetDefaultInspector
                strings["SetDefaultAddress"] = "Set as default address";  // SetDefaultAddress
                strings["AddressReportText"] = "This is the address that will appear in reports";  // AddressReportText
                strings["RemoveContact"] = "Permanently remove the current contact";  // RemoveContact
                strings["EmptyContactMessage"] = "You have not entered a name for this contact.  Do you want to save the contact with an empty name?";  // EmptyContactMessage
                strings["EmptyContact"] = "Empty contact name";  // EmptyContact
                strings["EmptyCompany"] = "Empty company name";  // EmptyCompany
                strings["Update_InProgressTitle"] = "Update in progress";  // Update_InProgressTitle
                strings["Update_InProgress"] = "Cancelling an update before it is complete can cause unexpected errors. Are you sure you want to cancel the update?";  // Update_InProgress
                // From ContactsManager.xaml
                strings["EditContact"] = "Edit details for the selected contact";  // EditContact
                // Registration - Generic
                strings["SyviVex"] = "HQ";  // SyviVex
                strings["DraraRio"] = "DraraRio";  // DraraRio
                strings["FollowingDevicesOutOfDateSoftware"] = "This device has out of date software.";  // FollowingDevicesOutOfDateSoftware
                strings["FirmwareUpdate_UnableToGetInfo"] = "Unable to get latest software information from the server. Check your Internet connection and try again.";  // FirmwareUpdate_UnableToGetInfo
                strings["FirmwareUpdate_UnableToGetFw"] = "Unable to find latest software information for device. Check your Internet connection and try again.";  // FirmwareUpdate_UnableToGetFw
                // Example: FormatString with a.pkg gives "Package file a.pkg is not a valid zip
                // file.  Please exit and try the device software download again."
                strings["FirmwareUpdate_BadPkgFile"] = "Package file {0} is not a valid zip file.  Please exit and try the device software download again.";  // FirmwareUpdate_BadPkgFile
                // From ConnectLinkLogin.xaml
                strings["RequiredField"] = "Required Field";  // RequiredField
                strings["VisitWebsite"] = "Visit HQ Website";  // VisitWebsite
                strings["VerifyCredentials"] = "Verify Credentials";  // VerifyCredentials
                strings["BadUserName"] = "Username is not valid";  // BadUserName
                strings["BadPwd"] = "Password is not correct";  // BadPwd
                strings["LoginVerificationSucceeded"] = "Username and password have been successfully verified.";  // LoginVerificationSucceeded
                strings["LoginVerificationFailed"] = "Username and password verification failed.";  // LoginVerificationFailed
                // From MultimediaReportFactory.cs
                strings["YouTube_AuthenticationFailed"] = "There was an error authenticating YouTube credentials.";  // YouTube_AuthenticationFailed
                strings["YouTube_AuthenticationSuccess"] = "YouTube credentials successfully authenticated.";  // YouTube_AuthenticationSuccess
                // From Bookmark.cs
                strings["BookmarkSourceUnknown"] = "Unknown";  // BookmarkSourceUnknown
                // From MediaProperties.cs
                strings["MediaInfoUnknown"] = "--";  // MediaInfoUnknown
                // These unit values start with a space, so appending one directly after a number,
                // such as 12 followed by this value, reads "12 KB" without the caller adding a
                // separator.
                strings["Kilobyte_abrev"] = " KB";  // Kilobyte_abrev
                strings["Megabyte_abrev"] = " MB";  // Megabyte_abrev
                strings["Gigabyte_abrev"] = " GB";  // Gigabyte_abrev
                strings["Terabyte_abrev"] = " TB";  // Terabyte_abrev
                // From BookmarkSource.cs
                strings["TaldaVo.ConnectLink.Common.BookmarkSource.OriginalJob"] = "Original Job";  // BookmarkSource.OriginalJob
                strings["TaldaVo.ConnectLink.Common.BookmarkSource.JobEdit"] = "Modified";  // BookmarkSource.JobEdit
                strings["TaldaVo.ConnectLink.Common.BookmarkSource.UserAdded"] = "Imported";  // BookmarkSource.UserAdded
                strings["TaldaVo.ConnectLink.Common.BookmarkSource.Unknown"] = "Unknown";  // BookmarkSource.Unknown
                // AudioPlayerControl.xaml
                strings["SaveClip"] = "Save Clip";  // SaveClip
                // Each placeholder applies the custom numeric format 0.0, one decimal place with
                // rounding: values 3.14 and 10 give "3.1 / 10.0".
                strings["TotalSoundLengthFormatString"] = "{0:0.0} / {1:0.0}";  // TotalSoundLengthFormatString
                strings["ClearAudioNote"] = "Clear audio note";  // ClearAudioNote
                // AudioImageControl.xaml
                strings["AudioImageCreating"] = "Creating PhotoTalk";  // AudioImageCreating
                strings["AudioImageCreate"] = "Create PhotoTalk";  // AudioImageCreate
                strings["AudioImageTitle"] = "PhotoTalk";  // AudioImageTitle
                // BookmarkControl.xaml
                strings["EditTip"] = "Generate new and edit existing media elements";  // EditTip
                strings["Report"] = "Report";  // Report
                strings["MultimediaReportTip"] = "Create reports which can be emailed, printed, uploaded, or burned to DVD";  // MultimediaReportTip
                strings["ViewMediaElement"] = "View options";  // ViewMediaElement
                // From AppUsage.cs
                strings["CurrentAppVersion"] = "Current App Version";  // CurrentAppVersion
                strings["DeploymentVersion"] = "Deployment Version";  // DeploymentVersion
                strings["SoftwareUsed"] = "Additional licensed software utilized by HQ includes the following";  // SoftwareUsed
                // From ExportDialog.cs
                strings["Select_Job"] = "Select Job";  // Select_Job
                // From BookmarkPlaybackControl.xaml
                strings["Image"] = "Image";  // Image
                strings["Video"] = "Video";  // Video
                strings["File"] = "File";  // File
                strings["Undo"] = "Undo";  // Undo
                strings["Redo"] = "Redo";  // Redo
                // From MainWindow.xaml
                strings["Login"] = "Login";  // Login
                strings["Logout"] = "Logout";  // Logout
                strings["Unlock"] = "Sign In";  // Unlock
                strings["Lock"] = "Sign Out";  // Lock
                strings["SignUp"] = "Sign Up";  // SignUp
                strings["None"] = "None";  // None
                strings["Cut"] = "Cut";  // Cut
                // Copy is assigned again with the same text later in this section; the later write
                // replaces this one without changing the value.
                strings["Copy"] = "Copy";  // Copy
                strings["Paste"] = "Paste";  // Paste
                strings["Clear"] = "Clear";  // Clear
                strings["Edit"] = "Edit";  // Edit
                strings["View"] = "View";  // View
                strings["Close"] = "Close";  // Close
                strings["Done"] = "Done";  // Done
                strings["OK"] = "OK";  // OK
                strings["Apply"] = "Apply";  // Apply
                strings["Cancel"] = "Cancel";  // Cancel
                // Cancelled is assigned again in the export section with identical text, so the
                // later write leaves the value as it is.
                strings["Cancelled"] = "Cancelled";  // Cancelled
                strings["Submit"] = "Submit";  // Submit
                strings["Success"] = "Success";  // Success
                strings["Select"] = "Select";  // Select
                strings["Skip"] = "Skip";  // Skip
                strings["SkipAll"] = "Skip All"; // SkipAll
                strings["CancelAll"] = "Cancel All"; // CancelAll
                strings["Add"] = "Add";  // Add
                strings["Password"] = "Password";  // Password
                strings["Saved"] = "Saved";  // Saved
                strings["Revert"] = "Revert";  // Revert
                // Second assignment of Copy; the indexer setter overwrites, and since the text is
                // the same the table is unaffected.
                strings["Copy"] = "Copy";  // Copy
                strings["Link"] = "Link";  // Link
                strings["Move"] = "Move";  // Move
                strings["Warning"] = "Warning";  // Warning
                strings["Back"] = "Back";  // Back
                strings["Forward"] = "Forward";  // Forward
                strings["Remove"] = "Remove";  // Remove
                strings["Browse"] = "Browse";  // Browse
                strings["Send"] = "Send";  // Send
                strings["Please_Wait"] = "Please Wait...";  // Please_Wait
                strings["Yes"] = "Yes";  // Yes
                strings["No"] = "No";  // No
                strings["YesToAll"] = "Yes To All";  // YesToAll
                strings["NoToAll"] = "No To All";  // NoToAll
                strings["Update"] = "Update";  // Update
                strings["Continue"] = "Continue";  // Continue
                strings["Stop"] = "Stop";  // Stop
                strings["RemovableDrive"] = "Removable Drive";  // RemovableDrive
                strings["CloseRecycle"] = "Close and Recycle";  // CloseRecycle
                strings["DontRecycle"] = "Don't Recycle";  // DontRecycle
                strings["Save_To_Folder"] = "Save to folder";  // Save_To_Folder
                strings["Saving_Job"] = "Saving...";  // Saving_Job
                strings["Cancelling"] = "Cancelling...";  // Cancelling
                strings["Job_not_saved"] = "Job has not been saved";  // Job_not_saved
                strings["Not_Enough_Space"] = "There is not enough available free space on drive {0} to complete the operation.";  // Not_Enough_Space
                strings["Refresh"] = "Refresh";  // Refresh
                strings["Error"] = "Error";  // Error
                strings["ChangeLocaleTip"] = "Change Application Language Settings";  // ChangeLocaleTip
                strings["ChangeDistanceUnits"] = "View and edit distance units and precision settings";  // ChangeDistanceUnits
                strings["ChangeDistancePrecision"] = "Change Distance Precision Settings";  // ChangeDistancePrecision
                strings["BookmarkSortTooltip"] = "Change the default bookmark sort type";  // BookmarkSortTooltip
                // Contains a typographic apostrophe rather than an ASCII one; the UTF-8
                // declaration in DumpEnglishLocaleToFile keeps it intact in the dumped file.
                strings["UseDefaultFromatTooltip"] = "Each job has its’ own individual settings for sorting, units and precision. This will apply these settings to existing jobs in addition to newly created ones.";  // UseDefaultFromatTooltip
                strings["Save_Now"] = "Do you want to save it now?";  // Save_Now
                strings["NoSegmentError"] = "The job contains no valid sessions and cannot be opened.  If this job was imported, please try importing it again.";  // NoSegmentError
                strings["MissingWindowError"] = "Job is already loaded, but window could not be found.";  // MissingWindowError
                strings["TooManyOpenError"] = "Please close other Job Windows before opening any more jobs.";  // TooManyOpenError
                strings["InvalidJobError"] = "Job is invalid or could not be found.\r\nPlease try closing all job windows first or restart the application and try again";  // InvalidJobError
                strings["JobOpenThreadError"] = "Cannot call OpenJobWindow from different thread";  // JobOpenThreadError
                strings["ErrorOpeningTitle"] = "Unable to open job";  // ErrorOpeningTitle
                strings["Problem"] = "Problem";  // Problem
                strings["Solution"] = "Solution";  // Solution
                // GenericJobTitle is assigned again in the ConnectLinkWork.cs section with
                // identical text.
                strings["GenericJobTitle"] = "Video Capture Job";  // GenericJobTitle
                strings["ReportJobTitle"] = "Rapid Report Job";  // ReportJobTitle
                strings["GenericReportTitle"] = "Report";   // GenericReportTitle
                strings["TooManyYouTubeTitle"] = "Too many windows open";  // TooManyYouTubeTitle
                strings["TooManyYouTubeMessage"] = "There are too many upload windows open, please close other windows before opening any more. Any active uploads will continue in the background even after the windows have been closed";  // TooManyYouTubeMessage
                strings["ItemModified"] = "Item is modified";  // ItemModified
                strings["ZoomWindow"] = "Zoom to Window";  // ZoomWindow
                strings["ZoomActual"] = "Actual Size";  // ZoomActual
                strings["ZoomPlus"] = "Zoom In";  // ZoomPlus
                strings["ZoomMinus"] = "Zoom Out";  // ZoomMinus
                strings["ImageEffect"] = "Image Effects";  // ImageEffect
                strings["ImagePen"] = "Pen";  // ImagePen
                strings["ImageText"] = "Text";  // ImageText
                strings["ImageFreeTransform"] = "Rotate/Move";  // ImageFreeTransform
                // JobGroupManager.xaml
                strings["DefaultGroup"] = "Default Group";  // DefaultGroup
                strings["White"] = "White";  // White
                strings["Red"] = "Red";  // Red
                strings["Yellow"] = "Yellow";  // Yellow
                strings["Blue"] = "Blue";  // Blue
                strings["Green"] = "Green";  // Green
                strings["Black"] = "Black";  // Black
                strings["ColorOpacity"] = "Opacity";  // ColorOpacity
                // JobGroupManager.cs
                strings["NewGroup"] = "New Group";  // NewGroup
                strings["JobGroupManagerTitle"] = "Job Category Manager";  // JobGroupManagerTitle
                // From JobWindow.xaml
                strings["JobspacePropertiesTitle"] = "Jobspace Properties";  // JobspacePropertiesTitle
                strings["JobPropertiesTitle"] = "Job Properties";  // JobPropertiesTitle
                strings["JobGroupName"] = "Name";  // JobGroupName
                strings["JobGroupColor"] = "Color";  // JobGroupColor
                strings["JobGroupAdd"] = "Add Category";  // JobGroupAdd
                strings["JobGroupEdit"] = "Edit Category";  // JobGroupEdit
                strings["DeleteJobGroup"] = "Delete Category";  // DeleteJobGroup
                strings["EditCategories"] = "Edit Categories...";  // EditCategories
                strings["MessageDeleteJobGroup"] = "Are you sure you want to delete this job category?\r\n\r\nAny jobs currently in this category will be returned to their unassigned default";  // MessageDeleteJobGroup
                strings["PropertiesName"] = "Name:";  // PropertiesName
                strings["PropertiesSource"] = "Source:";  // PropertiesSource
                strings["PropertiesModified"] = "Modified:";  // PropertiesModified
                strings["PropertiesLength"] = "Length:";  // PropertiesLength
                strings["PropertiesSessions"] = "Sessions:";  // PropertiesSessions
                strings["PropertiesBookmarks"] = "Bookmarks:";  // PropertiesBookmarks
                strings["PropertiesSerial"] = "Serial:";  // PropertiesSerial
                strings["PropertiesNickname"] = "Nickname:";  // PropertiesNickname
                strings["PropertiesJobspace"] = "Jobspace:";  // PropertiesJobspace
                strings["PropertiesSize"] = "Size:";          // Size label (for both source device and workspace)
                strings["PropertiesLocation"] = "Path:";      // Path label (for both source device and workspace)
                strings["PropertiesJobs"] = "Jobs:";  // PropertiesJobs
                strings["PropertiesType"] = "Type:";  // PropertiesType
                strings["PropertiesStatus"] = "Status:";  // PropertiesStatus
                strings["PropertiesDrive"] = "Drive Name:";  // PropertiesDrive
                strings["PropertiesFree"] = "Free Space:";  // PropertiesFree
                strings["OpenPathTooltip"] = "Open Location";  // OpenPathTooltip
                // CreateAddressWindow
                strings["Address_Street"] = "Street Address";  // Address.Street
                strings["Address_City"] = "City";  // Address.City
                strings["Postal_Code"] = "Postal Code";  // Postal.Code
                strings["Address_State"] = "State/Region";  // Address.State
                strings["Address_Country"] = "Country";  // Address.Country
                strings["Address_Latitude"] = "GPS Latitude";  // Address.Latitude
                strings["Address_Longitude"] = "GPS Longitude"; // Address.Longitude
                strings["Address_Type"] = "Address Type";  // Address.Type
                strings["Address_MapNotFound"] = "Map not found";  // Address.MapNotFound
                strings["Map"] = "Map";  // Map
                strings["ShowMap"] = "Show Map";  // ShowMap
                strings["TakeSnapshotButton"] = "Photo";  // TakeSnapshotButton
                // From JobStartDialog
                strings["NoteWindow"] = "Note"; // NoteWindow
                strings["PrivateNoteWindow"] = "Private Note"; // PrivateNoteWindow
                // From MediaControl.xaml
                strings["Youtube"] = "YouTube";  // Youtube
                strings["VideoClip"] = "Video Clip";  // VideoClip
                strings["AudioNote"] = "Audio Note";  // AudioNote
                // YouTubeUploadWindow
                strings["YoutubeUploadingTitle"] = "Uploading: ";  // YoutubeUploadingTitle
                strings["YouTubeUploadingMessage"] = "You may close this window and continue working, the video will continue to upload in the background even if the application is closed.";  // YouTubeUploadingMessage
                strings["YoutubeTitle"] = "Address:";  //YoutubeTitle
                strings["YouTubeUploadTooltip"] = "Uploading to YouTube";  // YouTubeUploadTooltip
                strings["UploadingGenericTooltip"] = "Uploading";  // UploadingGenericTooltip
                // From MainWindow.xaml Sort Tooltip
                strings["Size"] = "Size";  // Size
                strings["Time"] = "Time";          // Item label for Time sorting
                // Count is assigned again in the JobWindow.xaml section as "Count " with a
                // trailing space. That later assignment replaces this one, so a lookup of Count
                // returns "Count ", not Distance.
                strings["Count"] = "Distance";     // Item label for Count sorting
                strings["SortTypeToggleTooltip"] = "Toggle between sorting by time and distance";  // SortTypeToggleTooltip
                strings["AddSessionTooltip"] = "Add Session";  // AddSessionTooltip
                strings["AddSession"] = "AddSession"; // AddSession
                strings["PrimarySession"] = "Set as active session"; // PrimarySession
                strings["SortType"] = "Sort Type";     // Tooltip text for sort control
                // From BookmarkControl.xaml
                strings["RemoveSessionTooltip"] = "Deletes a Session";  // RemoveSessionTooltip
                strings["RemoveSession"] = "Delete Session"; // RemoveSession
                strings["PrivateNoteTitle"] = "Private Note:";  // PrivateNoteTitle
                strings["NoteTitle"] = "Note:";  // NoteTitle
                strings["Note"] = "Note";
                strings["IncludeBookmark"] = "Include element in reports";  // IncludeBookmark
                strings["ExcludeBookmark"] = "Exclude element from reports";  // ExcludeBookmark
                strings["PlaybackVolume"] = "Playback Volume";  // PlaybackVolume
                strings["ClipDuration"] = "Clip Duration";  // ClipDuration
                strings["PlaybackRate"] = "Playback Rate";  // PlaybackRate
                strings["BookmarkProperties"] = "Media Properties";  // BookmarkProperties
                strings["MenuBookmarkProperties"] = "Properties";  // MenuBookmarkProperties
                strings["MenuJobMediaExport"] = "Export Job Media";  // MenuJobMediaExport
                strings["BookmarkDelete"] = "Delete";  // BookmarkDelete
                strings["BookmarkSendTo"] = "Send To";  // BookmarkSendTo
                strings["BookmarkSendToEmail"] = "Email";  // BookmarkSendToEmail
                strings["BookmarkSendToFolder"] = "Folder";  // BookmarkSendToFolder
                strings["BookmarkSendToYoutube"] = "YouTube";  // BookmarkSendToYoutube
                strings["BookmarkEdit"] = "Edit Image";  // BookmarkEdit
                // ContactDetailSimple
                strings["Contact_Company"] = "Company";  // Contact.Company
                strings["Contact_Email"] = "Email Address";  // Contact.Email
                strings["Contact_Web"] = "Web Address";  // Contact.Web
                strings["Contact_PhoneNumbers"] = "Phone Numbers";   // Contact.PhoneNumbers
                strings["Contact_Type"] = "Contact Type";  // Contact.Type
                strings["Contact_Industry"] = "Industry";  // Contact.Industry
                strings["Contact_ZipPostal"] = "Zip/Postal Code";  // Contact.ZipPostal
                strings["Contact_PrimaryPhone"] = "Primary Phone";  // Contact.PrimaryPhone
                // ContactManagerDialog.cs
                strings["Title"] = "Title";  // Title
                strings["FirstName"] = "First Name";  // FirstName
                strings["LastName"] = "Last Name";  // LastName
                strings["Business_Title"] = "Business";  // Business_Title
                strings["MobilePhone_Title"] = "Mobile Phone";  // MobilePhone_Title
                strings["Fax_Title"] = "Fax";  // Fax_Title
                strings["HomePhone_Title"] = "Home";  // HomePhone_Title
                strings["Business"] = "Business";  // Business
                strings["Cell"] = "Cell";  // Cell
                strings["Fax"] = "Fax";  // Fax
                // Home is assigned again in the LibraryToolbar.xaml section with the same text.
                strings["Home"] = "Home";  // Home
                strings["Advanced"] = "Advanced";  // Advanced
                strings["Contacts"] = "Customers";
                strings["Inspectors"] = "Inspectors";
                strings["All"] = "All";
                strings["ImportComplete"] = "Import Complete";  // ImportComplete
                // Singular and plural are separate keys and the caller chooses between them;
                // FormatString with 3 on the plural key gives "Successfully imported 3 contacts".
                strings["ImportedSingleContact"] = "Successfully imported {0} contact";  // ImportedSingleContact
                strings["ImportedMultipleContacts"] = "Successfully imported {0} contacts";  // ImportedMultipleContacts
                strings["ImportedNoContacts"] = "No new contacts found to import";  // ImportedNoContacts
                strings["NoImportFile"] = "No import file was found on drive {0}"; // NoImportFile
                strings["UnableToImportContacts"] = "Unable to import"; // UnableToImportContacts
                strings["DeleteContact"] = "Are you sure you want to delete this contact?"; // DeleteContact
                strings["Autofill"] = "Autofill";  // Autofill
                strings["Autofill_Tooltip"] = "Select an inspector to populate the form";  // Autofill.Tooltip
                strings["SelectExportLocation"] = "Select the location for export"; // SelectExportLocation

                // File filters are now stored with the code since they are not translated for international
                strings["ContactImport_Filter"] = "Text files (*.csv)|*.csv|All Files (*.*)|*.*"; // ContactImport_Filter
                strings["AllFiles_Filter"] = "All Files (*.*)|*.*";  // AllFiles_Filter
                // From SettingsManager.cs GridView controls
                strings["Preferences"] = "Preferences";  // Preferences
                strings["Language_Settings"] = "Language";  // Language_Settings  
                strings["Units"] = "Units";  // Units  
                // From SettingsManager.cs
                strings["Restore_Defaults"] = "Restore Defaults";  // Restore_Defaults
                strings["Restore_Original"] = "This will restore all of your settings to the default values.  Are you sure you wish to continue?";  // Restore_Original
                // The placeholder sits inside single quotes, which string.Format leaves as literal
                // text: a section named Video gives "This will restore all of the 'Video' settings
                // to the default values." followed by the question.
                strings["Restore_Message"] = "This will restore all of the '{0}' settings to the default values. Are you sure you wish to continue?";  // Restore_Message
                strings["Settings_Video"] = "Video";  // Settings_Video
                strings["Settings_Overlay"] = "Overlay";
                strings["Settings_Preferences"] = "Preferences";  // Settings_Preferences
                strings["Settings_DVD"] = "DVD";  // Settings_DVD
                strings["Settings_Email"] = "Email";  // Settings_Email
                // From SettingsManager.cs Left Panel
                strings["Information"] = "Information";  // Information
                strings["JobInfo"] = "Job Info";  // JobInfo
                strings["Logo"] = "Logo";  // Logo
                strings["Templates"] = "Templates";  // Templates
                // From SettingsManager.cs Video Panel
                strings["DvdTvFormatStd"] = "Television Format Standard";  // DvdTvFormatStd
                // From SettingsManager.cs Preferences Panel
                strings["Preferences_Languages"] = "Languages";  // Preferences_Languages
                strings["Preferences_SelectLanguage"] = "Select your preferred language";  // Preferences_SelectLanguage
                strings["Preferences_DistanceFormat"] = "Distance Format";  // Preferences_DistanceFormat
                strings["Preferences_SortType"] = "Default bookmark sorting";  // Preferences_SortType
                strings["Preferences_DisplayUnits"] = "Default display units";  // Preferences_DisplayUnits
                strings["Preferences_DisplayPrecision"] = "Default display precision";  // Preferences_DisplayPrecision
                strings["Preferences_SampleDistance"] = "Sample"; // Preferences_SampleDistance
                strings["Preferences_ExampleDistance"] = "Example:"; // Preferences_ExampleDistance
                strings["Preferences_AutoSaveJob"] = "Automatically save open job frequency (Minutes):";  // Preferences_AutoSaveJob
                strings["Preferences_AutostartLT"] = "Open a new job when an LT1000 is plugged in";  // Preferences_AutostartLT
                strings["Preferences_UseFullScreenMode"] = "Use full screen mode automatically on low resolution monitors";  // Preferences_UseFullScreenMode
                strings["Preferences_UseFormatDefault"] = "Apply formatting settings to all jobs";  // Preferences_UseFormatDefault
                strings["Preferences_Value"] = "Value";  // Preferences_Value
                strings["Preferences_Display"] = "Display";  // Preferences_Display
                strings["Preferences_ShowHotGroundMessage"] = "Always show power supply safety warning on startup";  // Preferences_ShowHotGroundMessage
                strings["Preferences_UnitNote"] = "These settings only affect the default units and precision of newly opened jobs, not jobs already created.";  // Preferences_UnitNote
                // From SettingsManager.cs Video Panel
                strings["VideoSettings_Quality"] = "Recording Quality";  // VideoSettings_Quality
                strings["VideoSettings_PlaybackPreferences"] = "Playback Preferences";  // VideoSettings_PlaybackPreferences
                strings["VideoSettings_RecordPreferences"] = "Recording Preferences";  // VideoSettings_RecordPreferences
                strings["VideoSettings_RotateAutolog"] = "Rotate Autolog Video";  // VideoSettings_RotateAutolog
                strings["VideoSettings_RotateUser"] = "Rotate User Video";  // VideoSettings_RotateUser
                strings["VideoSettings_TextOnAutolog"] = "Overlay on Autolog Video";  // VideoSettings_TextOnAutolog
                strings["VideoSettings_TextOnUser"] = "Overlay on  User Video";  // VideoSettings_TextOnUser
                strings["VideoSettings_AutologQuality"] = "Autolog video quality"; // VideoSettings_AutologQuality
                strings["VideoSettings_UserVideoQuality"] = "User video quality";  // VideoSettings_UserVideoQuality
                strings["VideoSettings_UserVideoCodec"] = "User video codec";     // VideoSettings_UserVideoCodec
                strings["VideoSettings_VideoFrameRate"] = "User video frame rate";  // VideoSettings_VideoFrameRate
                strings["VideoSettings_FramesPerSecond"] = "Frames per second";  // VideoSettings_FramesPerSecond
                strings["VideoSettings_Transcoding"] = "Transcoding";  // VideoSettings_Transcoding
                strings["VideoSettings_CameraType"] = "Camera Type"; // VideoSettings_CameraType
                strings["VideoSettings_Low"] = "Low";  // VideoSettings_Low
                strings["VideoSettings_High"] = "High";  // VideoSettings_High
                strings["VideoSettings_RestartOnFull"] = "Start new video when current recording is full";   // VideoSettings_RestartOnFull
                strings["VideoSettings_AutoBuildGraph"] = "Allow HQ to control video codec selection";  // VideoSettings_AutoBuildGraph
                strings["VideoSettings_UseFfdshowForFormats"] = "Use ffdshow codec for these video formats";  // VideoSettings_UseFfdshowForFormats
                // From SettingsManager.cs Video Overlay Panel
                strings["OverlaySettings_Settings"] = "Settings";  // OverlaySettings_Settings
                strings["OverlaySettings_ShowOnOverlay"] = "Show on overlay";  // OverlaySettings_ShowOnOverlay
                strings["OverlaySettings_Count"] = "Count";  // OverlaySettings_Count
                strings["OverlaySettings_Date"] = "Date";  // OverlaySettings_Date
                strings["OverlaySettings_Time"] = "Time";  // OverlaySettings_Time
                strings["OverlaySettings_Placement"] = "Placement";  // OverlaySettings_Placement
                strings["OverlaySettings_PlacementNote"] = "Note: Alignment will slightly differ from actual video placement based on video size, aspect, etc.";  // OverlaySettings_PlacementNote
                // From SettingsManager.cs Formatting Panel
                strings["FormattingSettings_ContactFormat"] = "Contact Format";  // FormattingSettings_ContactFormat
                strings["FormattingSettings_AddressFormat"] = "Address Format";  // FormattingSettings_AddressFormat
                strings["FormattingSettings_Example"] = "Example Contact";  // FormattingSettings_Example
                // From SettingsManager.cs Report Panel
                strings["ReportSettings_Settings"] = "Settings";  // ReportSettings_Settings
                strings["ReportSettings_PaperFormat"] = "Paper Format";  // ReportSettings_PaperFormat
                strings["ReportSettings_UserLogo"] = "User Logo";  // ReportSettings_UserLogo
                strings["ReportSettings_Styling"] = "Styling";  // ReportSettings_Styling
                strings["ReportSettings_Background"] = "Background";  // ReportSettings_Background
                strings["ReportSettings_Preview"] = "Preview"; // ReportSettings_Preview
                strings["ReportSettings_FontColor"] = "Font Color";  // ReportSettings_FontColor
                strings["ReportSettings_Font"] = "Font";  // ReportSettings_Font
                strings["ReportSettings_FontSize"] = "Font Size";  // ReportSettings_Font Size
                strings["ReportSettings_Bold"] = "Bold"; // ReportSettings_Bold
                strings["ReportSettings_Sample"] = "The quick brown fox jumps over the lazy dog.";  // ReportSettings_Sample
                strings["Sessions"] = "Sessions"; // Sessions
                strings["SessionElements"] = "Session Elements";  // SessionElements
                strings["SessionDetails"] = "Session Details"; // SessionDetails
                strings["ReportSettings_Letter"] = "Letter (US)";  // ReportSettings_Letter
                strings["ReportSettings_A4"] = "A4";  // ReportSettings_A4
                // From SettingsManager.cs DVD Report
                strings["DVDSettings_Settings"] = "Settings";  // DVDSettings_Settings
                strings["DVDSettings_Template"] = "Template";  // DVDSettings_Template
                strings["DVDSettings_TemplateName"] = "Template Name";  // DVDSettings_TemplateName
                strings["DVDSettings_TemplateTitle"] = "Enter a name for the template";  // DVDSettings_TemplateTitle
                strings["DVD_Options"] = "DVD Options";  // DVD_Options
                strings["DVD_Video_Quality"] = "DVD Video Quality";  // DVD_Video_Quality
                strings["Menu_Text_Font"] = "Menu Text Font";  // Menu_Text_Font
                strings["Menu_Text_Color"] = "Menu Text Color";  // Menu_Text_Color
                strings["Menu_Highlight_Color"] = "Menu Highlight Color";  // Menu_Highlight_Color
                strings["Menu_Activated_Color"] = "Menu Activated Color";  // Menu_Activated_Color
                strings["Menu_Border_Color"] = "Menu Border Color";  // Menu_Border_Color
                strings["Default_Burner"] = "Default Burner Drive";  // Default_Burner
                strings["Slide_Display_Time"] = "Slide Display Time";  // Slide_Display_Time
                strings["Include_Autolog_Videos"] = "Include Autolog Videos";  // Include_Autolog_Videos
                strings["Display_Job_Overview"] = "Display Job Overview";  // Display_Job_Overview
                strings["Display_Job_Segment_Overview"] = "Display Session Overview";  // Display_Job_Segment_Overview
                strings["Intro_Video"] = "Intro Video";  // Intro_Video
                strings["Menu_Background_Image"] = "Menu Background Image"; // Menu_Background_Image
                strings["Text_Overlay_Font"] = "Text Font";  // Text_Overlay_Font
                strings["Text_Overlay_Color"] = "Text Color";  // Text_Overlay_Color
                strings["Text_Overlay_Bk_Color"] = "Text Background Color";  // Text_Overlay_Bk_Color
                strings["Default"] = "Default"; // Default
                strings["To"] = "To";
                strings["Subject"] = "Subject";
                strings["Attach"] = "Attach";
                strings["Sending_Email"] = "Sending Email...";
                strings["Email_Success"] = "Successfully sent email";
                strings["Email_Cancelled"] = "Email was cancelled"; // Email_Cancelled
                strings["Email_Sending"] = "Sending Email:\r\nThis can take several minutes depending on the size of the attachments"; // Email_Sending
                strings["Email_NoCredentials"] = "Unable to get credentials"; // Email_NoCredentials
                strings["Email_CredentialsSuccess"] = "Successfully obtained credentials"; // Email_CredentialsSuccess
                strings["Email_AlreadySentTitle"] = "Email already sent";  // Email_AlreadySentTitle
                strings["Email_AlreadySentMessage"] = "This email has already been successfully sent.\r\nDo you want to send it again?";  // Email_AlreadySentMessage
                strings["Gmail_SendError"] = "There was a problem sending this email. Please check that Gmail has been authorized for use by DraraRio HQ or reduce the size of attachments.";  // Gmail_SendError
                strings["Gmail_AuthError"] = "There was a problem authorizing your Google account. Please check that DraraRio HQ has permissions to send email.";  // Gmail_AuthError
                strings["Manage_GooglePermissions"] = "Manage Google permissions"; // Manage_GooglePermissions
                strings["Mapi_Success"] = "Email window successfully opened"; // Mapi_Success
                strings["No_Internet"] = "Server did not respond"; // No_Internet
                strings["Email_Opened"] = "Email successfully opened";
                strings["Invalid_Email"] = "Email address is invalid";
                strings["Email_Setup"] = "Email has not been configured"; // Email_Setup
                strings["Email_FailOpen"] = "Unable to open Email";
                strings["Email_ErrorSending"] = "Error sending email: {0}";
                strings["Outlook_NotFound"] = "Error opening mail client, Outlook was not found";
                strings["Outlook_ServerException"] = "Outlook did not respond, please restart HQ and try again";
                strings["Email_OutlookError"] = "An error occurred trying to open Outlook";
                strings["Email_NoRecipient"] = "There must be at least one email recipient";
                strings["Email_AttachmentTooBig"] = "Attachment exceeds size limit of 5mb";
                strings["Email_FileMissing"] = "Unable to find file {0}";
                strings["Setup_Now"] = "Your email has not been configured. You must configure your email account to send email reports to customers from HQ. Would you like to open the preferences window and configure your email now?"; // Setup_Now
                strings["Default_Subject"] = "HQ test email"; // Default_Subject
                strings["Default_Body"] = "Receipt of this email indicates that you have correctly configured your Default account with HQ"; // Default_Body
                strings["Invalid_Field"] = "* Indicates an invalid field"; // Invalid_Field
                strings["Required_Field"] = "* Required Field"; // Required_Field
                strings["Mapi_Settings"] = "Default Email Information"; // Mapi_Settings
                strings["SMTP_Settings"] = "SMTP Information"; // SMTP_Settings
                strings["Gmail_Settings"] = "Gmail Information";
                strings["Email_Saved"] = "Email settings saved"; // Email_Saved
                strings["ConnectLink_Support"] = "HQ Support"; // ConnectLink_Support
                strings["Support_Request"] = "Technical support request"; // Support_Request
                strings["Email_Authorization"] = "Message was not sent:\r\nThe server was unable to authenticate."; // Email_Authorization
                strings["Sending"] = "Sending...";  // Sending
                strings["DefaultEmailDescription"] = "This option will use Microsoft Outlook to send HQ emails"; // DefaultEmailDescription
                strings["PopEmailDescription"] = "This option will let you configure an SMTP server to send email from HQ"; // PopEmailDescription
                strings["GmailDescription"] = "This option will let you use your Gmail account to send email from HQ"; // GmailDescription
                strings["EmailType"] = "Email Type"; // EmailType
                strings["EmailExample"] = "Example: sample@hq.example"; // EmailExample
                strings["EmailYouTube_Caption"] = "YouTube link:\r\n"; // EmailYouTube_Caption
                strings["Email_SendErrorTitle"] = "Email Error"; // Email_SendErrorTitle
                strings["Email_OutlookErrorTitle"] = "Unable to open window"; // Email_OutlookErrorTitle
                strings["Email_OpeningEmail"] = "Opening an email window, please verify that a new email has opened"; // Email_OpeningEmail
                // From SettingsManager.cs Import Panel 
                strings["Job_Settings"] = "General"; // Job_Settings
                strings["Import_Settings"] = "Import";  // Import_Settings
                strings["Preferences_AutoImportNewJobs"] = "Automatically import new Jobs into this JobSpace:";  // Preferences_AutoImportNewJobs
                strings["Preferences_NameNew"] = "Prompt for a Job name when creating new jobs"; // Preferences_NameNew
                strings["Preferences_RenameOnImport"] = "Rename jobs on import";    // Preferences_RenameOnImport
                strings["field_datetime"] = "Job start time"; // field_datetime
                strings["field_customer"] = "Customer name";   // field_customer
                strings["field_equipment"] = "Equipment name";   // field_equipment
                strings["field_address"] = "Street address";   // field_address
                strings["field_UseCustom"] = "Custom name";   // field_UseCustom
                strings["Preferences_ImportWarning"] = "* If the selected naming method is not entered, you will be prompted to select another field or enter another during the import process.";  // Preferences_ImportWarning
                strings["Preferences_RenameMediaWarning"] = "* Please note that using this option will result in longer import times.";    // Preferences_RenameMediaWarning
                strings["Preferences_RenameMediaOnImport"] = "Change media file names to Job name on import";  // Preferences_RenameMediaOnImport
                strings["Enter_JobNameTitle"] = "Job Name"; // Enter_JobNameTitle
                strings["Enter_JobName"] = "Please enter a name for this job";  // Enter_JobName
                strings["Empty_Rename"] = "-not set-"; // Empty_Rename
                strings["RenameSelection_Title"] = "Rename {0}";    // RenameSelection_Title
                strings["RenameSelection_GenericTitle"] = "Rename Jobs";    // RenameSelection_GenericTitle
                strings["RenameSelectionEmpty_Message"] = "The selected naming method '{0}' is empty or invalid, please choose another naming method"; // RenameSelectionEmpty_Message
                strings["RenameSelectionChoice_Message"] = "Please select the media naming method you wish to use for the job"; // RenameSelectionChoice_Message
                strings["RenameSelection_Header"] = "Rename Import"; // RenameSelection_Header
                strings["MenuRenameMediaJob"] = "Rename Job Media";  // MenuRenameMediaJob
                strings["RenameSkip"] = "Skip Rename";  // RenameSkip
                strings["RenameSkipAll"] = "Skip All"; // RenameSkipAll
                // From JobWindow.xaml
                strings["OpenMedia"] = "Open Media Selector";  // OpenMedia
                strings["CloseMedia"] = "Close Media Selector";  // CloseMedia
                strings["OpenJobData"] = "Open Job Data Editor";  // OpenJobData
                strings["CloseJobData"] = "Close Job Data Editor";  // CloseJobData
                strings["JobExpanderOpen"] = "Show Job Navigator";  // JobExpanderOpen
                strings["JobExpanderClose"] = "Hide Job Navigator";  // JobExpanderClose
                // Replaces the earlier Count entry from the sort tooltip section, so the table
                // ends up holding this text with its trailing space.
                strings["Count"] = "Count ";  // Count
                strings["RestoreJob"] = "Restore Job";  // RestoreJob
                strings["RestoreJobToOriginal"] = "Do you want to restore this job to it's original location?"; // RestoreJobToOriginal
                strings["LaunchBrowserError"] = "Could not launch browser window. Please visit: ";  // LaunchBrowserError
                // From ConnectLinkWork.cs
                strings["GenericJobTitle"] = "Video Capture Job";  // GenericJobTitle
                strings["EjectingDrive"] = "Ejecting Drive"; // EjectingDrive
                strings["EjectWarning"] = "All open Jobs from this device will be closed (with a save prompt if needed). Continue with drive ejection?"; // EjectWarning
                strings["CouldNotFindJob"] = "Could not find job"; // CouldNotFindJob
                strings["JobNotFound"] = "Job Not Found";  // JobNotFound
                strings["PleaseSelectJobToLoad"] = "Please select a job to load.";  // PleaseSelectJobToLoad
                // From MainWindow.cs
                strings["AppStartError"] = "Error starting application, try restarting the application or visit website for more help:\r\n"; // AppStartError
                strings["DatabaseVersionError"] = "Database version error: application likely out of date.\r\nFor detailed help, visit website.";  // DatabaseVersionError
                strings["Loading_Media"] = "Loading Media";  // Loading_Media
                // Within one filter pattern, semicolons separate extensions, so this single choice
                // accepts any of the eight listed types.
                strings["VideoImageFileFilters"] = "Video and Image files (*.avi, *.mpg, *.mpeg, *.wmv, *.jpg, *.bmp, *.png, *.gif)|*.avi;*.mpg;*.mpeg;*.wmv;*.jpg;*.bmp;*.png;*.gif";  // VideoImageFileFilters
                // Example: FormatString with 4 gives "Do you really want to delete these 4 jobs?"
                // followed by a blank line and the warning sentence.
                strings["DeleteJobs"] = "Do you really want to delete these {0} jobs?\r\n\r\nThis action is permanent and cannot be undone.";  // DeleteJobs
                strings["DeleteJob"] = "Do you really want to delete this job?\r\n\r\nThis action is permanent and cannot be undone.";  // DeleteJob
                strings["ConfirmRemoveMessage"] = "The job '{0}' could not be recycled or deleted.  Do you want to remove the entry for this job?\r\n\r\nIf this job is offline it will be added again when it becomes available.";  // ConfirmRemoveMessage
                strings["ConfirmRemoveMessageMultiple"] = "The selected {0} jobs could not be recycled or deleted.  Do you want to remove the entries for these jobs?\r\n\r\nIf these jobs are offline they will be added again when they becomes available.";
                strings["EmptyRecycle"] = "Confirm Empty Job Recycle";  // EmptyRecycle
                strings["UnableRecordVideo"] = "Unable to record";  // UnableRecordVideo
                strings["StopAutolog"] = "Standard video and autolog video cannot be recorded at the same time.  Do you want to stop recording autolog video and begin recording standard video?";  // StopAutolog
                strings["StopUserVideo"] = "Autolog video and standard video cannot be recorded at the same time.  Do you want to stop recording standard video and begin recording autolog video?";  // StopUserVideo
                strings["ConfirmSingleRecycle"] = "Do you want to move this job to the recycle folder?";  // ConfirmSingleRecycle
                strings["ConfirmMultipleRecycle"] = "Do you want to move these jobs to the recycle folder?";  // ConfirmMultipleRecycle
                strings["UnableRemoveWorkspace"] = "Unable to remove Job Space";  // UnableRemoveWorkspace
                strings["RemoveWorkspace"] = "Remove Job Space";  // RemoveWorkspace
                strings["RemoveWorkspaceMessage"] = "This will remove the reference to this location from HQ.\r\n\r\nNote: This will not delete the jobs in this Job Space from the drive and the location can be added again at any time. \r\n\r\nAre you sure you wish to continue?";  // RemoveWorkspaceMessage
                strings["ChangeWorkspaceLocation"] = "Change Job Space Location";  // ChangeWorkspaceLocation
                strings["ChangeWorkspaceLocationMessage"] = "This will change the location of this Job Space.\r\n\r\nNote: This operation can take a considerable amount of time to complete depending on the size and number of jobs. \r\n\r\nAreyou sure you wish to continue?";  // ChangeWorkspaceLocationMessage
                // From ConnectLinkBlue.cs
                strings["HotGroundMessage"] = "Running a computer on an AC power supply while connected to a video pipe inspection system is potentially unsafe";  // HotGroundMessage
                // From ConnectLinkGreen.cs start of user video controls
                strings["DontShowAgain"] = "Don't show this message again";  // DontShowAgain
                // From ConnectLinkYellow.cs start of user video controls
                strings["SwitchingControls"] = "The selected device is currently in use. Do you want to stop this recording and make the device available for use in other jobs?";  // SwitchingControls
                // From BookmarkControl.cs (ConnectLinkGreen.cs) start of bookmark controls (for overlays)
                strings["RecordingActive"] = "Recording is active";  // RecordingActive
                strings["NoAudioDevice"] = "No audio device selected";  // NoAudioDevice
                strings["SelectAudioDevice"] = "To record an Audio Note please select an audio device from the audio list";  // SelectAudioDevice
                strings["Shutdown"] = "Shutdown";  // Shutdown
                strings["ShutdownRequest"] = "Device shutdown in";          // LT1000 Shutdown
                strings["TurnLTOffNow"] = "The Device power button was pressed. \r\nDo you want to turn it off now?";  // TurnLTOffNow
                strings["LT1000shutdown"] = "LT1000 battery level is critical";  // LT1000shutdown
                strings["LT1000poweroff"] = "The device will automatically power off soon"; // LT1000poweroff
                // Seconds is assigned again in the MotionOptimizationSettings section with the
                // same lowercase text.
                strings["Seconds"] = "seconds";  // Seconds
                strings["LT1000BatteriesLow"] = "LT1000 Batteries are low";  // LT1000BatteriesLow
                strings["ExternalPower"] = "Plug the unit into external power \r\nor replace the batteries soon";  // ExternalPower
                strings["ConfirmDelete"] = "Confirm Delete";  // ConfirmDelete
                strings["ConfirmRemove"] = "Confirm Removal";     // ConfirmRemove
                strings["DeleteSelectedBookmark"] = "Are you sure you want to delete the selected media?";  // DeleteSelectedBookmark
                // From OpenJob.cs
                strings["JobIsOpen"] = "Job \"{0}\" is open";  // JobIsOpen
                strings["CannotRecycleOpenJob"] = "You cannot move an open job to the recycle folder. What do you want to do?";  // CannotRecycleOpenJob
                strings["LT1000UpdateAvailable"] = "LT1000 software Update available online. Show device manager?"; //LT1000UpdateAvailable
                strings["LT1000UpdateRequired"] = "LT1000 requires a software update before it can be used. Show device manager?"; //LT1000UpdateRequired
                strings["SkipFutureChecks"] = "Skip future checks"; //SkipFutureChecks
                strings["RestoreOriginalLocation"] = "Do you want to restore this job to it's original location?";  // RestoreOriginalLocation
                // RestoreJob already holds the same text from the JobWindow.xaml section; this
                // write leaves the value unchanged.
                strings["RestoreJob"] = "Restore Job";  // RestoreJob
                strings["CannotRename"] = "Cannot Rename";  // CannotRename
                strings["OnlyRenameOne"] = "You can only rename one job at a time.";  // OnlyRenameOne
                strings["CannotRenameOpen"] = "Cannot rename a job while it is open. Please close job before renaming.";  // CannotRenameOpen
                strings["ConfirmRecycle"] = "Confirm Recycle"; // ConfirmRecycle
                strings["MoreInformation"] = "More Information";  // MoreInformation
                // The placeholder follows "device" with no space, so the caller supplies any
                // separator: an empty string gives "...setting up the audio device. The device
                // is...", while " Mic" gives "...audio device Mic. The device...".
                strings["AudioError"] = "There was an error setting up the audio device{0}. The device is either currently in use or could not be started";  // AudioError
                strings["AudioErrorTitle"] = "Unable to setup audio device";  // AudioErrorTitle
                // From MainWindow.cs
                strings["AutoImportWorkspace"] = "Automatically Import new jobs to this Job Space?";  // AutoImportWorkspace
                strings["SelectJobFolder"] = "Select Job Folder";  // SelectJobFolder
                strings["InvalidLocationTitle"] = "Invalid Location";  // InvalidLocationTitle
                strings["InvalidJobFolderTitle"] = "Invalid Job folder"; // InvalidJobFolderTitle
                strings["InvalidJobFolder"] = "The folder '{0}' does not contain a valid Job file. Please select another folder."; // InvalidJobFolder
                strings["UnableToImportTitle"] = "Unable to import"; // UnableToImportTitle
                strings["UnableToImport"] = "There was a problem importing the Job from '{0}'. Please select another location to import from."; // UnableToImport
                strings["NoWriteAccess"] = "No Write Access"; // NoWriteAccess
                // From OpenJob.cs
                strings["AudioMuted"] = "Audio is muted"; // AudioMuted
                strings["PromptUnMute"] = "The audio device you have selected is currently muted. Would you like to un-mute the device and record an audio note?"; // PromptUnMute
                strings["UnableRemoveSessionMedia"] = "Cannot delete a session that contains media"; // UnableRemoveSessionMedia
                strings["UnableRemoveLastSession"] = "Unable to remove last session.\r\nJobs must contain at least one session.";  // UnableRemoveLastSession
                strings["UnableToOpenJob"] = "Unable to open job"; // UnableToOpenJob
                strings["NoSessionSelected"] = "No Session is selected"; // NoSessionSelected
                strings["RemoveRecentMessage"] = "The job '{0}' cannot be found, the job may have either been moved or deleted.  Do you want to remove the reference from the recent Job list?"; // RemoveRecentMessage
                strings["JobWindowTitleError"] = "There were one or more errors loading the job"; // JobWindowTitleError
                strings["UnableToAccessClipboard"] = "There was a problem accessing the clipboard. Please close any programs accessing the clipboard and try again."; // UnableToAccessClipboard
                strings["JobExists"] = "Job already imported"; // JobExists
                strings["CreateCopyJob"] = "Another copy of this job already exists within HQ.  Do you want to import another copy of this job?"; // CreateCopyJob
                strings["JobsExist"] = "Jobs already imported"; // JobsExist
                strings["CreateCopyJobs"] = "Other copies of these jobs already exist within HQ.  Do you want to import another copy of these jobs?"; // CreateCopyJobs
                strings["ReadOnlyJob"] = "Read-Only Job"; // ReadOnlyJob
                strings["ReadOnlyMessage"] = "This job is in a read-only state and cannot be modified."; // ReadOnlyMessage
                strings["UnableExport"] = "Unable to export report"; // UnableExport
                // Example: FormatString with 2 GB gives a first line about missing free space and
                // a second line ending "with 2 GB available".
                strings["ExportFullMessage"] = "The destination does not have enough free space to export\r\nPlease choose another destination with {0} available"; // ExportFullMessage
                strings["ExportingReport"] = "Exporting Report"; // ExportingReport
                strings["ReportExists"] = "Report Exists"; // ReportExists
                strings["OverwriteReport"] = "The report you are trying to export already exists at this location.\r\nDo you want to overwrite it?"; // OverwriteReport
                strings["EmailRegistered"] = "This email has already been registered!"; // EmailRegistered
                // From Workspace.cs
                strings["SelectJobSpace"] = "Select Job Space Location";  // SelectJobSpace
                strings["SelectExportFolder"] = "Select export location"; // SelectExportFolder
                strings["InvalidLocation"] = "'{0}' is not a valid location for a Job Space.  Please choose another location.";  // InvalidLocation
                strings["InvalidRootLocation"] = "The drive '{0}' is not a valid Job Space location.  Job Spaces can only be created within folders";  // InvalidRootLocation
                strings["RootAsDriveMessage"] = "If drive '{0}' is set as a Job Space, it will no longer appear as a drive in the import area.\r\n\r\nInstead, if jobs are added on another device, they will appear in this Job Space when the drive is online.\r\n\r\nDo you want to continue?";  // RootAsDriveMessage
                strings["NotRemovableMessage"] = "The drive '{0}' is not a removable device.\r\n\r\nIt is not recommended to use a fixed drive as a Job Space.\r\nPlease choose or create a new folder or select a removable drive";  // NotRemovableMessage
                strings["RootAsDriveTitle"] = "Set Drive as Job Space"; // RootAsDriveTitle
                strings["NotRemovableTitle"] = "Drive is not removable"; // NotRemovableTitle
                strings["JobSpaceToDriveTitle"] = "Set Job Space as Import Drive"; // JobSpaceToDriveTitle
                strings["JobSpaceToDriveMessage"] = "If this Job Space is set to an Import Drive it will no longer be available in the Job Space area.\r\n\r\nOnce the drive is reinserted, it will act like a removable drive and these jobs may need to be imported.\r\n\r\nDo you want to continue?"; // JobSpaceToDriveMessage
                strings["NoRootFound"] = "Unable to determine the root drive at '{0}'.  Please choose another location";  // NoRootFound
                // Two placeholders filled in order: a folder X and a job space Main give "The
                // location 'X' is within the Job Space 'Main'.  Please choose another location".
                strings["ParentIsWorkspace"] = "The location '{0}' is within the Job Space '{1}'.  Please choose another location";  // ParentIsWorkspace
                strings["ChildIsWorkspace"] = "The location '{0}' contains the Job Space '{1}'.  Please choose another location";  // ChildIsWorkspace
                strings["LocationIsWorkspace"] = "The location '{0}' is already assigned to Job Space '{1}'. Please choose another location"; // LocationIsWorkspace
                strings["CDDriveInvalid"] = "The CD drive '{0}' is not a valid location for a workspace.  Please choose another location.";  // CDDriveInvalid
                strings["RemovableInvalid"] = "The removable drive '{0}' is not a valid location for a workspace.  Please choose another location.";  // RemovableInvalid
                strings["InvalidFolderAccess"] = "You do not have write access to folder {0}.  Please choose another location."; // InvalidFolderAccess
                // Example: Main gives "Loading jobs for Main...".
                strings["LoadingWorkspace"] = "Loading jobs for {0}...";  // LoadingWorkspace
                // Two placeholders filled in order: 5 and 20 give "Loaded 5 of 20 jobs".
                strings["LoadingJobsDetails"] = "Loaded {0} of {1} jobs";  // LoadingJobsDetails
                strings["LoadingJobs"] = "Loading Jobs...";  // LoadingJobs
                strings["MarkingJobs"] = "Marking Jobs";  // MarkingJobs
                strings["MarkingJobsCount"] = "Marking Jobs {0} of {1}";  // MarkingJobsText
                strings["UnsynchronizedJobsTitle"] = "Job not synced"; // UnsynchronizedJobsTitle
                strings["UnsyncedJobsMessage"] = "HQ could not import the jobs listed below because they were not fully synced and have errors that cannot be repaired"; // UnsyncedJobMessage
                strings["UnsyncedJobsResyncMessage"] = "To import these jobs, please sync them again to the import location."; // UnsyncedJobsResyncMessage
                strings["UnsyncedFiles"] = "Sync errors"; // UnsyncedFiles
                strings["UnsyncedJobTooltip"] = "This job is incomplete and should be synced again before importing."; // UnsyncedJobTooltip
                strings["NoDriveLetter"] = "'{0}' is not a valid location for a workspace.  There is no drive letter."; // NoDriveLetter
                // From MainWindow.xaml
                strings["MenuFile"] = "_File";  // MenuFile
                strings["MenuEdit"] = "_Edit";  // MenuEdit
                strings["MenuView"] = "_View";  // MenuView
                strings["MenuTools"] = "_Tools";  // MenuTools
                strings["MenuHelp"] = "_Help";  // MenuHelp
                strings["MenuUpdate"] = "_Updates";  // MenuUpdate
                strings["MenuNewJob"] = "_New Job";  // MenuNewFile
                strings["MenuOpenJob"] = "_Open Job";  // MenuOpenFile
                strings["MenuBrowseImport"] = "Browse for Import";  // MenuBrowserImport
                strings["MenuCloseAll"] = "_Close All Jobs";  // MenuCloseAll
                strings["MenuSaveAll"] = "_Save All Jobs";  // MenuSaveAll
                strings["MenuDeleteJob"] = "_Delete Job";  // MenuDeleteJob
                strings["MenuImport"] = "_Import Job";  // MenuImport
                strings["MenuImportAll"] = "Import All";  // MenuImportAll
                // MenuRestore is assigned again later in this section as "Restore Job" without an
                // underscore; that later value replaces this one, so the stored text carries no
                // access key.
                strings["MenuRestore"] = "_Restore Job";  // MenuRestore
                strings["MenuAddWorkspace"] = "Add Job Space";  // MenuAddWorkspace
                strings["MenuRemoveWorkspace"] = "Remove Job Space";  // MenuRemoveWorkspace
                strings["MenuRenameWorkspace"] = "Rename Job Space";  // MenuRenameWorkspace
                strings["MenuChangeWorkspaceLocation"] = "Change Location";  // MenuChangeWorkspaceLocation
                strings["MenuJobspaceProperties"] = "Properties";  // MenuJobspaceProperties
                strings["MenuSetAsDrive"] = "Set as Import Drive";  // MenuSetAsDrive
                strings["MenuSetAsJobSpace"] = "Convert to Job Space"; // MenuSetAsJobSpace
                strings["MenuRemoveAllImported"] = "Delete All Imported";  // MenuRemoveAllImported
                strings["MenuJobProperties"] = "Properties";  // MenuDriveProperties
                strings["MenuJobMarkOpened"] = "Mark as Viewed";  // MenuJobMarkOpened
                strings["MenuJobMarkUnopened"] = "Mark as Unviewed";  // MenuJobMarkUnopened
                strings["MenuChangeNickname"] = "Change Nickname";  // MenuChangeNickname
                strings["MenuRenameSession"] = "Rename Session"; // MenuRenameSession
                strings["MenuIncludeSession"] = "Include Session"; // MenuIncludeSession
                strings["MenuExcludeSession"] = "Exclude Session"; // MenuExcludeSession
                strings["ViewEditSession"] = "Edit session information"; // ViewEditSession
                strings["ViewEditJob"] = "Edit job information"; // ViewEditJob
                strings["MenuQuit"] = "_Quit";  // MenuQuit
                strings["MenuCut"] = "Cut";  // MenuCut
                strings["MenuPaste"] = "Paste";  // MenuPaste
                strings["MenuSelectAll"] = "Select All";  // MenuSelectAll
                strings["MenuCopy"] = "Copy";  // MenuCopy
                strings["MenuSearch"] = "_Search";  // MenuSearch
                strings["MenuSettings"] = "_Settings";  // MenuSettings
                strings["MenuContacts"] = "Contacts";  // MenuContacts
                strings["MenuEject"] = "Eject";  // MenuEject
                strings["MenuDeviceSettings"] = "Device Manager";  // MenuDeviceSettings
                strings["MenuTroubleshooting"] = "Troubleshooting Tools";  // MenuTroubleshooting
                strings["MenuTroubleshootingTooltip"] = "The Troubleshooter will help you configure your video options and the LT1000 device";  // MenuTroubleshootingTooltip
                strings["MenuDBReset"] = "Job Index Recovery Tool";  // MenuDBReset
                strings["MenuDBResetTooltip"] = "This tool is used to rediscover jobs in case there is missing or repetitive data between the Job Space listing and the Job Window";  // MenuDBResetTooltip
                strings["MenuConfigurationTool"] = "Configuration Tool";  // MenuConfigurationTool
                strings["MenuVideoWizard"] = "Video Wizard";  // MenuVideoWizard
                strings["MenuSupportOnline"] = "_Support Online";  // MenuSupportOnline
                strings["MenuHQUpdate"] = "_Update HQ Software";  // MenuHQUpdate
                strings["MenuDeviceUpdate"] = "Update Software for _Device";  // MenuDeviceUpdate
                strings["MenuVersionHistory"] = "View / Download Older Versions";  // MenuVersionHistory
                strings["MenuBugSupport"] = "Send _Bug Report";  // MenuBugSupport
                // The underscore sits inside the word, making d the access key instead of the
                // first letter.
                strings["MenuFeatureRequest"] = "Sen_d Suggestion";  // MenuFeatureRequest
                strings["MenuRegisterForBeta"] = "Register for HQ Beta Releases"; // MenuRegisterForBeta
                strings["MenuAbout"] = "_About";  // MenuAbout
                strings["MenuSave"] = "_Save"; // MenuSave
                strings["MenuClose"] = "Close";    // MenuClose
                strings["MenuEmailPdf"] = "_Email PDF";  // MenuEmailPdf
                strings["MenuPrintReport"] = "_Print Report";  // MenuPrintReport
                strings["MenuExportReport"] = "Export Report"; // MenuExportReport        
                strings["MenuEditJob"] = "_Edit Job";  // MenuEditJob
                strings["MenuCreateReport"] = "Edit _Report";  // MenuCreateReport
                strings["MenuBurnDVD"] = "Burn DVD";  // MenuBurnDVD
                strings["MenuUpload"] = "Upload";  // MenuUpload
                strings["MenuGo"] = "Go";  // MenuGo
                strings["MenuActions"] = "Actions";  // MenuActions
                strings["MenuToggleBookmark"] = "Toggle Selected Element";  // MenuToggleBookmark
                strings["MenuDraraRioLive"] = "DraraRio Live";  // MenuDraraRioLive
                strings["MenuJobInfo"] = "Job Info";  // MenuJobInfo
                strings["MenuSessionInfo"] = "Session Info";  // MenuSessionInfo
                strings["MenuRenameJob"] = "Rename Job";  // MenuRenameJob
                strings["MenuArchive"] = "Archive Job";  // MenuArchive
                // Replaces the earlier MenuRestore text, which had an underscore, with plain text.
                strings["MenuRestore"] = "Restore Job";  // MenuRestore
                strings["MenuRecentJobs"] = "Recent Jobs";  // MenuRecentJobs
                strings["MenuRecoverMedia"] = "Recover Job Media"; // MenuRecoverMedia
                strings["RecoverMediaTitle"] = "Job Media Recovery"; // RecoverMedia.Title
                strings["RecoverMediaMessage"] = "This tool will attempt to add any images or videos contained in the Job folder that are not already included in the Job.\r\n\r\nPlease be aware that this process cannot recover media that has been deleted or removed from the Job folder.  There is also the chance that media such as thumbnails and report images will be added that are duplicates or aren't necessarily intended to be included in the Job\r\n\r\nDo you want to run this utility?"; // RecoverMedia.Message        
                strings["RecoverMediaUnknownResult"] = "Job media has been successfully added to this Job.\r\n\r\nTo keep the added media please make sure to save the Job before closing"; // RecoverMedia.UnknownMessage
                strings["RecoveredMediaResult"] = "Successfully added {0} media items to this Job. \r\n\r\nTo keep these changes please make sure to save the Job before closing"; // RecoverMedia.SuccessCount
                strings["RecoveredMediaNoneResult"] = "No additional media items were found."; // RecoverMedia.NoSuccess
                strings["RecoveredMediaNoneLooseResult"] = "No additional media items were found. \r\nThere were {0} additional files found that were ignored";  // RecoverMedia.NoSuccessIgnored            
                strings["RecoveredMediaSLooseResult"] = "Successfully added {0} media items to this Job.\r\nThere were {1} additional files found that were ignored.\r\n\r\nTo keep these changes please make sure to save the Job before closing"; // RecoverMedia.SuccessCountIgnored         
                strings["RecoverMediaSuccessTitle"] = "Media Recovery Complete"; // RecoverMedia.SuccessTitle
                strings["RecoverMediaErrorTitle"] = "Error Recovering Media"; // RecoverMedia.ErrorTitle
                strings["RecoverMediaErrorMessage"] = "There was an error attempting to add media to the job.  Please make sure that the Job is not opened in read-only or offline mode."; // RecoverMedia.ErrorMessage
                // From SearchJobsWindow.xaml
                strings["Inspection Id:"] = "ID"; // Inspection_Id (jobwindow data (TPIC))     
                strings["Job Name:"] = "Name";  // JobName (job data)
                strings["Modified"] = "Modified";  // Modified (job data)
                strings["Inspection Purpose:"] = "Purpose";  // InstructionPurpose (jobwindow data (TPIC))
                strings["PrivateJobNotes"] = "Private Notes";  // PrivateJobNotes (job data)
                strings["Inspection Type"] = "Type";  // InspectionType (job data)
                strings["PrivateNotesToolTip"] = "Private notes will not appear in reports";  // Inspection_Type (jobwindow data (TPIC))
                strings["Inspection Date:"] = "Date";  // InspectionTime
                strings["ReportDate"] = "Report Date";  // Report Date (jobwindow data (pIC))
                strings["Start Time:"] = "Start Time";  // StartTime
                strings["Original Location:"] = "Original Location";  // OriginalLocation (job data and jobwindow data (TPIC))
                strings["Job Path:"] = "Job Path";  // JobPath (job data)
                strings["Start Time"] = "Start Time";  // StartTime (job data) / Inspection_Starttime (jobwindow data (TPIC))
                strings["DateStartTime"] = "Date and Start Time"; // DateStartTime
                strings["Job Name"] = "Job Name";  // JobName
                strings["Customer"] = "Customer";  // Customer
                strings["Inspector"] = "Inspector";  // Inspector
                strings["Location"] = "Location";  // Location
                strings["Street Address"] = "Street Address";  // Street/Address
                strings["City"] = "City";  // City
                strings["Street"] = "Street";  // Street
                strings["State"] = "State";  // State
                strings["Postal"] = "Postal";  // Postal
                strings["Country"] = "Country";  // Country
                strings["Date Recycled"] = "Date Recycled";  // Recycle Date
                strings["Customer Information"] = "Customer Information"; // CustomerInformation
                strings["RestoreColumnHeaders"] = "Restore Column Headers";  //RestoreColumnHeaders
                strings["ShowColumnHeaders"] = "Show/Hide Column Headers";  // ShowColumnHeaders
                strings["Categorize"] = "Categorize";  // Categorize
                strings["SelectJob"] = "Select Job";  // SelectJob
                strings["JobStatusHeader"] = "Job Status";  //  "Job Status"
                strings["NewImportHeader"] = "New Jobs";    //  "New Jobs"
                strings["SegmentsHeader"] = "Session Count"; //  "Session Count"
                strings["OpenedCountHeader"] = "Opened Count"; //  "Opened Count"
                // From ViewJobDataGrid.xaml
                strings["Title:"] = "Title";  // Inspection_Title (jobwindow data (TPIC))
                strings["Purpose:"] = "Purpose";  // Inspection_Purpose  (jobwindow data (TPIC))
                strings["Recommended Action:"] = "Recommended Action";  // Inspection_Plan (jobwindow data (TPIC))
                strings["Action:"] = "Action";  // Inspection_Reason    (jobwindow data (TPIC))
                strings["Quote:"] = "Quote";  // Inspection_Block (jobwindow data (TPIC))
                strings["Summary:"] = "Summary";  // Inspection_Note (jobwindow data (TPIC))
                strings["End Time:"] = "End Time";  // Inspection_Endtime (jobwindow data (TPIC))
                strings["JobOverview"] = "Job Overview";                       // ViewJobDataGrid
                strings["Inspection Location:"] = "Job Location";              // ViewJobDataGrid
                strings["Customer Information:"] = "Customer Information";     // ViewJobDataGrid
                // Matched ordinally, so lookups must use this key character for character.
                strings["Inpsector Information:"] = "Inspector Information";  // ViewJobDataGrid
                strings["Select Segment:"] = "Select Segment";                 // ViewJobDataGrid
                // ViewEditDataGrid
                strings["Editor"] = "Data Editor";                      // ViewEditDataGrid
                strings["JobDataEditor"] = "Job Information";           // ViewEditDataGrid
                strings["JobData"] = "Job Info";                        // ViewEditDataGrid
                strings["SessionData"] = "Session Info";                // ViewEditDataGrid
                strings["SessionActive"] = "Active Session";            // ViewEditDataGrid
                strings["JobInformation"] = "Job Information";          // ViewEditDataGrid
                strings["SessionInformation"] = "Session Information";  // ViewEditDataGrid
                strings["JobSiteAddress"] = "Job Site Address";             // ViewEditDataGrid
                strings["SessionAddress"] = "Session Address";          // ViewEditDataGrid
                strings["UseCustomerAddress"] = "Use Customer Address";          // ViewEditDataGrid
                strings["CustomerContactInfo"] = "Customer Contact Information";  // ViewEditDataGrid
                strings["InspectorContactInfo"] = "Inspector Contact Information";  // ViewEditDataGrid
                strings["JobCustomerInfo"] = "Job Customer Information";         // ViewEditDataGrid
                strings["JobInspectorInfo"] = "Job Inspector Information";       // ViewEditDataGrid
                strings["SessionCustomerInfo"] = "Session Customer Information";  // ViewEditDataGrid
                strings["SessionInspectorInfo"] = "Session Inspector Information"; // ViewEditDataGrid
                strings["InspectorInfoTooltip"] = "Inspector Information"; // ViewEditDataGrid
                strings["CustomerInfoTooltip"] = "Customer information";  // ViewEditDataGrid
                strings["DataInfoTooltip"] = "General information and site address";  // ViewEditDataGrid
                strings["ClickToAdd"] = "click to add information"; // ViewEditDataGrid
                // From MainWindow.cs MergedText
                strings["Merge"] = "Merge";           // Job tree context menu (select job(s) then right click) and hamburger menu to support merge jobs
                strings["Split"] = "Split";           // Job tree context menu (select job(s) then right click) and hamburger menu to support split job
                strings["MergeJobs"] = "Merge Jobs";  // Multiple Jobs to return a Task to display a view to support merging jobs
                strings["SplitJob"] = "Split Job";   // Job tree context menu (select job) and hamburger menu to support a Task to display a view to support splitting a job
                // MergedSplit in MainWindow.cs
                strings["MergedText"] = " (Merged)";
                strings["MergingJobs"] = "Merging Jobs";
                strings["SplittingJob"] = "Splitting Job";
                strings["UnableToMerge"] = "Unable to merge jobs";
                strings["UnableToSplit"] = "Unable to split jobs";
                strings["ProblemMovingSegments"] = "There was a problem moving one or more of the segments";
                // MergedSplitView in MainWindow.xaml
                strings["MenuSplitMany"] = "Split sessions";
                strings["MenuSplitSingle"] = "Split session";
                strings["MenuSplitNew"] = "Split into one new job";
                strings["MenuMergeTogether"] = "Merge Jobs";
                strings["SelectMergeTarget"] = "Select how you want to merge the selected jobs";
                strings["SelectSplitTarget"] = "Select the type of split you want to perform and the sessions to split from the job";
                strings["MergeSelectJob"] = "Select Job";
                strings["MessageMergeJobs"] = "Do you want to merge the selected jobs into the job '{0}'?";
                strings["MergedJob"] = "New Job";
                strings["MergeToSelected"] = "Merge together into the selected job";
                strings["SplitToIndividual"] = "Split selected sessions into individual jobs";
                strings["MergeToNew"] = "Merge together into a new job";
                strings["SplitToNew"] = "Create a new job from the selected sessions";
                strings["NewJobName"] = "New Job Name";
                // From JobWindow.cs
                strings["Inspector Name:"] = "Inspector Name";  // Inspector_Name (jobwindow data (TPIC))
                strings["Inspector Company:"] = "Inspector Company";  // Inspector_Company (jobwindow data (TPIC))
                // From OpenJob.cs
                strings["DVDIntro"] = "DVD Intro"; // DVDIntro
                strings["DVDMenus"] = "DVD Menus"; // DVDMenus
                strings["DVDSlideshow"] = "Slideshow"; // DVDSlideshow
                strings["DVDVideo"] = "Video";
                strings["DVDNowPlaying"] = "Now Playing...";
                strings["DVDNeedsRefresh"] = "Changes affecting the DVD output have been made.  To update the preview click Refresh";  // DVDNeedsRefresh
                strings["DVDContentCreation"] = "DVD Content Creation"; // DVDContentCreation
                strings["DVDBurnProgress"] = "DVD Burn Progress";  // DVDBurnProgress
                strings["DVDBurnTo"]= "Burn to";  // DVDBurnTo
                // The colon after the placeholder follows the drive letter: E gives "Media
                // containing data was found in drive E:. Please insert a blank DVD."
                strings["DVDNonBlankMedia"] = "Media containing data was found in drive {0}:. Please insert a blank DVD."; //DVDNonBlankMedia
                strings["DVDDvdBurnerNotPresent"] = "DVD drive {0}: is not capable of burning DVD's.";  // DVDDvdBurnerNotPresent
                strings["DVDDeviceNotReady"] = "DVD drive {0}: is not yet ready. Please try again in a few moments.";  // DVDDeviceNotReady
                strings["DVDInvalidMedia"] = "Invalid media was found in drive {0}:. Please insert a blank DVD."; // DVDInvalidMedia
                strings["DVDMediaBusy"] = "DVD drive {0}: is busy or is not yet ready.  Close any applications that may be trying to use the DVD drive and try again in a few moments.";  // DVDMediaBusy
                strings["DVDNoMedia"] = "No media was found in drive {0}:. Please insert a blank DVD."; // DVDNoMedia
                strings["DVDDriveLetter"] = "Invalid media was found in drive {0}:. The media is not writable. Please insert a blank DVD."; // DVDDriveLetter
                strings["DVDProcessError"] = "An error has occurred processing some of the video you included on the DVD. The video bookmarks with problems have been unselected and removed from the DVD report.";  // DVDProcessError
                strings["DVDCancelBurnOnClose"]= "Currently burning a DVD... Cancel burn and close window?";  // DVDCancelBurnOnClose
                strings["DVDSelectEmptyFolder"] = "Please select an empty folder for copying DVD contents to.";  // DVDSelectEmptyFolder
                strings["DVDProcessingContents"] = "Preprocessing DVD contents...";           // DVDProcessingContents
                strings["DVDFormattingMedia"] = "Formatting DVD";                // DVDFormattingMedia
                strings["DVDInitializingHardware"] = "Initializing Hardware";    // DVDInitializingHardware
                strings["DVDCalibrating"] = "Calibrating DVD Recorder";          // DVDCalibrating
                strings["DVDValidatingMedia"] = "Validating Media";              // DVDValidatingMedia
                strings["DVDWriting"] = "Writing DVD";                           // DVDWriting
                strings["DVDWriteComplete"] = "Write Complete";      // DVDWriteComplete
                strings["DVDFinalizingWrite"] = "Finalizing DVD...Please Wait";  // DVDFinalizingWrite
                strings["DVDBurning"] = "Burning DVD...";      // DVDBurning
                strings["DVDSaveToFolder"] = "Save To Folder"; // DVDSaveToFolder
                strings["DVDContentTooLarge"] = "The videos and images you have selected for the report will not fit onto a DVD disc with the current DVD settings."; // DVDContentTooLarge
                strings["DVDContentTooLargeSolution"] = "Unselect media that is not necessary to include on this DVD report.  Lowering the DVD Video Quality Setting will increase the amount of media you can put on a DVD.  If your videos are very large, create video clips and use the clips for your report.  Decreasing the Slide Length will lower the media size if the report contains many photos."; // DVDContentTooLargeSolution
                strings["DVDOpenDVDSettings"] = "Go to DVD Settings"; // DVDOpenDVDSettings
                strings["DVDGenerationError"] = "An error has occurred generating the DVD content.";  // DVDGenerationError. 
                // Two placeholders for used and free space: 3.2 and 1.5 give "Space: 3.2 GB of 4.7
                // GB (1.5 GB free)". The 4.7 is fixed text.
                strings["DVDSpaceUsed_FormatText"]= "Space: {0} GB of 4.7 GB ({1} GB free)";  // DVDSpaceUsed_FormatText
                strings["DVDCancelled"]= "DVD creation was cancelled by the user.";  // DVDCancelled
                strings["DVDSuccess"] = "DVD report was successfully written to disc."; // DVDSuccess
                // From ExportDialog.cs
                strings["DVDGenerateContent"]= "Generating Content"; ;// DVDGenerateContent
                strings["DVDBurnContent"]= "Writing to disc"; ;// DVDBurnContent
                strings["DVDItem"]= "Item";  // DVDItem
                strings["DVDRemainingTime"]= "Remaining Time"; ;// DVDRemainingTime
                strings["DVDBurnSuccess"]= "Burn Complete"; // DVDBurnSuccess
                strings["DVDBurnError"]= "Burn Error"; // DVDBurnError
                strings["DVDImapiError"]= "IMAPI Error"; // DVDImapiError
                strings["DVDBurnCancelled"]= "Burn Cancelled"; // DVDBurnCancelled
                strings["DVDReportError"]= "Content Generation Error"; // DVDReportError
                strings["CalculatingDvdContents"] = "Calculating DVD Contents";
                strings["CalculatingDvdMenus"] = "Calculating DVD Menus";
                // Second write of Cancelled, with the same text as the first, so the value does
                // not change.
                strings["Cancelled"] = "Cancelled";
                strings["CreatingDvdImage"] = "Creating DVD Image";
                strings["DvdImageCreated"] = "DVD Image Creation Complete";
                strings["GeneratingDvdMenus"] = "Generating DVD Menus";
                strings["ImportingDvdMenus"] = "Importing DVD Menus";
                strings["ImportingVideo"] = "Importing Video";
                strings["Initialized"] = "Initialized";
                strings["DvdJobProcessed"] = "DVD Job Processing Complete";
                strings["DvdMenusCreated"] = "Menus Created";
                strings["DvdProcessingJob"] = "Processing Job";
                strings["DvdProcessingSession"] = "Processing Session";
                strings["RenderingDvdMenuBackgrounds"] = "Rendering DVD Menu Backgrounds";
                strings["DvdTitlesProcessed"] = "DVD Titles Processing Complete";
                strings["DvdPreparingAudio"] = "Preparing Audio";
                strings["DvdPreparingSlide"] = "Preparing Slide";
                strings["DvdPreparingVideo"] = "Preparing Video";
                strings["DvdVideoImportComplete"] = "Video Import Complete";           
                // DVDImportControl.xaml strings
                strings["DVDImportStatus"] = "Import Status";                                    // DVDImportStatus
                strings["DVDImportCurrentDrive"]= "Current Drive";                                // CurrentDrive
                strings["DVDImportCurrentDisc"] = "Disc Name";                                   // CurrentDisc
                // The aligned spacing lies outside the string literals and affects neither keys
                // nor values.
                strings["DVDImportDate"]        = "Date";                                        // Date
                strings["DVDImportTime"]        = "Time (24 Hour clock)";                        // Time
                strings["DVDImportImportTitle"]  = "Dvd Import";                                  // ImportTitle
                strings["DVDImportNoDrive"]      = "No drive selected";                           // NoDrive
                strings["DVDImportNoDisc"]     = "No disc loaded";                              // NoDisc
                strings["DVDImportBlankDisk"]    = "The disc is blank. Cannot proceed with import."; // BlankDisk
                strings["DVDImportInvalidDisc"]  = "This disc is not a valid dvd for import.";            // InvalidDisc
                strings["DVDImportNoName"]     = "Please give this job a name before importing";     // NoName
                strings["DVDImportNotEnoughSpace"]="There is not enough space in this workspace, please choose a different workspace for import"; // DVDImportNotEnoughSpace      
                strings["DVDImportImporting"]    = "Importing DVD ...";                           // Importing
                strings["DVDImportWaitingMessage"]= "While waiting for import completion, please add job details."; // WaitingMessage
                strings["DVDImportError"] = "Dvd import error."; // DVDImportError
                strings["DVDImportRipping"]      ="Ripping ...";                                  // Ripping 
                // Example: 2 and 5 give "Ripping title 2 of 5 ...".
                strings["DVDImportRipStatus"]    ="Ripping title {0} of {1} ...";                 // RipStatus
                // The percent sign is literal in a composite format string: 45 gives "45%
                // complete".
                strings["DVDImportPercentComplete"]="{0}% complete";                              // PercentComplete
                strings["DVDImportComplete"]    = "Dvd import complete. Click the 'Done' button when finished editing data."; // ImportComplete
                strings["DVDImportCanceled"]="Dvd import canceled.";                             // ImportCanceled
                strings["DVDImportRippingMessage"]= "Ripping";                                   // RippingMessage
                strings["DVDImportRipInProgress"]= "Ripping in progress. Cancel Ripping or wait until complete before exiting application."; // RipInProgress
                strings["DVDImportFinalizing"]  = "Finalizing Report";                           // Finalizing
                strings["DVDImportFinalized"]   = "Please please click 'Done' button to save imported Job before exiting application."; // Finalized
                strings["DVDImportJobName"]     = "Job Name";                                    // JobName
                strings["DVDImportOptionalData"]    = "Optional Job Data";                       // OptionalData
                strings["DVDImportLocation"]   = "Import Jobspace"; // Location
                strings["Copying Job"] = "Copying Job";
                strings["Moving Job"] = "Moving Job";
                strings["Importing Job"] = "Importing Job";
                strings["Restoring Job"] = "Restoring Job";
                strings["Recycling Job"] = "Recycling Job";
                strings["Deleting Job"] = "Deleting Job";
                strings["Copying Jobs"] = "Copying Jobs";
                strings["CopyingNumJobs"] = "Copying {0} Jobs";
                strings["Moving Jobs"] = "Moving Jobs";
                strings["MovingNumJobs"] = "Moving {0} Jobs";
                strings["Importing Jobs"] = "Importing Jobs";
                strings["ImportingNumJobs"] = "Importing {0} Jobs";
                strings["Restoring Jobs"] = "Restoring Jobs";
                strings["RestoringNumJobs"] = "Restoring {0} Jobs";
                strings["Recycling Jobs"] = "Recycling Jobs";
                strings["RecyclingNumJobs"] = "Recycling {0} Jobs";
                strings["DeletingNumJobs"] = "Deleting {0} Jobs";
                strings["ExportingNumMedia"] = "Exporting {0} Files";
                strings["ExportingMedia"] = "Exporting File";
                strings["Import Successful"] = "Import Successful";
                strings["Successfully Imported"] = "Successfully imported ";
                strings["Recycle Originals"] = "Do you wish to mark these jobs as imported?";            
                // For the search filters
                strings["TaldaVo.ConnectLink.Common.FilterField.JobName"] = "Job Name";
                strings["TaldaVo.ConnectLink.Common.FilterField.JobId"] = "Job ID";
                strings["TaldaVo.ConnectLink.Common.FilterField.JobType"] = "Job Type";
                strings["TaldaVo.ConnectLink.Common.FilterField.JobPurpose"] = "Job Purpose";
                strings["TaldaVo.ConnectLink.Common.FilterField.PrivateNote"] = "Private Notes";
                strings["TaldaVo.ConnectLink.Common.FilterField.InspectionLocation"] = "Job Location";
                strings["TaldaVo.ConnectLink.Common.FilterField.CustomerName"] = "Customer Name";
                strings["TaldaVo.ConnectLink.Common.FilterField.CustomerAddress"] = "Customer Address";
                strings["TaldaVo.ConnectLink.Common.FilterField.InspectorName"] = "Inspector Name";
                strings["TaldaVo.ConnectLink.Common.FilterField.InspectorAddress"] = "Inspector Address";
                strings["TaldaVo.ConnectLink.Common.FilterField.Date"] = "Date";         
                strings["TaldaVo.ConnectLink.Common.FilterOperand.Contains"] = "Contains";
                strings["TaldaVo.ConnectLink.Common.FilterOperand.NotContains"] = "Doesn't contain"; // NotContains
                strings["TaldaVo.ConnectLink.Common.FilterOperand.Equals"] = "Equals";
                strings["TaldaVo.ConnectLink.Common.FilterOperand.NotEqual"] = "Not Equal";
                strings["TaldaVo.ConnectLink.Common.FilterOperand.GreaterThan"] = "Greater Than";
                strings["TaldaVo.ConnectLink.Common.FilterOperand.LessThan"] = "Less Than";
                // From SearchDialogs.cs
                strings["SearchJobsTitle"] = "Search Jobs"; // SearchJobsTitle
                // From SearchJobDashboard.xaml
                strings["SearchResults"] = "Search Results";  // SearchResults
                strings["SpecifyDates"] = "Date Range"; // SpecifyDates
                strings["SearchFrom"] = "From"; // SearchFrom
                strings["SearchJobName"] = "Job Name"; // SearchJobName
                strings["SearchJobId"] = "Job ID";   // SearchJobId
                strings["BasicSearch"] = "Basic Search (fill in one or more fields)"; // BasicSearch
                strings["FullSearch"] = "Full Search"; // FullSearch
                strings["SearchCustomer"] = "Customer"; // SearchCustomer
                strings["SearchInspector"] = "Inspector"; // SearchInspector
                strings["SearchLocation"] = "Location"; // SearchLocation
                strings["SearchAllData"] = "Keyword(s)"; // SearchAllData
                strings["SearchClose"] = "Close"; // SearchClose
                // SearchJobName is written a second time with the same text; the table keeps a
                // single entry.
                strings["SearchJobName"] = "Job Name"; // SearchJobName
                strings["SearchKeyword"] = "Keyword"; // SearchKeyword
                strings["SearchField"] = "Search by specific field"; // SearchField
                strings["SearchAllFields"] = "Search all fields"; // SearchAllFields
                strings["SearchDateRange"] = "Search by start date"; // SearchDateRange
                strings["SearchNoResults"] = "No jobs match your search"; // SearchNoResults
                strings["Find_ProductJobs"] = "Search for Jobs from this Device"; // Find_ProductJobs
                strings["Create_JobFromDevice"] = "Create a new Job with this Device"; // Create_JobFromDevice
                // From ExportDialog.cs -- Needed localized values for application status
                strings["TaldaVo.ConnectLink.Common.ExportOperationType.FileCopy"] = "Copying Files";
                strings["TaldaVo.ConnectLink.Common.ExportOperationType.FlashTranscode"] = "Transcoding To Flash";
                // From JobRepair.xaml
                strings["TaldaVo.ConnectLink.Common.TranscodeMode.Compatibility"] = "Maximize Compatibility - Transcode videos to flash";
                strings["TaldaVo.ConnectLink.Common.TranscodeMode.Performance"]   = "Quicker Exporting - Leave videos in possibly less compatible format";
                // A plus sign separates a nested type from the type that contains it, as in the
                // full names .NET reports for nested types, so these keys keep the
                // full-name-dot-member form.
                strings["TaldaVo.ConnectLink.Common.Reporting.XamlHtmlConverter+XamlConverterStatus.ProcessingXaml"] = "Converting style";
                strings["TaldaVo.ConnectLink.Common.Reporting.XamlHtmlConverter+XamlConverterStatus.WritingFiles"]   = "Writing Files";
                strings["TaldaVo.ConnectLink.Common.Reporting.XamlHtmlConverter+XamlConverterStatus.TranscodingMedia"] = "Transcoding media";
                strings["TaldaVo.ConnectLink.Common.Reporting.XamlHtmlConverter+XamlConverterStatus.Complete"] = "Export complete";
                strings["TaldaVo.ConnectLink.Common.Reporting.XamlHtmlConverter+XamlConverterStatus.Cancelled"] = "Cancelling conversion";
                strings["XamlHtmlConverter.WritingFiles"] = "Writing Files ({0}/{1})";
                strings["XamlHtmlConverter.TranscodingMedia"] = "Transcoding Media ({0}/{1})";
                strings["XamlHtmlConverter.ConvertingStyle"] = "Converting Style";
                strings["XamlHtmlConverter.ExportComplete"] = "Export Complete";
                strings["XamlHtmlConverter.ExportCancelled"] = "Cancelling Export";
                strings["XamlHtmlConverter.ConvertToPdf"] = "Converting to PDF";
                // From SettingsManager.cs
                strings["TaldaVo.ConnectLink.Common.DVDOverview.Beginning"] = "Beginning";
                strings["TaldaVo.ConnectLink.Common.DVDOverview.End"] = "End";
                strings["TaldaVo.ConnectLink.Common.DVDOverview.Both"] = "Both";
                strings["TaldaVo.ConnectLink.Common.DVDOverview.Neither"] = "Neither";
                strings["TaldaVo.ConnectLink.Common.DVDSegmentOverview.Before_Videos"] = "Before Videos";
                strings["TaldaVo.ConnectLink.Common.DVDSegmentOverview.Before_Slideshows"] = "Before Slideshows";
                strings["TaldaVo.ConnectLink.Common.DVDSegmentOverview.Both"] = "Both";
                strings["TaldaVo.ConnectLink.Common.DVDSegmentOverview.Do_Not_Show"] = "Do Not Show";
                // From DvdBurner.cs
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerProgressEventAction.ValidatingMedia"] = "Validating Media";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerProgressEventAction.FormattingMedia"] = "Formatting Media";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerProgressEventAction.InitializingHardware"] = "Initializing";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerProgressEventAction.CalibratingPower"] = "Calibrating";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerProgressEventAction.WritingData"] = "Writing Data";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerProgressEventAction.FinalizingWrite"] = "Finalizing";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerProgressEventAction.WriteComplete"] = "Complete";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerDeviceStatus.DvdBurnerNotPresent"] = "DVD burner not found";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerDeviceStatus.DeviceNotReady"] = "Drive not ready";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerDeviceStatus.NoMedia"] = "Disk not found";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerDeviceStatus.InvalidMedia"] = "Invalid disk";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerDeviceStatus.ReadOnlyMedia"] = "Read-only disk";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerDeviceStatus.ValidMedia"] = "Media found";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerDeviceStatus.NonBlankMedia"] = "Disk not empty";
                strings["TaldaVo.ConnectLink.Common.Video.DvdUtilities.DvdBurner+DvdBurnerDeviceStatus.MediaBusy"] = "Drive not ready";
                // From DvdReport.cs
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.ProcessingJob"] = "Processing Job";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.ProcessingSegment"] = "Processing Segments";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.TranscodingSlide"] = "Transcoding Slide";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.TranscodingVideo"] = "Transcoding Video";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.TranscodingAudio"] = "Transcoding Audio";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.Uninitialized"] = "Initializing";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.Initialized"] = "Initialized";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.Cancelled"] = "Cancelled";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.Error"] = "Error";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.ImportingVideoFile"] = "Importing Video";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.VideoFileImported"] = "Video Imported";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.JobProcessed"] = "Job Processed";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.TitlesProcessed"] = "Titles Processed";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.RenderingMenuBackgrounds"] = "Creating Menus";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.ImportingMenus"] = "Importing Menus";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.CalculatingMenus"] = "Checking Menus";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.GeneratingMenus"] = "Generating Menus";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.MenusCreated"] = "Menus Created";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.CalculatingDvdContents"] = "Checking DVD Contents";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.CreatingDvdImage"] = "Creating DVD Image";
                strings["TaldaVo.ConnectLink.Common.Video.DvdReportMaker+DvdReportProgressStatus.DvdImageCreated"] = "DVD Image Created";
                // From ReportingEnumExtensions.cs
                strings["TaldaVo.ConnectLink.Common.DvdVideoBitRateQuality.Low"] = "Low";
                strings["TaldaVo.ConnectLink.Common.DvdVideoBitRateQuality.Normal"] = "Normal";
                strings["TaldaVo.ConnectLink.Common.DvdVideoBitRateQuality.High"] = "High";
                strings["TaldaVo.ConnectLink.Common.DvdVideoBitRateQuality.VeryHigh"] = "Very High";
                strings["TaldaVo.ConnectLink.Common.HeaderTextStyle.Normal"] = "Normal";
                strings["TaldaVo.ConnectLink.Common.HeaderTextStyle.Small"] = "Small";
                strings["TaldaVo.ConnectLink.Common.HeaderTextStyle.Large"] = "Large";
                strings["TaldaVo.ConnectLink.Common.MediaStyle.None"] = "None";
                strings["TaldaVo.ConnectLink.Common.MediaStyle.Fixed"] = "Fixed";
                strings["TaldaVo.ConnectLink.Common.MediaStyle.Fill"] = "Fill";
                strings["TaldaVo.ConnectLink.Common.GenericTextStyle.Normal"] = "Normal";
                strings["TaldaVo.ConnectLink.Common.GenericTextStyle.Small"] = "Small";
                strings["TaldaVo.ConnectLink.Common.GenericTextStyle.Large"] = "Large";
                strings["TaldaVo.ConnectLink.Common.BookmarkDisplayStyle.Normal"] = "Normal";
                strings["TaldaVo.ConnectLink.Common.BookmarkDisplayStyle.Small"] = "Small";
                strings["TaldaVo.ConnectLink.Common.BookmarkDisplayStyle.Large"] = "Large";
                strings["TaldaVo.ConnectLink.Common.BookmarkDisplayStyle.ExtraLarge"] = "Extra Large";
                strings["TaldaVo.ConnectLink.Common.AddressTextStyle.FirstLast"] = "First, Last";
                strings["TaldaVo.ConnectLink.Common.AddressTextStyle.LastFirst"] = "Last, First";
                strings["TaldaVo.ConnectLink.Common.AddressTextStyle.ShowExtra"] = "Extra Fields";
                strings["TaldaVo.ConnectLink.Common.AddressTextStyle.ShowCompany"] = "Include Company";
                strings["TaldaVo.ConnectLink.Common.DateTextStyle.DayMonthYear"] = "Long Date";
                strings["TaldaVo.ConnectLink.Common.DateTextStyle.MonthDayYear"] = "Short Date";
                strings["TaldaVo.ConnectLink.Common.DateTextStyle.DateFull"] = "Full Date Time";
                strings["TaldaVo.ConnectLink.Common.DateTextStyle.TimeOnly"] = "Time Only";
                // GenericTextStyle Small, Normal and Large were already assigned earlier in this
                // section with the same texts; only ExtraLarge adds a new key.
                strings["TaldaVo.ConnectLink.Common.GenericTextStyle.Small"] = "Small";
                strings["TaldaVo.ConnectLink.Common.GenericTextStyle.Normal"] = "Normal";
                strings["TaldaVo.ConnectLink.Common.GenericTextStyle.Large"] = "Large";
                strings["TaldaVo.ConnectLink.Common.GenericTextStyle.ExtraLarge"] = "Extra Large";
                // HeaderTextStyle Small, Normal and Large likewise repeat earlier entries with
                // identical texts; ExtraLarge is new.
                strings["TaldaVo.ConnectLink.Common.HeaderTextStyle.Small"] = "Small";
                strings["TaldaVo.ConnectLink.Common.HeaderTextStyle.Normal"] = "Normal";
                strings["TaldaVo.ConnectLink.Common.HeaderTextStyle.Large"] = "Large";
                strings["TaldaVo.ConnectLink.Common.HeaderTextStyle.ExtraLarge"] = "Extra Large";
                // From ContactManager.cs
                strings["TaldaVo.ConnectLink.Common.ContactType.Residential"] = "Residential";
                strings["TaldaVo.ConnectLink.Common.ContactType.Commercial"] = "Commercial";
                strings["TaldaVo.ConnectLink.Common.ContactType.Government"] = "Government";
                strings["TaldaVo.ConnectLink.Common.ContactType.Inspector"] = "Inspector";
                // Same text as the LocalVersionFound entry under the SquidFirmwareUpdater prefix,
                // but a different key, so each must be looked up by its own name.
                strings["ConnectLink.Windows.FirmwareUpdater.LocalVersionFound"] = "Device software update(s) on disk: ";
                strings["TaldaVo.ConnectLink.Common.ContactType.Customer"] = "Customer";
                strings["TaldaVo.ConnectLink.Common.ContactType.Other"] = "Other";
                strings["TaldaVo.ConnectLink.Common.ContactType.DefaultInspector"] = "Default Inspector";
                // From SquidFirmwareUpdater.xaml
                strings["ConnectLink.Windows.SquidFirmwareUpdater.DialogTitle"] = "LT1000 Software Update"; // SquidFirmwareUpdater.xaml Dialog title for firmware 
                strings["ConnectLink.Windows.SquidFirmwareUpdater.NoLt1000Connected"] = "No LT1000 device connected";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.OpenManual"] = "Open Manual";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.VersionNotFound"] = "Unknown (server could not be reached)";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.LoadingNewFirmware"] = "Loading new software...";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.FirmwareUpdateErrorOccurred"] = "An error occurred updating the software on your device.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.AreYouSureStopFirmwareUpdate"] = "Are you sure you wish to stop software update?";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.Lt1000NotReady"] = "LT1000 Not Ready";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.Lt1000NotReadyInstructions"] = "Your device is not ready for input.  Please wait a few moments and try again.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.WaitingForReinitialization"] = "LT1000 software update is in progress.\nWaiting for device re-initialization...  This could take up to one minute.  Please be patient.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.FirmwareUpdateComplete"] = "LT1000 software update is complete.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.ErrorFirmwareNotUpdated"] = "An error occurred updating the software on your device.  The software was not updated.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceInBootloaderMode"] = "LT1000 device has been put into bootloader mode.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.ManualDoesNotExist"] = "No manual exists for this version of the software.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.NoDeviceSelected"] = "No device selected.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceConnected"] = "LT1000 device connected.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceConnectedAndFirmwareVersionExceedsUpdate"] = "LT1000 device connected.  Device software version exceeds update version.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceConnectedAndFirmwareCurrent"] = "LT1000 device connected.  Device software is current.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceConnectedAndFirmwareNeedsUpdate"] = "LT1000 device connected and ready to upgrade.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceDisconnected"] = "Please plug in and turn on your LT1000 device now.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.FirmwareDownloadStatusLabel"] = "Device Software Update Server:  ";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.LatestFirmwareVersionLabel"] = "Latest Software Version:  ";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.ReleaseNotesLabel"] = "Release Notes"; // SquidFirmwareUpdater.xaml
                strings["ConnectLink.Windows.SquidFirmwareUpdater.ChooseDeviceToUpdateLabel"] = "Choose LT1000 device for software update";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.UpdateDevice"] = "Update Device";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.WriteFirmware"] = "Write Software";
                // The hash sign is literal text outside the braces: 12345 and 2.1 give a value
                // ending "#12345, Software Version 2.1".
                strings["ConnectLink.Windows.SquidFirmwareUpdater.DeviceDisplayFormatString"] = "LT1000 #{0}, Software Version {1}";
                strings["ConnectLink.Windows.SquidFirmwareUpdater.LocalVersionFound"] = "Device software update(s) on disk: ";
                // Stored with an empty value, so a lookup finds this key and returns that value
                // rather than falling back to the key text.
                strings["ConnectLink.Windows.SquidFirmwareUpdater+Status.NotSet"] = "";// SquidFirmwareUpdater+Status
                strings["ConnectLink.Windows.SquidFirmwareUpdater+Status.InternetNotAvailable"] = "No Internet connection.";
                strings["ConnectLink.Windows.SquidFirmwareUpdater+Status.WebServiceUnreachable"] = "Server updates.example not reachable";
                strings["ConnectLink.Windows.SquidFirmwareUpdater+Status.CheckingFirmware"] = "Checking for newer device software";
                strings["ConnectLink.Windows.SquidFirmwareUpdater+Status.DownloadingReleaseNotes"] = "Downloading release notes";
                strings["ConnectLink.Windows.SquidFirmwareUpdater+Status.DownloadingManual"] = "Downloading manual";
                strings["ConnectLink.Windows.SquidFirmwareUpdater+Status.DownloadingFirmware"] = "Downloading software";
                strings["ConnectLink.Windows.SquidFirmwareUpdater+Status.UnknownError"] = "An unexpected error occurred";
                strings["ConnectLink.Windows.SquidFirmwareUpdater+Status.ReadyToCopy"] = "Ready to copy software";
                strings["ConnectLink.Windows.SquidFirmwareUpdater+Status.CopyingFiles"] = "Copying files";
                // FirmwareUpdater.xaml
                strings["DeviceUpdaterTitle"] = "{0} Updater";
                strings["DeviceNotFound"] = "Device not found";
                strings["DeviceInsufficientSpace"] = "Insufficient space";
                strings["DeviceNotDetected"] = "Unable to detect a unit to update";
                strings["DeviceNotReady"] = "Device not ready";
                strings["DeviceDownloading"]= "Downloading";
                strings["DeviceDownloadingFirmwareVersion"] = "Downloading Firmware version {0}" ;
                strings["DeviceComplete"] = "Complete";
                strings["DeviceCompleteDetails"] = "Download complete";
                strings["DeviceExtracting"] = "Extracting";
                strings["DeviceExtractingDetails"] = "Extracting firmware files";
                strings["DeviceError"] = "Error";
                strings["DeviceVersionError"] = "Version Error";
                strings["DeviceVersionErrorDetails"] = "Unable to find an updated version";
                strings["DeviceErrorDetails"] = "There was an error extracting the software files required for the update.  Please close this window and try again.";
                strings["DeviceExtractionComplete"] = "Software extraction complete";
                strings["DeviceConnected"] = "Device Connected";
                strings["DeviceReady"]= "Ready";
                strings["DeviceConnect"] = "Connect";
                strings["DeviceUpdateDetails"]= "Press update to begin updating the device";
                strings["DeviceProgramming"] = "Programming";
                strings["DeviceCopying"] = "Copying Files";
                strings["DevicePowerNotice"] = "Do not power down or disconnect the device";
                strings["DeviceConnectingDetails"] = "Connecting to device";
                strings["DeviceSuccess"] = "Success";
                strings["DeviceFailed"] = "Programming Failed";
                strings["DeviceExtractFailed"] = "Extraction Failed";
                strings["DeviceExtractFailMessage"] = "One or more files failed to extract correctly.  Please close this window and retry the update.";
                strings["DeviceCopyComplete"] = "Copy Complete";
                strings["DeviceNoConnectionDetails"] = "There was an error attempting to connect to the update server. Check your Internet connection and try again.";
                strings["DeviceNoConnection"] = "No Connection";
                strings["DeviceIncorrectVersionDetails"] = "There was an error attempting to determine the current version of software, please close this window and try again.";
                strings["DeviceIncorrectVersion"] = "Incorrect Version";
                strings["DeviceVerifyFailed"] = "Verification Failed";
                strings["DeviceVerifyFailMessage"] = "An error occurred during the verification process, please close this window and try to update the device again.";
                strings["DeviceVerifying"] = "Verifying";
                strings["DeviceVerifyingDetails"] = "Checking the status of software files";
                strings["DeviceCancelled"] = "Cancelled";
                strings["DeviceCancelledDetails"] = "Download cancelled by user";
                strings["DeviceCancelling"] = "Cancelling...";
                strings["UpdateStatus"] = "Status";
                strings["DeviceSelectUpdate"] = "Select product to update";
                strings["LatestVersion"] = "Latest Version: ";
                strings["CreateSlimContent"] = "Download smaller version";
                strings["CreateRescueDescription"] = "This will download a smaller version of the software. This smaller version may not be compatible with previous versions and in some cases the full download may be necessary.";
                // Example: 3 and 7 give "Downloading 3 of 7".
                strings["Instruction_DownloadText"]= "Downloading {0} of {1}";
                strings["Instruction_WaitText"] = "Please wait, downloading instructions";
                strings["DriveType_NotSupported"] = "Drive format {0} is not supported.  Please select another removable drive.";
                strings["NotSupported"] = "Not Supported";
                strings["NotEnoughSpace"] = "Not Enough Space";
                strings["DriveSpace_Exceeded"] = "There is not enough space available to use this drive, you need at least {0} free space to install this update";
                // From QRingFirmwareUpdater.xaml
                strings["QRingNotReadyInstructions"] = "The device is not ready.  Please wait a few moments and give the device time to initialize.  If the device does not connect within a minute or so a device reset should solve the issue.\r\nTo perform a device reset, please perform the following steps:\r\n\r\n1. Disconnect the USB cable\r\n2. Remove the power sources (external AC adapter or battery, as well as any internal \"D\" cell batteries)\r\n3. Reinsert the power source and press the power button on the device.\r\n4. Reconnect the USB cable.";
                strings["QRingSuccessDetails"] = "The software was successfully programmed with version '{0}'.  To complete the process please perfrm the following steps:\r\n\r\n1. Disconnect the USB cable\r\n2. Remove the AC adapter or batteries.  This includes internal batteries if they are being used.\r\n3. After a few moments, re-insert the AC adapter or battery and press the power button on the device.";
                strings["QRingFailedDetails"] = "There was an error programming the device.  Please disconnect the power and USB connection and try rebooting the device";
                strings["QRingWritingBootloader"] = "Writing Bootloader";
                strings["QRingWritingSoftware"] = "Writing Software";
                strings["QRingBootloaderDetails"] = "The device is currently in bootloader mode and may not have updated correctly.  To attempt to complete the update and return the unit to normal operation please select update to attempt to reload the software";
                strings["QRingNotice"] = "Please note:  After the update has been downloaded to the device, in order to complete the update process all power sources must be removed from the device.  This includes USB connections, external battery or AC adapter, and internal \"D\" cell batteries as well if they are being used.";
                strings["QRingUpdateFailed"] = "Programming Failed";
                strings["QRingUpdateFailMessage"] = "There was an error during the programming of this device.  Please disconnect and reconnect the device and try to update again.";
                // From LocatorFirmwareUpdater.xaml
                strings["LocatorNotice"] = "Please note:  After the update has been downloaded the device must be manually restarted to apply the update";
                strings["LocatorSuccessDetails"] = "The software version '{0}' was successfully copied to the device.  To complete the process please perform the following steps:\r\n\r\n1. Disconnect the USB cable\r\n2. Cycle the device power, turn it on and off by pressing the power button\r\n3. Press the power button once more to begin updating the device\r\n4. Wait for the update process to complete and follow any prompts on the device";
                strings["LocatorFailedDetails"] = "There was an error copying software to the device.  Please disconnect the power and USB connections, reconnect them and try again.";
                strings["LocatorUpdateFailed"] = "Copy Failed";
                strings["LocatorUpdateFailMessage"] = "There was an error during the copy process to this device.  Please disconnect and reconnect the device and try to update again";
                strings["LocatorUpdateDisconnected"] = "Locator not found";
                strings["LocatorUpdateDisconnectedDetails"] = "The device is no longer connected.   Please reconnect the device and try the update again";
                // From LibraryToolbar.xaml
                strings["New"] = "New";
                strings["Open"] = "Open";
                strings["Save"] = "Save";
                strings["Delete"] = "Delete";
                strings["Restore"] = "Restore";
                strings["Empty"] = "Empty";
                strings["Eject"] = "Eject";
                strings["Eject Removable Drive"] = "Eject Removable Drive";
                strings["JobSortMode"] = "Change job sort method";
                strings["Import"] = "Import";
                strings["ImportAll"] = "Import All";
                strings["Search"] = "Find";
                strings["QuickSearchText"] = "Search";
                strings["Settings"] = "Settings";
                strings["Home"] = "Home";
                strings["AddWorkspace"] = "Add";
                strings["RemoveWorkspace"] = "Remove";
                strings["CloseAll"] = "Close";
                strings["Archive"] = "Archive";
                // Two placeholders: 12 and a location name fill the count and the place in "Filter
                // returned 12 Jobs in ...".
                strings["SearchCount"] = "Filter returned {0} Jobs in {1}";
                strings["FullScreen"] = "Full Screen"; // FullScreen
                strings["ExitFullScreen"] = "Exit Fullscreen"; // FullScreen
                strings["JobsToSummaryReportToolTip"] = "Create Summary Report from selected jobs";
                // The shortcut is only part of the text; nothing in this table creates a key
                // binding.
                strings["CutTooltip"] = "Cut (Ctrl+X)";
                strings["CopyTooltip"] = "Copy (Ctrl+C)";
                strings["PasteTooltip"] = "Paste (Ctrl+V)";
                strings["SearchTooltip"] = "Find (Ctrl+F)";
                strings["OpenTooltip"] = "Open Job (Ctrl+O)";
                strings["HomeTooltip"] = "Home (Ctrl+H)";
                strings["NewJobTooltip"] = "New Job (Ctrl+N)";
                strings["SaveTooltip"] = "Save (Ctrl+S)";
                strings["CloseTooltip"] = "Close (Alt+F4)";
                strings["CloseAllTooltip"] = "Close All Jobs (Ctrl+Shift+C)";
                strings["SaveAllToolip"] = "Save All Jobs (Ctrl+Shift+S)";
                strings["DeleteToolip"] = "Delete Job (Delete)";
                strings["AddWorkspaceTooltip"] = "Add Job Space";
                strings["RemoveWorkspaceTooltip"] = "Remove Job Space";
                strings["ArchiveTooltip"] = "Archive Selected Jobs";
                strings["SettingsTooltip"] = "Program Settings";
                strings["ImportTooltip"] = "Import";
                strings["ImportAllTooltip"] = "Import All"; // Single word tooltips
                strings["ConvertToJobSpaceTooltip"] = "Sets this drive as a removable jobspace and it will no longer show up in the import area"; // ConvertToJobSpace
                strings["RemoveImportedTooltip"] = "Permanently delete the selected jobs that have been imported from this drive";
                strings["RemoveAllImportedTooltip"] = "Permanently delete all of the imported jobs from this drive";
                strings["EmptyTooltip"] = "Empty Recycle Folder";
                strings["RestoreTooltip"] = "Restore Job";
                strings["DragTooltip"] = "Drag to rotate";
                strings["PreferencesTooltip"] = "User Preferences";
                strings["DeviceSettingsTooltip"] = "Device Settings: Settings to configure DraraRio devices";
                strings["DVDImportTooltip"] = "DVD Import: Imports a job from a DVD";
                strings["FullScreenTip"] = "Full Screen (F11)";
                strings["ContactsTooltip"] = "Contact Manager";
                strings["PercentTooltip"] = "Issue percentage";
                strings["JointTooltip"] = "Did issue occur at a joint?";
                strings["Clock1Tooltip"] = "First Clock position of the issue (1-12)";
                strings["Clock2Tooltip"] = "Second Clock position of the issue (1-12)";
                strings["AddTemplateTooltip"] = "Create a new template";
                strings["RemoveTemplateTooltip"] = "Delete the selected template";
                strings["LivePreviewTooltip"] = "Click to view live video in the main window";
                strings["LiveHeaderTooltip"] = "Click to expand/collapse the live preview pane";
                strings["PrimarySessionTooltip"] = "Sets this session as the session that new media will be added to";
                strings["PrimarySessionHeader"] = "Set as active session";
                strings["EditImageTooltip"] = "Edit Image";
                strings["DVDSettingsTooltip"] = "DVD Report Settings";
                strings["ReportSettingsTooltip"] = "Standard Report Settings";
                strings["TakeSnapshotTooltip"] = "Take Photo";
                strings["UploadVideoTooltip"] = "Upload to YouTube";
                strings["OpenVideoUploadTooltip"] = "Open video in YouTube";
                strings["OpenYouTubeWindowTooltip"] = "Open YouTube window";
                strings["EmailYouTubeTooltip"] = "Email a link to this video";
                strings["RemoveYouTubeLinkTooltip"] = "Remove the YouTube link from this video clip. This does not remove the video from YouTube.";
                strings["CopyYouTubeLinkTooltip"] = "Copy YouTube link";
                strings["ClipStartTooltip"] = "Set clip start to current play position";
                strings["ClipEndTooltip"] = "Set clip end to current play position";
                strings["ClipSelectAllTooltip"] = "Select All";
                strings["PropertiesTooltip"] = "Properties";
                // IssueTagsTooltip is written again further down in this section with the same
                // text.
                strings["IssueTagsTooltip"] = "Issue Tags";
                strings["SaveClipTooltip"] = "Saves the selected clip as a new video";
                strings["CreatingVideoClip"] = "Creating video clip";
                strings["ClippingVideo"] = "Adding Video";
                strings["CreatingVideoClipMessage"] = "Creating a video clip. Cancel clip or wait until complete before exiting application.";
                strings["ChangeViewTooltip"] = "Change the display view of the bookmarks";
                strings["DistanceDisplayTooltip"] = "Change the distance units and precision of the bookmarks";
                strings["SegmentTooltip"] = "Click to view/edit session information";
                strings["JobTooltip"] = "Click to view/edit job information";
                strings["SegmentIncludeTooltip"] = "Include all session elements in the report";
                strings["SegmentExcludeTooltip"] = "Exclude all session elements from the report";
                strings["FindAddressTooltip"] = "Select Address";
                strings["FindContactTooltip"] = "Select Contact";
                strings["AddContactTooltip"] = "Save this Contact";
                strings["NewContactTooltip"] = "Create New Contact";
                strings["FindInspectorTooltip"] = "Select Inspector";
                strings["AddInspectorTooltip"] = "Save this Inspector";
                strings["NewInspectorTooltip"] = "Create New Inspector";
                strings["EditNotesTooltip"] = "Edit Notes";
                strings["EditPrivateNotesTooltip"] = "Edit private notes";
                strings["MakeVideoClipTooltip"] = "Make Video Clip";
                strings["AudioNoteTooltip"] = "Audio Note";
                // Second write of IssueTagsTooltip; the value stays the same.
                strings["IssueTagsTooltip"] = "Issue Tags";
                strings["PaginatedReportTooltip"] = "Paginated Report";
                strings["DVDReportTooltip"] = "DVD Report";
                strings["UploadReportTooltip"] = "Upload Report";
                strings["EmailPDFTooltip"] = "Email PDF Report";
                strings["PrintReportTooltip"] = "Print Report";
                strings["ExportReportTooltip"] = "Save/Export Report";
                strings["UploadJobTooltip"] = "Upload Job/Media to GALBERIXConnect";
                strings["ShowEmptyFields"] = "Show Empty Fields";  // ViewJobDataGrid
                strings["HideEmptyFields"] = "Hide Empty Fields";  // ViewJobDataGrid
                strings["ConnectReasonForCall"] = "Reason for call";
                strings["ConnectDescription"] = "Description of Work/Recommendation";
                strings["ConnectLogoutWarning"] = "Logging out will cancel all pending uploads.";
                strings["ConnectJobUploaded"] = "Job and Media uploaded to GALBERIXConnect.";
                strings["ConnectVisit"] = "Visit GALBERIXConnect";
                strings["UploadComplete"] = "Upload Complete"; // UploadCompleteWindow
                strings["SelectJobTooltip"] = "Select Job(s)";
                strings["CategorizeTooltip"] = "Categorize";
                strings["SoundRecordTooltip"] = "Start Recording";
                strings["SoundRecordStopTooktip"] = "Stop Recording";
                strings["SoundPlayTooltip"] = "Play audio clip";
                strings["SoundStopTooltip"] = "Stop playback";
                strings["SetDefaultTooltip"] = "Set this contact to automatically be set as the inspector on all new jobs";
                strings["SplitSegmentTooltip"] = "Click to Split Job sessions";
                strings["SegmentHeaderTooltip"] = "Multiple Sessions";
                strings["CountHeaderTooltip"] = "Opened Count";
                strings["NewImportTooltip"] = "Job has not been imported";
                strings["JobOfflineTooltip"] = "Job is offline or doesn't exist at the current location";
                strings["JobLoadedTooltip"] = "Job is currently open";
                strings["JobReadonlyTooltip"] = "Job is read-only and cannot be modified";
                strings["JobUnopenedTooltip"] = "Job is new or recently imported";
                strings["JobHasUploadsTooltip"] = "Job has uploaded media";
                strings["RenameMismatchTooltip"] = "Job media naming does not match the current setting";
                strings["JobInfoOnlyTooltip"] = "This job was retrieved from an external service and contains the general information but does not yet contain a Report or media";
                strings["JobNoImportTooltip"] = "This job was retrieved from an external service and contains general information and a report but does not have the original media";
                strings["JobReportTooltip"] = "This is a job containing a previously emailed report";
                strings["JobReportOnlyTooltip"] = "This job contains an emailed report but does not yet have the original job information or media";
                strings["Drives"] = "Drives";  // Drives
                strings["JobSpace"] = "Job Space";  // JobSpace
                strings["Jobspaces"] = "Job Spaces";  // Jobspaces
                strings["AvailableConnections"] = "Available Connections";  // Available Connections
                strings["FileSystem"] = "File System";  // FileSystem
                strings["JobRecycle"] = "Job Recycle";  // JobRecycle
                strings["JobArchive"] = "Job Archive";  // JobArchive
                strings["LoadingDrives"] = "Loading Drives...";  // Loading_Drives
                strings["LoadingDrive_Error"] ="There was an error loading a removable drive."; // Loading_Error
                strings["EquipmentBag"] = "Equipment Bag";  // Equipment Bag
                strings["LocalComputer"] = "Local Computer";  // Local Computer
                strings["UnknownTreeItem"]="This tab contains no additional information";  // UnknownTreeItem
                strings["JobsTotalCount"]="Total job count"; // JobsTotalCount
                strings["JobsNewCount"]="New job count"; // JobsNewCount
                strings["JobsUnopenedCount"] = "Unviewed job count"; // JobsUnopenedCount
                strings["Jobs"] = "Jobs";  // Jobs
                strings["JobLogsWorkspaceName"] = "Job Logs"; // JobLogsWorkspaceName
                // Starts with a space, so appended to a name such as Main it reads "Main
                // (Offline)".
                strings["WorkspaceOfflineTag"] =" (Offline)";  // Offline Tag
                strings["WorkspaceReadOnlyTag"]=" (Read-Only)"; // ReadOnly Tag
                strings["WorkspaceOffline"]="Job Space Offline"; // WorkspaceOffline
                strings["WorkspaceUnavailable"]="The location of this Job is currently unavailable, please connect the drive or device containing this Job Space to edit this job";
                strings["NoJobSelected"]="No job selected";  // NoJobSelected
                strings["LocationDetails"]="Location Details:";  // LocationDetails
                strings["DriveName"]="Drive Name:";  // DriveName
                strings["DriveSerial"]="Drive Serial:";  // DriveSerial
                strings["DrivePath"]="Job Space Path:";  // DrivePath
                strings["Details"]="Details";  // Details
                strings["OfflineJobspace"]="Offline Jobspace";  // Offline Jobspace
                strings["EquipmentLocker"] = "Equipment Locker";  // EquipmentLocker
                strings["Equipment"] = "Equipment";  // Equipment
                strings["EquipmentDetails"] = "Equipment Details" ;  // EquipmentDetails
                strings["AddProductTooltip"] = "Add product to the equipment locker" ;  // AddProductTooltip
                strings["UpdateProductTooltip"] = "Update product";  // UpdateProductTooltip
                strings["DownloadSoftwareTooltip"] = "Download the latest version of the software";  // DownloadSoftwareTooltip
                strings["EquipmentSigninTooltip"] = "Sign in to your account";  // EquipmentSigninTooltip
                strings["EquipmentUserInfoTooltip"] = "Account Information";  // EquipmentUserInfoTooltip
                strings["ToolBag"] = "Tool Bag"; // ToolBag
                // From ImportNewJobsDialog.cs
                strings["AlwaysPrompt"] = "Always prompt to import new jobs?";  // AlwaysPromptToImport
                strings["ImportJobLocation"] = "Where do you want to import this job?";  // ImportJobLocation
                strings["ImportJobsLocation"] = "Where do you want to import these jobs?";  // ImportJobsLocation
                strings["NewJobsFound"] = "Import {0} jobs";  // NewJobsFound
                // Singular counterpart of NewJobsFound; with 1 it gives "Import 1 job".
                strings["NewJobFound"] = "Import {0} job";  // NewJobFound
                strings["ImportJobs"] = "Import Jobs";  // ImportJobs
                strings["SelectImport"]= "Select Job Space";  // SelectImport
                // From MotionOptimizationSettings.xaml
                strings["MotionOptimizationSettings"] = "Auto-Record Settings";                    // MotionOptimizationSettings
                strings["TimeToStillFrame"] = "Time Until Still Frame Mode";            // TimeToStillFrame
                strings["TimeToPaused"] = "Time Until Paused";         // TimeToPaused
                // Second write of Seconds with the same text; the singular form below is stored
                // under its own key.
                strings["Seconds"] = "seconds";                  // Seconds
                strings["Second"] = "second";                    // Seconds
                strings["Minutes"] = "minutes";                  // Minutes
                strings["Inches"] = "inches";                    // Inches
                strings["Pixels"] = "pixels";                    // Pixels
                strings["DPI"] = "dpi";                          // DPI
                strings["StillFrameRate"] = "Seconds Per Frame In Still Frame Mode";           // StillFrameRate:
                strings["FrameQualityMoving"] = "Frame Quality While Moving";            // FrameQualityMoving:
                strings["FrameQualityIdle"] = "Frame Quality In Still Frame Mode";         // FrameQualityIdle:
                strings["PaxelToPaxelThreshold"] = "Paxel Delta Cutoff";    // PaxelToPaxelThreshold:
                strings["ImageToImageThreshold"] = "Number Of Paxels Above Delta Cutoff";    // ImageToImageThreshold:
                strings["SettingsSuccessfullySaved"] = "Settings successfully saved";    // SettingsSuccessfullySaved
                strings["ErrorSavingSettings"] = "An error occurred while saving the settings";    // ErrorSavingSettings
                strings["DistanceTrigger"] = "Distance Trigger"; // DistanceTrigger
                strings["SaveFrequency"] = "Frequency (minutes)"; // SaveFrequency
                // From MultimediaReportUI.cs
                strings["AdjustVideo"] = "Live settings"; // AdjustVideo
                strings["AdjustVideoSettings"] = "Modify video settings";    // AdjustVideoSettings
                strings["Loading Job"] = "Loading Job";    // Loading Job
                strings["HQ Live"] = "HQ Live"; // HQ Live
                strings["TakeSnapshot"] = "Take a photo of the current video"; // TakeSnapshot
                strings["TakeNote"] = "Take a photo and add a caption"; // TakeNote
                strings["TakeUserVideo"] = "Start recording a new video, press again to stop recording";
                strings["TakeAutologVideo"] = "Start recording a new autolog video, press again to stop recording";
                strings["PauseLiveVideo"] = "Pause live video recording";
                strings["ToggleMicrophone"] = "Toggle microphone on/off";
                strings["ToggleSonde"] = "Toggle sonde on/off";
                strings["ZeroTooltip"]= "Toggle between absolute zero and relative count (Double click to zero count)";
                strings["LedBrightness"] = "Step through LED brightness levels";
                strings["RotateTooltip"] = "Rotate view (Ctrl + click)";
                strings["ComputerBattery"]= "Computer Battery";   // Tool tip for computer battery indicator
                strings["LTBattery"]= "LT1000 Battery";          // Tool tip for LT1000 battery indicator
                strings["BrightnessTooltip"]= "Step through LED brightness levels";   // Tool tip for LED Brightness button
                strings["HQLive_LiveRecording_Pause"] = "Video recording is PAUSED.  Press video button again to resume live recording.";
                strings["HQLive_LiveRecording_PauseOption"] = "Stopping video recording.  Press video button again now to pause this recording instead.";
                strings["HQLive_LiveRecording_PauseSmall"] = "Paused";
                strings["HQLive_LiveRecording_PauseOptionSmall"] = "Stopping";
                strings["HQLive_AutoStop_AutoLog"] = "Video recording has been stopped.  The autolog video you are recording has reached the maximum allowable size.";
                strings["HQLive_AutoStop_UserVideo"] = "Video recording has been stopped.  The user video you are recording has reached the maximum allowable size.";
                strings["HQLive_AutoStopAutoResume"] = "HQ will now start a new video recording.";
                strings["HQLive_AutoStopQuestionResume"] = "Would you like HQ to start a new video recording?";
                // Two placeholders, drive then amount: E: and 512 MB give "Drive E: has 512 MB of
                // available space." followed by the warnings.
                strings["HQLive_WarnLowDisk"] = "Drive {0} has {1} of available space.  Recording video to a drive with low disk space is not recommended.  This could result in loss of data.  There may not be enough disk space to record your video.";
                strings["VideoLoadFailed"] = "Video Failed to Load";
                strings["VideoLoadFailedDetails"] = "Either there is an issue with the video file, or the video playback configuration for HQ is incorrect.  To resolve issues with playback configuration, please run the Troubleshooter from the Tools menu of the HQ main window.";
                // From MultimediaReportUI.cs (ExportHtmlWindow)
                strings["Report Style"] = "Report Style";
                strings["SaveStyle"] = "Save Style";
                strings["Preview"] = "Preview"; // (window title)
                strings["Upload"] = "Upload";  // UploadLabel,ExportButtonText [uses HQM.MultimediaReportUI.ReportPdfWindow.ExportHtmlWindow.UploadLabel... ExportHtmlWindow.ExportButtonText = (UploadLabel)]
                strings["PDF"] = "PDF"; // PdfLabel, ExportButtonText...[uses HQM.MultimediaReportUI.ReportPdfWindow.ExportHtmlWindow.PdfLabel...ExportHtmlWindow.ExportButtonText = (PdfLabel)]
                strings["Burn"] = "Burn";  // BurnLabel...[uses HQM.MultimediaReportUI.ReportPdfWindow.ExportHtmlWindow.BurnLabel...ExportHtmlWindow.ExportButtonText = (BurnLabel)]
                strings["Basic"] = "Basic";
                strings["Standard"] = "Standard";
                strings["DVD"] = "DVD"; // Dvd Label
                strings["Email"] = "Email"; // Email Label
                strings["Print"] = "Print"; // Print Label
                strings["Export"] = "Export"; // Export Label
                strings["AddToJob"] = "Create GALBERIXConnect Report"; 
                strings["AddToLibrary"] = "Add to GALBERIXConnect Media Library";
                strings["AddToLibraryInstructions"] = "To add media to the media library, drag and drop images and videos from your job into the area below.";
                strings["Report_ChooseLocation"] = "Choose Export Format and Location";
                // Two filter choices, Webpage with *.html and PDF Document with *.pdf, in the
                // description and pattern pairs used by file dialogs.
                strings["Report_HtmlFilter"]="Webpage|*.html|PDF Document|*.pdf";
                strings["Report_ImageFilter"] = "Image files (*.jpg, *.bmp, *.png, *.gif)|*.jpg;*.bmp;*.png;*.gif|All Files (*.*)|*.*";
                strings["BrowseJob_Filter"] = "Job files (*.jdb3)|*.jdb3";
                // Only a pattern with no description part, unlike the filter strings around it.
                strings["JobExtensionFilter"] = "*.jdb3";
                strings["TextColor_Tooltip"] = "Change the color of text elements";
                strings["HeaderColor_Tooltip"] = "Change the color of header elements";
                strings["TitleColor_Tooltip"] = "Change the color of element titles";
                strings["BorderColor_Tooltip"] = "Change the color of element borders";
                strings["BorderFill_Tooltip"] = "Change the background color of element borders";
                strings["BackgroundColor_Tooltip"] = "Change the color of the report background";
                strings["hidden_tag"] = "[Hidden]"; // hidden tag text
                strings["HiddenNote_Text"] = "Media Notes";
                strings["HiddenClick_Tooltip"] = "Click to show this field";
                strings["ElementVisible_Tooltip"] = "Toggle visibility of this element";
                strings["ElementStyle_Tooltip"] = "Select the style of this element";
                strings["ElementTextStyle_Tooltip"] = "Select the text style for this element";
                strings["ElementAlignLeft_Tooltip"] = "Align element to the left";
                strings["ElementAlignCenter_Tooltip"] = "Align element to the center";
                strings["ElementAlignRight_Tooltip"]="Align element to the right";
                strings["MediaSizeSmall_Tooltip"] = "Small size image";
                strings["MediaSizeNormal_Tooltip"] = "Normal size image";
                strings["MediaSizeLarge_Tooltip"] = "Large size image";
                strings["MediaSizeHuge_Tooltip"] = "Extra large size image";
                strings["ElementBorder_Tooltip"] = "Toggle visibility of the element border";
                strings["ElementLabelVisible_Tooltip"] = "Toggle visibility of the label text";
                strings["ElementShowCountry_Tooltip"] = "Show/Hide the country";
                strings["ElementShowPhone_Tooltip"] = "Show/Hide the contact phone numbers";
                strings["ElementShowName_Tooltip"] = "Show/Hide the contact first and last name";
                strings["ElementShowCompany_Tooltip"] = "Show/Hide the contact company name";
                strings["ElementShowEmail_Tooltip"] = "Show/Hide the contact email address";
                strings["ElementLocationVisible_Tooltip"] = "Show/Hide the job location address";
                strings["ElementCustomerVisible_Tooltip"] = "Show/Hide the customer address";
                strings["ElementInspectorVisible_Tooltip"] = "Show/Hide the inspector address";
                strings["BookmarkVisibility_Tooltip"]="Toggle visibility of this bookmark";
                strings["MapDetailsVisibility_Tooltip"] = "Toggle visibility of the map details";
                strings["ChangeTemplate_Tooltip"] = "Apply a saved style to this report";
                strings["NoteTemplate_Tooltip"] = "Select a saved note";
                strings["SaveTemplate_Tooltip"] = "Add the current style to my styles collection";
                strings["SaveNoteTemplate_Tooltip"] = "Save the current note";
                strings["StyleBarVisible_Tooltip"] = "Show/Hide style editing toolbar";
                strings["Create_ReportStyle"] = "Create Report Style";
                strings["Create_NoteStyle"] = "Create new note";
                strings["Report_NameEntry"] = "Please enter a name for the new report style";
                strings["Note_NameEntry"] = "Please enter a name for this note";
                strings["CancelUpload_Tooltip"] = "Cancel Upload";
                strings["ReportJobName_Header"] = "Job Name:";
                strings["ReportDate_Header"] = "Report Date:";
                strings["ReportJobDescription_Header"] = "Description:";
                strings["ReportJobPurpose_Header"] = "Purpose:";
                strings["ReportSegmentTitle_Header"] = "Segment Name:";
                strings["ReportSegmentPurpose_Header"] = "Purpose:";
                strings["ReportSegmentQuote_Header"] = "Quote:";
                strings["ReportSegmentAction_Header"] = "Recommended Action:";
                strings["ReportSegmentSummary_Header"] = "Summary:";
                strings["ReportImage_HiddenText"] = "Header Image";
                strings["ReportJobMap_HiddenText"] = "Location Map";
                strings["ReportJobAddresses_HiddenText"] = "Report Addresses";
                strings["ReportJobName_HiddenText"] = "Report Name";
                strings["ReportJobDate_HiddenText"] = "Report Date";
                strings["ReportJobDescription_HiddenText"] = "Report Description";
                strings["ReportJobPurpose_HiddenText"] = "Job Purpose";
                strings["ReportSegmentTitle_HiddenText"] = "Segment Name";
                strings["ReportSegmentAddresses_HiddenText"] = "Segment Addresses";
                strings["ReportSegmentPurpose_HiddenText"] = "Segment Purpose";
                strings["ReportSegmentQuote_HiddenText"] = "Segment Quote";
                strings["ReportSegmentAction_HiddenText"] = "Segment Recommended Action";
                strings["ReportSegmentSummary_HiddenText"] = "Segment Summary";
                strings["ReportVideoBookmark_HiddenText"] = "Video Bookmark";
                strings["ReportImageBookmark_HiddenText"] = "Image Bookmark";
                strings["ReportImage_ToolTipText"] = "Click to change the report header image";
                strings["ReportJobMap_ToolTipText"] = "Map image of the report location";
                strings["ReportJobAddresses_ToolTipText"] = "The inspection, customer and inspector addresses";
                strings["ReportJobName_ToolTipText"] = "The title of the report";
                strings["ReportJobDate_ToolTipText"] = "The date the report was created";
                strings["ReportJobDescription_ToolTipText"] = "A description of the inspection";
                strings["ReportJobPurpose_ToolTipText"] = "The purpose of the inspection";
                strings["ReportSegmentTitle_ToolTipText"] = "The title of the segment";
                strings["ReportSegmentPurpose_ToolTipText"] = "The purpose of this segment";
                strings["ReportSegmentQuote_ToolTipText"] = "A quote or price for this segment";
                strings["ReportSegmentAction_ToolTipText"] = "The recommended action or resolution for this segemnt";
                strings["ReportSegmentSummary_ToolTipText"] = "A summary of what was done for this segment";
                strings["ReportBookmarks_ToolTipText"] = "A list of Bookmarks in this Segment";
                strings["Style_Selection"] = "Style:";
                strings["Style_Delete"] = "Delete Style";
                strings["Style_DeleteText"] = "Do you want to permanently delete this style from the style collection?";
                strings["ReportCompleteTitle"] = "Report Complete";
                strings["ReportCancelledTitle"] = "Report Cancelled";
                strings["ReportNoWriteTitle"] = "Unable to write report";
                strings["ReportPrintErrorTitle"] = "Unable to display Print Dialog";
                strings["ReportPrintDialogTimeout"] = "Please make sure that at least one printer has been set up and is currently online and try printing again.";
                // The placeholder follows a blank line, so the path passed in appears on its own
                // line below "Report successfully generated at".
                strings["ReportStatusType.Complete"] = "Report successfully generated at\r\n\r\n{0}";
                strings["ReportStatusType.NoWrite"] = "Unable to write output file to\r\n\r\n{0}\r\n\r\nPlease choose a different location and try again.";
                strings["ReportStatusType.Cancelled"] = "Report generation cancelled by user";
// From DraraRioLiveDialog.cs
                strings["HardwareSelectorTitle"] = "DraraRio Live";  // HardwareSelectorTitle
                strings["SelectCapture"] = "Select which video capture device to use";  // SelectCapture
                strings["SelectAudio"] = "Select which audio input device to use";  // SelectAudio
                strings["DeviceSelector"] = "Device Selector";  // DeviceSelectorGroupBox
                strings["VideoSelectionTitle"] = "Video";  // VideoSelectionTitle
                strings["AudioSelectionTitle"] = "Audio";  // AudioSelectionTitle
                strings["Camera"] = "Camera";  // Camera
                strings["Brightness"] = "Brightness"; // Brightness
                strings["Hue"] = "Hue"; // Hue
                strings["Saturation"] = "Saturation"; // Saturation
                strings["Sharpness"] = "Sharpness"; // Sharpness
                strings["Contrast"] = "Contrast"; // Contrast
                strings["Emboss"] = "Emboss"; // Emboss
                strings["Sharpen"] = "Sharpen"; // Sharpen
                strings["Direction"] = "Direction"; // Direction
                strings["Amount"] = "Amount"; // Amount
                strings["VideoFormat"] = "Video Format"; // VideoFormatGroupBox
                strings["SupportedFormats"] = "Supported Formats"; // SupportedFormatsGroupBox
                strings["AudioRecording"] = "Audio Recording"; // AudioRecordingGroupBox
                strings["Volume"] = "Volume"; // Volume
// From MetadataUI.cs
                // Video Information
                // VideoInformationExpander                
                strings["VideoInfoName"] = "Name:"; // VideoInformationExpander
                strings["VideoInfoSize"] = "Size:"; // VideoInformationExpander
                strings["VideoInfoPath"] = "Path:"; // VideoInformationExpander
                strings["VideoInfoFile"] = "File"; // VideoInformationExpander
                strings["VideoInfoLocation"] = "Location:"; // VideoInformationExpander
                strings["VideoInfoModified"] = "Modified:"; // VideoInformationExpander
                strings["VideoInfoChanges"] = "Changes:"; // VideoInformationExpander
                strings["VideoInfoDuration"] = "Duration"; // VideoInformationExpander
                strings["VideoInfoDurationTitle"] = "Duration:"; // VideoInformationExpander
                strings["VideoInfoFileSize"] = "File Size"; // VideoInformationExpander
                strings["VideoInfoBitRate"] = "Bit Rate:"; // VideoInformationExpander
                strings["VideoInfoFilePath"] = "File Path"; // VideoInformationExpander
                strings["VideoInfoVideo"] = "Video"; // VideoInformationExpander
                strings["VideoInfoCodec"] = "Codec:"; // VideoInformationExpander
                strings["VideoInfoDimensions"] = "Dimensions"; // VideoInformationExpander
                strings["VideoInfoDimensionsTitle"] = "Dimensions:"; // VideoInformationExpander
                strings["VideoInfoFrameRate"] = "Frame Rate:"; // VideoInformationExpander
                strings["VideoInfoAudio"] = "Audio"; // VideoInformationExpander
                strings["VideoInfoSamplingRate"] = "Sampling:"; // VideoInformationExpander
                strings["VideoInfoAutologSettings"] = "Autolog Optimization Settings"; // VideoInformationExpander
                strings["VideoInfoTimeToStill"] = "Time To Still Frame Mode"; // VideoInformationExpander
                strings["VideoInfoTimeToPause"] = "Time To Paused Mode"; // VideoInformationExpander
                strings["VideoInfoSecondsToFrame"] = "Seconds Per Frame"; // VideoInformationExpander
                strings["VideoInfoQualityMoving"] = "Frame Quality While Moving"; // VideoInformationExpander
                strings["VideoInfoQualityStill"] = "Frame Quality While Still"; // VideoInformationExpander
                strings["VideoInfoPaxelDelta"] = "Paxel Delta Cutoff"; // VideoInformationExpander
                strings["VideoInfoPaxelCutoff"] = "Paxels Above Delta Cutoff"; // VideoInformationExpander
                strings["VideoInfoDistanceTrigger"] = "Distance Trigger"; // VideoInformationExpander
                strings["VideoInformation"] = "Video Information";  // VideoInformationGroup
                strings["Distance:"] = "Distance:";  // VideoInformationGroup
                strings["VideoInfoFramesSecond"] = "frames/sec";  // VideoInformationGroup
                strings["AudioInfoHz"] = "Hz";  // VideoInformationGroup  
                // Image Information
                // ImageInformationExpander
                strings["ImageInfoFile"] = "File"; // ImageInformationExpander
                strings["ImageInfoImage"] = "Image"; // ImageInformationExpander
                strings["ImageInfoMetadata"] = "Metadata"; // ImageInformationExpander
                strings["ImageInfoName"] = "Name:"; // ImageInformationExpander
                strings["ImageInfoSize"] = "Size:"; // ImageInformationExpander
                strings["ImageInfoPath"] = "Path:"; // ImageInformationExpander
                strings["ImageInfoDimensions"] = "Dimensions:"; // ImageInformationExpander
                strings["ImageInfoWidth"] = "Width:"; // ImageInformationExpander
                strings["ImageInfoHeight"] = "Height:"; // ImageInformationExpander
                strings["ImageInfoDpi"] = "Dpi:"; // ImageInformationExpander
                strings["ImageInfoHorizontalRes"] = "Horizontal Resolution"; // ImageInformationExpander
                strings["ImageInfoVerticalRes"] = "Vertical Resolution"; // ImageInformationExpander
                strings["ImageInfoFrameCount"] = "Frame Count"; // ImageInformationExpander
                strings["ImageInformation"] = "Image Information";  // ImageInformationGroup  
                strings["ImageFormat"] = "Format"; // format in group title
                strings["ImageInfoFormat"] = "Format:"; // ImageInformationExpander
                strings["ImageSource"] = "Source"; // ImageInformationExpander
                // Map Information/Coordinates
                // MapInformationExpander/MapInformationGroup
                strings["MapInfoTitle"] = "Coordinates:"; // MapInformationExpander/MapInformationGroup
                strings["MapInfoType"] = "Map"; // MapInformationExpander/MapInformationGroup
                strings["BookmarkType"] = "Bookmark Type";   // BookmarkInformationExpander/BookmarkInformationGroup    
                strings["BookmarkType_Autolog"] = "Autolog";  // BookmarkInformationExpander/BookmarkInformationGroup Autolog
                strings["BookmarkType_AudioImage"] = "PhotoTalk";   // BookmarkInformationExpander/BookmarkInformationGroup PhotoTalk
                strings["BookmarkType_Video"] = "Video";  // BookmarkInformationExpander/BookmarkInformationGroup
                strings["BookmarkType_Image"] = "Photo";  // BookmarkInformationExpander/BookmarkInformationGroup
                strings["BookmarkType_Map"] = "Map";   // BookmarkInformationExpander/BookmarkInformationGroup
                strings["BookmarkType_Text"] = "Text";   // BookmarkInformationExpander/BookmarkInformationGroup
                strings["BookmarkType_Datalog"] = "Data"; // BookmarkInformationExpander/BookmarkInformationGroup
                strings["BookmarkType_Unknown"] = "Bookmark"; // BookmarkInformationExpander/BookmarkInformationGroup
                strings["BookmarkInformation"] = "Bookmark Information";  // BookmarkInformationGroup  
                // Image Information EXIF values
                strings["MetadataTitle"] = "Title:";   // MetadataInformationExpander
                strings["MetadataSubject"] = "Subject:";  // MetadataInformationExpander
                strings["MetadataAuthor"] = "Author:";  // MetadataInformationExpander
                strings["MetadataComment"] = "Comment:";  // MetadataInformationExpander
                strings["MetadataMake"] = "Make:";  // MetadataInformationExpander
                strings["MetadataModel"] = "Model:";  // MetadataInformationExpander
                // BookmarkInformationExpander
                strings["CameraHeader"] = "Camera";  // BookmarkInformationExpander
                strings["FileHeader"] = "File";  // BookmarkInformationExpander
                strings["LocationHeader"] = "Location";  // BookmarkInformationExpander
                strings["EquipmentHeader"] = "Equipment";  // BookmarkInformationExpander
                strings["JobHeader"] = "Job";  // BookmarkInformationExpander
                strings["Log"] = "Log";  // BookmarkInformationExpander
                strings["SizeHeader"] = "Size";  // BookmarkInformationExpander
                strings["MetadataHeader"] = "Metadata";  // BookmarkInformationExpander
                strings["MetadataApplication"] = "Application";  // BookmarkInformationExpander
                strings["DraraRioUpdate"] = "DraraRio Update";
                // Dots in these keys carry no type meaning; the whole key is matched as one
                // string.
                strings["DraraRioUpdate.ErrorMessageCaption"] = "HQ Update Error";
                strings["DraraRioUpdate.About"] = "DraraRio Auto launcher & updater application";
                // Autorun related windows
                strings["SUC.UpdateComplete"] = "HQ Update has completed.";   // Software Update is complete text
                strings["SUC.HQSoftwareUpdate"] = "HQ Software Update.";  // Label on autorun window
                strings["SUC.SoftwareUpToDate"] = "HQ is currently up to date with the latest version of software.";  // Software is up to date text
                strings["SUC.RunHQ"] = "Run HQ";  // Run HQ button
                strings["SUC.Close"] = "Close";  // Close (button)
                strings["S.U.Downloading"] = "Updates available, downloading updates...";  // tool tip on check for updates
                strings["S.U.Options"] = "Updates available, click here for options...";  // tool tip on check for updates
                strings["S.U.NoUpdates"] = "No new updates available.";  // Tool tip text 
                strings["S.U.Ask"] = "Updates ready for download. Start downloading?";  // Message box text
                strings["S.L.Hardware"] = "DraraRio compatible hardware detected. Starting HQ.";  // Message when starting autorun with LT1000 plugged in
                strings["S.L.About"] = "About";  // Menu item text for "about"
                strings["S.L.Options"] = "Options"; // Context menu text in SLO
                strings["S.L.Download"] = "Download Progress...";  // Update progress text
                strings["S.L.CheckForUpdates"] = "Check for updates";  // The "Check for Updates" menu button
                strings["S.L.Exit"] = "Exit";  // Exit the application
                // Options dialog
                strings["SLO.CheckForUpdates"] = "Check for updates";  // Check for updates button
                strings["SLO.InProgress"] = "Download Progress...";  // Download in progress info
                strings["SLO.UpdatesReady"] = "New updates are available.";  // Updates available
                strings["SLO.BeginDownload"] = "Download Updates";  // Begin updates button
                strings["SLO.General"] = "General";  // "General" tab
                strings["SLO.Updates"] = "Updates";  // "Updates" tab    
                strings["SLO.Options"] = "Options";  // "Options" tab
                strings["SLO.ShowNotify"] = "Show Notifications"; // "Show messages in toaster"
                strings["SLO.ShowTray"] = "Show Tray Icon"; // "Show tray icon"
                strings["SLO.StartUp"] = "Run this program when I log on to Windows"; // "Startup mode"
                strings["SLO.AutoLaunch"] = "Auto launch HQ when LT1000 detected"; // "Auto-launch when LT1000 detected"
                strings["SLO.AutoDownload"] = "Download updates automatically"; // "Download updates automatically"
                strings["SLO.AutoCheck"] = "Check for updates"; // "Check for updates"
                strings["SLO.SettingsError"] = "Unable to change setting";  // Dialog box error text
                strings["SLO.ChangeError"] = "There was an error changing the setting, this user may not have permission to change startup settings"; // Message(s) for error while "save changes"
                strings["SLO.PermissionError"] = "User must have administrator privileges to change this setting"; // Message(s) for error while "save changes"
                strings["SLO.PermissionErrorUpgrade"] = "User must have administrator privileges to update this software.";

                strings["SLO.NoInternet"] = "An Internet connection is required to Check for Updates.  Please connect to the Internet and try again.";  // internet not present
                // Update dialog
                strings["SLD.Hide"] = "Notify me later"; // Hide until next update
                strings["SLD.Install"] = "Install Update"; // Request to install    
                strings["SLD.DownloadFailed"] = "Download Failed!";
                strings["SLD.CurrentVersion"] = "Installed Version";
                strings["SLD.UpdateVersion"] = "Update Version";
                strings["SLD.LastUpdateDate"] = "Last Updated on ";
                strings["SLD.UpToDate"] = "HQ software is up to date.";  // Message when checking for updates
                // Uses a bare \n line break, where most multi-line values here use \r\n.
                strings["SLD.InvalidUpdateFile"] = "Update file has an invalid digital signature.\nUpdates will not be installed.";
                strings["SLD.UpdateAvailable"] = "HQ software update available.\nDownloading update.";  // tooltip
                strings["SLD.UpdateReady"] = "HQ software update ready to install.";  // tooltip
                strings["SLD.UpdateUnknown"] = "No updates exist for this version of HQ";  // Error
                strings["SLD.UpdateNotFound"] = "Not Found"; // Error
                strings["SLD.UpdateInvalid"] = "Invalid Update File"; // Error
                // Two placeholders, file then location, filled in that order.
                strings["SLD.BadDigitalSignatureMsg"] = "The file {0} downloaded from location {1} does not have a valid digital signature.  This could indicate a virus or network problem on your computer.  Please try your update again.  If the problem persists, contact technical support.";  // Did not pass digital signature check
                strings["SLD.UpdateDetails"] = "Update Details";
                // Bug report
                strings["UploadBugWindowTitle"] = "Send Report to Technical Support"; // UploadBugWindow
                strings["BugUserInfo"] = "Optional - User Information"; // UploadBugWindow
                strings["BugFromEmail"] = "From Email"; // UploadBugWindow
                strings["BugFromFirstName"] = "First Name"; // UploadBugWindow
                strings["BugFromLastName"] = "Last Name"; // UploadBugWindow
                strings["BugReport"] = "Report Contents"; // UploadBugWindow
                strings["BugSubject"] = "Problem"; // UploadBugWindow
                strings["BugDescription"] = "Detailed Description"; // UploadBugWindow
                strings["BugAttachments"] = "Attachments"; // UploadBugWindow
                strings["BugEmpty"] = "Please provide more information about this issue."; // UploadBugWindow
                strings["BugFileTooLarge"] = "File '{0}' is too large. Removed from attachments."; // UploadBugWindow
                strings["FeatureRequest"] = "HQ Suggestion"; // UploadBugWindow
                strings["BugInstructions"] = "Please complete the information below.  Be as thorough as possible to best inform the technical support staff."; // UploadBugWindow
                strings["BugAnonymousInfo"] = "Please note, if you don't include a valid email address, the HQ Support team won't be able to contact you for follow-up.\r\n\r\nDo you want to send this ticket anonymously?"; // UploadBugWindow
                // Ftp upload (uploading job)
                strings["UploadingJob"] = "Uploading Job";
                strings["AttachJobUpload"] = "Attach Job for upload";
                strings["AttachFileUpload"] = "Attach file for upload";
                strings["WaitingForResponse"] = "Waiting for response";
                strings["Downloading"] = "Downloading";
                strings["AnonymousFolder"] = "Anonymous";
                // From UploadBugWindow.xaml
                strings["UserInfo"] = "User Information";
                strings["PersonalInfo"] = "Personal Information";
                strings["Comments"] = "Comments";

                // From RegisterProduct.xaml
                strings["Registration"] = "Registration";
                strings["Register"] = "Register";
                strings["Registration_AccountInfo"] = "Equipment Locker Account";
                strings["Registration_SignupTitle"] = "Equipment Locker is a free service that enhances the value of your GALBERIX DraraRio equipment";
                strings["Registration_SignupBullet1"] = "Keep your device current with free software updates";
                strings["Registration_SignupBullet2"] = "Keep your equipment organized for inventory and product support";
                strings["Registration_SignupBullet3"] = "Get access to feature previews and beta test programs";
                strings["RegistrationConnection"] = "You must be connected to the Internet to log in.\r\nCheck your Internet connection and try again.";

                strings["Registration_UnregisterBeta"] = "Unregister Beta";
                strings["Registration_RegisterBeta"] = "Register for Beta";
                strings["Registration_SuccessRegister"] = "Successfully Registered";
                strings["Registration_Verify"] = "An email has been sent to {0}. To complete the registration process, click on the link to verify your email address";
                strings["Registration_Verify_Spam"] = "If you don't see the email from HQ, check your spam folder and make sure that your email settings allow you to receive emails from hq.example";
                strings["Registration_InvalidProduct"] = "The product was invalid";
                strings["Registration_InvalidGroup"] = "The selected beta does not exist";
                strings["Registration_InvalidLogin"] = "The username or password you entered is incorrect";
                strings["Registration_SuccessLogin"] = "Successfully signed in";
                strings["Registration_UnknownStatus"] = "Error: Server response was invalid";
                strings["Registration_NotValidated"] = "Your username has not been validated, please check your inbox and click on the link provided";
                strings["Registration_New"] = "Not signed up? Click the create account button below to sign up for an equipment locker.";

                strings["Registration_Benefits"] = "Learn more about Equipment Locker";
                strings["Registration_SuccessUser"] = "User successfully created";
                strings["Registration_SuccessGroup"] = "Serial added to group";
                strings["Registration_SuccessUngroup"] = "Serial removed from group";
                strings["Registration_SuccessNickname"] = "Nickname successfully updated";
                strings["Registration_InvalidSerial"] = "The serial number is invalid";
                strings["Registration_InvalidUser"] = "This email address is already signed up for an Equipment Locker.";
                strings["Registration_SerialFailed"] = "There was a problem registering the serial number";
                strings["Registration_SerialExists"] = "This serial number is already registered";
                // Example: serial 12345 gives "The serial 12345 is already registered".
                strings["Registration_SerialExists_Data"] = "The serial {0} is already registered";
                strings["Registration_GenericFail"] = "There was a problem communicating with the server";
                strings["Registration_GenericSuccess"] = "Completed Successfully";
                strings["Registration_AddProduct"] = "Add Equipment to Equipment Locker";
                strings["Registration_Model"] = "Model";
                strings["Registration_Type"] = "Type";
                strings["Registration_Serial"] = "Serial Number";
                strings["Registration_NickName"] = "Nickname";
                strings["Registration_Edit"] = "Save";
                strings["Registration_LearnMoreAboutLocker"] = "Learn more about the Equipment Locker";
                strings["Registration_EnterInfo"] = "Enter Equipment Information";
                strings["Registration_EditInfo"] = "Change Equipment Information";
                strings["Registration_EditMessage"] = "Edit your product serial number or nickname and click 'Save'";
                strings["Registration_ProductMessage"] = "Select a equipment type and model from the list and enter the serial number.";
                strings["Registration_RememberPass"] = "Remember Password";
                strings["Registration_AcceptTerms"] = "I accept the following";
                strings["Registration_Terms"] = "Terms and Conditions";
                strings["Registration_Failed"] = "Registration Failed";
                strings["Registration_Timeout"] = "The registration server did not respond. Check your Internet connection and try again.";
                strings["Registration_SendingCancelled"] = "Sending Registration cancelled";
                strings["Registration_SigningIn"] = "Signing in...";
                strings["Registration_AutoLogin"] = "Automatically Sign In";
                strings["Registration_Required"] = "* Indicates a required field";
                strings["Registration_Use"] = "Terms of Use";
                strings["Registration_AgreeTerms"] = "Please agree to the terms and conditions";
                strings["Registration_TermsPrivacy"] = "Data Collection and Privacy Policy";
                strings["Terms_ProblemLoading"] = "There was a problem loading the Terms and conditions.  Please visit the following website to review the full Privacy Statement";
                strings["Registration_ProductPage"] = "Product Website";
                strings["Registration_SupportPage"] = "Support Website";
                strings["Registration_ProductLinks"] = "Product Links";
                strings["Registration_ProductDetails"] = "Device Tools";
                strings["Registration_ManualPage"] = "Online Manual";
                strings["Registration_SupportEmail"] = "Support Email";
                // Example: 2.1 gives "Update available: 2.1".
                strings["Registration_SoftwareOutdated"] = "Update available: {0}";
                strings["Product_SoftwareOutdated"] = "{0} update version {1} found";
                strings["Registration_SoftwareUpToDate"] = "Software is up to date";
                strings["Registration_SoftwareVersionCurrent"] = "Software version: {0}";
                strings["Registration_SoftwareUpdatePending"] = "Update pending: {0}";
                strings["Product_ServiceBusyTitle"] = "Service is busy";
                strings["Product_ServiceBusyMessage"] = "There are operations running that are not complete. If you proceed, any running operations will be cancelled any you will have to start them manually.\r\n\r\nAre you sure you want to proceed?";
                strings["Registration_RegisteredTitle"] = "Registered:";
                strings["Registration_NicknameTitle"] = "Name:";
                strings["Registration_SerialTitle"] = "Serial:";
                strings["Registration_ProductName"] = "Product";
                strings["Registration_Unknown"] = "Not Registered";
                strings["Registration_Login"] = "Sign in to Equipment Locker";
                strings["Registration_ProductsEmail"] = "Email Me News on Products I Own";
                strings["Registration_ProductsDevelopment"] = "Email Me Information on New Products";
                strings["Registration_CreateAccount"] = "Equipment Locker User Information";
                strings["Registration_AlreadyRegistered"] = "Already Signed Up?";
                strings["Registration_SoftwareVersion"] = "Software Version: ";
                strings["Registration_RemoveTitle"] = "Remove Equipment";
                // Two placeholders on the second line, product name then serial number, after a
                // \r\n break.
                strings["Registration_RemoveText"] = "Are you sure you want to remove this product from the equipment locker?\r\n{0} with serial number {1}";
                strings["Registration_ResetPassword"] = "Change Equipment Locker Password";
                strings["Registration_SendResetPasswordEmail"] = "Send Reset Password Email";
                strings["Registration_ResetPasswordInstructions"] = "In order to change or reset your password, we must first verify your identity by sending an email to the address provided above.  Click the 'Send Reset Password Email' button below.  This will open a web browser that will provide further instructions for resetting your password.";
                strings["Registration_ForgotPassword"] = "Forgot Password?";
                strings["Registration_DownloadLatestVersion"] = "Download Latest Software";
                strings["Registration_UpdateNotRequired"] = "This device is up to date.  A software update for this device is not required at this time.  Attempting to update this device may cause problems.  Are you sure you want to continue?";
                strings["Registration_UpdateLocallyOnly"] = "Your HQ software on another computer is out of date. To update this software, run DraraRio HQ and check for updates on the computer named '{0}'.";
                strings["Registration_UpdateConnected"] = "Please Connect this device to update the software";
                strings["Registration_PendingInstructions"] = "The software update for this device is pending.  It is not yet confirmed that the update was installed on the device.  HQ will not be notified of the completed update until the device is connected to this computer, or a new inspection job has been recorded on the updated device and imported into HQ.";
                // Two version placeholders: the first value fills the required incremental version
                // and the second the newest one, so 2.0 and 3.1 appear in that order.
                strings["Registration_RequiredIntermediateInstructions"] = "Your device requires an incremental update.  There are important features of version {0} that must be installed before installing the newest update version {1}.  Please proceed with the software update.  When the update is confirmed by HQ, the newer software update will become available for the device.";
                strings["Registration_IntermediateInstructions"] = "A newer version of this software will be available to install after this critical incremental update is confirmed.";
                strings["Registration_UpdateNoInternet"] = "Unable to communicate with server.  A connection to the Internet is required in order to download software updates and update instructions.\nCheck your Internet connection and try again.";
                strings["Registration_DownloadLatestTooltip"] = "Download the latest version of software for this equipment";
                strings["StartService_Title"] = "Service is not running";
                strings["StartService_Message"] = "The HQ service is not running, you will not be notified of new updates and other functionality will be limited such as sending support tickets and uploading videos.\r\n\r\nDo you want to start the service now?";
                // From ContactManager.xaml
                strings["Not_Specified"] = "Not specified";
                // From ContactManagerDialog
                strings["Industry_Other"] = "Other";
                strings["Industry_Plumbing"] = "Plumbing";
                strings["Industry_Locating"] = "Locating";
                strings["Industry_Underground"] = "Underground";
                strings["Industry_Inspection"] = "Pipe Inspection";
                strings["Industry_Commercial"] = "Commercial";
                strings["Industry_Government"] = "Government";

                strings["Trouble_Title"] = "HQ Troubleshooter";
                // From Troubleshooter.xaml
                strings["Trouble_Finish"] = "Finish";
                strings["Trouble_Next"] = "Next";
                strings["Trouble_Back"] = "Previous";
                strings["Trouble_StartOver"] = "Restart";
                strings["Trouble_Begin"] = "Begin";
                strings["Trouble_SubmitReportToResolve"] = "Please submit a problem report and allow us to help you resolve this issue.";
                // From Troubleshooter.cs
                strings["Intruction_NotFound"] = "Instruction not found";
                strings["Intruction_NotFoundDetail"] = "There was no instruction found for this step";
                strings["Trouble_PossibleCause"] = "Possible Cause";
                strings["Trouble_UnknownVideoError"] = "An unknown video playback error occurred.";
                strings["Trouble_IncompatibleVideoForDirectDraw"] = "Your video card capabilities are not suitable to play video with DirectDraw.  Make sure your display is not configured with 16 color mode.";
                strings["Trouble_VideoRenderersNotCreated"] = "Video renderers could not be created.  It is possible your video card capabilities are not suitable to display video, or DirectX is not configured properly.";
                strings["Trouble_PleaseReportProblem"] = "Please use the button below to report this problem.";
                strings["Trouble_VideoDriverDetails"] = "Primary Video Driver Details";
                strings["Trouble_PossibleCauseVGA"] = "This problem is likely due to the wrong video drivers being installed.  Your current video driver is the Windows default driver {0} which is used when the drivers for your video card are not installed correctly.  Please contact your computer's manufacturer for instructions on installing your video driver properly.";
                strings["Trouble_SubmitReportButtonText"] = "Submit Problem Report";

                strings["Trouble_LT1000PalTitle"] = "Camera Settings for NTSC/PAL Video Format";
                strings["Trouble_SetPalInstructions"] = "If you are using a PAL camera on your LT1000 and you see a black box instead of a live video shot, please try setting the camera to PAL format.";
                strings["Trouble_CurrentVideoFormat"] = "Current Video Format:";
                strings["Trouble_SetToPAL"] = "Set To PAL Format";
                strings["Trouble_FormatSubmitReport"] = "If you are unable to resolve this issue, please submit a problem report and allow us to help you.";
                strings["Trouble_LT1000ConnectionTitle"] = "Camera Connection Problem";
                strings["Trouble_LT1000ConnectionDescription"] = "If you see a blue box above, this is a symptom of a bad camera connection.";
                strings["Trouble_TightenCamera"] = "Please tighten the connection between the LT1000 and the camera until you see a live preview of the camera above.";
                strings["Trouble_NoCameraBlueIsNormal"] = "If you have no camera attached to your LT1000, blue video output is normal.  If no camera is connected, click 'I see the live video feed' to continue.";

                strings["Trouble_CameraDriverRepairTitle"] = "Camera Driver Problem Detected";
                strings["Trouble_CameraDriverRepairDescription"] = "There is a problem with the LT1000 Camera drivers on your system.";
                strings["Trouble_CameraDriverRepairInstructions"] = "Click 'Repair Driver' to automatically resolve this issue.";
                strings["Trouble_CameraDriverRepairInstructionsInfo"] = "There are a number of ways a device driver can malfunction or be misconfigured on your computer.  The troubleshooter can automate the process of repairing drivers that are malfunctioning or misconfigured.";
                strings["Trouble_RepairDriverButtonText"] = "Repair Driver";
                strings["Trouble_UpdateFirmwareButtonText"] = "Update Device";
                strings["Trouble_RepairDriverFilesNotFound"] = "The LT1000 driver installation files were not found on your system.  Please submit a problem report so we can help resolve this problem.";
                strings["Trouble_LT1000Shutdown"] = "Shutting down LT1000s ... ";
                strings["Trouble_UninstallDrivers"] = "Uninstalling existing driver files ...";
                strings["Trouble_UninstallFollowPrompts"] = "Please follow any prompts to uninstall the existing drivers";
                strings["Trouble_ReinstallDrivers"] = "Reinstalling drivers ...";
                strings["Trouble_ReinstallFollowPrompts"] = "Please follow any prompts to install the drivers";
                strings["Trouble_DetectionTitle"] = "LT1000 Detection";
                strings["Trouble_DetectionDescription"] = "In order to proceed your LT1000 must be on and plugged into a USB port on your system";
                strings["Trouble_DetectionTurnOnMessage"] = "Please turn your LT1000 on and plug it into the USB port now.";
                strings["Trouble_DetectionReport"] = "If your LT1000 is on and plugged into the system for over 30 seconds and has not been detected, please submit a problem report and allow us to help you resolve this issue.";
                strings["Trouble_DetectionConnection"] = "Connecting ...";
                strings["Trouble_DetectionConnected"] = "LT1000 Connected";
                strings["Trouble_DetectionConnectionFailed"] = "Connection failed";
                strings["Trouble_DetectionRetryConnection"] = "Retrying connection ...";
                strings["Trouble_DetectionSerialNumber"] = "Serial Number";
                strings["Trouble_LT1000VideoDetectTitle"] = "LT1000 Video Display";
                strings["Trouble_LT1000VideoDetectDescription"] = "You should see a live video feed from your LT1000 in the box above.";
                strings["Trouble_KeepLT1000Off"] = "It is important to keep the LT1000 disconnected or powered off during driver repair.  You will be prompted to connect and power on the device when the process is complete.";
                strings["Trouble_LT1000VideoTest"] = "LT1000 Video Test";
                strings["Trouble_LT1000ItWorks"] = "I see the live video feed";
                strings["Trouble_LT1000BlueBox"] = "I see a blue box";
                strings["Trouble_LT1000BlackBox"] = "I see a black box";
                strings["Trouble_LT1000SkipTests"] = "Skip LT1000 Tests";
                strings["Trouble_LT1000Troubleshoot"] = "Troubleshoot LT1000";
                strings["Trouble_HardwareWizard"] = "If you see the 'Found New Hardware Wizard' or 'Installing Driver Software' from Windows, please complete the driver installation with the Wizard before proceeding.  If driver installation fails, we will attempt to correct this in the next step.";
                strings["Trouble_ClickVideoTest"] = "Click 'LT1000 Video Test' to run the Video tests.";
                strings["Trouble_HardwareWizardFound"] = "The 'Found New Hardware Wizard' window is open.  Please use the 'Found New Hardware Wizard' to complete the driver installation before continuing with the HQ Troubleshooter.";
                strings["Trouble_WaitingForDriver"] = "Driver installation is in progress.  Please wait until Windows is finished installing drivers.  NOTE:  If Windows asks you to reboot, do so before continuing with the troubleshooter.";
                strings["Trouble_LT1000ConnectedCommFailed"] = "LT1000 Detected : Communication Failed";
                strings["Trouble_LT1000ConnectedCommFailedDetails"] = "Your LT1000 was detected but the system is unable to communicate with it.  This could indicate either a sofware problem on the LT1000 device, or a problem with your LT1000 device drivers.";
                strings["Trouble_LT1000FixFirmwareInstructions"] = "If there are lights blinking on your LT1000, usually this indicates a previous software update was unsuccessful.  Click the 'Update Device' button to download new software to the LT1000.";
                strings["Trouble_LT1000RepairDriverInstructions"] = "If there are no lights blinking, then it is likely a driver problem.  Click the 'Repair Driver' button to resolve this issue.  If you continue to have problems, please submit a report and allow us to help you resolve this issue.";
                strings["Trouble_LT1000StepIntroTitle"] = "LT1000 Troubleshooter";
                strings["Trouble_LT1000TroubleshooterInstructions"] = "The troubleshooter will now walk you through setting up your LT1000.  To proceed click 'Troubleshoot LT1000', to skip these tests, click 'Skip'";
                strings["Trouble_WhatDoYouSee"] = "Please indicate what you see by clicking the appropriate button below.";
                strings["Trouble_PlaybackDisplayTestDetails"] = "If your system is properly configured, you will see a video of water flowing into a pipe.  If your system is not properly configured, you will see a black box.";
                strings["Trouble_PlaybackDisplayTestTitle"] = "Video Playback Test";
                strings["Trouble_PlaybackFailureTitle"] = "Video Playback Test Failed";
                strings["Trouble_PlayVideoFailed"] = "The attempt to play the video failed.";
                strings["Trouble_PlayVideoISeeVideo"] = "I see the video";
                strings["Trouble_DriverInstall"] = "If you see windows driver installation messages, please follow the prompts, wait for the installation to complete, and then click the 'Back' arrow on the lower left of this screen.";
                strings["Trouble_DriverRepairInstructions"] = "If you do not see windows driver installation messages or the driver installation fails, please click 'Repair Driver' to reinstall the drivers.";
                strings["Trouble_RemovingDevices"] = "Removing device information...";
                strings["Trouble_IntroText"] = "The Troubleshooter will help you configure HQ and your LT1000 device for optimal performance.";
                strings["Trouble_CloseHQ"] = "The HQ application must be closed before using this tool.  Please save any open jobs and close HQ.";
                strings["Trouble_TroubleshooterReady"] = "Ready to run.  Please click 'Begin' to proceed.";
                strings["Trouble_FinaleMsg"] = "The HQ Troubleshooter has finished configuring your system.";
                strings["HardwareWizardWatcher_TitleText"] = "Found New Hardware Wizard";
                strings["Trouble_Welcome"] = "Welcome";
                strings["Trouble_ConfigTool_IntroText"] = "The Configuration Tool will help you configure the most common HQ software settings for optimal performance.";
                strings["Trouble_ConfigTool_Title"] = "HQ Configuration Tool";
                strings["Trouble_ConfigTool_Name"] = "Configuration";
                strings["Trouble_Name"] = "Troubleshooting";
                strings["Trouble_FfdshowProblemTitle"] = "Ffdshow Problem Detected";
                strings["Trouble_FfdshowProblemDescription"] = "There appears to be a problem with the Ffdshow application installed on this computer.  Ffdshow is a software package that HQ utilizes to display and record video.  Please click the 'Repair' button below to re-install Ffdshow.";
                strings["Trouble_FfdshowReinstallInstructions"] = "You may be prompted for permission to run 'SyviVex_ffdshow.exe'.  Please allow the installation to run and follow any additional instructions the Ffdshow installer provides.";
                strings["Trouble_FfdshowReinstallInProgress"] = "Ffdshow re-installation is in progress.  Please switch over to the ffdshow setup window and complete the installation.";
                strings["Trouble_FfdshowInstallError"] = "There was a problem installing ffdshow.  Please use the button below to create a problem report so we can help resolve this problem.";
                strings["Trouble_RepairFfdshowButtonText"] = "Repair Ffdshow";
                strings["Trouble_PowerDownLT1000"] = "It appears your LT1000 device is connected to the computer.  Please disconnect the LT1000 from the computer or power down the LT1000 device, then click 'Repair Driver'.";
                strings["Trouble_ResetTitle"] = "HQ Job Index Recovery";
                strings["Trouble_ResetName"] = "Job Index Recovery";
                strings["Trouble_ResetDBHeader"] = "Reset Job Index";
                strings["Trouble_ResetDBDetails"] = "After this process is complete HQ will search through each job and gather their information again in the same way it was done when the jobs were initially created or imported.\r\n\r\nNOTE:  The rediscovery process can potentially take a very long time depending on the number of jobs and cannot be interrupted.  Please allow adequate time before continuing.";
                strings["Trouble_ResetDBInstruction"] = "To proceed with the Job Indexing process please click 'Next' to continue";
                strings["Trouble_ResetDBIntro"] = "This tool can be used if the information stored within a job does not match the listing in the Job Space or Job information appears to repeat for multiple jobs\r\n\r\nThere are also cases where a damaged index will prevent HQ from showing jobs within a Job Space.\r\n\r\nThis tool will reset the index and allow HQ to gather the information from each job again and rebuild the list from scratch.  The process is relatively safe and should not have any effect on Job integrity but a backup of the current Job index will be made before continuing.\r\n\r\nNote:  The job rediscovery process can take a considerable amount of time and after running this tool all jobs must be rediscovered before using HQ";
                strings["Trouble_ResetDBFinalMessage"] = "The Job Index Tool has completed successfully.  Click 'Finish' to close this tool and begin the job rediscovery process.";
                strings["Trouble_FixContacts"] = "Sync index contacts";
                strings["Trouble_FixContactsDetails"] = "Note:  This option will attempt to recover contacts that did not synchronize after an index reset.  This corrects a very specific issue and can potentially cause contact information to be lost if selected when you are not experiencing this problem.  Under most circumstances you do not need to check this box.";
                strings["Trouble_ResetDBErrorDetails"] = "Reset DB error details";
                strings["Trouble_ResetDBErrorTitle"] = "Job Index Error";
                strings["Trouble_ResetDBErrorDescription"] = "There was an unknown error accessing the index file.";
                // Example: 40 and 250 give "Progress 40/250 Jobs".
                strings["Trouble_DBResetProgress"] = "Progress {0}/{1} Jobs";
                strings["Trouble_RegionalSettingsTitle"] = "Regional Settings";
                strings["Trouble_RegionalSettingsDescription"] = "Based on your Windows settings, HQ has configured your regional settings for language, television format standard, and preferred units of measure.  You can always change these settings later from the Settings menu in HQ.  Please review these selections and click 'Next'.";
                strings["Trouble_UseHqDefaults"] = "Reset to Current HQ Settings";
                strings["Trouble_UseCountryDefaults"] = "Reset";
                strings["Trouble_ContactInfoDescription_InspectorMode"] = "HQ can be be set up to automatically enter a default inspector's information into customer reports.  You can change or add a default inspector at any time in HQ.  Enter the contact information for your default inspector now.  To skip this step, just press 'Next'.";
                strings["Trouble_ContactInfoDescription_RegistrationMode"] = "Enter your contact information to register this product.";
                strings["Trouble_ConfigTool_FinaleMsg"] = "The HQ Configuration Tool has finished configuring your system.  Click 'Finish' to close this tool and begin using HQ.";
                strings["Trouble_ConfigTool_AddDefaultInspector"] = "HQ can be used to create inspection reports to give to customers.  When creating new reports, HQ will automatically enter the default inspector information to save you time.  You can change or add a default inspector at any time in HQ.  Do you want to create a default inspector at this time?";
                // From IBurnError.cs (ConnectLinkUtils (part of /TaldaVo.ConnectLink.Common.Windows/ConnectLinkUtils/IBurnError.cs)
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.UnknownError"] = "The burner device has encountered an unexpected error.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.BurnVerificationFailed"] = "Burn verification process failed.  Your burned disc may or may not be usable.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.RequestCancelled"] = "The burn was cancelled by the user.  If you wish to try again, please insert a new disc into the drive.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.NoMediaInDevice"] = "There is no media in the drive you have selected.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.MediaIsIncompatible"] = "The disc you have inserted into the device is not compatible with this drive, is not blank, or is not the right type of disc for this type of burn.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.MediaUpsideDown"] = "The disc you have inserted into the burner drive is upside down.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.MediaBusy"] = "The disc is currently in use by another application.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.MediaWriteProtected"] = "The disc you have inserted into the burner drive is not writable.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.MediaNotEnoughSpace"] = "There is not enough space on the disc you have inserted into the burner drive.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.MediaNotBlank"] = "The disc you have inserted into the burner drive is not blank.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.RecorderInUse"] = "The burner drive you have selected is in use by another application.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.RecorderNotSupported"] = "The burner drive you have selected is not compatible to create this kind of disc.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.DeviceFailed"] = "The burner drive failed to create the disc.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.WriteFailure"] = "The burner drive encountered a disc write error.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.LossOfStreaming"] = "The burner drive failed to create the disc because the drive could not receive data fast enough.  Try disconnecting unnecessary devices and closing other programs that are not in use.";
                strings["IMAPI2.Interop.IMAPIException+ErrorCode.DataFileReadFailure"] = "The burner drive failed to create the disc because the data from the local system could not be read.";
                strings["IMAPI2.Interop.IMAPIException+SolutionType.TryAgain"] = "Please try the burn again.";
                strings["IMAPI2.Interop.IMAPIException+SolutionType.ReplaceMedia"] = "Insert a new disc into the burner drive and try again.";
                strings["IMAPI2.Interop.IMAPIException+SolutionType.SelectAnotherDrive"] = "Please select another burner drive and try again.";
                strings["IMAPI2.Interop.IMAPIException+SolutionType.VerifyBurnResults"] = "Your burner drive may or may have not written the disc properly.  Please check the contents of your disc and try the burn again if necessary.";
                strings["IMAPI2.Interop.IMAPIException+SolutionType.WaitForAccess"] = "Please close any applications or windows that may be using the disc burner drive, then try again.";
                strings["IMAPI2.Interop.IMAPIException+SolutionType.ReportIssue"] = "This is an unexpected error and may indicate a problem with HQ. Please file a support ticket on this problem.";
                // Empty value for the None member; a lookup finds the key and returns the empty
                // text.
                strings["IMAPI2.Interop.IMAPIException+SolutionType.None"] = "";
                strings["ConnectLink.Windows.DvdError.WindowTitle"] = "DVD Error";
                strings["ConnectLink.Windows.DvdError.HeaderText"] = "There has been a problem writing your DVD.";
                strings["ConnectLink.Windows.DvdTvFormatHelper.IntroText"] = "NTSC and PAL are the leading television format standards used throughout the world.  They have slightly different characteristics, a summary of which can be found in the table below.";
                strings["ConnectLink.Windows.DvdTvFormatHelper.DvdInstructions1"] = "Most modern DVD players are equipped to handle both television formats.  However, some older players do not.  Use the selection box below to look up which format is the better fit for the country you are doing business in.";
                strings["ConnectLink.Windows.DvdTvFormatHelper.DvdInstructions2"] = "Note: DVD's created with this application do not have a region code (Region Code 0) and should be playable on DVD players around the world.  This setting applies to the video characteristics only.";
                strings["ConnectLink.Windows.DvdTvFormatHelper.CameraInstructions1"] = "The camera selection should be the same as the camera you have installed on your video input device.  If you experience black video input try changing the camera type input setting.  Use the selection box below to look up which format most closely matches your country.";
                strings["ConnectLink.Windows.DvdTvFormatHelper.Title"] = "TV Format Standards Information";
                strings["ConnectLink.Windows.DvdTvFormatHelper.NTSC"] = "National Television System Committee (1954, USA)";
                strings["ConnectLink.Windows.DvdTvFormatHelper.PAL"] = "Phase Alternation Line (1967, Germany)";
                strings["Resolution"] = "Resolution";
                strings["FrameRate"] = "Frame Rate";

                strings["LockerSettings_EditUserHeading"] = "Equipment Locker Management";
                strings["LockerSettings_EditUserDescription"] = "Edit user account information, including name, phone number and address.";
                strings["LockerSettings_AddEquipmentDescription"] = "Add new equipment to your account";
                strings["LockerSettings_EditEquipmentButton"] = "Manage";
                strings["LockerSettings_EditEquipmentDescription"] = "Add, remove, and rename equipment in the equipment locker.";
                strings["LockerSettings_SettingsHeading"] = "Equipment Locker Settings";
                strings["YouTubeSettings_SettingsHeading"] = "Google Settings";
                strings["LockerSettings_SignInDescription"] = "Sign in or out of your Account";
                strings["LockerSettings_ChangePassword"] = "Change or Reset Password";
                strings["YouTube_AuthorizeLabel"] = "Authorize";
                strings["YouTube_AuthorizeDescription"] = "Request permissions for DraraRio HQ to manage YouTube videos and send email through Gmail";
                strings["YouTube_DeauthorizeLabel"] = "Deauthorize";
                strings["YouTube_DeauthorizeDescription"] = "Remove Google permissions";
                strings["YouTube_ManageLabel"] = "Manage";
                strings["YouTube_ManageDescription"] = "Manage Google permissions";
                strings["GoogleAccountHelp"] = "For Google account help and troubleshooting, click the following link.";
                strings["GoogleAccountHelpLink"] = "Troubleshooting";
                // From ExceptionReporter.cs
                strings["ExceptionReporter_Title"] = "HQ Error Reporting";
                strings["ExceptionReporter_PackagingLogFile"] = "Packaging log file";
                // From ExceptionDetailsDialog.xaml
                strings["ProblemSolution_Instructions"] = "HQ has encountered an unexpected problem.  There may be something you can do to get HQ working properly.  Please read about the problem and its possible solution below.  If you continue to receive this error after attempting the solution, feel free to report this problem to HQ technical support.";
                strings["ProblemSolution_SupportOnline"] = "Online Support";
                strings["ProblemSolution_ShowDetails"] = "View Advanced Error Details";
                // From ExceptionHelper.cs
                strings["UnauthorizedAccessException_Problem"] = "You do not have the proper access rights to the disk location HQ is attempting to write to.";
                // One placeholder for the user name, placed before the comma.
                strings["UnauthorizedAccessException_Solution"] = "The current user, {0} should be granted full access to the following folders.";
                strings["UnexpectedException_Problem"] = "An unexpected software error has occurred.";
                strings["UnexpectedException_Solution"] = "This error will be automatically reported to the HQ software team.  If you would like additional support surrounding this issue, please choose an option below.";
                strings["ConfirmTruncating_Title"] = "HQ Upload Confirmation";
                strings["ConfirmTruncating_Instructions"] = "Due to limitations on the amount of characters allowed in GALBERIXConnect, the following field(s) will be truncated if you choose to continue with the upload process:";
                strings["ConfirmTruncating_Instructions2"] = "If you would like to edit a field manually before uploading, please click Cancel. Otherwise, please click Continue.";
                // From ThumbUpdateWindow.xaml
                strings["ThumbUpdate_Title"] = "DraraRio Device Update";
                strings["ThumbUpdate_Download"] = "Download";
                strings["ThumbUpdate_Downloading"] = "Downloading...";
                strings["ThumbUpdate_CreateInstallerDrive"] = "Create Installation Drive";
                strings["ThumbUpdate_SelectDrive"] = "Insert a USB Removable Drive to create your software update installation drive.  Once a drive is inserted, select the removable drive from the list below and click 'Create Installation Drive'.";
                strings["ThumbUpdate_SelectUpdateDrive"] = "Select the USB drive that you want to install the update files to.  Once a drive is selected, click next to continue";
                strings["ThumbUpdate_DriveDetails"] = "Please note, only removable drives formatted with FAT32 can be used to update this device";
                strings["ThumbUpdate_Unpacking"] = "Unpacking update file ";
                // Spaces on both sides because this piece sits between two numbers: 3, this text
                // and 9 read "3 of 9".
                strings["ThumbUpdate_Of"] = " of ";
                strings["ThumbUpdate_CreatingUpdateDrive"] = "Creating Update Installation Drive.  Please do not remove your drive until this process is complete.";
                strings["ThumbUpdate_Version"] = "Version: ";
                strings["ThumbUpdate_ViewReleaseNotes"] = "View Release Notes";
                strings["ThumbUpdate_InstallUpdate"] = "Install Update";
                strings["ThumbUpdate_InstallInstructions"] = "Your Update Installation Drive is now ready.  Remove the drive and insert it into your device to upgrade its software.";
                strings["ThumbUpdate_DownloadingInstructions"] = "Your update is now downloading.  In a few moments, HQ will need you to insert a USB removable drive to create an Update Installation Drive for your device.";
                // Uses \n line breaks between its three sentences.
                strings["ThumbUpdate_Error"] = "An error occurred preparing your device update.  Please close this window and try again.\nBe sure not to unplug your USB removable drives during this process.\nIf you would like more help on this issue, or if you would like to report it, please click the 'Support' button.";
                strings["ThumbUpdate_Support"] = "Support";
                strings["ThumbUpdate_DeleteFilesQuestion"] = "The removable drive you have selected already contains update installation information.  If you proceed in creating the Update Installation on this drive, the existing update will be removed from the drive.  Would you like to proceed creating the Update Installation Drive?";
                // From UploaderWindow.xaml
                strings["Uploader_Title"] = "HQ Uploader";
                strings["CurrentUploads"] = "Current Uploads";
                strings["UploadHistory"] = "Upload History";
                strings["JobReport"] = "Job Report";
                strings["Unknown"] = "Unknown";
                strings["Media"] = "Media";
                // From ConnectLinkSupport/Product/UploaderPage.xaml.cs
                strings["Uploading"] = "Uploading {0}";
                strings["UploadingErrorReport"] = "Uploading Job {0}";
                strings["DownloadingFile"] = "Downloading {0}";
                strings["TaskCompletionErrorReport"] = "There was an error completing a task. If the problem continues please submit a support ticket";
                // From UploaderPage.xaml.cs
                strings["Internet_NotConnected"] = "Unable to connect to the Internet";
                strings["Service_NotConnected"] = "Unable to connect to service. Please verify that 'TorveZo HQX Service' is running.";
                strings["HQDownloadUpdateComplete"] = "{0} is ready.\r\nClick to update.";
                // Two placeholders, the update name and a time text, filled in order.
                strings["DownloadUpdateComplete"] = "Completed download of update '{0}' at {1}";
                strings["DownloadCompleteUnknown"] = "Completed download at {0}";
                strings["UploadingYouTubeCancelled"] = "Cancelled uploading {0} at {1}";
                strings["UploadingYouTubeFailed"] = "Uploading {0} failed with error: {1}";
                strings["UploadingYouTubeComplete"] = "Completed uploading {0} at {1}";
                strings["UploadingFtpCancelled"] = "Cancelled uploading {0} at {1}";
                strings["UploadingFtpFailed"] = "Uploading {0} failed with error: {1}";
                strings["UploadingFtpComplete"] = "Completed uploading {0} at {1}";
                strings["FileDownloadCancelled"] = "Cancelled download {0} at {1}";
                strings["FileDownloadFailed"] = "Download {0} failed with error: {1}";
                strings["FileDownloadComplete"] = "Completed downloading {0} at {1}";
                strings["QueueVideoUploadError"] = "There was an error uploading the video. Please verify that DraraRio HQ has permission to upload videos.";  // This is for a generic issue related to an upload, such as times out or user cancels
                strings["YouTube_AuthenticationRemovalMessage"] = "To complete YouTube deauthorization go to your Google account and remove access to'DraraRio HQ'.";
                strings["Gmail_AuthenticationRemovalMessage"] = "To complete Gmail deauthorization go to your Google account and remove access to 'DraraRio HQ'.";
                strings["Google_AuthenticationRemovalFailed"] = "There was a problem removing account access. Click this message to manually deauthorize.";
                // From AsyncServiceClientWrapper.cs
                strings["UploadServiceCommon.Status.Active"] = "Uploading...";
                strings["UploadServiceCommon.Status.Cancelled"] = "Cancelled";
                strings["UploadServiceCommon.Status.Complete"] = "Completed Successfully";
                strings["UploadServiceCommon.Status.Deleted"] = "Deleted";
                strings["UploadServiceCommon.Status.Errored"] = "Failed due to Error";
                strings["UploadServiceCommon.Status.Pending"] = "Upload pending";
                strings["UploadServiceCommon.Status.Unknown"] = "Status Unknown";
                strings["UploadServiceCommon.Status.CompletedWithErrors"] = "Completed with Errors";
                strings["UploadServiceCommon.Status.AwaitingRetry"] = "Upload reattempt pending";
                // Empty text for ErrorType None, returned as found.
                strings["UploadServiceCommon.ErrorType.None"] = "";
                strings["UploadServiceCommon.ErrorType.Unknown"] = "An unexpected error has occurred";
                strings["UploadServiceCommon.ErrorType.FileInterrupted"] = "File upload was interrupted due to loss of connection with the server";
                strings["UploadServiceCommon.ErrorType.NoConnection"] = "No Internet connection";
                strings["UploadServiceCommon.ErrorType.ServerTooBusy"] = "The server is too busy to process the upload";
                strings["UploadServiceCommon.ErrorType.ServerError"] = "The server has returned an error";
                strings["UploadServiceCommon.ErrorType.BadCredentials"] = "Invalid user credentials were supplied.";  
                // From VideoDriverDetails.cs
                strings["VideoDriverDetails_Name"] = "Video Device Name";
                strings["VideoDriverDetails_Description"] = "Video Device Description";
                strings["VideoDriverDetails_DriverVersion"] = "Driver Version";
                strings["VideoDriverDetails_InstalledDrivers"] = "Installed Drivers";
                strings["VideoDriverDetails_Status"] = "Device Status";
                strings["VideoDriverDetails_Errors"] = "Errors";
                // From ImportHistoryDialog.cs
                strings["History_ImportHeaderImportNewer"] = "The job you are importing appears to be newer than an existng job";
                strings["History_ImportHeaderInternalNewer"] = "The job you are importing appears to be older than an existng job ";
                strings["History_ImportHeaderDuplicate"] = "The job you are importing appears to be a duplicate of an existng job ";
                strings["History_ImportHeaderBothChanged"] = "The job you are importing appears to have been modified seperately from an existing version";
                strings["History_NewerTag"] = "(Newer)";
                strings["History_OlderTag"] = "(Older)";
                strings["History_DuplicateTag"] = "(Duplicate)";
                strings["History_ModifiedTag"] = "(Modified)";
                strings["History_PromptImport"] = "What do you want to do with this job?";
                strings["History_UseSameSelection"] = "Use this selection for all remaining imports";
                strings["Hisotry_ImportButtonText"] = "Import, create a new copy of this job";
                strings["Hisotry_SkipButtonText"] = "Skip, this job will not be imported";
                strings["History_ImportTitle"] = "Duplicate Job";
                strings["History_CancelButtonText"] = "Cancel, nothing will be imported";
                strings["History_ImportAnyway"] = "Import this job anyway";
                strings["History_RepairJob"] = "Attempt to repair damaged files";
                strings["History_DontRepairJob"] = "Don't attempt to repair any files";
                strings["RepairVideoFailedText"] = "HQ was unable to repair one or more files in this job and it may still be damaged or incomplete.";
                strings["RepairVideoCantWriteText"] = "There is not enough available space or the location does not have write access for this job and it may still be damaged or incomplete.";
                strings["RepairVideoCantWriteInfo"] = "Repairing after import";
                strings["RepairVideoCantWriteTooltip"] = "If you choose to import this job anyway HQ will attempt to repair it the next time the job is opened.  Please note that the job located on the original media may still be damaged and will need to be repaired if it is imported again";
                strings["RepairSyncText"] = "HQ has detected that this job did not verify that it was fully synced.  It is highly recommended that you sync the job again.";
                strings["RepairVideoText"] = "HQ has detected a video that needs to be repaired. HQ can attempt to repair these files before they are imported.";
                strings["RepairVideoInternalText"] = "HQ has detected a video that needs to be repaired. HQ can attempt to repair these files before the job is opened.";
                strings["RepairingVideosTitle"] = "Repairing Videos";
                // Example: 2 and 6 give "Repairing File: 2/6".
                strings["RepairingVideosCount"] = "Repairing File: {0}/{1}";
                strings["RepairingMedia"] = "Repairing Media";
                strings["RepairVideoFailed"] = "An error occurred during video repair and one or more files could not be repaired.";
                strings["RepairVideoSuccess"] = "HQ successfully repaired {0} videos";
                strings["RepairVideoSuccessSingle"] = "HQ successfully repaired media from {0}";
                strings["JobNeedsRepairTooltip"] = "Job has damaged videos that need to be repaired";
                strings["JobNeedsSyncTooltip"] = "Job was not completely synced";
                strings["DamagedFilePath"] = "File Path";
                strings["HasRepairFile"] = "Repairable";
                strings["RepairFilesTooltip"] = "The following files are missing or damaged";
                strings["SyncDesciptionTitle"] = "Unsynchronized jobs";
                strings["SyncPromptJob"] = "The job '{0}' was not completely synchronized and may be incomplete, it is recommended that you synchronize this job before import if possible.\r\n\r\nDo you want to import this job anyway?";
                strings["SyncPromptJobs"] = "There are {0} jobs that were not completely synchronized and may be incomplete, it is recommended that you synchronize these jobs before import if possible.\r\n\r\nDo you want to import these jobs anyway?";
                strings["RemoveImportedTitle"] = "Remove Imported jobs";
                // Example: 3 gives "This action cannot be undone and 3 jobs on this drive will be
                // permanently deleted." followed by the question.
                strings["RemoveMultipleImportedMessage"] = "This action cannot be undone and {0} jobs on this drive will be permanently deleted.\r\n\r\nAre you sure you want to continue?";
                strings["RemoveImportedMessage"] = "This action cannot be undone and the job '{0}' will be permanently deleted from the drive.\r\n\r\nAre you sure you want to continue?";
                strings["DeletingImportedCount"] = "Deleting job: {0}/{1}";
                // From ActionHistoryWindow.xaml
                strings["ActionHistory_Events"] = "Notifications";
                strings["ActionHistory_UnknownAction"] = "Unknown Action";
                // Example: 5 gives "5 jobs".
                strings["ActionHistory_Jobs"] = "{0} jobs";
                strings["ActionHistory_UnknownTarget"] = "Unknown Target";
                strings["ActionHistory_UnknownDestination"] = "Unknown Destination";
                strings["ActionHistory_UnknownSource"] = "Unknown Source";
                strings["ActionHistory_UnknownTag"] = "Unknown Tag";
                // Source then destination: Job A and Main give "Copied Job A to Main".
                strings["ActionHistory_CopyAction"] = "Copied {0} to {1}";
                strings["ActionHistory_ImportAction"] = "Imported {0} to {1}";
                strings["ActionHistory_SkippedRename"] = "Renaming was not performed on {0}";
                strings["ActionHistory_MoveAction"] = "Moved {0} to {1}";
                strings["ActionHistory_RestoreAction"] = "Restored {0} to {1}";
                strings["ActionHistory_RecycleAction"] = "Recycled {0}";
                strings["ActionHistory_DeleteAction"] = "Deleted {0}";
                strings["ActionHistory_RenameAction"] = "Renamed {0} to {1}";
                strings["ActionHistory_OpenAction"] = "Opened {0}";
                strings["ActionHistory_CreateAction"] = "Created {0}";
                strings["ActionHistory_AddJobSpaceAction"] = "Added {0} job space";
                strings["ActionHistory_RemoveJobSpaceAction"] = "Removed {0} job space";
                strings["ActionHistory_MergeAction"] = "Merged {0} into {1}";
                strings["ActionHistory_SplitAction"] = "Split {0} into {1}";
                strings["ActionHistory_SaveAction"] = "Saved {0}";
                strings["ActionHistory_FoundNewEquipment"] = "Discovered a new device: {0}";
                strings["ActionHistory_RegistrationLoginAction"] = "Signed in to Equipment Locker as {0}.";
                strings["ActionHistory_RegistrationLogoutAction"] = "Signed out of Equipment Locker";
                strings["ActionHistory_RegistrationEditProductAction"] = "Updated Equipment Locker Item: {0}";
                strings["ActionHistory_RegistrationAddProductAction"] = "Added Equipment Locker Item: {0}";
                strings["ActionHistory_RegistrationRemoveProductAction"] = "Removed Equipment Locker Item: {0}";
                strings["ActionHistory_RegistrationEditUserInfoAction"] = "Equipment Locker User Information Updated";
                // The server message is placed inside single quotes as literal text.
                strings["ActionHistory_RegistrationLockerErrorAction"] = "Equipment Locker request was unsuccessful.  Server message: '{0}'";
                strings["ActionHistory_JobWarningAction"] = "There was a problem loading a job file.  {0}.";
                // Escaped quotes surround the job space name: Main gives "An error occurred
                // reading a job file in Job Space "Main".  The job was not loaded."
                strings["ActionHistory_JobErrorAction"] = "An error occurred reading a job file in Job Space \"{0}\".  The job was not loaded.";
                strings["ActionHistory_ExceptionOccurred"] = "HQ has encountered an unexpected error.  Click here for more information.";
                strings["ActionHistory_OpeningTutorial"] = "Welcome to HQ!";
                strings["ActionHistory_ReportInfoAdded"] = "Added Job '{0}' from report service";
                strings["ActionHistory_ReportInfoEmailAdded"] = "Added Report Job '{0}' from report service";
                strings["ActionHistory_ReportAdded"] = "Merged Report Job '{0}' from report service";
                strings["ActionHistory_ReportEmailAdded"] = "Created Report Job '{0}'";

                strings["ImportException"] = "An error occurred while importing.";
                strings["ImportException_Problem"] = "One or more jobs did not import correctly.\r\nThis can indicate a problem reading from the drive or that the drive was disconnected during an import.";
                strings["ImportException_Solution"] = "Usually reinserting the drive and importing again will resolve this issue.\r\nIf it does not or if you would like additional support regarding import failures, please choose an option below.";
                strings["OutofMemoryException"] = "There was a memory error generating the report";
                strings["OutofMemoryException_Problem"] = "The job was too large to correctly create a report";
                strings["OutofMemoryException_Solution"] = "Please try unselecting some bookmarks or sessions to reduce the size of the report.  If the job contains multiple sessions, you can split the sessions into individual jobs and generate reports seperately.\r\nIf this does not solve your issue or if you would like additional support regarding report generation, please choose an option below.";
                strings["ReportException"] = "There was an error generating the report";
                strings["ReportException_Problem"] = "An unexpected error occurred generating the report";
                strings["ReportException_Solution"] = "This can occur if the user does not have write permissions to the selected output destination or if a bookmark is damaged or missing\r\nPlease verify that you have permissions to write to the output directory and that the bookmarks in this job exist and can be played.\r\nIf this does not solve your issue or if you would like additional support regarding report generation, please choose an option below.";
                strings["JobReportableError_MediaNotFound"] = "Media item does not exist on disk.  Expected to find media at {0}.";
                strings["JobReportableError_MediaInfoFailedToLoad"] = "Media information was not available for media item at {0}.";
                strings["JobReportableError_DatabaseError"] = "An error occurred reading the job database file.";
                // Last entry of the table; the completed dictionary is cached just below.
                strings["JobReportableError_NoSessionsFound"] = "No sessions exists in the job.";
            }
            // Published only after every entry is in place, so a caller on the same thread never
            // sees a partly built table; later calls return this instance from the check at the
            // top.
            _internalEnglishStrings = strings;
            return strings;
        }

        /// <summary>
        /// Dictionary with ordinal, case-sensitive keys whose indexer getter falls back to English
        /// text instead of throwing. The indexer is declared new, so the fallback applies only when
        /// the object is used through this type; through a Dictionary&lt;string, string&gt; or
        /// IDictionary reference the base indexer runs and throws KeyNotFoundException for a
        /// missing key.
        /// </summary>
        public class StringDictionary : Dictionary<string, string>
        {
            /// <summary>
            /// Makes this dictionary an exact copy of other. Because other is itself a dictionary,
            /// it never supplies the same key twice.
            /// </summary>
            public void CopyFrom(StringDictionary other)
            {
                // Empties first; without it, Add would throw ArgumentException for every key
                // already present, as when English replaces English.
                Clear();
                foreach (var pair in other)
                {
                    // Add rather than the indexer; it cannot meet an existing key here because the
                    // table was just cleared.
                    Add(pair.Key, pair.Value);
                }
            }

            /// <summary>
            /// Hides the base indexer. Reading a missing key traces it and returns
            /// GetEnglishValue(key): the English text if the key exists there, otherwise the key
            /// itself. Writing overwrites any existing value.
            /// </summary>
            public new string this[string key]
            {
                get
                {
                    string value;
                    // A null key makes TryGetValue throw ArgumentNullException, which is not
                    // caught here.
                    if (TryGetValue(key, out value))
                    {
                        return value;
                    }

                    // Each miss writes one trace line, so a table left empty by a locale file
                    // without a matching Locale element produces a line for every lookup.
                    Trace.WriteLine("Missing Locale key: " + key);

                    // Example: a key present only in the English table while French is loaded
                    // returns the English text; a key present nowhere, such as Foo, returns Foo.
                    return GetEnglishValue(key);
                }

                // Plain overwrite through the base indexer, which is why repeated assignments in
                // GetEnglishDictionary keep their last value.
                set { base[key] = value; }
            }
        }


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised with the names Locale and Strings by the Locale setter; nothing else in this
        /// class raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propName)
        {
            // With no handler attached nothing is raised, which is the case during the static
            // constructor because no code can subscribe before the instance exists.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion


        /// <summary>
        /// Getter for the UpdateBindings attached property, named by the GetX convention that XAML
        /// uses to read attached properties.
        /// </summary>
        public static bool GetUpdateBindings(DependencyObject obj)
        {
            return (bool)obj.GetValue(UpdateBindingsProperty);
        }

        /// <summary>
        /// Setter for the attached property; assigning a different value triggers
        /// UpdateBindingsPropertyChanged, which adds the element to msUpdateBindings or removes it.
        /// </summary>
        public static void SetUpdateBindings(DependencyObject obj, bool value)
        {
            obj.SetValue(UpdateBindingsProperty, value);
        }

        /// <summary>
        /// Keeps msUpdateBindings in step with the attached property. True adds the element once;
        /// false removes it. In both cases entries whose element has been collected are purged, and
        /// objects that are not UIElements are ignored entirely.
        /// </summary>
        private static void UpdateBindingsPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Only UIElements are tracked; for any other DependencyObject the cast gives null and
            // the method does nothing.
            UIElement element = dependencyObject as UIElement;
            // Removals are gathered and applied after the loops, because removing from a List
            // while a foreach runs over it throws InvalidOperationException.
            List<WeakReference> deadReferences = new List<WeakReference>();

            if (element != null)
            {
                // False, or a missing value, unregisters: each entry pointing at this element is
                // removed along with the dead ones.
                if (e.NewValue == null || (bool)e.NewValue == false)
                {
                    foreach (WeakReference reference in msUpdateBindings)
                    {
                        // IsAlive is false once the element has been collected, so the entry is
                        // dropped.
                        if (reference.IsAlive == false)
                        {
                            deadReferences.Add(reference);
                        }
                        else
                        {
                            // Target can turn null between the IsAlive check and this read if a
                            // collection runs in between, so a null here is treated as dead as
                            // well.
                            UIElement candidate = reference.Target as UIElement;
                            if (candidate == null || object.Equals(candidate, element))
                            {
                                deadReferences.Add(reference);
                            }
                        }
                    }
                }
                else
                {
                    // True registers the element unless an entry already points at it, so setting
                    // true twice leaves a single entry.
                    bool add = true;
                    foreach (WeakReference reference in msUpdateBindings)
                    {
                        if (reference.IsAlive == false)
                        {
                            deadReferences.Add(reference);
                        }
                        else
                        {
                            UIElement candidate = reference.Target as UIElement;
                            // Collected between the two checks and marked for removal. The
                            // equality test below is false for null, so this case does not block
                            // adding the element.
                            if (candidate == null)
                            {
                                deadReferences.Add(reference);
                            }

                            // Already registered; a second weak reference is not added.
                            if (object.Equals(candidate, element))
                            {
                                add = false;
                            }
                        }
                    }

                    if (add == true)
                    {
                        // A weak reference, so the registry does not keep the element alive.
                        msUpdateBindings.Add(new WeakReference(element));
                    }
                }

                // Applies the deferred removals. WeakReference does not override Equals, so Remove
                // drops exactly the gathered entries.
                foreach (WeakReference deadReference in deadReferences)
                {
                    msUpdateBindings.Remove(deadReference);
                }
            }
        }

        /// <summary>
        /// Called by the Locale setter after a switch to refresh registered elements.
        /// </summary>
        private void CheckUpdateBindings()
        {
            // With nothing registered there is no element work; this is always the case during the
            // static constructor, since the attached property cannot be set before the type is
            // initialized.
            if (msUpdateBindings.Count == 0)
            {
                return;
            }

            // The element work is a method of its own, so this one runs where WPF is absent.
            RefreshUpdateBindings();
        }

        /// <summary>
        /// Pulls the current source value into one binding on each registered element so text taken
        /// from Strings shows the new language. Only the binding on the property chosen by the
        /// element's type is refreshed; other bindings on the same element are left alone.
        /// </summary>
        private void RefreshUpdateBindings()
        {
            List<WeakReference> deadReferences = new List<WeakReference>();
            // One logger for the whole pass, used by both catch blocks.
            ClassLogger logger = new ClassLogger(LoggingLibrary.HqGeneralLogging, "LocaleSelector");

            // Iterates the registry directly; dead entries are only collected here and removed
            // after this loop ends.
            foreach (WeakReference reference in msUpdateBindings)
            {
                try
                {
                    // Collected element, scheduled for removal.
                    if (reference.IsAlive == false)
                    {
                        deadReferences.Add(reference);
                    }
                    else
                    {
                        // Target may already be null even after IsAlive returned true; that case
                        // is also scheduled for removal.
                        UIElement element = reference.Target as UIElement;

                        if (element == null)
                        {
                            deadReferences.Add(reference);
                        }
                        else
                        {
                            // Stays null for element types not listed below, so such elements
                            // remain registered but are never refreshed.
                            BindingExpression expression = null;

                            // The type tests pick the property that holds text: Text for TextBlock
                            // and TextBox, Content for Label, ContentPresenter and RadioButton.
                            // Label and RadioButton both expose the Content property defined on
                            // ContentControl.
                            if (element is TextBlock)
                            {
                                expression = BindingOperations.GetBindingExpression(element, TextBlock.TextProperty);
                            }
                            else if (element is Label)
                            {
                                expression = BindingOperations.GetBindingExpression(element, Label.ContentProperty);
                            }
                            else if (element is TextBox)
                            {
                                expression = BindingOperations.GetBindingExpression(element, TextBox.TextProperty);
                            }
                            else if (element is ContentPresenter)
                            {
                                expression = BindingOperations.GetBindingExpression(element, ContentPresenter.ContentProperty);
                            }
                            else if (element is RadioButton)
                            {
                                expression = BindingOperations.GetBindingExpression(element, RadioButton.ContentProperty);
                            }

                            // GetBindingExpression returns null when the property has no binding,
                            // for example when its text was set as a literal; nothing is refreshed
                            // then.
                            if (expression != null)
                            {
                                // UpdateTarget re-reads the binding's source and writes it to the
                                // element, applying any converter again, which is how text for the
                                // new language reaches the element.
                                expression.UpdateTarget();
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // A failure on one element is logged with its exception text, and the loop
                    // moves on to the next registration.
                    logger.CreateLogEntry(ErrorSeverity.Error, "CheckUpdateBindings", exc.ToString(),
                        "Error converting string");
                }
            }

            // Removal runs after the loop has finished, because changing the list during the
            // foreach above would end it with an exception.
            foreach (WeakReference deadReference in deadReferences)
            {
                try
                {
                    // Each removal is wrapped so that one failure does not stop the rest from
                    // being purged.
                    msUpdateBindings.Remove(deadReference);
                }
                catch (Exception exc)
                {
                    logger.CreateLogEntry(ErrorSeverity.Error, "CheckUpdateBindings", exc.ToString(),
                        "Error purging reference");
                }
            }
        }
    }
}
