// Stand-in for DLToolkit.Forms.Controls.FlowViewCell (the DLToolkit FlowListView package, not
// served here): the base of the views that a FlowListView's column template makes.
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    /// <summary>
    /// The view of one item in a FlowListView row; its BindingContext is the item.
    /// </summary>
    public class FlowViewCell : ContentView
    {
    }
}
