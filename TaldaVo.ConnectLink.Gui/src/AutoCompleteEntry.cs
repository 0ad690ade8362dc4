using System.Collections.Generic;

namespace TaldaVo.ConnectLink.Gui
{
    /// <summary>
    /// Represents an object that can be used for the Auto Complete Service.
    /// </summary>
    public class AutoCompleteEntry
    {
        List<string> keywordStrings = null;
        string displayString = null;

        /// <summary>
        /// A null stringList is accepted; KeywordStrings then falls back to a list holding only the
        /// display name.
        /// </summary>
        public AutoCompleteEntry(List<string> stringList, object returnObject, string display, string select)
        {
            keywordStrings = stringList;
            displayString = display;
            SelectName = select;
            ReturnObject = returnObject;
        }

        #region Gets/Sets

        /// <summary>
        /// Gets the keyword strings that are used to select this entry.
        /// </summary>
        public List<string> KeywordStrings
        {
            get
            {
                // Built on first read from the display name at that moment; later DisplayName
                // changes do not update this list.
                if (keywordStrings == null)
                    keywordStrings = new List<string> {displayString};

                return keywordStrings;
            }
        }

        /// <summary>
        /// Gets or sets the name that will show up in the drop down list for the entry.
        /// </summary>
        public string DisplayName
        {
            get { return displayString; } set { displayString = value; }
        }

        public string SelectName { get; set; }

        public object ReturnObject { get; set; }

        #endregion

        public override string ToString()
        {
            return displayString;
        }
    }
}
