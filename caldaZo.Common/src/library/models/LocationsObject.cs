/*
 * A wrapper around a list of Location records; each Location refers to another location through
 * ParentLocationID and carries a DisplayOrder for sorting.
 */
using System.Collections.Generic;

namespace caldaZo.Common.library.models
{
    public class LocationsObject
    {
        public List<Location> locations { get; set; }
    }

    public class Location
    {
        public int LocationID { get; set; }
        public int ParentLocationID { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int DisplayOrder { get; set; }
    }
}
