namespace VirtualTracker.Models
{
    /// <summary>
    /// A place shown on a map: its address and position.
    /// </summary>
    public class MapLocation
    {
        public string Address { get; set; }
        public string Description { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
