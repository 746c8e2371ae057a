using System;

namespace caldaZo.Common.library.models
{
    /// <summary>
    /// Maintenance notice that comes with the version check. UpComming shows the maintenance banner
    /// on the list pages; StartTime is when the maintenance begins and is shown in the device's
    /// time zone.
    /// </summary>
    public class MaintenanceMode
    {
        public bool UpComming { get; set; }
        public DateTime StartTime { get; set; }
        public string Message { get; set; }
    }
}
