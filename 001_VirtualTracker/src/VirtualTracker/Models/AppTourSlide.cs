/*
 * A BaseModel subclass that adds an image URL string.
 */
namespace VirtualTracker.Models
{
    public class AppTourSlide : BaseModel
    {
        public AppTourSlide()
        {
        }

        public string ImageUrl { get; set; }
    }
}
