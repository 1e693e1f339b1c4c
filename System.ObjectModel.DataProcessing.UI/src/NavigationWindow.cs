/*
 * A navigation window whose template supplies its own close button and resize grip.
 * OnApplyTemplate wires the grip's drag events to resize the window and the button's Click to
 * Close. The drag state lives in fields that are set on drag start, updated on each delta and
 * zeroed on completion, and a left press that reaches the window starts a window move.
 */
namespace System.ObjectModel.DataProcessing.UI
{
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Controls.Primitives;
   using System.Windows.Input;

   /// <summary>
   /// Emulates Windows 7 window.
   /// </summary>
   public class NavigationWindow : System.Windows.Navigation.NavigationWindow
   {
      private Thumb PART_WindowResizeGrip = default(Thumb);
      private Button PART_CloseButton = default(Button);

      /// <summary>
      /// IsDragging guards OnDragDelta so deltas outside a start/complete pair are ignored;
      /// StoredWidth and StoredHeight hold the size the next delta is added to.
      /// </summary>
      private Boolean IsDragging = default(Boolean);
      private Double StoredWidth = default(Double);
      private Double StoredHeight = default(Double);
      private Double HDelta = default(Double);
      private Double VDelta = default(Double);

      static NavigationWindow()
      {
         DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationWindow), new FrameworkPropertyMetadata(typeof(NavigationWindow)));
      }

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         PART_WindowResizeGrip = GetTemplateChild("PART_WindowResizeGrip") as Thumb;
         PART_CloseButton = GetTemplateChild("PART_CloseButton") as Button;

         if (null != this.PART_WindowResizeGrip)
         {
            this.PART_WindowResizeGrip.DragStarted += OnDragStarted;
            this.PART_WindowResizeGrip.DragCompleted += OnDragCompleted;
            this.PART_WindowResizeGrip.DragDelta += OnDragDelta;
         }

         if (null != this.PART_CloseButton)
         {
            this.PART_CloseButton.Click += OnClick;
         }
      }

      // Event handlers
      #region Event handlers

      private void OnClick(Object sender, RoutedEventArgs e)
      {
         this.Close();
      }

      private void OnDragDelta(object sender, DragDeltaEventArgs e)
      {
         if (this.IsDragging)
         {
            this.HDelta = e.HorizontalChange;
            this.VDelta = e.VerticalChange;
            // Each change is added to the size left by the previous event, which then becomes the
            // new base, and the size never drops under MinWidth or MinHeight: from 400 wide with
            // MinWidth 200, +10 gives 410, then -300 gives max(200, 110) = 200.
            this.Width = Math.Max(this.MinWidth, this.StoredWidth + this.HDelta);
            this.Height = Math.Max(this.MinHeight, this.StoredHeight + this.VDelta);
            this.StoredWidth = this.Width;
            this.StoredHeight = this.Height;
         }
      }

      private void OnDragCompleted(object sender, DragCompletedEventArgs e)
      {
         this.IsDragging = false;
         this.StoredWidth = 0;
         this.StoredHeight = 0;
         this.HDelta = 0;
         this.VDelta = 0;
      }

      private void OnDragStarted(object sender, DragStartedEventArgs e)
      {
         this.IsDragging = true;
         // Starts from the rendered size, because Width and Height may be NaN when the window
         // sizes to its content.
         this.StoredWidth = this.ActualWidth;
         this.StoredHeight = this.ActualHeight;
         this.HDelta = 0;
         this.VDelta = 0;
      }

      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonDown(e);
         // Lets the user move the window by dragging any area whose left press reaches the window
         // unhandled.
         DragMove();
      }

      #endregion

      /// <summary>
      /// Closes the window only while it is shown, so a call on a hidden window does nothing.
      /// </summary>
      public void Dispose()
      {
         if (this.IsVisible)
            this.Close();
      }
   }
}
