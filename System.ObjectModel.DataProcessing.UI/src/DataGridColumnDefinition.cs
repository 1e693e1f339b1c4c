/*
 * Describes one grid column as a DependencyObject holding its header, header style, minimum width
 * and width, and mirrors every dependency property change as an INotifyPropertyChanged
 * notification under the property's name. Width starts as Auto. A header that is an already loaded
 * FrameworkElement snaps Width to its actual width when assigned, and UpdateWidth, given the
 * owning DataGrid, resolves an Auto width by measuring either the header element or its text.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace System.ObjectModel.DataProcessing.UI
{
    [System.Diagnostics.DebuggerDisplay("{Header}")]
    public class DataGridColumnDefinition : DependencyObject, INotifyPropertyChanged
    {
        public static readonly DependencyProperty HeaderContainerStyleProperty = DependencyProperty.Register("HeaderContainerStyle", typeof(Style), typeof(DataGridColumnDefinition), new FrameworkPropertyMetadata(null, OnHeaderContainerStyleChanged));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(DataGridColumnDefinition), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// DataGridColumnHeader clamps dragged widths to this value, so by default a column cannot
        /// be dragged narrower than 20.
        /// </summary>
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(DataGridColumnDefinition), new FrameworkPropertyMetadata(20d));
        /// <summary>
        /// UpdateWidth acts only while Width is Auto, so once it stores a pixel width, later calls
        /// leave it alone.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(DataGridColumnDefinition), new FrameworkPropertyMetadata(GridLength.Auto));



        private static void OnHeaderContainerStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public Style HeaderContainerStyle
        {
            get { return (Style)GetValue(HeaderContainerStyleProperty); }
            set { SetValue(HeaderContainerStyleProperty, value); }
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public FrameworkElement HeaderControl { get; private set; }
        public double MinWidth
        {
            get { return (double)GetValue(MinWidthProperty); }
            set { SetValue(MinWidthProperty, value); }
        }
        [TypeConverter(typeof(GridLengthConverter))]
        public GridLength Width
        {
            get { return (GridLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called for every dependency property change by the override below, with the property's
        /// registered name.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion



        /// <summary>
        /// Setting Width here re-enters this method for WidthProperty, so PropertyChanged fires for
        /// "Width" before "Header". This replaces any width already set; a header that is not yet
        /// loaded leaves Width for UpdateWidth.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ReferenceEquals(e.Property, DataGridColumnDefinition.HeaderProperty) && Header != null)
            {
                var element = Header as FrameworkElement;
                if (element != null && element.IsLoaded)
                {
                    this.Width = new GridLength(element.ActualWidth);
                }

            }
            base.OnPropertyChanged(e);
            this.OnPropertyChanged(e.Property.Name);
        }
        /// <summary>
        /// An initialized header element is measured with the full primary screen as available
        /// space and its desired width is kept. An element not yet initialized changes nothing. Any
        /// other header is measured as text by the grid, using the empty string when the header is
        /// null. With a null grid and a non-element header nothing happens.
        /// </summary>
        internal void UpdateWidth(DataGrid source)
        {
            if (Width.IsAuto)
            {
                var element = (Header as FrameworkElement);
                if (element != null)
                {
                    if (element.IsInitialized)
                    {
                        element.Measure(new Size(SystemParameters.FullPrimaryScreenWidth, SystemParameters.FullPrimaryScreenHeight));
                        this.Width = new GridLength(element.DesiredSize.Width);
                    }
                }
                else if (source != null)
                {
                    this.Width = new GridLength(source.MeasureString(Header != null ? Header.ToString()  : string.Empty).Width);
                }
            }
        }
    }
}
