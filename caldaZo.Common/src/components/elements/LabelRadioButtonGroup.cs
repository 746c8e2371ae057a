/*
 * Builds a horizontal row made of a bold caption label and a Yes/No pair of radio buttons. Both
 * buttons get the group name passed to the constructor, so checking one clears the other. Callers
 * read or set the choice through the public radioButtonYes and radioButtonNo fields, and tapping
 * the caption focuses the Yes button.
 */
using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    /// <summary>
    /// Title: LabelRadioButtonGroup
    /// Initial Settings:
    /// var labelRadioButtonGroup = new LabelRadioButtonGroup("groupName")
    ///{
    ///    LabelText = "Label"
    ///};
    /// </summary>
    public class LabelRadioButtonGroup : StackLayout
    {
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
        /// Public so callers can read IsChecked or handle CheckedChanged; the class itself tracks
        /// no selected value.
        /// </summary>
        public RadioButton radioButtonYes;
        public RadioButton radioButtonNo;

        public string LabelText
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        /// <summary>
        /// groupName scopes the mutual exclusion. Two LabelRadioButtonGroup instances given the
        /// same name would form one group of four buttons.
        /// </summary>
        public LabelRadioButtonGroup(string groupName)
        {
            var lbl = new Label()
            {
                Style = _textStyle,
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                WidthRequest = 100,
                TextColor = Color.Black
            };
            _text = lbl;

            // Each button requests a width of 70, so the row requests 100 + 70 + 70 = 240 in all,
            // plus margin. The "Yes" and "No" strings are fixed here.
            radioButtonYes = new RadioButton()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 70,
                Content = "Yes",
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                TextColor = Color.Black
            };
            radioButtonNo = new RadioButton()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 70,
                Content = "No",
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                TextColor = Color.Black
            };
            HorizontalOptions = LayoutOptions.Center;
            Margin = new Thickness(0, 2, 5, 2);
            Orientation = StackOrientation.Horizontal;

            // Both buttons get the same GroupName, which is what makes checking one of them
            // uncheck the other.
            radioButtonYes.GroupName = groupName;
            radioButtonNo.GroupName = groupName;

            Children.Add(_text);
            Children.Add(radioButtonYes);
            Children.Add(radioButtonNo);

            // The tap only focuses the Yes button and does not check it, so the selected value
            // stays as it was.
            _text.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    radioButtonYes.Focus();
                })
            });
        }
    }
}
