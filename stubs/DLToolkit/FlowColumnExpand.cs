// Stand-in for DLToolkit.Forms.Controls.FlowColumnExpand (the DLToolkit FlowListView package, not
// served here): how the items of a row that is not full share the row's width.
namespace DLToolkit.Forms.Controls
{
    public enum FlowColumnExpand
    {
        /// <summary>
        /// Each item keeps the width of a column of a full row.
        /// </summary>
        None,

        /// <summary>
        /// The row's items share the whole row's width equally.
        /// </summary>
        Proportional
    }
}
