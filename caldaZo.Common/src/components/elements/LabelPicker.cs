/*
 * Builds a horizontal row made of a bold caption label and a BasePicker, and exposes the picker's
 * items, item source, display binding and title through properties. Items can be supplied either
 * as plain strings through PickerItems or as objects through PickerItemsSource together with
 * PickerItemDisplayBinding. Tapping the caption focuses the picker only when LabelClickToFocus is
 * true.
 */
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    /// <summary>
    /// Title: LabelPicker
    /// Initial Settings:
    /// var labelPicker = new LabelPicker()
    ///{
    ///    LabelText = "Label",
    ///    PickerTitle = "Select Something",
    ///    PickerItemsSource = placesList,
    ///    PickerItemDisplayBinding = new Binding(nameof(place.Name)),
    ///    LabelClickToFocus = true
    ///};
    /// </summary>
    public class LabelPicker : StackLayout
    {
        /// <summary>
        /// Public field, so callers can handle selection events directly on the picker.
        /// </summary>
        public BasePicker Picker;
        private Label _text;

        public string LabelText
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        public IList PickerItemsSource
        {
            get => Picker.ItemsSource;
            set => Picker.ItemsSource = value;
        }

        /// <summary>
        /// Set-only: the binding picks the member of each item in PickerItemsSource that is shown
        /// as text.
        /// </summary>
        public Binding PickerItemDisplayBinding
        {
            set => Picker.ItemDisplayBinding = value;
        }

        /// <summary>
        /// Set-only; the value is written to the picker's Title.
        /// </summary>
        public string PickerTitle
        {
            set => Picker.Title = value;
        }

        /// <summary>
        /// The getter returns the picker's live Items list. The setter adds each given string to
        /// that list and does not clear it first, so assigning ["A"] and then ["B"] leaves ["A",
        /// "B"]. An empty list adds nothing.
        /// </summary>
        public IList<string> PickerItems
        {
            get => Picker.Items;
            set
            {
                IList<string> tmp = value;
                if (tmp.Count > 0)
                {
                    foreach (string item in tmp)
                    {
                        Picker.Items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to false. FocusControl reads it at tap time, so it can be set after
        /// construction.
        /// </summary>
        public bool LabelClickToFocus { get; set; }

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

        /// <summary>
        /// Command target for the caption tap: focuses the picker only if LabelClickToFocus is
        /// true, and otherwise does nothing.
        /// </summary>
        private void FocusControl()
        {
            if (LabelClickToFocus)
            {
                Picker.Focus();
            }
        }

        public LabelPicker()
        {
            _text = new Label()
            {
                Style = _textStyle,
                FontSize = Device.RuntimePlatform == Device.iOS ? 13 : 14,
                WidthRequest = 100,
                TextColor = Color.Black
            };
            // Width 150 beside the 100-wide caption. The picker gets no platform font size, unlike
            // the caption.
            Picker = new BasePicker()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 150,
                TextColor = Color.Black
            };
            HorizontalOptions = LayoutOptions.Center;
            // Margin is left 0, top 2, right 5, bottom 2.
            Margin = new Thickness(0, 2, 5, 2);
            Orientation = StackOrientation.Horizontal;

            Children.Add(_text);
            Children.Add(Picker);

            _text.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(FocusControl)
            });
        }
    }
}
