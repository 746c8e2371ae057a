/*
 * Builds a list cell for an auctioneer: a grid with an image on the left and name, location and
 * description labels stacked to its right, each bound by property name to the cell's binding
 * context. Any exception thrown while building is reported through
 * App.GoogleAnalytics.SendException, and the cell is then left without a View.
 */
using System;
using Xamarin.Forms;

namespace caldaZo.components.views
{
    public class AuctioneerCell : ViewCell
    {
        public AuctioneerCell() : base()
        {
            try
            {
                // The first row is star-sized and the three label rows are auto-sized, so the
                // labels keep their 20-unit heights and the star row takes whatever height is left
                // above them; both columns size to their content.
                var Grid = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                    Padding = new Thickness(5, 5, 5, 10),
                };

                var image = new Image{ HorizontalOptions = LayoutOptions.End, Aspect =  Aspect.AspectFit, WidthRequest = 90, HeightRequest = 110 };
                var nameLabel = new Label{ LineBreakMode = LineBreakMode.TailTruncation, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Start, HeightRequest = 20, MinimumHeightRequest = 20 };
                var locationLabel = new Label{ LineBreakMode = LineBreakMode.TailTruncation, TextColor = Color.LightGray, FontSize = 12, HorizontalOptions = LayoutOptions.Start, HeightRequest = 20, MinimumHeightRequest = 20 };
                var descriptionLabel = new Label{ LineBreakMode = LineBreakMode.TailTruncation, FontSize = 12, HorizontalOptions = LayoutOptions.Start, HeightRequest = 20, MinimumHeightRequest = 20 };

                // The paths come from nameof on AuctioneerItem, so they resolve against any
                // binding context with properties of those names, and renaming an AuctioneerItem
                // property updates the path at compile time.
                image.SetBinding(Image.SourceProperty, nameof(AuctioneerItem.AuctioneerImageUrl), BindingMode.Default, null, null);
                nameLabel.SetBinding(Label.TextProperty, nameof(AuctioneerItem.Name), BindingMode.Default, null, null);
                locationLabel.SetBinding(Label.TextProperty, nameof(AuctioneerItem.Location), BindingMode.Default, null, null);
                descriptionLabel.SetBinding(Label.TextProperty, nameof(AuctioneerItem.Description), BindingMode.Default, null, null);

                // The local variable is also named Grid, but C# resolves SetRow, SetColumn and
                // SetRowSpan to the static members of the Grid type, while Grid.Children below
                // reaches the instance.
                Grid.SetRow(image, 0); Grid.SetColumn(image, 0); Grid.SetRowSpan(image, 6);
                Grid.SetRow(nameLabel, 1); Grid.SetColumn(nameLabel, 1);
                Grid.SetRow(locationLabel, 2); Grid.SetColumn(locationLabel, 1);
                Grid.SetRow(descriptionLabel, 3); Grid.SetColumn(descriptionLabel, 1);

                Grid.Children.Add(image);
                Grid.Children.Add(nameLabel);
                Grid.Children.Add(locationLabel);
                Grid.Children.Add(descriptionLabel);

                View = Grid;
            }
            catch (Exception ex) { App.GoogleAnalytics.SendException(ex); }
        }
    }
}
