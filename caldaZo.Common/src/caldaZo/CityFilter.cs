/*
 * Holds the city options deserialized from the city-filter endpoint, which the session list page
 * uses to fill its city picker.
 */
namespace caldaZo
{
    public partial class SessionListPage
    {
        private class CityFilter
        {
            public System.Collections.Generic.List<Common.library.models.SessionCityFilter> CustomSessionFilters { get; set; }
        }
    }
}
