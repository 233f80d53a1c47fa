/*
 * Customises the Shell bottom navigation bar on Android. CustomShellTabRenderer only swaps in
 * CustomBottomNavAppearance. Its SetAppearance resizes the tabs, picks selected or unselected
 * icons and shows labels only on the selected tab. It also listens on MessagingCenter for
 * "notifications" messages from "Onboardme" carrying a count, which add, update or remove a
 * numeric badge on the third tab. ResizeTabIcons runs again after a badge is shown and after
 * errors, so icons keep matching the checked state.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Google.Android.Material.BottomNavigation;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using VirtualTracker.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(Shell), typeof(CustomShellTabRenderer))]
namespace VirtualTracker.Droid.Renderer
{
    public class CustomShellTabRenderer : ShellRenderer
    {
        public CustomShellTabRenderer(Android.Content.Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Shell calls this for each ShellItem, so each item gets its own appearance tracker.
        /// </summary>
        protected override IShellBottomNavViewAppearanceTracker CreateBottomNavViewAppearanceTracker(ShellItem shellItem)
        {
            return new CustomBottomNavAppearance(this, shellItem);
        }
    }

    public class CustomBottomNavAppearance : ShellBottomNavViewAppearanceTracker
    {
        public CustomBottomNavAppearance(IShellContext shellContext, ShellItem shellItem) : base(shellContext, shellItem)
        {

        }

        public override void SetAppearance(BottomNavigationView bottomView, IShellAppearanceElement appearance)
        {
            base.SetAppearance(bottomView, appearance);
            ResizeTabIcons(bottomView);
            bottomView.SetShiftMode(false, false);
            bottomView.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilitySelected;
            
            // SetAppearance can run many times, so the old handler is removed first; otherwise
            // each call would add another subscription and one message would update the badge
            // repeatedly.
            MessagingCenter.Unsubscribe<string,int>("Onboardme", "notifications");
            MessagingCenter.Subscribe<string, int>("Onboardme", "notifications", (sender, arg) =>
            {
                // Index 2 is the third tab, the same item ResizeTabIcons treats as notifications.
                CreatePageBadge(2, true, arg, bottomView);
            });
        }

        private void CreatePageBadge(int index, bool ShowBadge, int BadgeCount, BottomNavigationView bottomView)
        {
            // Relies on the bar's first child being its menu view, with the item views as its
            // children in menu order.
            BottomNavigationMenuView bottomNavigationMenuView = (BottomNavigationMenuView)bottomView.GetChildAt(0);
            BottomNavigationItemView itemView = (BottomNavigationItemView)bottomNavigationMenuView.GetChildAt(index);

            try
            {
                if (ShowBadge && BadgeCount > 0)
                {
                    // tvTabCount is looked up first so a badge already inflated is reused instead
                    // of a second one being added.
                    var textView = itemView.FindViewById<TextView>(Resource.Id.tvTabCount);
                    if (textView == null)
                    {
                        // Inflated with attachToRoot false and then added to the item, so the
                        // badge sits inside the tab item rather than the menu view.
                        var v = LayoutInflater.From(CrossCurrentActivity.Current.Activity).Inflate(Resource.Layout.notification_badge, bottomNavigationMenuView, false);
                        itemView.AddView(v); 
                        textView = itemView.FindViewById<TextView>(Resource.Id.tvTabCount);
                    }
                    textView.Text = BadgeCount.ToString();

                    // The text length picks the background: "7" gets the single-digit shape, "12"
                    // or "100" the two-digit one.
                    if (textView.Text.Length == 1)
                    {
                        textView.SetBackgroundResource(Resource.Layout.Badge_background);
                    }
                    else
                    {
                        textView.SetBackgroundResource(Resource.Layout.Badge_background_2_digit);
                    }
                    ResizeTabIcons(bottomView);
                }
                else
                {
                    // When the count is zero or less, or ShowBadge is false, the badge root found
                    // by its id is removed; if none was inflated there is nothing to remove.
                    var badge = itemView.FindViewById<FrameLayout>(Resource.Id.badge);
                    if (badge!=null)
                        itemView.RemoveView(badge);
                }

            }
            catch (Exception e)
            {
                // Failures are reported to App Center Crashes rather than propagated, so a layout
                // mismatch does not crash the tab bar.
                Crashes.TrackError(e, new Dictionary<string, string>()
                {
                    {"CustomBottomNavAppearance.CreatePageBadge","Failed to create page badge"},
                });

                ResizeTabIcons(bottomView);
            }
        }

        /// <summary>
        /// Sets a fixed icon size and bar height, then swaps each of the first four menu items'
        /// icons by its IsChecked state; GetItem(3) needs the menu to hold at least four items.
        /// </summary>
        private void ResizeTabIcons(BottomNavigationView bottomView)
        {
            // ItemIconSize and LayoutParameters.Height take raw pixels, so 100 and 110 are not
            // scaled by screen density.
            bottomView.ItemIconSize = 100;
            bottomView.LayoutParameters.Height = 110;
            IMenu menu = bottomView.Menu;
            IMenuItem supportItem = menu.GetItem(0);
            IMenuItem journeyItem = menu.GetItem(1);
            IMenuItem notificationsItem = menu.GetItem(2);
            IMenuItem profileItem = menu.GetItem(3);
            // Each item gets its plain icon when checked and the "Unselected" variant otherwise.
            if (supportItem.IsChecked)
            {
                supportItem.SetIcon(Resource.Drawable.home);
            }
            else
            {
                supportItem.SetIcon(Resource.Drawable.homeUnselected);
            }

            if (journeyItem.IsChecked)
            {
                journeyItem.SetIcon(Resource.Drawable.activity);
            }
            else
            {
                journeyItem.SetIcon(Resource.Drawable.activityUnselected);
            }

            if (notificationsItem.IsChecked)
            {
                notificationsItem.SetIcon(Resource.Drawable.notification);
            }
            else
            {
                notificationsItem.SetIcon(Resource.Drawable.notificationUnselected);
            }

            if (profileItem.IsChecked)
            {
                profileItem.SetIcon(Resource.Drawable.more);
            }
            else
            {
                profileItem.SetIcon(Resource.Drawable.moreUnselected);
            }

        }
    }
}
