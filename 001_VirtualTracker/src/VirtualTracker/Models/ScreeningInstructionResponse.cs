/*
 * A screening instruction item with an id, title, text payload and a change-notifying integer
 * Status, usable as a navigation item.
 */
using VirtualTracker.Interfaces;

namespace VirtualTracker.Models
{
    public class ScreeningInstructionResponse : BaseModel, INavigationItem
    {
        private int _status;

        public long Id { get; set; }
        public string Title { get; set; }
        public string TextBlockPayload { get; set; }

        public int Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }
    }
}
