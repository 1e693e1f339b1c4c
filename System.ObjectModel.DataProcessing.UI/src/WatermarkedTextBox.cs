/*
 * A text box that shows its Watermark content in a template part while the box is empty and
 * unfocused. OnApplyTemplate binds that part's Visibility to a multi-binding over this box's Text
 * and IsFocused, combined by a MultiValueConverter into Visible or Hidden.
 */
namespace System.ObjectModel.DataProcessing.UI
{
   using System.Windows;
   using System.Windows.Controls;

   /// <summary>
   /// Represent a TextBox which can show watermark.
   /// </summary>
   public class WatermarkedTextBox : TextBox
   {
      /// <summary>
      /// The change callback is empty; how the value is displayed is left to the template.
      /// </summary>
      public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(Object), typeof(WatermarkedTextBox), new FrameworkPropertyMetadata(OnWatermarkChanged));

      private ContentControl PART_WatermarkContent;
      private ScrollViewer PART_ContentHost;

      static WatermarkedTextBox()
      {
         DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkedTextBox), new FrameworkPropertyMetadata(typeof(WatermarkedTextBox)));
      }

      private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
      }

      /// <summary>
      /// Gets or sets watermark. Value can be placed inside the control.
      /// </summary>
      public Object Watermark
      {
         get { return GetValue(WatermarkProperty); }
         set { SetValue(WatermarkProperty, value); }
      }

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         PART_ContentHost = GetTemplateChild("PART_ContentHost") as ScrollViewer;
         PART_WatermarkContent = GetTemplateChild("PART_WatermarkContent") as ContentControl;

         // Without the watermark part, no binding is made and the watermark is never shown.
         if (null != PART_WatermarkContent)
         {
            // Text "" and unfocused gives Visible; text "a", or any focus, gives Hidden, which
            // keeps the watermark's layout space.
            var binding = new System.Windows.Data.MultiBinding()
            {
               Converter = new MultiValueConverter<string, bool, Visibility>((x, y) => y || !String.IsNullOrEmpty(x) ? Visibility.Hidden : Visibility.Visible)
            };
            // The bindings must be added in this order, Text then IsFocused, to match the
            // converter's string and bool parameters.
            binding.Bindings.Add(new System.Windows.Data.Binding("Text")
             {
                Source = this,
                Mode = System.Windows.Data.BindingMode.OneWay
             });
            binding.Bindings.Add(new System.Windows.Data.Binding("IsFocused")
            {
               Source = this,
               Mode = System.Windows.Data.BindingMode.OneWay
            });
            PART_WatermarkContent.SetBinding(ContentControl.VisibilityProperty, binding);

            
         }
      }
   }
}
