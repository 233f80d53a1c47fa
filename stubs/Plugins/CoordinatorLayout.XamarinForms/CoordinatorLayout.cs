// Stand-in for CoordinatorLayout.XamarinForms (CoordinatorLayout, CoordinatorLayoutState, ExpansionEventArgs, ScrollEventArgs):
// a collapsing header above a scrolling body. The phone cannot scroll, so it stays in InitialExpansionState and shows
// TopView above BottomView; the sizing properties set in XAML are kept.
// UpdateTopView is what the project calls to sync the collapsed bar's label with the header.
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
        public ExpansionEventArgs(CoordinatorLayoutState state)
        {
            State = state;
        }

        public CoordinatorLayoutState State { get; }
    }

    public class ScrollEventArgs : EventArgs
    {
        public ScrollEventArgs(double scrollY)
        {
            ScrollY = scrollY;
        }

        public double ScrollY { get; }
    }

    public class CoordinatorLayout : StackLayout
    {
        public static readonly BindableProperty TopViewProperty = BindableProperty.Create(nameof(TopView), typeof(View), typeof(CoordinatorLayout), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CoordinatorLayout)bindable).Arrange());

        public static readonly BindableProperty BottomViewProperty = BindableProperty.Create(nameof(BottomView), typeof(View), typeof(CoordinatorLayout), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CoordinatorLayout)bindable).Arrange());

        public static readonly BindableProperty ProportionalTopViewHeightMaxProperty = BindableProperty.Create(nameof(ProportionalTopViewHeightMax), typeof(double), typeof(CoordinatorLayout), 0.5);

        public static readonly BindableProperty ProportionalTopViewHeightMinProperty = BindableProperty.Create(nameof(ProportionalTopViewHeightMin), typeof(double), typeof(CoordinatorLayout), 0.0);

        public static readonly BindableProperty ProportionalSnapHeightProperty = BindableProperty.Create(nameof(ProportionalSnapHeight), typeof(double), typeof(CoordinatorLayout), 0.5);

        public static readonly BindableProperty ShouldSnapProperty = BindableProperty.Create(nameof(ShouldSnap), typeof(bool), typeof(CoordinatorLayout), false);

        public static readonly BindableProperty ShouldKineticScrollProperty = BindableProperty.Create(nameof(ShouldKineticScroll), typeof(bool), typeof(CoordinatorLayout), true);

        public static readonly BindableProperty ShouldExpandFromKineticScrollProperty = BindableProperty.Create(nameof(ShouldExpandFromKineticScroll), typeof(bool), typeof(CoordinatorLayout), false);

        public static readonly BindableProperty InitialExpansionStateProperty = BindableProperty.Create(nameof(InitialExpansionState), typeof(CoordinatorLayoutState), typeof(CoordinatorLayout), CoordinatorLayoutState.Expanded);

        public CoordinatorLayout()
        {
            Spacing = 0;
        }

        public event EventHandler<ExpansionEventArgs> ExpansionEventHandler;

        public event EventHandler<ScrollEventArgs> ScrollEventHandler;

        public View TopView
        {
            get => (View)GetValue(TopViewProperty);
            set => SetValue(TopViewProperty, value);
        }

        public View BottomView
        {
            get => (View)GetValue(BottomViewProperty);
            set => SetValue(BottomViewProperty, value);
        }

        public double ProportionalTopViewHeightMax
        {
            get => (double)GetValue(ProportionalTopViewHeightMaxProperty);
            set => SetValue(ProportionalTopViewHeightMaxProperty, value);
        }

        public double ProportionalTopViewHeightMin
        {
            get => (double)GetValue(ProportionalTopViewHeightMinProperty);
            set => SetValue(ProportionalTopViewHeightMinProperty, value);
        }

        public double ProportionalSnapHeight
        {
            get => (double)GetValue(ProportionalSnapHeightProperty);
            set => SetValue(ProportionalSnapHeightProperty, value);
        }

        public bool ShouldSnap
        {
            get => (bool)GetValue(ShouldSnapProperty);
            set => SetValue(ShouldSnapProperty, value);
        }

        public bool ShouldKineticScroll
        {
            get => (bool)GetValue(ShouldKineticScrollProperty);
            set => SetValue(ShouldKineticScrollProperty, value);
        }

        public bool ShouldExpandFromKineticScroll
        {
            get => (bool)GetValue(ShouldExpandFromKineticScrollProperty);
            set => SetValue(ShouldExpandFromKineticScrollProperty, value);
        }

        public CoordinatorLayoutState InitialExpansionState
        {
            get => (CoordinatorLayoutState)GetValue(InitialExpansionStateProperty);
            set => SetValue(InitialExpansionStateProperty, value);
        }

        public CoordinatorLayoutState State => InitialExpansionState;

        // The collapsed bar's label follows the header: it repeats the main label while expanded and is empty when collapsed.
        public void UpdateTopView(Label topLabel, Label mainLabel)
        {
            var expanded = State == CoordinatorLayoutState.Expanded || State == CoordinatorLayoutState.Expanding;
            topLabel.Text = expanded ? mainLabel.Text : string.Empty;
        }

        void Arrange()
        {
            Children.Clear();
            if (TopView != null)
                Children.Add(TopView);
            if (BottomView != null)
                Children.Add(BottomView);
        }
    }
}
