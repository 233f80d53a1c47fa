using VirtualTracker.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    /// <summary>
    /// Sign-in screen: the first page of every start; goes straight on while a session is stored.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        private readonly LoginViewModel loginViewModel;

        public Login()
        {
            InitializeComponent();
            loginViewModel = (LoginViewModel)App.GetViewModel<LoginViewModel>();
            BindingContext = loginViewModel;
            loginViewModel.EndExpiredSession();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            loginViewModel.ContinueIfSignedIn();
        }
    }
}
