/*
 * Declares an empty internal class whose only member is a constructor.
 */
namespace System.ObjectModel.DataProcessing.UI
{
   internal class ConverterFactory
   {
      public ConverterFactory()
      {

      }
   }
}
