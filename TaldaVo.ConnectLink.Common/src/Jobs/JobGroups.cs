/*
 * Keeps the list of job groups and stores it in the database as one XML string under the name
 * JobGroups. A new instance is seeded with six colored groups whose first entry is the default
 * group. SetPropertyValue clears the list and rebuilds it from the XML, while GetPropertyValues
 * writes every group except the default one back out. Because the default is never written,
 * loading inserts a fresh default at index 0 whenever none of the parsed groups reports
 * IsDefaultGroup.
 */
using TaldaVo.ConnectLink.Common.Database;
using TaldaVo.ConnectLink.Common.Locale;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;

namespace TaldaVo.ConnectLink.Common.Jobs
{
    public class JobGroups : IDatabaseSerializable, INotifyPropertyChanged
    {
        private ObservableCollection<JobGroup> m_list = new ObservableCollection<JobGroup>() { };
        public ObservableCollection<JobGroup> List
        {
            get
            {
                return m_list;
            }
            set
            {
                m_list = value;
            }
        }

        public JobGroups()
        {
            // Colors are ARGB hex strings; the names come from LocaleSelector, so they follow the
            // locale current at construction time.
            m_list = new ObservableCollection<JobGroup>() 
            { 
                new JobGroup("#FFFFFFFF",LocaleSelector.GetValue("DefaultGroup")){ IsDefaultGroup = true},
                new JobGroup("#FFFF0000",LocaleSelector.GetValue("Red")),
                new JobGroup("#FFFFFF00",LocaleSelector.GetValue("Yellow")),
                new JobGroup("#FF0000FF",LocaleSelector.GetValue("Blue")),
                new JobGroup("#FF00FF00",LocaleSelector.GetValue("Green")),
                new JobGroup("#FF000000",LocaleSelector.GetValue("Black"))
            };
        }

        private void StringToJobGroupList(string groupString)
        {
            try
            {
                // The list is cleared before parsing, so groups added before a malformed element
                // throws stay in the list, and the finally block still adds the default.
                m_list.Clear();

                if(!string.IsNullOrEmpty(groupString))
                {
                    XmlDocument doc = new XmlDocument();
                    // A null resolver stops the document from fetching external DTDs or entities
                    // while loading.
                    doc.XmlResolver = null;

                    doc.LoadXml(groupString);

                    // The //Group path matches Group elements at any depth, not only directly
                    // under a Groups root.
                    XmlNodeList grouplist = doc.SelectNodes("//Group");

                    if (grouplist != null)
                    {
                        foreach (XmlElement group in grouplist)
                        {
                            // A missing Id, Color or Name attribute makes the indexer return null
                            // so reading Value throws, and a malformed Id throws in the Guid
                            // constructor; either is caught below and ends the loop.
                            m_list.Add(new JobGroup(
                                new Guid(group.Attributes["Id"].Value),
                                group.Attributes["Color"].Value,
                                group.Attributes["Name"].Value
                                ));
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            finally
            {
                bool foundDefaultGroup = false;

                foreach (var item in m_list)
                {
                    if (item.IsDefaultGroup)
                    {
                        foundDefaultGroup = true;
                        break;
                    }
                }

                // Example: an empty string or "<Groups/>" leaves the list empty, so it ends
                // holding only the localized default group.
                if (m_list.Count < 1
                    || !foundDefaultGroup)
                {
                    m_list.Insert(0, new JobGroup("#FFFFFFFF", LocaleSelector.GetValue("DefaultGroup")) { IsDefaultGroup = true });
                }
            }
        }

        private string JobGroupListToString()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement("Groups");
                doc.AppendChild(root);

                foreach (var item in m_list)
                {
                    // The default group is skipped because loading recreates it, so its name and
                    // color are never stored.
                    if (!item.IsDefaultGroup)
                    {
                        XmlElement node = doc.CreateElement("Group");
                        node.SetAttribute("Name", item.GroupName);
                        node.SetAttribute("Color", item.GroupColor);
                        node.SetAttribute("Id", item.GroupId.ToString());
                        root.AppendChild(node);
                    }
                }

                return doc.InnerXml;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            // Reached only after an exception; loading this empty string gives a list holding just
            // the default group.
            return string.Empty;
        }

        #region IDatabaseSerializable Members

        public string GroupName
        {
            get { return "JobGroups"; }
        }

        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            // propertyName is not checked, so any property routed here replaces the whole list.
            StringToJobGroupList(propertyValue);
        }

        public List<KeyValuePair<string, string>> GetPropertyValues()
        {
            List<KeyValuePair<string, string>> props = new List<KeyValuePair<string, string>>();
            props.Add(new KeyValuePair<string, string>("JobGroups", JobGroupListToString()));
            return props;
        }

        #endregion

        #region INotifyPropertyChanged Members

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if(this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
