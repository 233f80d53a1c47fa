// Stand-in for Google.Android.Material's bottom navigation: the view, its menu (items with title, checked state and icon
// resource) and the menu view holding one item view per tab.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.BottomNavigation
{
    public enum LabelVisibilityMode
    {
        LabelVisibilityAuto = -1,
        LabelVisibilitySelected = 0,
        LabelVisibilityLabeled = 1,
        LabelVisibilityUnlabeled = 2
    }

    public class BottomNavigationView : FrameLayout
    {
        private readonly NavMenu menu = new NavMenu();

        public BottomNavigationView(Context context) : base(context)
        {
            AddView(new BottomNavigationMenuView(context));
        }

        public IMenu Menu => menu;

        public int ItemIconSize { get; set; }

        public LabelVisibilityMode LabelVisibilityMode { get; set; } = LabelVisibilityMode.LabelVisibilityAuto;

        public bool ShiftingMode { get; internal set; } = true;

        public bool ItemHorizontalTranslationEnabled { get; set; } = true;

        public int SelectedItemId
        {
            get => menu.Items.FirstOrDefault(i => i.IsChecked)?.ItemId ?? 0;
            set
            {
                // In this stub, an id that no item has unchecks every item, whereas the Material
                // view leaves the selection as it was; the stub also calls no item-selected
                // listener, while the Material view does.
                foreach (var item in menu.Items)
                {
                    item.SetChecked(item.ItemId == value);
                }
            }
        }

        // Plumbing for the platform: one menu item and one item view per tab.
        public IMenuItem AddItem(int id, string title)
        {
            var item = new NavMenuItem(id, title);
            menu.Items.Add(item);
            ((BottomNavigationMenuView)GetChildAt(0)).AddView(new BottomNavigationItemView(Context) { Id = id });
            return item;
        }

        public override string Describe()
        {
            var menuView = (BottomNavigationMenuView)GetChildAt(0);
            var tabs = menu.Items.Select((item, i) =>
            {
                var icon = global::Android.Runtime.ResourceIdManager.NameOf(item.Icon)?.Name ?? "-";
                var badge = menuView.GetChildAt(i) is ViewGroup v ? Badge(v) : null;
                return (item.IsChecked ? "*" : "") + item.TitleFormatted + " [" + icon + "]" + (badge != null ? " (" + badge + ")" : "");
            });
            return "tabs: " + string.Join(" | ", tabs);
        }

        private static string Badge(ViewGroup itemView)
        {
            for (var i = 0; i < itemView.ChildCount; i++)
            {
                var text = Find(itemView.GetChildAt(i));
                if (text != null)
                {
                    return text;
                }
            }
            return null;
        }

        private static string Find(View view)
        {
            if (view is TextView t)
            {
                return t.Text;
            }
            if (view is ViewGroup g)
            {
                for (var i = 0; i < g.ChildCount; i++)
                {
                    var found = Find(g.GetChildAt(i));
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private class NavMenu : IMenu
        {
            public readonly List<NavMenuItem> Items = new List<NavMenuItem>();

            public IMenuItem GetItem(int index) => Items[index];
        }

        private class NavMenuItem : IMenuItem
        {
            public NavMenuItem(int id, string title)
            {
                ItemId = id;
                TitleFormatted = title;
            }

            public int ItemId { get; }
            public string TitleFormatted { get; }
            public bool IsChecked { get; private set; }
            public int Icon { get; private set; }

            public IMenuItem SetIcon(int iconRes)
            {
                Icon = iconRes;
                return this;
            }

            /// <summary>
            /// In this stub, checking one item leaves the others checked, whereas the items of the
            /// Material bottom navigation menu are exclusive, so checking one unchecks the rest.
            /// </summary>
            public IMenuItem SetChecked(bool isChecked)
            {
                IsChecked = isChecked;
                return this;
            }
        }
    }

    public class BottomNavigationMenuView : ViewGroup
    {
        public BottomNavigationMenuView(Context context) : base(context)
        {
        }
    }

    public class BottomNavigationItemView : FrameLayout
    {
        public BottomNavigationItemView(Context context) : base(context)
        {
        }
    }
}
