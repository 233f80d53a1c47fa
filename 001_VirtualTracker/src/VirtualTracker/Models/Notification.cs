/*
 * A notification record from the API, plus display state that list screens set and bind to: read
 * flag, icon, colors and font style, each raising change notifications through BaseModel so a row
 * restyles in place.
 */
using System;
using Newtonsoft.Json;
using VirtualTracker.Enums;

namespace VirtualTracker.Models
{
    /// <summary>
    /// A notification of the candidate, from notifications/candidate/{candidateNumber}/requisition/{requisitionNumber}.
    /// </summary>
    public class Notification : BaseModel
    {
        private bool _isRead;
        private string _notificationIcon;
        private string _backgroundColor;
        private string _iconBackgroundColor;
        private string _fontAttributeStyle;

        public long NotificationId { get; set; }
        public long CandidateId { get; set; }
        public string NotificationTitle { get; set; }
        public string NotificationMessage { get; set; }
        public NotificationType NotificationType { get; set; }
        public DateTime Date { get; set; }
        public long PerformedBy { get; set; }
        public string PerformedByName { get; set; }

        /// <summary>
        /// Comes from the API; the list view model also sets it to true once the server accepts the
        /// read call.
        /// </summary>
        public bool IsRead
        {
            get { return _isRead; }
            set { SetProperty(ref _isRead, value); }
        }

        /// <summary>
        /// Abbreviated month and day without a leading zero, so the fifth of March gives "Mar 5";
        /// the year is dropped and the month name follows the current culture.
        /// </summary>
        [JsonIgnore]
        public string DateFormatString => Date.ToString("MMM d");

        /// <summary>
        /// JsonIgnore keeps these display properties out of both reading and writing JSON, so they
        /// stay null until a view model styles the item.
        /// </summary>
        [JsonIgnore]
        public string NotificationIcon
        {
            get { return _notificationIcon; }
            set { SetProperty(ref _notificationIcon, value); }
        }

        [JsonIgnore]
        public string BackgroundColor
        {
            get { return _backgroundColor; }
            set { SetProperty(ref _backgroundColor, value); }
        }

        [JsonIgnore]
        public string IconBackgroundColor
        {
            get { return _iconBackgroundColor; }
            set { SetProperty(ref _iconBackgroundColor, value); }
        }

        [JsonIgnore]
        public string FontAttributeStyle
        {
            get { return _fontAttributeStyle; }
            set { SetProperty(ref _fontAttributeStyle, value); }
        }
    }
}
