// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): Application, pages, NavigationPage and modal stacks, page lifecycle and alerts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
    }

    // A navigation stack (NavigationPage or Shell section) that pages can be pushed on.
    internal interface IPageStack
    {
        IReadOnlyList<Page> Stack { get; }
        Task Push(Page page);
        Task<Page> Pop();
    }

    internal sealed class NavigationProxy : INavigation
    {
        readonly Element owner;
        NavigationProxy(Element owner) { this.owner = owner; }
        internal static INavigation For(Element e) => new NavigationProxy(e);

        IPageStack Stack
        {
            get
            {
                for (var e = owner; e != null; e = e.Parent)
                {
                    if (e is IPageStack s)
                        return s;
                    if (e is Shell shell)
                        return shell.CurrentItem?.CurrentItem;
                }
                return null;
            }
        }

        IPageStack Required => Stack ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        public IReadOnlyList<Page> NavigationStack => Stack?.Stack ?? (owner is Page p ? new List<Page> { p } : new List<Page>());
        public IReadOnlyList<Page> ModalStack => Application.Current?.modalStack ?? new List<Page>();
        public Task PushAsync(Page page) => Required.Push(page);
        /// <summary>
        /// The animated flag is ignored in this stub, and the same holds for the modal overloads
        /// below. Xamarin.Forms animates the page transition when the flag is true.
        /// </summary>
        public Task PushAsync(Page page, bool animated) => Required.Push(page);
        public Task<Page> PopAsync() => Required.Pop();
        public Task<Page> PopAsync(bool animated) => Required.Pop();
        public Task PushModalAsync(Page page) => Application.Current.PushModal(page);
        public Task PushModalAsync(Page page, bool animated) => Application.Current.PushModal(page);
        public Task<Page> PopModalAsync() => Application.Current.PopModal();
        public Task<Page> PopModalAsync(bool animated) => Application.Current.PopModal();
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Clicked;
        public void Activate()
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter))
                cmd.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsAppearing { get; private set; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        /// <summary>
        /// In this stub, NavigationPage does not override this method, so a back press never pops a
        /// navigation stack. In Xamarin.Forms, NavigationPage handles back by asking its current
        /// page first, then popping when more than one page is on the stack.
        /// </summary>
        protected virtual bool OnBackButtonPressed() => false;

        /// <summary>
        /// This stub raises appearing only for this page. Xamarin.Forms also forwards SendAppearing
        /// to the current page of container pages such as NavigationPage.
        /// </summary>
        public void SendAppearing()
        {
            if (IsAppearing)
                return;
            IsAppearing = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public void SendDisappearing()
        {
            if (!IsAppearing)
                return;
            IsAppearing = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task DisplayAlert(string title, string message, string cancel) => Host.OpenAlert(this, title, message, null, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => await Host.OpenAlert(this, title, message, accept, cancel) == accept;

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformConfig<T, Page>(this);
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { ((ContentPage)b).RemoveLogical((View)o); ((ContentPage)b).AddLogical((View)n); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page, IPageStack
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) => Shell.TitleViewChanged(b, o, n));

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static View GetTitleView(BindableObject b) => (View)b.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject b, View value) => b.SetValue(TitleViewProperty, value);

        readonly List<Page> stack = new List<Page>();
        public NavigationPage() { }
        public NavigationPage(Page root) { PushAsync(root); }

        public Page CurrentPage => stack.LastOrDefault();
        public Page RootPage => stack.FirstOrDefault();

        IReadOnlyList<Page> IPageStack.Stack => stack.ToList();

        Task IPageStack.Push(Page page) => PushAsync(page);
        Task<Page> IPageStack.Pop() => PopAsync();
        /// <summary>
        /// The animated argument is dropped in this stub, so pushes and pops never animate.
        /// Xamarin.Forms animates them when it is true.
        /// </summary>
        public Task PushAsync(Page page, bool animated) => PushAsync(page);
        public Task<Page> PopAsync(bool animated) => PopAsync();

        public Task PushAsync(Page page) => PushPage(stack, page);

        public Task<Page> PopAsync() => PopPage(stack, 1);

    }

    public class Application : Element
    {
        static Application current;
        Page mainPage;
        ResourceDictionary resources;
        internal readonly List<Page> modalStack = new List<Page>();

        public Application()
        {
            current = this;
        }

        public static Application Current
        {
            get => current;
            set => current = value;
        }

        public Page MainPage
        {
            get => mainPage;
            // A null value is accepted in this stub and just clears the main page. Xamarin.Forms
            // throws ArgumentNullException when MainPage is set to null.
            set
            {
                if (mainPage == value)
                    return;
                if (mainPage != null)
                    RemoveLogical(mainPage);
                mainPage = value;
                if (value != null)
                    AddLogical(value);
                OnPropertyChanged(nameof(MainPage));
                Host.VisibleMayHaveChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set
            {
                resources = value;
                ResourcesChanged();
            }
        }

        internal override ResourceDictionary OwnResources => resources;

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        public void SendStart() => OnStart();
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();

        internal Task PushModal(Page page) => PushPage(modalStack, page);

        internal Task<Page> PopModal() => PopPage(modalStack);
    }
}
