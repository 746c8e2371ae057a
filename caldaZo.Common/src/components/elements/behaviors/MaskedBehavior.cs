using Xamarin.Forms;

namespace caldaZo.Common.components.elements.behaviors
{
    /// <summary>
    /// Formats an entry's text as it is typed. In the mask, X stands for a typed character and
    /// every other character is inserted as is; e.g. "XX/XX" turns "1225" into "12/25". Text
    /// longer than the mask is cut at the mask's length.
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        private readonly string mask;

        public MaskedBehavior(string mask)
        {
            this.mask = mask;
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        /// <summary>
        /// Setting Text again raises TextChanged once more; the second pass finds nothing to change.
        /// </summary>
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var text = entry.Text;

            if (string.IsNullOrEmpty(text))
                return;

            // A literal is inserted where the text reaches its position without it, so a typed
            // literal is kept and not doubled.
            for (int i = 0; i < mask.Length && i < text.Length; i++)
            {
                if (mask[i] != 'X' && text[i] != mask[i])
                    text = text.Insert(i, mask[i].ToString());
            }

            if (text.Length > mask.Length)
                text = text.Substring(0, mask.Length);

            if (entry.Text != text)
                entry.Text = text;
        }
    }
}
