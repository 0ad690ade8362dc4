using System;
using System.Collections.Generic;
using System.Xml;

namespace UploadServiceCommon
{
	/// <summary>
	/// A class to handling adding generic user defined meta data
	/// </summary>
	public class MetaData 
	{
		/// <summary>
		/// Values and their type names are kept in step by key; every write goes through the
		/// indexer or SetObjectFromType so both maps hold the same keys.
		/// </summary>
		private Dictionary<string, object>			mObjectList = new Dictionary<string, object>();
		private Dictionary<string, string>			mObjectTypeList = new Dictionary<string, string>();

		public MetaData()
		{
		}

		public MetaData(string xml)
		{
			FromString(xml);
		}

		/// <summary>
		/// Replaces all contents. Null or empty XML leaves it empty; malformed XML throws after the
		/// clear, so old values are lost.
		/// </summary>
		public void FromString( string xml )
		{
			Clear();

			if (String.IsNullOrEmpty(xml))
				return;

			XmlDocument xmlDocument = new XmlDocument();
			// No resolver, so external entities and DTDs are not fetched while loading.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(xml);
			XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//entry");
			foreach(XmlNode node in xmlNodeList )
			{
				// Every entry must carry key and value attributes or this throws a
				// NullReferenceException; a missing type means string.
				string key = node.Attributes["key"].Value;
				string val = node.Attributes["value"].Value;
				string type = (node.Attributes["type"] != null ? node.Attributes["type"].Value : typeof(string).ToString());

				SetObjectFromType(key, type, val);
			}
		}

		/// <summary>
		/// Empty metadata gives an empty string, which FromString turns back into empty metadata.
		/// </summary>
		public override string ToString( )
		{
			if (mObjectList.Count==0)
				return "";

			XmlDocument xmlDocument = new XmlDocument();
			XmlElement xmlRoot = xmlDocument.CreateElement("metadata");
			xmlDocument.AppendChild(xmlRoot);

			XmlElement xmlDataList = xmlDocument.CreateElement("datalist");
			xmlRoot.AppendChild(xmlDataList);

			foreach( KeyValuePair<string, object> kvp in mObjectList )
			{
				XmlElement xmlItem = xmlDocument.CreateElement("entry");
				xmlItem.SetAttribute("key", kvp.Key);
				xmlItem.SetAttribute("value", kvp.Value != null ? kvp.Value.ToString() : "" );
				// Type name written beside each value so FromString can rebuild the same type.
				xmlItem.SetAttribute("type", mObjectTypeList[kvp.Key]);
				xmlDataList.AppendChild(xmlItem);
			}

			return xmlDocument.InnerXml;
		}

		public object this[string key]
		{
			get
			{
				object val = null;
				mObjectList.TryGetValue(key, out val);
				return val;
			}
			// Null is recorded as a string type so serialising writes an empty value that reads
			// back as a string.
			set
			{
				mObjectList[key] = value;

				if (value == null)
					mObjectTypeList[key] = typeof(string).ToString();
				else
					mObjectTypeList[key] = value.GetType().ToString();
			}
		}


		/// <summary>
		/// A way to abstract getting strong types out of the meta data
		/// </summary>
		public T GetValue<T>( string key, T defaultValue )
		{
			object val;
			mObjectList.TryGetValue( key, out val );

			// A missing key or a value of another type both give the default; there is no
			// conversion, e.g. a stored int is not returned as long.
			if (!(val is T) )
				return defaultValue;

			return (T)val;
		}


		public void Clear()
		{
			mObjectList.Clear();
			mObjectTypeList.Clear();
		}

		/// <summary>
		/// Copies the maps, so later changes to either object do not affect the other; values
		/// themselves are shared.
		/// </summary>
		public void CopyValuesFrom( MetaData other )
		{
			Clear();
			mObjectList = new Dictionary<string, object>( other.mObjectList );
			mObjectTypeList = new Dictionary<string, string>( other.mObjectTypeList );
		}

		/// <summary>
		/// Turns the saved text back into its type. Unknown types, parse failures and unmatched
		/// enum names fall back to storing the raw string with the original type name kept.
		/// </summary>
		private void SetObjectFromType( string key, string type, string value)
		{
			try
			{	 
				System.Type t = System.Type.GetType(type);
				object o = null;

				if (t == null || t == typeof(string) )
					o = value;
				else if ( t == typeof(int) )
					o = Int32.Parse(value);
				else if ( t == typeof(short) )
					o = Int16.Parse(value);
				else if ( t == typeof(long) )
					o = Int64.Parse(value);
				else if ( t == typeof(float) )
					o = float.Parse(value);
				else if ( t == typeof(double) )
					o = Double.Parse(value);
				else if ( t == typeof(bool) )
					o = Boolean.Parse(value);
				else if ( t == typeof(TimeSpan) )
					o = TimeSpan.Parse(value);
				else if ( t == typeof(DateTime) )
					o = DateTime.Parse(value);
				else if ( t.BaseType == typeof(System.Enum) )
				{
					try
					{	
						o = Enum.Parse(t, value);
					}
					catch
					{
					}
				}

				if (o!=null)
				{
					this[key] = o;
					// Set again after the indexer so the stored name comes from the resolved type
					// rather than the parsed object.
					mObjectTypeList[key] = t.ToString();
					return;
				}
			}
			catch
			{
			}
			this[key] = value;
			mObjectTypeList[key] = type;
		}
	}
}
