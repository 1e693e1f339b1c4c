/*
 * Date entry control that pairs a masked text box with a DatePicker popup around a DateTime Value,
 * where DateTime.MinValue means no date. On every text change the text is parsed exactly with
 * StringFormat and the current UI culture. A failed parse sets Value to MinValue and raises
 * HasError if the text holds more than separators and blanks. Picking in the calendar sets Value,
 * and every Value change rewrites the text in StringFormat, or empties it for MinValue. On losing
 * focus without a valid date, the text is cleared, and if anything had been typed an alert naming
 * the field asks for the date again.
 */
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace System.ObjectModel.DataProcessing.UI
{
    using Xceed.Wpf.Toolkit;
    using Shared.Alert;
    public class DateTimePicker : System.Windows.Controls.Control
    {
        static DateTimePicker()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker),
                new System.Windows.FrameworkPropertyMetadata(typeof(DateTimePicker)));
        }
        /// <summary>
        /// MinValue is the empty state: it is the default, the result of every failed parse, and
        /// shown as empty text.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(System.DateTime), typeof(DateTimePicker), new System.Windows.FrameworkPropertyMetadata(DateTime.MinValue, OnValueChanged));

        /// <summary>
        /// Used both to parse typed text exactly and to format Value back into the text box;
        /// changing it also rebuilds the mask.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register("StringFormat", typeof(string), typeof(DateTimePicker), new System.Windows.FrameworkPropertyMetadata("dd.MM.yyyy"));
         
        public static readonly DependencyProperty MaskProperty =
            DependencyProperty.Register("Mask", typeof(string), typeof(DateTimePicker), new FrameworkPropertyMetadata("00/00/0000"));
        private MaskedTextBox PART_TextBox;
        private DatePicker PART_DatePicker;

        public static readonly DependencyProperty FieldNameProperty =
            DependencyProperty.Register("FieldName", typeof(string), typeof(DateTimePicker),
                            new PropertyMetadata((s, e) => (s as DateTimePicker).FieldName = e.NewValue as string));


        public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register("HasError", typeof(bool), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(false));

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DateTimePicker).OnValueChanged(e);
        }
        /// <summary>
        /// Tries the text box first, then the date picker, and falls back to the control itself.
        /// </summary>
        public void Focus()
        {
            if (PART_TextBox != null)
            {
                this.PART_TextBox.Focus();
            }
            else if (PART_DatePicker != null)
            {
                this.PART_DatePicker.Focus();
            }
            else base.Focus();
        }
        /// <summary>
        /// Runs on every Value change and once after the template is applied; before the text box
        /// exists it does nothing. Writing the text box text here raises OnTextChanged, which
        /// parses that text and assigns Value only if it reads as another date.
        /// </summary>
        private void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.PART_TextBox != null)
            {
                this.PART_TextBox.Text = this.Value != DateTime.MinValue ? Value.ToString(StringFormat) : null;
                // Example: the text 12.  .     fails to parse, so Value is MinValue; removing dots
                // and underscores and trimming leaves 12, so HasError is true. Text made only of
                // separators and blanks gives no error.
                this.HasError = (this.Value == DateTime.MinValue && !string.IsNullOrEmpty(ClearDataString(this.ShadowedText)));
            }
        }


        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }
        public DateTime Value
        {
            get { return (DateTime)GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
            }
        }
        public string Text { get { return this.ShadowedText; } }
        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        string PlaceHolderString;
        string ShadowedText;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.PART_TextBox = GetTemplateChild("PART_TextBox") as MaskedTextBox;
            if (this.PART_TextBox != null)
            {
                this.PART_TextBox.LostFocus += PART_TextBox_LostFocus;
            }
            this.PART_DatePicker = GetTemplateChild("PART_DatePicker") as DatePicker;
            if (this.PART_DatePicker != null)
            {
                this.PART_DatePicker.SelectedDateChanged += OnSelectedDateChanged;
                // The calendar opens on the month of Value, or on today's month when no date is
                // set.
                this.PART_DatePicker.CalendarOpened += (sender, args) =>
                    PART_DatePicker.DisplayDate = Value == DateTime.MinValue ? DateTime.Now : Value;
            }
            // The placeholder comes from StringFormat through ToPlaceHolderString, with
            // underscores turned into zeros. Here it is only stored; OnPropertyChanged also
            // applies it as the mask.
            this.PlaceHolderString = this.StringFormat != null ? Date.ToPlaceHolderString(this.StringFormat.Trim())
                .Replace("_", "0") : null;

            if (PART_TextBox != null)
            {
                PART_TextBox.TextChanged += OnTextChanged;
            }
            // Pushes the current Value into the newly found text box, since Value changes made
            // before the template existed had nothing to display in.
            this.OnValueChanged(new DependencyPropertyChangedEventArgs());
        }

        private void PART_TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.OnLostFocus(e);
        }

        /// <summary>
        /// Returns MinValue for text that does not match the format exactly, with white space
        /// allowed, and for any exception such as a null format.
        /// </summary>
        DateTime ToDate(string value, string format)
        {
            try
            {
                DateTime result;
                if (DateTime.TryParseExact(value, format, Thread.CurrentThread.CurrentUICulture,
                    System.Globalization.DateTimeStyles.AllowWhiteSpaces,
                    out result))
                {
                    return result;
                }
                return DateTime.MinValue;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
        string ClearDataString(string source)
        {
            source = source.TrimIfNotNull();
            return source != null ? source.Replace(".", "").Replace("_", "").Trim() : null;
        }

        private void OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Underscores from unfilled mask positions become spaces, which the AllowWhiteSpaces
            // parse can skip; a partly filled date still fails the exact match.
            ShadowedText = PART_TextBox.Text != null ? PART_TextBox.Text.Replace("_", " ") : "";
            try
            {
                DateTime date = ToDate(ShadowedText, this.StringFormat);
                // Text that reads as the shown Value leaves Value as it is, so a time of day that
                // StringFormat does not show is kept.
                if (date != ToDate(this.Value.ToString(this.StringFormat), this.StringFormat))
                    this.Value = date;
                this.HasError = (this.Value == DateTime.MinValue && !string.IsNullOrEmpty(ClearDataString(this.ShadowedText)));
            }
            catch (Exception) { }
        }
        private void OnSelectedDateChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only the first added item is used, and only if it is a DateTime; clearing the
            // calendar selection adds nothing and leaves Value unchanged.
            if (e.AddedItems.Count > 0)
            {
                object item = e.AddedItems[0];
                if (item is DateTime)
                {
                    this.Value = (DateTime)item;
                }
            }
        }

        /// <summary>
        /// Only StringFormat changes are handled here: the placeholder is rebuilt and, once the
        /// template exists, set as the text box mask.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (object.ReferenceEquals(e.Property, StringFormatProperty))
            {
                this.PlaceHolderString = this.StringFormat != null ? Date.ToPlaceHolderString(this.StringFormat.Trim())
                    .Replace("_", "0") : null;
                if (PART_TextBox != null)
                {
                    PART_TextBox.Mask = PlaceHolderString;
                }
            }
        }

        public bool HasValue { get; set; }

        public void SelectAll()
        {
            if (PART_TextBox != null)
            {
                PART_TextBox.SelectAll();
            }
        }
        /// <summary>
        /// Text is the copy with underscores turned into spaces. Stripping spaces, dots, commas and
        /// underscores shows whether anything was typed. Example: a fully blank mask reduces to an
        /// empty string, so the field is cleared without an alert.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            string txt = this.Text;
            if (txt != null)
            {
                txt = txt.Replace(" ", "")
                .Replace(".", "")
                .Replace(",", "")
                .Replace("_", "");
            }
            var hasText = !string.IsNullOrEmpty(txt);

            base.OnLostFocus(e);
            // An empty or invalid entry is wiped on every loss of focus; the alert appears only
            // when characters other than separators were present.
            if (this.Value == DateTime.MinValue)
            {
                Clear();
                if (hasText)
                {
                    string fieldName = null;
                    if (!string.IsNullOrEmpty(FieldName))
                    {
                        // The field name is wrapped in double quotes for the message; without a
                        // FieldName, string.Format fills that slot with nothing.
                        fieldName = string.Format("\"{0}\"", FieldName);
                    }
                    AlertManager.RaiseOnShowAlertMessage(this.PART_TextBox,
                        new AlertManagerData(string.Format("Значение в поле ввода даты {0} было введено неверно.\r\nПоле ввода сброшено в пустое значение.\r\nЗначение необходимо ввести заново.", fieldName)
                        , "Ошибка при вводе даты", MessageBoxImage.Exclamation));
                }
            }
        }
  
        /// <summary>
        /// Setting the text raises OnTextChanged, which reparses it and updates Value and HasError.
        /// </summary>
        public void Clear()
        {
            if (PART_TextBox != null)
            {
                PART_TextBox.Text = "";
            }
        }
    }
}
