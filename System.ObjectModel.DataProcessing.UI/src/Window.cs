/*
 * A styled window whose template supplies its own close button and resize grip. OnApplyTemplate
 * wires the grip's drag events to resize the window and the button's Click to Close. The drag
 * handlers share fields that are set on drag start, updated on each delta and zeroed on
 * completion, and a left press that reaches the window moves it.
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
   public class Window : System.Windows.Window, IDisposable
   {
      private Thumb PART_WindowResizeGrip = default(Thumb);
      private Button PART_CloseButton = default(Button);

      /// <summary>
      /// IsDragging guards OnDragDelta so stray deltas are ignored; StoredWidth and StoredHeight
      /// are the base the next delta is added to.
      /// </summary>
      private Boolean IsDragging = default(Boolean);
      private Double StoredWidth = default(Double);
      private Double StoredHeight = default(Double);
      private Double HDelta = default(Double);
      private Double VDelta = default(Double);

      static Window()
      {
         DefaultStyleKeyProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(typeof(Window)));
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
            // The delta is added to the previous size, which is then stored as the new base, and
            // the result is clamped to MinWidth or MinHeight: 300 wide with MinWidth 250, a change
            // of -80 gives max(250, 220) = 250.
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
         // Uses the rendered size, since Width and Height can be NaN for a window that sizes to
         // content.
         this.StoredWidth = this.ActualWidth;
         this.StoredHeight = this.ActualHeight;
         this.HDelta = 0;
         this.VDelta = 0;
      }

      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonDown(e);
         // DragMove throws an InvalidOperationException unless the left button is held, so it runs
         // only in that state.
         if (e.LeftButton == MouseButtonState.Pressed)
            DragMove();
      }

      #endregion

      /// <summary>
      /// As an IDisposable, a using block closes the window on exit if it is still visible.
      /// </summary>
      public void Dispose()
      {
         if (this.IsVisible)
            this.Close();
      }
   }
}
