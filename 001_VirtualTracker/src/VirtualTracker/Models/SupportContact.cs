namespace VirtualTracker.Models
{
    /// <summary>
    /// A contact of a support step: an e-mail address, a phone number or a website, under a title.
    /// </summary>
    public class SupportContact
    {
        public string Title { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Website { get; set; }
    }
}
