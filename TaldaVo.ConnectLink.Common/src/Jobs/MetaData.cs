/*
 * A string-keyed bag of typed values that serializes to XML as metadata/datalist/entry elements
 * with key, type and value attributes. Each key has a matching type name in a second dictionary,
 * and the indexer keeps the two in step. FromString clears the bag and rebuilds each entry through
 * SetObjectFromType. Both directions switch the thread to invariant culture, so numbers and dates
 * written by one machine parse on another.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    public class MetaData
	{
        public MetaData() { }

        public MetaData(string xml)
        {
            FromString(xml);
        }

        public void FromString(string xml)
        {
            // Clearing first means a null or empty string leaves the bag empty rather than keeping
            // old values.
            Clear();

            if (string.IsNullOrEmpty(xml))
                return;

            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the document from fetching any external resources while
            // loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);

            XmlNodeList nodeList = xmlDoc.SelectNodes("//entry");
            if (nodeList != null)
            {
                foreach (XmlNode node in nodeList)
                {
                    // A missing key attribute throws. A missing value falls back to the inner
                    // markup, which is how XmlDocument values are stored. A missing type means
                    // System.String.
                    string key = node.Attributes["key"].Value;
                    string value = node.Attributes["value"] != null ? node.Attributes["value"].Value : node.InnerXml;
                    string type = node.Attributes["type"] != null ? node.Attributes["type"].Value : typeof(string).ToString();
                    SetObjectFromType(key, type, value);
                }
            }
        }

        public override string ToString()
        {
            // An empty bag serializes to an empty string, which FromString reads back as empty.
            if (mObjectList.Count == 0)
                return "";
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement root = xmlDoc.CreateElement("metadata");
            xmlDoc.AppendChild(root);
            
            XmlElement dataList = xmlDoc.CreateElement("datalist");
            root.AppendChild(dataList);

            System.Globalization.CultureInfo saveCulture = System.Globalization.CultureInfo.CurrentCulture;
            // Under invariant culture a double 1.5 is written as "1.5" rather than "1,5".
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            foreach (KeyValuePair<string, object> kvp in mObjectList)
            {
                XmlElement entry = xmlDoc.CreateElement("entry");
                entry.SetAttribute("key", kvp.Key);
                entry.SetAttribute("type", mObjectTypeList[kvp.Key]);
                // A null value is written as an empty value attribute. An XmlDocument is written
                // as child markup so its structure survives the round trip.
                if (kvp.Value == null)
                    entry.SetAttribute("value", "");
                else if (!(kvp.Value is XmlDocument))
                    entry.SetAttribute("value", kvp.Value.ToString());
                else if (kvp.Value is XmlDocument)
                    entry.InnerXml = ((XmlDocument)kvp.Value).InnerXml;

                dataList.AppendChild(entry);
            }
            System.Threading.Thread.CurrentThread.CurrentCulture = saveCulture;

            return xmlDoc.InnerXml;
        }

        public object this[string key]
        {
            get
            {
                object ret;
                mObjectList.TryGetValue(key, out ret);
                return ret;
            }
            set
            {
                mObjectList[key] = value;
                // Records the runtime type's full name, for example "System.Int32". Null is
                // recorded as System.String.
                mObjectTypeList[key] = (value == null) ? typeof(string).ToString() : value.GetType().ToString();
            }
        }

        /// <summary>
        /// Does no conversion: a value stored as Int64 and read with T as int returns defaultValue.
        /// A missing key or a null value also returns defaultValue.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            object value;
            mObjectList.TryGetValue(key, out value);

            if (!(value is T))
                return defaultValue;

            return (T)value;
        }

        public void Clear()
        {
            mObjectList.Clear();
            mObjectTypeList.Clear();
        }

        public void CopyValuesFrom(MetaData other)
        {
            Clear();
            // The dictionaries are new, but reference values such as XmlDocument are shared with
            // the other instance.
            this.mObjectList = new Dictionary<string, object>(other.mObjectList);
            this.mObjectTypeList = new Dictionary<string, string>(other.mObjectTypeList);
        }

        private void SetObjectFromType(string key, string type, string value)
        {
            System.Globalization.CultureInfo saveCulture = System.Globalization.CultureInfo.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                // Type names are matched case-insensitively, and failure yields null rather than
                // an exception.
                Type objType = Type.GetType(type, false, true);
                object obj = null;
                if (objType == null)
                {
                    if (type.ToLowerInvariant() == "system.xml.xmldocument")
                    {
                        XmlDocument xml = new XmlDocument();
                        xml.XmlResolver = null;
                        xml.LoadXml(value);
                        obj = xml;
                    }
                    else
                    {
                        this[key] = value;
                        // The indexer would record System.String, so the declared type name is
                        // restored, letting ToString write it back unchanged.
                        mObjectTypeList[key] = type;
                        return;
                    }
                }
                else if (objType == typeof(string))
                    obj = value;
                else if (objType == typeof(int))
                    obj = Int32.Parse(value);
                else if (objType == typeof(Int16))
                    obj = Int16.Parse(value);
                else if (objType == typeof(Int64))
                    obj = Int64.Parse(value);
                else if (objType == typeof(float))
                    obj = float.Parse(value);
                else if (objType == typeof(double))
                    obj = double.Parse(value);
                else if (objType == typeof(bool))
                    obj = bool.Parse(value);
                else if (objType == typeof(TimeSpan))
                    obj = TimeSpan.Parse(value);
                else if (objType == typeof(DateTime))
                    obj = DateTime.Parse(value);
                else if (objType.BaseType == typeof(Enum))
                    obj = Enum.Parse(objType, value);
                else if (objType == typeof(JobGroup))
                    obj = JobGroup.Parse(value);

                // Obj stays null for a resolved type not listed above, for example System.Decimal,
                // and that value falls through to be kept as a raw string.
                if (obj != null)
                {
                    this[key] = obj;
                    return;
                }
            }
            catch { }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = saveCulture; }

            // A parse failure is caught and ends up here too. For type System.Int32 with value
            // "abc", the string "abc" is stored but the type name stays System.Int32.
            this[key] = value;
            mObjectTypeList[key] = type;
        }

        /// <summary>
        /// Values by key; mObjectTypeList holds the type name written to each entry's type
        /// attribute.
        /// </summary>
        private Dictionary<string, object> mObjectList = new Dictionary<string, object>();
        private Dictionary<string, string> mObjectTypeList = new Dictionary<string, string>();
	}
}
