/*
 * Maps each ThemeKind to a resource dictionary loaded from this assembly's Themes folder and
 * merges the chosen one into the application's resources.
 */
namespace System.ObjectModel.DataProcessing.UI
{
   using System.Windows;
   using System.Collections.Generic;

   /// <summary>
   /// Represent a theme selector.
   /// </summary>
   public static class ThemeSelector
   {
      private static readonly IDictionary<ThemeKind, ResourceDictionary> Themes = new Dictionary<ThemeKind, ResourceDictionary>()
      {
         { ThemeKind.Flat, new ResourceDictionary(){ Source = new Uri("System.ObjectModel.DataProcessing.UI;component/Themes/Flat.xaml", UriKind.Relative)}},
      };

      /// <summary>
      /// Apply new theme into the application.
      /// </summary>
      public static void ApplyTheme(ThemeKind key)
      {
         ResourceDictionary dictionary;
         // Keys with no entry do nothing; a merged dictionary added later wins over earlier ones
         // for the same resource key.
         if (Themes.TryGetValue(key, out dictionary))
         {
            Application.Current.Resources.MergedDictionaries.Add(dictionary);
         }
      }
   }
}
