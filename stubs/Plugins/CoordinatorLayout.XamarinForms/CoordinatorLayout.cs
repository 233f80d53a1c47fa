// Stand-in for CoordinatorLayout.XamarinForms: TopView above BottomView; the phone cannot scroll, so State stays InitialExpansionState.
using System;
using Xamarin.Forms;

namespace CoordinatorLayout.XamarinForms
{
    public enum CoordinatorLayoutState
    {
        Expanded,
        Expanding,
        Collapsed,
        Collapsing
    }

    public class ExpansionEventArgs : EventArgs
    {
    }

    public class ScrollEventArgs : EventArgs
    {
    }

    public class CoordinatorLayout : StackLayout
    {
        View topView;
        View bottomView;

        public CoordinatorLayout()
        {
            Spacing = 0;
        }

        /// <summary>
        /// Neither event is raised anywhere in this stub. The real layout raises them as its views
        /// expand, collapse and scroll.
        /// </summary>
        public event EventHandler<ExpansionEventArgs> ExpansionEventHandler;

        public event EventHandler<ScrollEventArgs> ScrollEventHandler;

        public View TopView
        {
            get => topView;
            set
            {
                topView = value;
                Arrange();
            }
        }

        public View BottomView
        {
            get => bottomView;
            set
            {
                bottomView = value;
                Arrange();
            }
        }

        public double ProportionalTopViewHeightMax { get; set; }

        public double ProportionalTopViewHeightMin { get; set; }

        public double ProportionalSnapHeight { get; set; }

        public bool ShouldSnap { get; set; }

        public bool ShouldKineticScroll { get; set; }

        public bool ShouldExpandFromKineticScroll { get; set; }

        public CoordinatorLayoutState InitialExpansionState { get; set; }

        public CoordinatorLayoutState State => InitialExpansionState;

        public void UpdateTopView(Label topLabel, Label mainLabel)
        {
            var expanded = State == CoordinatorLayoutState.Expanded || State == CoordinatorLayoutState.Expanding;
            topLabel.Text = expanded ? mainLabel.Text : string.Empty;
        }

        void Arrange()
        {
            Children.Clear();
            if (topView != null)
                Children.Add(topView);
            if (bottomView != null)
                Children.Add(bottomView);
        }
    }
}
