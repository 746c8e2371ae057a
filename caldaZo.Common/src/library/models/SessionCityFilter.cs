namespace caldaZo.Common.library.models
{
    /// <summary>
    /// One entry of the session list's city picker. DisplayText is what the picker shows; CityName
    /// and CountryLocationID are the filter values sent with the session list request.
    /// </summary>
    public class SessionCityFilter
    {
        public string DisplayText { get; set; }
        public string CityName { get; set; }
        public int CountryLocationID { get; set; }
    }
}
