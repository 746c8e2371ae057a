/*
 * Builds a horizontal row made of a bold, right-aligned caption label and a date picker, and
 * centers it at a requested width of 350. LabelText and DatePickerDate read and write straight
 * through to the label and the picker, so they work once the constructor has created both
 * controls. Tapping the caption moves focus to the picker.
 */
using System;
using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    public class LabelDatePicker : StackLayout
    {
        /// <summary>
        /// Static, so every LabelDatePicker shares one Style instance. It sets no font size, so the
        /// size set in the constructor applies.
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
        /// Public field, so callers can reach picker members that are not wrapped here, such as its
        /// events.
        /// </summary>
        public DatePicker DatePicker;

        public string LabelText
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        public DateTime DatePickerDate
        {
            get => DatePicker.Date;
            set => DatePicker.Date = value;
        }

        public LabelDatePicker()
        {
            // Caption width is 100 and picker width is 150, which leaves room inside the row's 350
            // request. Font size is 13 on iOS and 14 on other platforms.
            var lbl = new Label()
            {
                Style = _textStyle,
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                WidthRequest = 100,
                TextColor = Color.Black
            };
            _text = lbl;
            DatePicker = new DatePicker()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                WidthRequest = 150,
                TextColor = Color.Black
            };
            HorizontalOptions = LayoutOptions.Center;
            WidthRequest = 350;
            Orientation = StackOrientation.Horizontal;

            Children.Add(_text);
            Children.Add(DatePicker);

            // The caption is not an input, so a tap on it gives focus to the picker, which on most
            // platforms opens the date dialog.
            _text.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    DatePicker.Focus();
                })
            });
        }

    }
}
