using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    /// <summary>
    /// An entry that chains focus: when the return key completes it, Next gets the focus, or
    /// NextPicker when no Next is set.
    /// </summary>
    public class BaseEntry : Entry
    {
        /// <summary>
        /// Return keys the app uses; each has the value of the Xamarin.Forms key of the same name.
        /// </summary>
        public enum ReturnTypes
        {
            Done = Xamarin.Forms.ReturnType.Done,
            Next = Xamarin.Forms.ReturnType.Next,
            Search = Xamarin.Forms.ReturnType.Search
        }

        /// <summary>
        /// Stored in the Entry's own ReturnType, so the platform shows the matching key.
        /// </summary>
        public new ReturnTypes ReturnType
        {
            get => (ReturnTypes)base.ReturnType;
            set => base.ReturnType = (Xamarin.Forms.ReturnType)value;
        }

        /// <summary>
        /// The view focused when this entry is completed.
        /// </summary>
        public View Next { get; set; }

        /// <summary>
        /// The picker focused (opened) when this entry is completed and Next is not set.
        /// </summary>
        public Picker NextPicker { get; set; }

        public BaseEntry()
        {
            Completed += (s, e) =>
            {
                if (Next != null)
                {
                    Next.Focus();
                }
                else if (NextPicker != null)
                {
                    NextPicker.Focus();
                }
            };
        }
    }
}
