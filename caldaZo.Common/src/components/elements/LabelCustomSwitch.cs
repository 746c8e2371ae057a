/*
 * Lays out a CustomSwitch followed by a bold caption in one centered horizontal row, and makes a
 * tap on the caption flip the switch's IsToggled, so the caption works as part of the control.
 * LabelText and LabelTextColor read and write the caption label directly, and the switch is a
 * public field that callers use to read or change its state.
 */
using caldaZo.Common.components;
using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    public class LabelCustomSwitch : StackLayout
    {
        #region Properties
        /// <summary>
        /// Shared by every instance. The values set directly on the label in the constructor
        /// (centered text, centered horizontal options) take precedence over these setters, so only
        /// the bold font and the vertical centering come from this style.
        /// </summary>
        static Style _textStyle = new Style(typeof(Label))
        {
            Setters =
            {
                new Setter {Property = Label.FontAttributesProperty, Value = FontAttributes.Bold},
                new Setter {Property = HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                new Setter {Property = VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand},
                new Setter {Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.End},
            }
        };
        private Label _text;
        public string LabelText
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }
        public Color LabelTextColor
        {
            get { return _text.TextColor; }
            set { _text.TextColor = value; }
        }
        public CustomSwitch CustomSwitch;
        #endregion

        #region Constructor
        public LabelCustomSwitch()
        {

            _text = new Label
            {
                Style = _textStyle,
                FontSize = Device.RuntimePlatform == Device.iOS ? 12 : 13,
                WidthRequest = 250,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };

            this.CustomSwitch = new CustomSwitch()
            {
                HorizontalOptions = LayoutOptions.Center,
            };

            Margin = new Thickness(0, 3, 0, 0);
            HorizontalOptions = LayoutOptions.Center;
            Orientation = StackOrientation.Horizontal;
            Children.Add(this.CustomSwitch);
            Children.Add(_text);

            var _tap = new TapGestureRecognizer();

            _tap.Tapped += (s, e) =>
            {
                this.CustomSwitch.IsToggled = !this.CustomSwitch.IsToggled;
            };

            _text.GestureRecognizers.Add(_tap);
        }
        #endregion
    }
}
