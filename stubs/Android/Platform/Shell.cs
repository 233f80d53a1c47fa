// Stand-in for Xamarin.Forms.Platform.Android's Shell renderer: the bottom navigation view of the Shell's current item (one menu
// item per tab, the current one checked) and its appearance tracker, asked to set the appearance whenever the tab changes.
using System.ComponentModel;
using Android.Content;
using Google.Android.Material.BottomNavigation;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public interface IShellContext
    {
        Context AndroidContext { get; }
        Shell Shell { get; }
    }

    public interface IShellBottomNavViewAppearanceTracker
    {
        void SetAppearance(BottomNavigationView bottomView, IShellAppearanceElement appearance);
        void ResetAppearance(BottomNavigationView bottomView);
    }

    public class ShellBottomNavViewAppearanceTracker : IShellBottomNavViewAppearanceTracker
    {
        public ShellBottomNavViewAppearanceTracker(IShellContext shellContext, ShellItem shellItem)
        {
            ShellContext = shellContext;
            ShellItem = shellItem;
        }

        protected IShellContext ShellContext { get; }

        protected ShellItem ShellItem { get; }

        /// <summary>
        /// The appearance argument is ignored in this stub, which only makes tab labels always
        /// visible, whereas the Xamarin.Forms tracker applies the appearance's tab bar colors.
        /// </summary>
        public virtual void SetAppearance(BottomNavigationView bottomView, IShellAppearanceElement appearance)
        {
            bottomView.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;
        }

        /// <summary>
        /// An empty body in this stub, whereas the Xamarin.Forms tracker restores the bottom view's
        /// default colors.
        /// </summary>
        public virtual void ResetAppearance(BottomNavigationView bottomView)
        {
        }
    }

    public class ShellRenderer : IShellContext, IVisualElementRenderer, IShellAppearanceElement
    {
        private ShellItem item;
        private IShellBottomNavViewAppearanceTracker tracker;

        public ShellRenderer(Context context)
        {
            AndroidContext = context;
        }

        public Context AndroidContext { get; }

        public Shell Shell { get; private set; }

        public BottomNavigationView BottomView { get; private set; }

        VisualElement IVisualElementRenderer.Element => Shell;

        AView IVisualElementRenderer.View => BottomView;

        /// <summary>
        /// This stub lets the Shell be replaced, whereas Xamarin.Forms throws NotSupportedException
        /// when a Shell renderer is reused.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            if (Shell != null)
            {
                Shell.PropertyChanged -= OnShellPropertyChanged;
            }
            Shell = (Shell)element;
            if (Shell != null)
            {
                Shell.PropertyChanged += OnShellPropertyChanged;
                ShowItem();
            }
        }

        protected virtual IShellBottomNavViewAppearanceTracker CreateBottomNavViewAppearanceTracker(ShellItem shellItem)
        {
            return new ShellBottomNavViewAppearanceTracker(this, shellItem);
        }

        private void OnShellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Shell.CurrentItemProperty.PropertyName)
            {
                ShowItem();
            }
        }

        private void ShowItem()
        {
            if (item != null)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
            item = Shell.CurrentItem;
            if (item == null)
            {
                BottomView = null;
                return;
            }
            BottomView = new BottomNavigationView(AndroidContext);
            for (var i = 0; i < item.Items.Count; i++)
            {
                var section = item.Items[i];
                BottomView.AddItem(i + 1, section.Title ?? section.CurrentItem?.Title ?? (section.CurrentItem?.Content as Page)?.Title);
            }
            tracker = CreateBottomNavViewAppearanceTracker(item);
            item.PropertyChanged += OnItemPropertyChanged;
            UpdateChecked();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ShellItem.CurrentItemProperty.PropertyName)
            {
                UpdateChecked();
            }
        }

        private void UpdateChecked()
        {
            BottomView.SelectedItemId = item.Items.IndexOf(item.CurrentItem) + 1;
            tracker.SetAppearance(BottomView, this);
        }
    }
}
