/*
 * Supplies an in-app browser page with its address, title, telemetry event name and the file
 * extension of the address, all read from AppUtilities when LoadUrl is called. Every setter here
 * raises a change notification except EventName's.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using VirtualTracker.Helpers;
using VirtualTracker.Enums;
using System.Web;
using VirtualTracker.Common;
using VirtualTracker.Validation;
namespace VirtualTracker.ViewModels
{
    public class InAppBrowserViewModel : BaseViewModel
    {
        #region Properties
        private string _Url;
        public string URl
        {
            get => _Url;
            set
            {
                _Url = value;
                OnPropertyChanged(nameof(URl));
            }
        }

        private string _Title;
        public string Title
        {
            get => _Title;
            set
            {
                _Title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        private string _extensionType;
        public string ExtensionType
        {
            get => _extensionType;
            set
            {
                _extensionType = value;
                OnPropertyChanged(nameof(ExtensionType));
            }
        }
        #endregion
        public TelemetryEventName? EventName { get; set; }
        #region Methods
        public void LoadUrl()
        {
            URl = AppUtilities.InAppBrowserURL;
            Title = AppUtilities.InstructionTitle;
            EventName = AppUtilities.EventName;
            // The query string and fragment are cut off before the extension is taken, so
            // "file.pdf?x=1#p" gives ".pdf", and an address without an extension gives an empty
            // string. A null InAppBrowserURL makes Split throw.
            ExtensionType = System.IO.Path.GetExtension(URl.Split('?', '#')[0]);
        }


        #endregion

    
    }
}
