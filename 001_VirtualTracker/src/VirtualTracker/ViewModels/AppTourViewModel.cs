/*
 * Supplies the image list for the app's introductory tour. A caller must run LoadAppTourSlidesData
 * before the slides exist, because the constructor leaves AppTourSlide null.
 */
using System.Collections.ObjectModel;
using VirtualTracker.Common;
using VirtualTracker.Enums;
using VirtualTracker.Models;

namespace VirtualTracker.ViewModels
{
    /// <summary>
    /// App tour view model
    /// </summary>
    public class AppTourViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays null until LoadAppTourSlidesData runs. Replacing it there raises no
        /// property-change notification, so a view bound before the call will not see the new list.
        /// </summary>
        public ObservableCollection<AppTourSlide> AppTourSlide { get; set; }

        /// <summary>
        /// default constructor
        /// </summary>
        public AppTourViewModel() { }

        /// <summary>
        /// Load the list of app tour slide images
        /// </summary>
        public void LoadAppTourSlidesData ()
        {
            // Builds a new collection of eight slides on every call, replacing any earlier one.
            // The slides are shown in the order listed, and each URL points to an SVG embedded
            // under the Resources.Icons folder.
            this.AppTourSlide = new ObservableCollection<AppTourSlide>
            {
               new AppTourSlide { ImageUrl = "resource://VirtualTracker.Resources.Icons.apptour_slideone.svg"
               },
               new AppTourSlide { ImageUrl = "resource://VirtualTracker.Resources.Icons.apptour_slidetwo.svg"
               },
               new AppTourSlide { ImageUrl ="resource://VirtualTracker.Resources.Icons.apptour_slidethree.svg"
               },
               new AppTourSlide { ImageUrl ="resource://VirtualTracker.Resources.Icons.apptour_slidefour.svg"
               },
               new AppTourSlide { ImageUrl ="resource://VirtualTracker.Resources.Icons.apptour_slidefive.svg"
               },
               new AppTourSlide { ImageUrl ="resource://VirtualTracker.Resources.Icons.apptour_slidesix.svg"
               },
               new AppTourSlide { ImageUrl ="resource://VirtualTracker.Resources.Icons.apptour_slideseven.svg"
               },
               new AppTourSlide { ImageUrl ="resource://VirtualTracker.Resources.Icons.apptour_slideeight.svg"
               }
            };
        }
    }//End of class AppTourViewModel
}//End of namespace VirtualTracker.ViewModels
