/*
 * Groups the filter data loaded for the session list page; it currently carries only the city
 * options.
 */
namespace caldaZo
{
    public partial class SessionListPage
    {
        private class SessionFilter
        {
            public CityFilter CityFilter { get; set; }
        }
    }
}
