/*
 * Builds a horizontal row made of a bold, right-aligned caption label and a BaseEntry input, with
 * pass-through properties for caption text, entry text, placeholder, keyboard and ReturnType. Each
 * property reads and writes the entry or label created in the constructor and keeps no copy of its
 * own. Tapping the caption focuses the entry.
 */
using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    public class LabelEntry : StackLayout
    {
        /// <summary>
        /// Same shared static caption style as the other label rows: bold, end-aligned and
        /// vertically centered.
        /// </summary>
        private static Style _textStyle = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter
                {
                    Property = Label.FontAttributesProperty,
                    Value = FontAttributes.Bold
                },
                new Setter
                {
                    Property = Label.HorizontalOptionsProperty,
                    Value = LayoutOptions.FillAndExpand
                },
                new Setter
                {
                    Property = Label.VerticalOptionsProperty,
                    Value = LayoutOptions.CenterAndExpand
                },
                new Setter
                {
                    Property = Label.HorizontalTextAlignmentProperty,
                    Value = TextAlignment.End
                }
            }
        };

        private Label _text;
        /// <summary>
        /// Public field, so callers can subscribe to entry events or change members that are not
        /// wrapped below.
        /// </summary>
        public BaseEntry Entry;
        public string LabelText
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        public string EntryText
        {
            get => Entry.Text;
            set => Entry.Text = value;
        }

        public string PlaceholderText
        {
            get => Entry.Placeholder;
            set => Entry.Placeholder = value;
        }

        public Keyboard EntryKeyboard
        {
            get => Entry.Keyboard;
            set => Entry.Keyboard = value;
        }

        /// <summary>
        /// Forwards to BaseEntry's own ReturnType member, whose values come from
        /// BaseEntry.ReturnTypes.
        /// </summary>
        public BaseEntry.ReturnTypes ReturnType
        {
            get => Entry.ReturnType;
            set => Entry.ReturnType = value;
        }

        public LabelEntry()
        {
            var lbl = new Label()
            {
                Style = _textStyle,
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                WidthRequest = 100,
                TextColor = Color.Black
            };
            _text = lbl;
            // Unlike the caption, the entry gets no platform font size here and keeps its default
            // size.
            Entry = new BaseEntry()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 150,
                TextColor = Color.Black
            };
            // Margin is left 0, top 2, right 5, bottom 2. Unlike LabelDatePicker, the row sets no
            // overall WidthRequest, so its width comes from the 100 + 150 child requests.
            HorizontalOptions = LayoutOptions.Center;
            Margin = new Thickness(0, 2, 5, 2);
            Orientation = StackOrientation.Horizontal;

            Children.Add(_text);
            Children.Add(Entry);

            // A tap on the caption always focuses the entry; there is no switch to turn this off.
            _text.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    Entry.Focus();
                })
            });
        }
    }
}
