/*
 * Places a FrameworkElement, inside a Canvas, in the adorner layer over another element so it can
 * edit that element in place. SetBinding links a property of the overlay to one of the adorned
 * element in both directions. Update shows or hides the overlay by re-running layout, in which
 * measure and arrange give it the adorned element's width or no space at all.
 */
namespace System.ObjectModel.DataProcessing.UI.Inplace
{
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Documents;
   using System.Windows.Media;

   internal class Adorner<T> : System.Windows.Documents.Adorner where T : FrameworkElement
   {
      private readonly T AdorningElement;
      /// <summary>
      /// Holds only the Canvas; VisualChildrenCount and GetVisualChild expose it so WPF renders and
      /// hit-tests it.
      /// </summary>
      private readonly VisualCollection Children;
      private bool IsVisible;
      private Canvas Canvas;

      public Adorner(UIElement adornedElement, T adorningElement)
         : base(adornedElement)
      {
         if (adorningElement == null)
            throw new ArgumentNullException("adorningElement");
         this.AdorningElement = adorningElement;
         this.Children = new VisualCollection(this);
         this.Canvas = new Canvas();
         this.Canvas.Children.Add(AdorningElement);
         this.Children.Add(this.Canvas);
      }

      public System.Windows.Data.Binding SetBinding(DependencyProperty adornedProperty, DependencyProperty adorningProperty)
      {
         // Binds by property name with the adorned element as the source, two-way, writing back on
         // every change, for example a TextBox's Text to a TextBlock's Text.
         var binding = new System.Windows.Data.Binding(adornedProperty.Name)
         {
            Mode = System.Windows.Data.BindingMode.TwoWay,
            UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            Source = this.AdornedElement
         };
         this.AdorningElement.SetBinding(adorningProperty, binding);
         return binding;
      }

      protected override int VisualChildrenCount
      {
         get { return Children.Count; }
      }

      protected override Visual GetVisualChild(int index)
      {
         return Children[index];
      }

      public void Update(bool visible)
      {
         this.IsVisible = visible;
         // A new measure pass is requested so the new visibility takes effect.
         this.InvalidateMeasure();
      }

      protected override Size MeasureOverride(Size constraint)
      {
         // Disabling the overlay while it is hidden keeps it from taking input.
         this.AdorningElement.IsEnabled = IsVisible;
         if (IsVisible)
         {
            this.AdornedElement.Measure(constraint);
            this.AdorningElement.Measure(constraint);
            // The width comes from the adorned element and the height from the overlay.
            return new Size(AdornedElement.DesiredSize.Width, AdorningElement.DesiredSize.Height);
         }
         else
            return new Size(0, 0);
      }

      protected override Size ArrangeOverride(Size finalSize)
      {
         if (IsVisible)
         {
            this.AdorningElement.Arrange(new Rect(finalSize));
         }
         else
            this.AdorningElement.Arrange(new Rect(0, 0, 0, 0));
         return finalSize;
      }
   }
}
