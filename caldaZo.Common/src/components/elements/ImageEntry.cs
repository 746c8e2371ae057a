using Xamarin.Forms;

namespace caldaZo.Common.components.elements
{
    /// <summary>
    /// An entry with an image drawn inside it; the platform renderer reads Image.
    /// </summary>
    public class ImageEntry : Entry
    {
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(string), typeof(ImageEntry), string.Empty);

        /// <summary>
        /// Name of the image resource, e.g. "ic_email".
        /// </summary>
        public string Image
        {
            get => (string)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }
    }
}
