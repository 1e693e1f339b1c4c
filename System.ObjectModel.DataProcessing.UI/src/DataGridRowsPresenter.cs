/*
 * A VirtualizingStackPanel with its own default style key; its overrides only call the base
 * members.
 */
namespace System.ObjectModel.DataProcessing.UI
{
   using System.Windows;
   using System.Windows.Controls;

   public class DataGridRowsPresenter : VirtualizingStackPanel
   {
      static DataGridRowsPresenter()
      {
         // Makes WPF look up the style keyed by this type.
         DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridRowsPresenter), new FrameworkPropertyMetadata(typeof(DataGridRowsPresenter)));
      }

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

      }

      protected override void OnIsItemsHostChanged(bool oldIsItemsHost, bool newIsItemsHost)
      {
         base.OnIsItemsHostChanged(oldIsItemsHost, newIsItemsHost);
      }
   }
}
