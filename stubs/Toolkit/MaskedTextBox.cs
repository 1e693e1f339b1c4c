/*
 * Stand-in for Xceed.Wpf.Toolkit's MaskedTextBox, which is not served here: a TextBox whose text
 * is kept to its Mask (MaskedTextProvider's mask language, read in the current UI culture, so '/'
 * is that culture's date separator, while '.' and ',' stay as written), unfilled places shown as
 * '_'. Typing fills the next free place, Back and Delete empty places, and any other text that
 * is set or pasted is read into the mask or refused.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class MaskedTextBox : TextBox
    {
        public static readonly DependencyProperty MaskProperty =
            DependencyProperty.Register("Mask", typeof(string), typeof(MaskedTextBox), new FrameworkPropertyMetadata(null, OnMaskChanged));

        private MaskedTextProvider provider;

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        private static void OnMaskChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (MaskedTextBox)d;
            var mask = e.NewValue as string;
            box.provider = string.IsNullOrEmpty(mask) ? null : new MaskedTextProvider(mask.Replace(".", "\\.").Replace(",", "\\,"), Thread.CurrentThread.CurrentUICulture) { PromptChar = '_' };
            box.Show(box.provider, 0);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (provider != null)
            {
                e.Handled = true;
                var edited = (MaskedTextProvider)provider.Clone();
                int position = edited.FindEditPositionFrom(SelectionStart, true);
                int end;
                MaskedTextResultHint hint;
                if (position >= 0 && edited.Replace(e.Text, position, out end, out hint))
                    Show(edited, end + 1);
                return;
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (provider != null && (e.Key == Key.Back || e.Key == Key.Delete))
            {
                e.Handled = true;
                int start = SelectionStart;
                int end = start + SelectionLength - 1;
                if (SelectionLength == 0)
                {
                    start = e.Key == Key.Back ? provider.FindEditPositionFrom(start - 1, false) : provider.FindEditPositionFrom(start, true);
                    end = start;
                }
                if (start < 0 || start >= provider.Length)
                    return;
                var edited = (MaskedTextProvider)provider.Clone();
                for (int i = start; i <= end; i++)
                    if (edited.IsEditPosition(i))
                        edited.Replace(edited.PromptChar, i);
                Show(edited, start);
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Text that differs from the mask's display, even when set from a handler of the box's
            // own change (a reset to null), is read into the mask again.
            if (provider != null && Text != provider.ToDisplayString())
            {
                var edited = (MaskedTextProvider)provider.Clone();
                edited.Clear();
                Show(edited.Set(Text ?? string.Empty) ? edited : provider, CaretIndex);
            }
            base.OnTextChanged(e);
        }

        private void Show(MaskedTextProvider shown, int caretIndex)
        {
            if (shown != null)
            {
                provider = shown;
                Text = shown.ToDisplayString();
            }
            CaretIndex = Math.Min(caretIndex, Text.Length);
        }
    }
}
