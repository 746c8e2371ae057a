/*
 * Builds a captioned yes/no choice: a bold caption label stacked vertically above two radio
 * buttons that share one group name, so checking one unchecks the other. Callers pass the group
 * name to the constructor, set the caption through LabelText, and read the state through the two
 * public button fields.
 */
using caldaZo.library.models;
using caldaZo.library.models.pub;
using caldaZo.library.models.pub.filters;
using caldaZo.library.services;
using caldaZo.library.utility;
using caldaZo.resources;
using Xamarin.Forms;

namespace caldaZo.components.elements
{
    public class LabelRadioButtonGroup : StackLayout
    {
        #region Properties
        /// <summary>
        /// Because the style is static, every instance shares it. The caption fills the row's width
        /// and its text is aligned to the end of that width.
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
        public RadioButton radioButtonYes;
        public RadioButton radioButtonNo;
        /// <summary>
        /// Reads and writes the caption label directly, so it works as soon as the constructor has
        /// run.
        /// </summary>
        public string LabelText
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// groupName is given to both buttons, and that shared name is what makes them one
        /// exclusive pair.
        /// </summary>
        public LabelRadioButtonGroup(string groupName)
        {
            _text = new Label
            {
                Style = _textStyle,
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                WidthRequest = 100,
                TextColor = Color.Black
            };

            radioButtonYes = new RadioButton()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 70,
                Content = "Yes",
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                TextColor = Color.Black,
            };
            radioButtonNo = new RadioButton()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 70,
                Content = "No",
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                TextColor = Color.Black,
            };

            // The group is centered in its parent, and the margin leaves 2 units above and below
            // it and 5 on its right.
            HorizontalOptions = LayoutOptions.Center;
            Margin = new Thickness(0, 2, 5, 2);
            Orientation = StackOrientation.Vertical;
            radioButtonYes.GroupName = groupName;
            radioButtonNo.GroupName = groupName;
            // The order in which children are added sets the vertical order: the caption first,
            // then Yes, then No.
            Children.Add(_text);
            Children.Add(radioButtonYes);
            Children.Add(radioButtonNo);

            // Tapping the caption moves focus to the Yes button but does not check it.
            _text.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    radioButtonYes.Focus();
                }),
            });
        }
        #endregion
    }
}
