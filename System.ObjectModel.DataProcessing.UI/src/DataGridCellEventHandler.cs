/*
 * Declares the signature of handlers that receive a sender and a DataGridCellEventArgs.
 */
namespace System.ObjectModel.DataProcessing.UI
{
    public delegate void DataGridCellEventHandler(object sender, DataGridCellEventArgs e);
}
