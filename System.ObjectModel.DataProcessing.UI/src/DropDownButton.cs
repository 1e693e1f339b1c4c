/*
 * A split button with a content area and a separate drop-down area, both taken from the template,
 * that share one ContextMenu opened below the control. OnApplyTemplate finds both parts by name
 * and hooks the same two mouse handlers to each, and the handlers use the sender to tell which
 * area was hit. Three read-only flags hold the state: IsButtonPressed for the content area,
 * IsDropDownButtonPressed for the drop-down area and IsPressed for either, so templates can
 * trigger on them. All three are cleared when the mouse leaves with no menu open, or when the menu
 * closes while the pointer is outside.
 */
namespace System.ObjectModel.DataProcessing.UI
{
   using System.Windows.Controls.Primitives;
   using System.Windows.Controls;
   using System.Windows;
   using System.Windows.Input;

   /// <summary>
   /// Represent a button with a placement.
   /// </summary>
   public class DropDownButton : ContentControl
   {
      public static readonly DependencyProperty DropDownButtonVisibilityProperty =
          DependencyProperty.Register("DropDownButtonVisibility", typeof(Visibility), typeof(DropDownButton), new FrameworkPropertyMetadata(Visibility.Visible));
      public static readonly DependencyProperty CornerRadiusProperty =
          DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DropDownButton), new FrameworkPropertyMetadata(new CornerRadius()));
      /// <summary>
      /// The key is internal, so only this assembly can write IsButtonPressed, through its private
      /// setter.
      /// </summary>
      internal static readonly DependencyPropertyKey IsButtonPressedPropertyKey =
          DependencyProperty.RegisterReadOnly("IsButtonPressed", typeof(bool), typeof(DropDownButton), new FrameworkPropertyMetadata());
      public static readonly DependencyProperty IsButtonPressedProperty = IsButtonPressedPropertyKey.DependencyProperty;
      public static readonly DependencyPropertyKey IsDropDownButtonPressedPropertyKey =
          DependencyProperty.RegisterReadOnly("IsDropDownButtonPressed", typeof(bool), typeof(DropDownButton), new FrameworkPropertyMetadata(false));
      public static readonly DependencyProperty IsDropDownButtonPressedProperty = IsDropDownButtonPressedPropertyKey.DependencyProperty;
      public static readonly DependencyPropertyKey IsPressedPropertyKey =
          DependencyProperty.RegisterReadOnly("IsPressed", typeof(bool), typeof(DropDownButton), new FrameworkPropertyMetadata(false));
      public static readonly DependencyProperty IsPressedProperty = IsPressedPropertyKey.DependencyProperty;
      /// <summary>
      /// Copied onto each MenuItem of the ContextMenu when the content area opens the menu.
      /// </summary>
      public static readonly DependencyProperty CommandTargetProperty =
          DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(DropDownButton), new FrameworkPropertyMetadata(null));

      private Border PART_ToggleButton;
      private ContentPresenter PART_ContentPresenter;

      static DropDownButton()
      {
         // Makes WPF apply the style keyed by this type, whose template must supply the PART_
         // elements.
         DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
      }

      /// <summary>
      /// Indicates visibility of the drop down button.
      /// </summary>
      public Visibility DropDownButtonVisibility
      {
         get { return (Visibility)GetValue(DropDownButtonVisibilityProperty); }
         set { SetValue(DropDownButtonVisibilityProperty, value); }
      }

      /// <summary>
      /// Indicates corner radius of the drop down button.
      /// </summary>
      public CornerRadius CornerRadius
      {
         get { return (CornerRadius)GetValue(CornerRadiusProperty); }
         set { SetValue(CornerRadiusProperty, value); }
      }

      /// <summary>
      /// Indicates if the button pressed.
      /// </summary>
      public bool IsButtonPressed
      {
         get { return (bool)GetValue(IsButtonPressedProperty); }
         private set { SetValue(IsButtonPressedPropertyKey, value); }
      }

      /// <summary>
      /// Indicates if the drop down area of the control is pressed.
      /// </summary>
      public bool IsDropDownButtonPressed
      {
         get { return (bool)GetValue(IsDropDownButtonPressedProperty); }
         private set { SetValue(IsDropDownButtonPressedPropertyKey, value); }
      }

      /// <summary>
      /// Indicates if the button pressed.
      /// </summary>
      public bool IsPressed
      {
         get { return (bool)GetValue(IsPressedProperty); }
         private set { SetValue(IsPressedPropertyKey, value); }
      }

      /// <summary>
      /// Use this command to associate command target to <see cref="System.Windows.Controls.MenuItem"/> objects.
      /// </summary>
      public IInputElement CommandTarget
      {
         get { return (IInputElement)GetValue(CommandTargetProperty); }
         set { SetValue(CommandTargetProperty, value); }
      }

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         // Both parts are optional: 'as' yields null when a part is missing or of another type,
         // and its handlers are then not attached.
         PART_ToggleButton = GetTemplateChild("PART_ToggleButton") as Border;
         PART_ContentPresenter = GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
         
         if (null != this.PART_ToggleButton)
         {
            PART_ToggleButton.MouseLeftButtonDown += OnMouseLeftButtonDown;
            PART_ToggleButton.MouseLeftButtonUp += OnMouseLeftButtonUp;
         }

         if (null != this.PART_ContentPresenter)
         {
            PART_ContentPresenter.MouseLeftButtonDown += OnMouseLeftButtonDown;
            PART_ContentPresenter.MouseLeftButtonUp += OnMouseLeftButtonUp;
         }

         // Only a menu that is set before the template is applied gets this Closed handler.
         if (null != this.ContextMenu)
         {
            this.ContextMenu.Closed += this.ContextMenu_Closed;
         }
      }

      private void ContextMenu_Closed(object sender, RoutedEventArgs e)
      {
         // If the pointer is still over the control, the flags stay set until a button-up or
         // OnMouseLeave clears them.
         if (!this.IsMouseOver)
         {
            this.IsPressed = false;
            this.IsDropDownButtonPressed = false;
            this.IsButtonPressed = false;
         }
      }

      private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         if (ReferenceEquals(sender, this.PART_ContentPresenter))
         {
            this.IsButtonPressed = true;
            this.IsPressed = true;
            // The content area opens the menu itself only when the drop-down part is missing or not
            // visible, for example hidden or collapsed by the template; otherwise, or with no menu,
            // a content click just sets the pressed flags.
            if ((null == this.PART_ToggleButton || !this.PART_ToggleButton.IsVisible) && null != this.ContextMenu)
            {
               this.ContextMenu.PlacementTarget = this.PART_ContentPresenter;
               this.ContextMenu.Placement = PlacementMode.Bottom;
               // The rectangle spans the whole control relative to the content presenter, so with
               // Bottom placement the menu's top lines up with y = ActualHeight, for example 24
               // pixels down for a 24-pixel-high control.
               this.ContextMenu.PlacementRectangle = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
               foreach (var item in this.ContextMenu.Items)
               {
                  // Entries that are not MenuItems, such as separators, are skipped.
                  if (item is MenuItem)
                     (item as MenuItem).CommandTarget = this.CommandTarget;
               }
               this.ContextMenu.IsOpen = true;
            }
         }
         else if (ReferenceEquals(sender, this.PART_ToggleButton))
         {
            this.IsDropDownButtonPressed = true;
            this.IsPressed = true;
            // With no menu a press only sets the flags.
            if (null == this.ContextMenu)
               return;
            // Both areas anchor the menu to the content presenter, so it opens in the same place
            // either way; this path does not copy CommandTarget to the items.
            this.ContextMenu.PlacementTarget = this.PART_ContentPresenter;
            this.ContextMenu.Placement = PlacementMode.Bottom;
            this.ContextMenu.PlacementRectangle = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            this.ContextMenu.IsOpen = true;
         }
      }

      private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         if (ReferenceEquals(sender, this.PART_ContentPresenter))
         {
            this.IsButtonPressed = false;
            // IsPressed stays true while the other area is still flagged, so releasing one area
            // does not clear the combined state.
            this.IsPressed = this.IsDropDownButtonPressed;
         }
         else if (ReferenceEquals(sender, this.PART_ToggleButton))
         {
            this.IsDropDownButtonPressed = false;
            this.IsPressed = this.IsButtonPressed;
         }
      }

      protected override void OnMouseLeave(MouseEventArgs e)
      {
         base.OnMouseLeave(e);
         // While the menu is open the flags stay set, so the control keeps its pressed look until
         // ContextMenu_Closed clears them.
         if (null == this.ContextMenu || !this.ContextMenu.IsOpen)
         {
            this.IsPressed = false;
            this.IsDropDownButtonPressed = false;
            this.IsButtonPressed = false;
         }
      }

      protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
      {
         base.OnMouseRightButtonDown(e);
         // Marking the right press handled stops it from bubbling to ancestor elements.
         e.Handled = true;
      }
   }
}
