using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    /// <summary>
    /// A picker that chains focus: when it is closed (loses focus), NextPicker is opened.
    /// Setting SelectedIndex from code does not move the focus.
    /// </summary>
    public class BasePicker : Picker
    {
        public Picker NextPicker { get; set; }

        public BasePicker()
        {
            Unfocused += (s, e) =>
            {
                if (NextPicker != null)
                {
                    NextPicker.Focus();
                }
            };
        }
    }
}
