/*
 * Event data naming the DataGridCell an event concerns, with a settable Handled flag that
 * listeners can use to report it was dealt with.
 */
using System.Diagnostics.CodeAnalysis;

namespace System.ObjectModel.DataProcessing.UI
{
    public class DataGridCellEventArgs : EventArgs
    {
        public DataGridCell Cell
        {
            get;
            private set;
        }
        public Boolean Handled
        {
            get;
            set;
        }
        public DataGridCellEventArgs(DataGridCell cell)
        {
            this.Cell = cell;
        }
    }
}
