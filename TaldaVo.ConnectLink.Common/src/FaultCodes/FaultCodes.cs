/*
 * Loads fault-code definitions from XML into per-type catalogues and turns stored fault strings or
 * fault XML back into typed sub-code objects. The static ImagePath setter must run first: it
 * builds the catalogue managers that both ParseFaultCodes overloads look up by fault type. Each
 * manager parses its definition into FaultCode groups, and each group holds FaultSubCode entries.
 * A match clones the stored sub code and copies incoming attribute values onto the clone, where
 * Attribute converts strings to typed values. GenerateFaultStringList writes sub codes as
 * FaultCodes XML that the XmlDocument overload of ParseFaultCodes reads back, with "x:Null"
 * marking unset values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Resources;
using System.Xml;

namespace TaldaVo.ConnectLink.Common.FaultCodes
{
    /// <summary>
    /// Holds one catalogue of fault groups for a single fault type, plus a static registry of
    /// catalogues shared by the static parse methods.
    /// </summary>
    public class FaultCodeManager
    {
        /// <summary>
        /// Registry keyed by fault type and filled only by the ImagePath setter. Until that setter
        /// runs it is empty, and the static parse methods throw KeyNotFoundException when they look
        /// up the Unknown entry.
        /// </summary>
        private static Dictionary<FaultType, FaultCodeManager> msParsers = new Dictionary<FaultType, FaultCodeManager>();
        /// <summary>
        /// Base folder joined to the Icon and Clipart file names from the definitions, so it must
        /// be set before any built-in definition is parsed.
        /// </summary>
        private static string msImagePath = null;

        private FaultType mFaultType;
        /// <summary>
        /// Fault groups from the parsed definition. It stays null for the Unknown type and when
        /// loading or parsing fails, because Parse only assigns it after the whole document has
        /// been read.
        /// </summary>
        private FaultCode[] mCodeGroups;

        /// <summary>
        /// Can be assigned only while it is still null. Assigning it also rebuilds the registry,
        /// which loads both built-in definitions at that moment.
        /// </summary>
        public static String ImagePath
        {
            get { return msImagePath; }
            set
            {
                if (msImagePath != null)
                {
                    throw new Exception("Cannot change image path");
                }
                msImagePath = value;
                // The Unknown manager loads nothing, so its group array stays null. It serves as
                // the fallback for missing or unregistered fault types.
                msParsers[FaultType.Unknown] = new FaultCodeManager(FaultType.Unknown);
                msParsers[FaultType.MSCC4_Domestic] = new FaultCodeManager(FaultType.MSCC4_Domestic);
                msParsers[FaultType.MSCC4_DrainsAndSewer] = new FaultCodeManager(FaultType.MSCC4_DrainsAndSewer);
            }
        }

        /// <summary>
        /// Parses the compact text form "name=value,name=value;..." with one fault per ';' block.
        /// For example, "Code=AB,FaultType=MSCC4_Domestic,Clock=x:Null;Code=CD" gives two results.
        /// Null or empty input gives an empty list. Blocks that match nothing still add an entry, a
        /// blank sub code, so the result keeps one entry per non-empty block.
        /// </summary>
        public static List<FaultSubCode> ParseFaultCodes(String data)
        {
            var results = new List<FaultSubCode>();
            if (String.IsNullOrEmpty(data))
            {
                return results;
            }

            // split into individual codes
            String[] codeBlocks = data.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (String faultCode in codeBlocks)
            {
                String[] attributes = faultCode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<String, Object> attributeList = new Dictionary<string, object>(attributes.Length);

                FaultCodeManager parser;
                FaultSubCode foundFault;

                foreach (String attribute in attributes)
                {
                    // Split with None so that the number of pieces can be checked. "Clock=3" gives
                    // a value, while "Clock", "Clock=x:Null" and "a=b=c" (three pieces) all store
                    // UnsetValue. A repeated name keeps its last value.
                    var attributePair = attribute.Split(new char[] { '=' }, StringSplitOptions.None);
                    if (attributePair.Length >= 1)
                    {
                        var attributeName = attributePair[0];
                        if (attributePair.Length == 2 && attributePair[1] != "x:Null")
                        {
                            attributeList[attributeName] = attributePair[1];
                        }
                        else
                        {
                            // either no value or explicitly null
                            attributeList[attributeName] = DependencyProperty.UnsetValue;
                        }
                    }
                }

                //find matching fault code
                parser = msParsers[FaultType.Unknown];
                // The FaultType text is replaced by the parsed enum value. A name that Enum.Parse
                // does not recognise throws, and so does a FaultType with no value, because
                // UnsetValue cannot be cast to String. Neither exception is caught here. A parsed
                // type that has no registered manager, such as CustomExternalFile, falls back to
                // the Unknown manager.
                if (attributeList.ContainsKey("FaultType"))
                {
                    FaultType fType = (FaultType)Enum.Parse(typeof(FaultType), (String)attributeList["FaultType"]);
                    attributeList["FaultType"] = fType;
                    if (msParsers.ContainsKey(fType))
                    {
                        parser = msParsers[fType];
                    }
                }

                // The Unknown manager has no groups, so its lookup always returns null, and the
                // result for that type is the blank sub code from CreateFault.
                foundFault = parser.FindMatchingFault(attributeList);
                if (foundFault != null)
                {
                    results.Add(foundFault);
                }
                else
                {
                    // generic fault
                    results.Add(msParsers[FaultType.Unknown].CreateFault(attributeList));
                }
            }

            return results;
        }

        /// <summary>
        /// Reads the XML written by GenerateFaultStringList. Only element children of a /FaultCodes
        /// root that are named FaultCode are parsed. A missing root or a null document gives an
        /// empty list.
        /// </summary>
        public static List<FaultSubCode> ParseFaultCodes(XmlDocument data)
        {
            var results = new List<FaultSubCode>();
            if (data == null)
            {
                return results;
            }

            XmlNode root = data.SelectSingleNode("/FaultCodes");
            if (root == null)
                return results;

            // split into individual codes
            foreach (XmlNode codeNode in root.ChildNodes)
            {
                if (codeNode is XmlElement)
                {
                    XmlElement faultCode = (XmlElement)codeNode;
                    // Other elements, such as FaultCodeReport, are skipped here. FindMatchingFault
                    // may still read one of them as the explanation source for the FaultCode
                    // element just before it.
                    if (faultCode.Name != "FaultCode")
                    {
                        continue;
                    }
                    FaultCodeManager parser;
                    FaultSubCode foundFault;
                    //find matching fault code
                    parser = msParsers[FaultType.Unknown];
                    if (faultCode.Attributes["FaultType"] != null)
                    {
                        FaultType fType = (FaultType)Enum.Parse(typeof(FaultType), faultCode.Attributes["FaultType"].Value);
                        if (msParsers.ContainsKey(fType))
                        {
                            parser = msParsers[fType];
                        }
                    }

                    // Unlike the text overload, this overload adds no blank entry when the result
                    // is null. A null comes from a missing or empty Code or from a caught
                    // exception.
                    foundFault = parser.FindMatchingFault(faultCode);
                    if (foundFault != null)
                    {
                        results.Add(foundFault);
                    }
                }
            }

            return results;
        }

        // serializes data
        public static XmlDocument GenerateFaultStringList(List<FaultSubCode> list)
        {
            // Each sub code becomes a FaultCode element with Code, FaultType and one attribute per
            // entry in its Attributes. A null or unset value is written as "x:Null", which both
            // parse overloads turn back into UnsetValue. Other values go through ToString, so
            // numbers follow the current culture, as the parsing in Attribute.GetValue does.
            XmlDocument retVal = new XmlDocument();
            XmlElement root = retVal.CreateElement("FaultCodes");

            foreach (FaultSubCode faultCode in list)
            {
                XmlElement faultElement = retVal.CreateElement("FaultCode");
                faultElement.SetAttribute("Code", faultCode.Code);
                faultElement.SetAttribute("FaultType", faultCode.FaultType.ToString());
                // This foreach works through the public GetEnumerator method, because
                // AttributeDictionary does not implement IEnumerable.
                foreach(var item in faultCode.Attributes)
                {
                    Object v_output = item.Value.Value;
                    if (v_output != null && v_output != DependencyProperty.UnsetValue)
                    {
                        faultElement.SetAttribute(item.Key, v_output.ToString());
                    }
                    else
                    {
                        faultElement.SetAttribute(item.Key, "x:Null");
                    }
                }
                root.AppendChild(faultElement);
            }

            retVal.AppendChild(root);

            return retVal;
        }

        /// <summary>
        /// Loads a definition from a file path and tags its sub codes as CustomExternalFile. That
        /// type is not in the registry, so faults serialized from these sub codes are later matched
        /// by the Unknown manager. Read and parse errors are only traced, which leaves the groups
        /// null.
        /// </summary>
        public FaultCodeManager(String definitionFile)
        {
            try
            {
                mFaultType = FaultType.CustomExternalFile;
                Parse(File.ReadAllText(definitionFile));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Could not load defintion file: " + definitionFile + ", " + ex.ToString());

            }
        }

        /// <summary>
        /// The type must be Unknown or one of the two MSCC4 types, or else LoadInternal throws out
        /// of this constructor.
        /// </summary>
        public FaultCodeManager(FaultType faultType)
        {
            mFaultType = faultType;
            LoadInternal();
        }

        /// <summary>
        /// Defaults to the domestic MSCC4 definition.
        /// </summary>
        public FaultCodeManager()
        {
            mFaultType = FaultType.MSCC4_Domestic;
            LoadInternal();
        }

        /// <summary>
        /// Picks the embedded definition for the current type. The "not yet supported" exception is
        /// raised before the try block, so it reaches the caller. Errors inside the try are only
        /// traced.
        /// </summary>
        private void LoadInternal()
        {
            if (mFaultType == FaultType.Unknown)
            {
                return;
            }
            if (mFaultType != FaultType.MSCC4_DrainsAndSewer && mFaultType != FaultType.MSCC4_Domestic)
            {
                throw new Exception("Format not yet supported");
            }
            try
            {
                StreamResourceInfo xmlRes = null;
                     
                if (mFaultType == FaultType.MSCC4_DrainsAndSewer)
                {
                    xmlRes = Application.GetResourceStream(new Uri("pack://application:,,,/TaldaVo.ConnectLink.Common;component/FaultCodes/en_MSCC4.xml"));
                }
                else
                {
                    xmlRes = Application.GetResourceStream(new Uri("pack://application:,,,/TaldaVo.ConnectLink.Common;component/FaultCodes/en_MSCC4_Domestic.xml"));
                }
                    
                Byte[] contentBytes = new Byte[xmlRes.Stream.Length];
                xmlRes.Stream.Read(contentBytes, 0, (int)xmlRes.Stream.Length);
                // The resource bytes are decoded as UTF-8 before being handed to the XML parser.
                Parse(System.Text.Encoding.UTF8.GetString(contentBytes));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Could not load default code defintion: " + ex.ToString());
            }
        }

        /// <summary>
        /// Expects a /SewerCodes root whose children are groups that hold sub-code children. If the
        /// root is missing, the null node throws, and the exception reaches the catch in the
        /// calling constructor or LoadInternal.
        /// </summary>
        private void Parse(String xmlData)
        {
            List<FaultCode> categories = new List<FaultCode>();
            XmlDocument xDoc = new XmlDocument();
            // With a null resolver, the parser does not resolve external resources such as DTDs or
            // external entities.
            xDoc.XmlResolver = null;
            xDoc.LoadXml(xmlData);
            var xRoot = xDoc.SelectSingleNode("/SewerCodes");
            foreach(XmlNode faultNode in xRoot.ChildNodes)
            {
                var primaryCode = new FaultCode();
                var subCodes = new List<FaultSubCode>();
                FaultSubCode noSubMajorCode = null;

                // Text and comment nodes return null Attributes, so they are skipped at both the
                // group level and the sub-code level.
                if (faultNode.Attributes != null)
                {
                    foreach (XmlAttribute attribute in faultNode.Attributes)
                    {
                        // Group is split on commas without trimming, so "A,,B" gives three
                        // categories and the middle one is empty. Path.Combine throws if ImagePath
                        // is still null, and that abandons the whole definition.
                        if (attribute.Name == "Value")
                            primaryCode.Code = attribute.Value;
                        else if (attribute.Name == "Description")
                            primaryCode.Description = attribute.Value;
                        else if(attribute.Name =="Group")
                            primaryCode.Categories = attribute.Value.Split(new char[]{','});
                        else if (attribute.Name == "Icon")
                            primaryCode.Icon = System.IO.Path.Combine(FaultCodeManager.msImagePath, attribute.Value);
                        else if (attribute.Name == "Clipart")
                            primaryCode.Clipart = System.IO.Path.Combine(FaultCodeManager.msImagePath, attribute.Value);
                        else if (attribute.Name == "Explanation")
                            primaryCode.Explanation = attribute.Value;
                        else if (attribute.Name == "NeedsSubCode" && attribute.Value.ToLowerInvariant() == "false")
                            noSubMajorCode = ParseAttributes(faultNode.Attributes);
                    }

                    // With NeedsSubCode="false", the group element also stands as a sub code. Its
                    // Value becomes its minor, major and full code, so a group with Value "XY" can
                    // be matched by the code "XY" alone. The descriptive fields are copied after
                    // the attribute loop, so the order of attributes in the file does not matter.
                    if (noSubMajorCode != null)
                    {
                        noSubMajorCode.MajorCode = noSubMajorCode.Code = noSubMajorCode.MinorCode;
                        noSubMajorCode.Description = primaryCode.Description;
                        noSubMajorCode.Icon = primaryCode.Icon;
                        noSubMajorCode.Clipart = primaryCode.Clipart;
                        noSubMajorCode.Explanation = primaryCode.Explanation;
                        subCodes.Add(noSubMajorCode);
                    }
                    //process child subcodes
                    foreach (XmlNode faultSubCodeNode in faultNode.ChildNodes)
                    {
                        if (faultSubCodeNode.Attributes == null)
                        {
                            continue;
                        }
                        var subCode = ParseAttributes(faultSubCodeNode.Attributes);
                        subCode.MajorCode = primaryCode.Code;
                        // The full code is the group code followed by the minor code, so group
                        // "DE" with minor "G" gives "DEG". The description takes the form "group
                        // description: minor description".
                        subCode.Code = primaryCode.Code + subCode.MinorCode;
                        subCode.Description = primaryCode.Description + ": " + subCode.MinorDescription;
                        subCode.Icon = primaryCode.Icon;
                        subCode.Clipart = primaryCode.Clipart;
                        subCode.Explanation = primaryCode.Explanation;
                        subCodes.Add(subCode);
                    }
                    primaryCode.SubCodes = subCodes.ToArray();
                    categories.Add(primaryCode);
                }
            }
            mCodeGroups = categories.ToArray();
        }

        /// <summary>
        /// Builds a sub code from one element's attributes. Value and Description become the minor
        /// code and minor description. The descriptive attributes listed below are left to the
        /// caller. Each remaining attribute must hold "Qualifier,Type", for example
        /// "Optional,Clock".
        /// </summary>
        private FaultSubCode ParseAttributes(XmlAttributeCollection attributes)
        {
            var subCode = new FaultSubCode();
            var attributeDictionary = new List<Attribute>();
            subCode.FaultType = mFaultType;
            
            foreach (XmlAttribute attribute in attributes)
            {
                String attributeName = attribute.Name;
                if (attributeName == "Value")
                {
                    subCode.MinorCode = attribute.Value;
                    continue;
                }
                if (attributeName == "Description") 
                {
                    subCode.MinorDescription = attribute.Value;
                    continue;
                }
                if (attributeName == "Group" ||
                    attributeName == "NeedsSubCode" ||
                    attributeName == "Icon" ||
                    attributeName == "Clipart" ||
                    attributeName == "Explanation")
                {
                    continue;
                }
                Attribute newAttribute = new Attribute();
                    
                newAttribute.Name = attribute.Name;
                // A value without a comma makes fields[1] throw IndexOutOfRangeException, and an
                // unknown name makes Enum.Parse throw. Either one abandons the whole definition in
                // the caller's catch. The attribute's value is left at UnsetValue.
                String[] fields = attribute.Value.Split(new char[] { ',' });
                newAttribute.AttributeQaulifier = (Attribute.Qaulifier)Enum.Parse(typeof(Attribute.Qaulifier), fields[0]);
                newAttribute.AttributeType = (Attribute.Type)Enum.Parse(typeof(Attribute.Type), fields[1]);
                attributeDictionary.Add(newAttribute);
            }

            // The list constructor clones each attribute, keyed by name.
            subCode.Attributes = new AttributeDictionary(attributeDictionary);

            return subCode;
        }

        /// <summary>
        /// Used by the text parser. It runs a linear search over the groups, in definition order,
        /// for the first sub code whose full code equals the Code entry. A missing Code, a Code
        /// holding UnsetValue, or a null group array throws inside the try, and the method returns
        /// null.
        /// </summary>
        public FaultSubCode FindMatchingFault(Dictionary<string, Object> attributeList)
        {
            try
            {
                String code = (String)attributeList["Code"];
                foreach (FaultCode category in mCodeGroups)
                {
                    foreach (FaultSubCode subCode in category.SubCodes)
                    {
                        if (code == subCode.Code)
                        {
                            // Matching works on a clone, so the stored definition keeps its unset
                            // values and can be matched again.
                            var retVal = subCode.Clone();
                            //copy any attribute values
                            foreach (var attribute in attributeList)
                            {
                                // Only names the definition declares take a value. Code, FaultType
                                // and unknown names are ignored, because the indexer returns null
                                // for them.
                                Attribute existingAttribute = retVal.Attributes[attribute.Key];
                                
                                if (existingAttribute != null)
                                {
                                    existingAttribute.Value = attribute.Value;
                                }
                            }
                            return retVal;
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Used by the XML parser. It returns null for a null element or a missing or empty Code.
        /// If the catalogue has no match or no groups, it builds a generic sub code from the
        /// element's own attributes, so the Unknown manager still keeps every fault.
        /// </summary>
        public FaultSubCode FindMatchingFault(XmlElement faultCode)
        {
            if (faultCode == null)
            {
                return null;
            }
            
            String majorCodeExplanation = String.Empty;
            try
            {
                String code = String.Empty;
                if (faultCode.Attributes["Code"] == null)
                {
                    return null;
                }
                code = faultCode.Attributes["Code"].Value;
                if (String.IsNullOrEmpty(code))
                {
                    return null;
                }
                // The explanation comes from the element's own MajorCodeExplanation attribute or,
                // failing that, from the node right after it, but only if that node is a
                // FaultCodeReport with the same Code. Whitespace or any other node in between
                // stops the lookup.
                if (faultCode.Attributes["MajorCodeExplanation"] == null)
                {
                    var explanationCode = faultCode.NextSibling;
                    if (explanationCode != null 
                        && explanationCode.Name == "FaultCodeReport"
                        && faultCode.NextSibling.Attributes["MajorCodeExplanation"] != null
                        && faultCode.NextSibling.Attributes["Code"] != null
                        && faultCode.NextSibling.Attributes["Code"].Value == faultCode.Attributes["Code"].Value)
                    {
                        majorCodeExplanation = faultCode.NextSibling.Attributes["MajorCodeExplanation"].Value;
                    }
                }
                else 
                {
                    majorCodeExplanation = faultCode.Attributes["MajorCodeExplanation"].Value;
                }

                if (mCodeGroups != null)
                {
                    foreach (FaultCode category in mCodeGroups)
                    {
                        foreach (FaultSubCode subCode in category.SubCodes)
                        {
                            if (code == subCode.Code)
                            {
                                var retVal = subCode.Clone();
                                //copy any attribute values
                                foreach (XmlAttribute attribute in faultCode.Attributes)
                                {
                                    Attribute existingAttribute = retVal.Attributes[attribute.Name];

                                    if (existingAttribute != null)
                                    {
                                        // "x:Null" is mapped back to UnsetValue. Other strings are
                                        // converted to the attribute's declared type by the Value
                                        // setter.
                                        if (attribute.Value == "x:Null")
                                        {
                                            existingAttribute.Value = DependencyProperty.UnsetValue;
                                        }
                                        else
                                        {
                                            existingAttribute.Value = attribute.Value;
                                        }
                                    }
                                }

                                if (!String.IsNullOrEmpty(majorCodeExplanation))
                                {
                                    retVal.Explanation = majorCodeExplanation;
                                }

                                return retVal;
                            }
                        }
                    }
                }

                // The generic sub code keeps Description, Icon and minor fields empty and leaves
                // FaultType at its default, because only Code and the other attributes are copied.
                FaultSubCode unknownFault = new FaultSubCode();
                unknownFault.MajorCode = unknownFault.Code = code;
                foreach (XmlAttribute attribute in faultCode.Attributes)
                {
                    if (attribute.Name == "FaultType" || attribute.Name == "Code")
                    {
                        // already handled
                        continue;
                    }
                    // AttributeType is set before Value in the initializer, so the setter treats
                    // the text as a String and stores it unconverted. Even "x:Null" stays a
                    // literal string here.
                    unknownFault.Attributes[attribute.Name] = new Attribute() { Name = attribute.Name, AttributeType = Attribute.Type.String, AttributeQaulifier = Attribute.Qaulifier.Required, Value = attribute.Value };
                }

                if (!String.IsNullOrEmpty(majorCodeExplanation))
                {
                    unknownFault.Explanation = majorCodeExplanation;
                }

                return unknownFault;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Returns a blank sub code with empty strings and no attributes. The attribute list is not
        /// read.
        /// </summary>
        private FaultSubCode CreateFault(Dictionary<string, Object> attributeList)
        {
            return new FaultSubCode();
        }

        private FaultType FaultType
        {
            get
            {
                return mFaultType;
            }
        }

        /// <summary>
        /// Returns the parsed groups, or null if nothing was loaded.
        /// </summary>
        public FaultCode[] FaultCodes
        {
            get
            {
                return mCodeGroups;
            }
        }
    }

    /// <summary>
    /// One group from a definition, with its shared display data and the sub codes under it. The
    /// constructor sets empty strings and arrays, so unset fields are never null.
    /// </summary>
    public class FaultCode
    {
        public FaultCode()
        {
            Description = String.Empty;
            SubCodes = new FaultSubCode[0];
            Categories = new String[0];
            Code = String.Empty;
            Icon = String.Empty;
            Clipart = String.Empty;
            Explanation = String.Empty;
        }

        public String[] Categories { get; internal set; }
        public String Code { get; internal set; }
        public String Icon { get; internal set; }
        public String Clipart { get; internal set; }
        public String Explanation { get; internal set; }
        public String Description { get; internal set; }
        public FaultSubCode[] SubCodes { get; internal set; }
    }

    /// <summary>
    /// One concrete fault. Code is the full code used for matching and serializing, and Attributes
    /// holds typed values once a fault has been matched. All setters are internal, so only this
    /// assembly fills them.
    /// </summary>
    public class FaultSubCode
    {
        public FaultSubCode()
        {
            Code = String.Empty;
            MajorCode = String.Empty;
            MinorCode = String.Empty;
            Description = String.Empty;
            MinorDescription = String.Empty;
            Icon = String.Empty;
            Clipart = String.Empty;
            Explanation = String.Empty;
            Attributes = new AttributeDictionary();
        }
        public String Code { get; internal set; }
        public String MajorCode { get; internal set; }
        public String MinorCode { get; internal set; }
        public String Description { get; internal set; }
        public String MinorDescription { get; internal set; }
        public String Icon { get; internal set; }
        public String Clipart { get; internal set; }
        public String Explanation { get; internal set; }
        public AttributeDictionary Attributes { get; internal set; }
        public FaultType FaultType { get; internal set; }

        /// <summary>
        /// Copies every field and builds new Attribute objects, so setting values on the copy
        /// leaves the catalogue entry unchanged.
        /// </summary>
        public FaultSubCode Clone()
        {
            FaultSubCode retVal = new FaultSubCode();
            retVal.Code = this.Code;
            retVal.MajorCode = this.MajorCode;
            retVal.MinorCode = this.MinorCode;
            retVal.Description = this.Description;
            retVal.MinorDescription = this.MinorDescription;
            retVal.Icon = this.Icon;
            retVal.Clipart = this.Clipart;
            retVal.Explanation = this.Explanation;
            retVal.FaultType = this.FaultType;
            retVal.Attributes = new AttributeDictionary(this.Attributes);
            return retVal;
        }
    }

    /// <summary>
    /// A string-keyed map of attributes. Every copy constructor clones each Attribute rather than
    /// sharing it.
    /// </summary>
    public class AttributeDictionary
    {
        private Dictionary<String, Attribute> mInternalDictionary;

        public AttributeDictionary()
        {
            mInternalDictionary = new Dictionary<string, Attribute>();
        }

        public AttributeDictionary(List<Attribute> other)
        {
            // ToDictionary throws if two attributes in the list share a name.
            mInternalDictionary = other.ToDictionary(k => k.Name, v=> v.Clone());
        }

        public AttributeDictionary(Dictionary<String, Attribute> other)
        {
            mInternalDictionary = other.ToDictionary(k=>k.Key, v=>v.Value.Clone());
        }

        public AttributeDictionary(AttributeDictionary other)
        {
            mInternalDictionary = other.mInternalDictionary.ToDictionary(k=>k.Key, v=>v.Value.Clone());
        }

        public int Count
        {
            get
            {
                return mInternalDictionary.Count;
            }
        }

        public Boolean ContainsKey(String key)
        {
            return mInternalDictionary.ContainsKey(key);
        }

        /// <summary>
        /// Returning the Dictionary enumerator lets callers use foreach over key/value pairs
        /// without an IEnumerable implementation.
        /// </summary>
        public Dictionary<String, Attribute>.Enumerator GetEnumerator()
        {
            return mInternalDictionary.GetEnumerator();
        }

        public Attribute this[String key]
        {
            // A missing key returns null instead of throwing, and the matching code depends on
            // that to skip undeclared names. The setter adds or replaces.
            get 
            { 
                Attribute value = null;
                mInternalDictionary.TryGetValue(key, out value);
                return value;
            }
            set
            {
                mInternalDictionary[key] = value;
            }
        }

    }

    /// <summary>
    /// A named attribute declared by a definition, with a qualifier, a declared type, and a value
    /// that starts as UnsetValue.
    /// </summary>
    public class Attribute
    {
        // specifies the possible qaulifiers we can deal with
        public enum Qaulifier
        {
            Required,
            Optional,
            NotUsed
        }

        // specifies the possible attribute types we can deal with
        public enum Type
        {
            /// <summary>
            /// Clock and IntegerPercent are parsed to int, Meters and Percent to double, Boolean to
            /// bool, and String stays text.
            /// </summary>
            IntegerPercent,
            Percent,
            Clock,
            Boolean,
            Meters,
            String
        }


        public String Name { get; internal set; }
        /// <summary>
        /// UnsetValue marks "no value". A null assigned through the setter is turned into this
        /// marker, so the getter never returns null.
        /// </summary>
        private Object mValue=DependencyProperty.UnsetValue;
        public Object Value
        {
            get { return mValue; }
            set
            {
                // A value of the same runtime type as the current one is stored as is. For
                // example, a new string on a String attribute, or UnsetValue over UnsetValue, is
                // stored without conversion.
                if (mValue != null && value != null && value.GetType() == mValue.GetType())
                {
                    mValue = value;
                }
                else
                {
                    //value isn't set or a new value is specified that's a different type.
                    //null counts as different type.
                    if (value == null)
                    {
                        mValue = DependencyProperty.UnsetValue;
                    }
                    else if (value is String)
                    {
                        // Strings are parsed according to AttributeType, so "3" on a Clock
                        // attribute becomes the int 3.
                        mValue = GetValue((String)value);
                    }
                    else if (this.AttributeType == Attribute.Type.Boolean)
                    {
                        mValue = (Boolean)value;
                    }
                    else if (this.AttributeType == Attribute.Type.Clock)
                    {
                        mValue = (int)value;
                    }
                    else if (this.AttributeType == Attribute.Type.Meters)
                    {
                        mValue = (double)value;
                    }
                    else if (this.AttributeType == Attribute.Type.Percent)
                    {
                        mValue = (double)value;
                    }
                    else if (this.AttributeType == Attribute.Type.IntegerPercent)
                    {
                        mValue = (int)value;
                    }
                }
            }
        }

        // converts the value to a strongly typed value.
        public Object GetValue(String value)
        {
            // strings don't need conversion
            if (AttributeType == Attribute.Type.String)
            {
                // For String attributes a null becomes an empty string, while "x:Null" text and
                // other strings are returned unchanged.
                if (value == null)
                    return "";
                
                return value;
            }

            // Any type other than String treats null or empty text as having no value.
            if (String.IsNullOrEmpty(value))
            {
                return DependencyProperty.UnsetValue;
            }
            // Parsing uses the current culture, and a parse failure returns UnsetValue instead of
            // throwing. For example, "abc" on a Meters attribute gives UnsetValue.
            try
            {
                if (this.AttributeType == Attribute.Type.Boolean)
                {
                    return Boolean.Parse(value);
                }
                else if (this.AttributeType == Attribute.Type.Clock)
                {
                    return int.Parse(value);
                }
                else if (this.AttributeType == Attribute.Type.Meters)
                {
                    return double.Parse(value);
                }
                else if (this.AttributeType == Attribute.Type.Percent)
                {
                    return double.Parse(value);
                }
                else if (this.AttributeType == Attribute.Type.IntegerPercent)
                {
                    return int.Parse(value);
                }
            }
            catch
            {
            }
            return DependencyProperty.UnsetValue;
        }

        public Qaulifier AttributeQaulifier { get; internal set; }
        public Type AttributeType { get; internal set; }

        /// <summary>
        /// Copies the field directly, bypassing the converting setter, so the clone holds the same
        /// value object.
        /// </summary>
        public Attribute Clone()
        {
            Attribute retVal = new Attribute();
            retVal.AttributeQaulifier = this.AttributeQaulifier;
            retVal.AttributeType = this.AttributeType;
            retVal.Name = this.Name;
            retVal.mValue = this.mValue;
            return retVal;
        }
    }

}
