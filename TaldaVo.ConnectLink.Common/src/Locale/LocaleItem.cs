/*
 * Holds one selectable language entry as fixed strings set at construction, and builds its display
 * text from the stored native name plus the full name looked up through the shared locale string
 * table.
 */
namespace TaldaVo.ConnectLink.Common.Locale
{
   /// <summary>
   /// Class represents one language option that is offered by the run time for the end user to select.
   /// </summary>
   public class LocaleItem
   {
      private readonly string _region = "";
      private readonly string _language = "";
      private readonly string _fullName = "";
      private readonly string _fileName = "";
      private readonly string _nativeName = "";

      /// <summary>
      /// Null arguments become empty strings, and region and language are also lower-cased with
      /// invariant culture, so ("US", "EN", ...) stores "us" and "en".
      /// </summary>
      public LocaleItem(string region, string language, string fullname, string filename, string nativename)
      {
         _region = region == null ? "" : region.ToLowerInvariant();
         _language = language == null ? "" : language.ToLowerInvariant();
         _fullName = fullname == null ? "" : fullname;
         _fileName = filename == null ? "" : filename;
         _nativeName = nativename == null ? "" : nativename;
      }

      public string Region
      {
         get
         {
            return _region;
         }
      }

      public string Language
      {
         get
         {
            return _language;
         }
      }

      // Note this is the "value" of the xml entry, guaranteed (because of constructor) to be non-null.
      public string Value
      {
         get
         {
            // Language comes before region, so the example above gives "en-us"; an empty region
            // still leaves the dash, as in "en-".
            return _language + "-" + _region;
         }
      }

      public string FullName
      {
         get
         {
            return _fullName;
         }
      }

      public string FullNameTranslated
      {
         get
         {
            // The stored full name is the lookup key, and the result is fetched on every access
            // rather than kept.
            return LocaleSelector.Instance.Strings[_fullName];
         }
      }

      public string FileName
      {
         get
         {
            return _fileName;
         }
      }

      public string NativeName
      {
         get
         {
            return _nativeName;
         }
      }

      public override string ToString()
      {
         string nativeName = _nativeName;
         string engName = FullNameTranslated;
         // When both names match, only one is shown; otherwise the result looks like "Deutsch -
         // (German)".
         if (nativeName == engName)
         {
            return nativeName;
         }
         else
         {
            return string.Concat(nativeName, " - (", engName, ")");
         }
      }
   }
}
