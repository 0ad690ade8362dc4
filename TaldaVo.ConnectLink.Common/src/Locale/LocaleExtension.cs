namespace TaldaVo.ConnectLink.Common.Locale
{
   using System;
   using System.Windows;
   using System.Windows.Data;
   using System.Windows.Markup;

   /// <summary>
   /// Localizes a given item via resource key lookup.
   /// </summary>
   public class LocaleEnumExtension : MarkupExtension
   {
      private Enum mEnum;
      private Binding mBindingValue;
      private string mValue = "";

      /// <summary>
      /// With the parameterless constructor nothing is bound until Enum is set; until then
      /// ProvideValue returns an empty string.
      /// </summary>
      public LocaleEnumExtension()
         : base()
      {
      }

      public LocaleEnumExtension(Enum enum_key) : base()
      {
         // Goes through the setter so the binding or fallback text is set up.
         Enum = enum_key;
      }

      public System.Enum Enum
      {
         get
         {
            return mEnum;
         }
         set
         {
            mEnum = value;

            // The lookup may return null; then the enum's own name is shown and never translated.
            string localization_key = LocalizedEnumExtension.GetLocalizationKey(mEnum);
            if (localization_key != null)
            {
               // Setup the binding:
               mBindingValue = new Binding(string.Format("Strings[{0}]", localization_key));
               mBindingValue.Source = LocaleSelector.Instance;
               mBindingValue.Mode = BindingMode.OneWay;
            }
            else
            {
               mValue = mEnum.ToString();
               string debuginfo = string.Format("LocaleEnumExtension: Unable to find localized value for enum: [{0}]", mValue);
               System.Diagnostics.Trace.WriteLine(debuginfo);
            }
         }
      }

      /// <summary>
      /// Returns the key value localized for the current language.
      /// </summary>
      /// <param name="serviceProvider"></param>
      /// <returns></returns>
      public override object ProvideValue(IServiceProvider serviceProvider)
      {
         if(mBindingValue != null)
         {
            return mBindingValue.ProvideValue(serviceProvider);
         }
         else
         {
            return mValue;
         }
      }
   }

   /// <summary>
   /// Localizes a given string key via resource key lookup.
   /// </summary>
   public class LocaleExtension : MarkupExtension
   {
      private Binding mBindingValue;
      private string mKey = "";

      public LocaleExtension()
         : base()
      {
      }

      public LocaleExtension(string key) : base()
      {
         Key = key;
      }

      public string Key
      {
         get
         {
            return mKey;
         }
         set
         {
            mKey = value;

            // Setup the binding:
            mBindingValue = new Binding(string.Format("Strings[{0}]", mKey));
            mBindingValue.Source = LocaleSelector.Instance;
            mBindingValue.Mode = BindingMode.OneWay;
         }
      }

      /// <summary>
      /// Returns the key value localized for the current language.
      /// </summary>
      /// <param name="serviceProvider"></param>
      /// <returns></returns>
      public override object ProvideValue(IServiceProvider serviceProvider)
      {
         // When the target is not a dependency property (for example a setter value or inside a
         // template) the binding itself is handed back, to be applied later to the real target.
         IProvideValueTarget target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
         if (target == null)
         {
            return this;
         }

         DependencyProperty property = target.TargetProperty as DependencyProperty;
         if (property == null)
         {
            return mBindingValue.ProvideValue(serviceProvider);
         }

         // Throws if Key was never set, since the binding is only made in the Key setter.
         return mBindingValue.ProvideValue(serviceProvider);
      }
   }
}
