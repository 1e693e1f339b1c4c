/*
 * Describes one grid row as a dependency object: a requested Height (a GridLength, Auto by
 * default), a MinHeight of 20 by default, header Content, a context menu and a Tag. The rendered
 * height is pushed in from the DataGridRow through the internal DataGridRowActualHeight property,
 * and ActualHeight returns that value. Every dependency-property change is relayed as a
 * PropertyChanged event under the property's registered name. That way plain
 * INotifyPropertyChanged listeners see the same changes as WPF bindings. The binding helpers match
 * those on DataGridRow, so other code can bind to or from a definition with the current UI
 * culture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Timers;

namespace System.ObjectModel.DataProcessing.UI
{
    using DP = System.Windows.DependencyProperty;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Threading;

    public class DataGridRowDefinition : System.Windows.DependencyObject, INotifyPropertyChanged, ITagged
    {
        #region ActualHeight
        private static readonly DependencyPropertyKey ActualHeightPropertyKey = DependencyProperty.RegisterReadOnly("ActualHeight", typeof(double), typeof(DataGridRowDefinition),
                               new FrameworkPropertyMetadata(0d));
        public static readonly DependencyProperty ActualHeightProperty = DataGridRowDefinition.ActualHeightPropertyKey.DependencyProperty;
        /// <summary>
        /// Returns the height last reported by the bound DataGridRow; it stays 0 until a row has
        /// been bound and laid out.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(System.Windows.LengthConverter))]
        public double ActualHeight
        {
            get
            {
                return DataGridRowActualHeight;
            }
        }
        #endregion
        #region ContextMenu
        public static readonly DependencyProperty ContextMenuProperty =
        DependencyProperty.Register("ContextMenu", typeof(ContextMenu), typeof(DataGridRowDefinition),
            new FrameworkPropertyMetadata(null));

        public ContextMenu ContextMenu
        {
            get { return (ContextMenu)GetValue(ContextMenuProperty); }
            set { SetValue(ContextMenuProperty, value); }
        }
        #endregion
        #region Height
        /// <summary>
        /// Auto by default; a double-click on the row header's gripper sets it back to Auto, and a
        /// drag replaces it with a fixed pixel length.
        /// </summary>
        public static readonly DependencyProperty HeightProperty =
        DependencyProperty.Register("Height", typeof(GridLength), typeof(DataGridRowDefinition),
            new FrameworkPropertyMetadata(GridLength.Auto));

        [System.ComponentModel.TypeConverter(typeof(System.Windows.GridLengthConverter))]
        public GridLength Height
        {
            get { return (GridLength)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }
        #endregion
        #region MinHeight
        /// <summary>
        /// Defaults to 20 and is also the floor the row header applies while dragging.
        /// </summary>
        public static readonly DependencyProperty MinHeightProperty =
        DependencyProperty.Register("MinHeight", typeof(Double), typeof(DataGridRowDefinition), new FrameworkPropertyMetadata(20d));

        public double MinHeight
        {
            get { return (Double)GetValue(MinHeightProperty); }
            set { SetValue(MinHeightProperty, value); }
        }
        #endregion
        #region Content
        /// <summary>
        /// Shown in the row header's content presenter through a one-way binding.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DP.Register("Content", typeof(object), typeof(DataGridRowDefinition), new FrameworkPropertyMetadata(null));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
        #endregion

        #region Tag
        public static readonly DependencyProperty TagProperty =
            DP.Register("Tag", typeof(object), typeof(DataGridRowDefinition), new FrameworkPropertyMetadata(null));

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }
        #endregion
       
        #region DataGridRowActualHeight

        /// <summary>
        /// Target of the one-way binding from DataGridRow.ActualHeight, so it changes on every
        /// re-layout of the row; ActualHeight and the row header read it.
        /// </summary>
        internal static readonly DependencyProperty DataGridRowActualHeightProperty =
        DependencyProperty.Register("DataGridRowActualHeight", typeof(Double), typeof(DataGridRowDefinition), new FrameworkPropertyMetadata(0d));
        [System.ComponentModel.TypeConverter(typeof(System.Windows.LengthConverter))]

        public double DataGridRowActualHeight
        {
            get { return (Double)GetValue(DataGridRowActualHeightProperty); }
            set { SetValue(DataGridRowActualHeightProperty, value); }
        }
        #endregion
        internal int Index;
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local before the null check, so a subscriber removed between
        /// the check and the call does not cause a null reference.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs for every dependency-property change on this object, including each update of
        /// DataGridRowActualHeight, so listeners can expect frequent events.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            OnPropertyChanged(e.Property.Name);

        }
        #endregion
        /// <summary>
        /// Builds a binding with an explicit Source and the current UI culture; the instance
        /// overloads below make this definition the target.
        /// </summary>
        internal static void SetBinding(DependencyObject target, DependencyProperty targetProperty, DependencyObject source,
            DependencyProperty sourceProperty, BindingMode mode, UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default)
        {
            var binding = new Binding(sourceProperty.Name)
            {
                Source = source,
                Mode = mode,
                UpdateSourceTrigger = updateSourceTrigger,
                ConverterCulture = Thread.CurrentThread.CurrentUICulture
            };
            BindingOperations.SetBinding(target, targetProperty, binding);
        }
        internal void SetBinding(DependencyProperty targetProperty, DependencyObject source,
            DependencyProperty sourceProperty, BindingMode mode, UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default)
        {
            SetBinding(this, targetProperty, source, sourceProperty, mode, updateSourceTrigger);
        }
        internal static void SetBinding(DependencyObject target, DependencyProperty targetProperty, DependencyObject source,
            string sourceProperty, BindingMode mode, UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default)
        {
            var binding = new Binding(sourceProperty)
            {
                Source = source,
                Mode = mode,
                UpdateSourceTrigger = updateSourceTrigger,
                ConverterCulture = Thread.CurrentThread.CurrentUICulture
            };
            BindingOperations.SetBinding(target, targetProperty, binding);
        }
        internal void SetBinding(DependencyProperty targetProperty, DependencyObject source,
            string sourceProperty, BindingMode mode, UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default)
        {
            SetBinding(this, targetProperty, source, sourceProperty, mode, updateSourceTrigger);
        }
    }
 
}
