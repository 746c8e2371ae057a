using System.Net;

namespace caldaZo.Common.components.elements
{
    /// <summary>
    /// Description text as entered for an auction or item, shown in a label with TextType.Html.
    /// </summary>
    public class ContentMarkup
    {
        private readonly string markup;

        public ContentMarkup(string markup)
        {
            this.markup = markup;
        }

        /// <summary>
        /// Escapes the text so it shows as written, and turns its line breaks into &lt;br/&gt;.
        /// A null text gives an empty string.
        /// </summary>
        public string ToHTML()
        {
            return WebUtility.HtmlEncode(markup ?? string.Empty)
                .Replace("\r\n", "<br/>")
                .Replace("\r", "<br/>")
                .Replace("\n", "<br/>");
        }
    }
}
