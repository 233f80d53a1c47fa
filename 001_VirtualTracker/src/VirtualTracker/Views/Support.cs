/*
 * Builds a support page entirely in code, showing a description, a support contact, an optional
 * hiring manager, a list of onboarding steps and extra information, all bound to paths under
 * SupportData. The constructor calls InitializeComponent first, which assigns the support field
 * and Content; the iOS layout tweaks that follow depend on both. Each time the page appears,
 * OnAppearing creates a fresh SupportViewModel, swaps in a template selector for the step list,
 * awaits LoadSupportData and only then sets BindingContext, so the bindings fill in once data
 * exists. Load or binding failures are reported to App Center Crashes instead of telemetry, and
 * IsBusy is cleared either way.
 */
using FFImageLoading.Svg.Forms;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using VirtualTracker.Enums;
using VirtualTracker.Helpers;
using VirtualTracker.Resources;
using VirtualTracker.Services;
using VirtualTracker.ViewModels;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class Support : ContentPage
    {
        /// <summary>
        /// Holds a reference to the page itself, set in InitializeComponent; the tap command
        /// bindings use it as their source so the PhoneCall command is read from the page's
        /// BindingContext.
        /// </summary>
        private Support support;
        /// <summary>
        /// Kept as a field so OnAppearing can replace the plain item template set during
        /// construction with a template selector.
        /// </summary>
        private StackLayout stepList;

        public Support ()
        {
            // Must run before the iOS block below, because it assigns support and sets Content;
            // without it support.Content would throw a NullReferenceException.
            InitializeComponent ();
            supportViewModel = new SupportViewModel();
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the navigation bar is hidden, so 20 units of top padding are added, and
                // the scroll view gets 5 units of margin on the left and right.
                Padding = new Thickness(0, 20, 0, 0);
                support.Content.Margin = new Thickness(5, 0, 5, 0);
                NavigationPage.SetHasNavigationBar(this, false);
            }
            // Page background, distinct from the lightGrey sections, so those sections stand out
            // against it.
            this.BackgroundColor = Color.FromHex("#E8E7E7");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A new view model is built on every appearance and given the page's Navigation, so
            // support data is reloaded each time the page is shown and the earlier model is
            // discarded.
            supportViewModel = new SupportViewModel(Navigation);
            // Replaces the single template set in InitializeComponent with a selector that holds
            // separate step and card templates; it runs on every appearance and rebuilds the
            // selector each time.
            BindableLayout.SetItemTemplate(stepList, new SupportStepTemplateSelector { StepTemplate = new DataTemplate(CreateSupportItemView), CardTemplate = new DataTemplate(CreateSupportCardView) });

            try
            {
                // IsBusy is set on the new model before it becomes the BindingContext.
                supportViewModel.IsBusy = true;
                await supportViewModel.LoadSupportData();
                // Assigned only after loading succeeds, so every SupportData binding resolves
                // against loaded data. If the load throws, this line is skipped and the page keeps
                // its previous BindingContext, which is none on the first appearance.
                BindingContext = supportViewModel;
                //Track Screenview Telemetry Event
                var properties = new Dictionary<string, string> {
                        {"ScreenName", "In Support Screen"}
                    };
                // The screen-view event is sent only on the success path; failures go to crash
                // reporting below instead.
                supportViewModel.TrackEvent(TelemetryEventName.Support, TelemetryAction.ScreenViewed, properties);
            }
            catch (Exception ex)
            {
                // Attaches the candidate number to the error so the failure can be matched to a
                // candidate in crash reports.
                var properties = new Dictionary<string, string> {
                        {"SupportView", "Binding Error"},
                        { "CandidateNumber", AppUtilities.Candidate.CandidateNumber }
                    };
                Crashes.TrackError(ex, properties);
            }
            finally
            {
                // Runs on success and failure alike, so the busy flag never stays set after a
                // failed load.
                supportViewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the whole visual tree in place of XAML: it registers local styles and the
        /// converter, then stacks header, description, support contact, hiring manager, step list
        /// and information sections in one vertical StackLayout wrapped in a ScrollView.
        /// </summary>
        private void InitializeComponent ()
        {
            var darkBlue = Color.FromHex ("#002454");
            var lightGrey = Color.FromHex ("#FAFAFA");
            var dividerGrey = Color.FromHex ("#D3D5D7");

            // Must come before the tap bindings below, which use support as their binding source.
            support = this;
            Visual = VisualMarker.Material;

            // Page resources
            var bodyStack = new Style (typeof (StackLayout));
            // Rows that use this style get 10 units of left margin and a horizontal layout,
            // centred vertically.
            bodyStack.Setters.Add (new Setter { Property = View.MarginProperty, Value = new Thickness (10, 0, 0, 0) });
            bodyStack.Setters.Add (new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal });
            bodyStack.Setters.Add (new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add ("bodyStack", bodyStack);

            var frameCycle = new Style (typeof (Frame));
            // Gives a fixed 44 by 44 frame that, with the platform corner radius, is used as the
            // badge behind the initials.
            frameCycle.Setters.Add (new Setter { Property = VisualElement.HeightRequestProperty, Value = 44d });
            frameCycle.Setters.Add (new Setter { Property = VisualElement.WidthRequestProperty, Value = 44d });
            frameCycle.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex ("#003592") });
            // Corner radius is 40 on Android and 31 on iOS; on any other platform OnPlatformValue
            // returns default(float), which is 0.
            frameCycle.Setters.Add (new Setter { Property = Frame.CornerRadiusProperty, Value = OnPlatformValue (40f, 31f) });
            frameCycle.Setters.Add (new Setter { Property = Frame.HasShadowProperty, Value = false });
            // Padding is 0 on Android and 10 on iOS; on other platforms default(Thickness) gives
            // zero on every side.
            frameCycle.Setters.Add (new Setter { Property = Layout.PaddingProperty, Value = OnPlatformValue (new Thickness (0), new Thickness (10)) });
            Resources.Add ("framecycle", frameCycle);

            var awesomeLabel = new Style (typeof (Label));
            awesomeLabel.Setters.Add (new Setter { Property = Label.FontFamilyProperty, Value = "FontAwesome" });
            Resources.Add ("LableWithAwesomeBlack", awesomeLabel);

            var nullToVisibility = new NullToVisibilityConverter ();
            var converters = new ResourceDictionary ();
            converters.Add ("NullToVisibilityConverter", nullToVisibility);
            // Adding a ResourceDictionary to Resources merges it, so the converter can be found by
            // key; the bindings below also use the nullToVisibility instance directly.
            Resources.Add (converters);

            // Title view
            var titleLabel = new Label
            {
                Style = FindStyle ("ContactNameLabel"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "Support",
                Padding = OnPlatformValue (new Thickness (0, 20, 0, 0), new Thickness (0)),
                FontFamily = OnPlatformValue ("bold", "bold")
            };
            Shell.SetTitleView (this, titleLabel);

            // Root vertical stack that holds every section in order; the ScrollView wraps it at
            // the end.
            var content = new StackLayout ();

            // Header
            var headerLabel = new Label
            {
                Style = FindStyle ("BaseLabel_Bold"),
                Margin = new Thickness (16, 20, 0, 0),
                Padding = new Thickness (0),
                VerticalOptions = LayoutOptions.Start,
                Text = "Onboarding Support",
                FontSize = 22,
                TextColor = darkBlue
            };
            Grid.SetRow (headerLabel, 0);
            content.Children.Add (headerLabel);

            var descriptionLabel = new Label
            {
                Style = FindStyle ("Body_2_grey1"),
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Fill,
                AutomationId = "NoDigitalAccessYet_Desc_Label"
            };
            // Resolves against the view model once OnAppearing sets BindingContext, and stays
            // empty until then.
            descriptionLabel.SetBinding (Label.TextProperty, new Binding ("SupportData.Description"));
            AutomationProperties.SetIsInAccessibleTree (descriptionLabel, true);
            var descriptionView = new ContentView
            {
                Padding = new Thickness (16, 10, 16, 28),
                Content = descriptionLabel
            };
            Grid.SetRow (descriptionView, 1);
            content.Children.Add (descriptionView);

            // Support contact
            var supportSection = new StackLayout
            {
                BackgroundColor = lightGrey,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness (0),
                Margin = new Thickness (0, -6, 0, 0)
            };
            var supportBody = new StackLayout ();

            var supportRow = new StackLayout
            {
                Style = bodyStack,
                Padding = new Thickness (0, 20),
                Orientation = StackOrientation.Horizontal
            };
            var supportInitials = new Label
            {
                Text = "OM",
                TextColor = Color.White,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            supportRow.Children.Add (new Frame
            {
                Style = frameCycle,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness (14, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Content = supportInitials
            });

            var supportNames = new StackLayout { VerticalOptions = LayoutOptions.Center };
            var supportNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness (10, 0, 0, 0),
                TextColor = darkBlue
            };
            supportNameLabel.SetBinding (Label.TextProperty, new Binding ("SupportData.SupportName"));
            supportNames.Children.Add (supportNameLabel);
            supportNames.Children.Add (new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness (10, 0, 0, 0),
                FontSize = 14,
                TextColor = darkBlue,
                Text = Labels.SupportContactLabel
            });
            supportRow.Children.Add (supportNames);

            var supportCallImage = new SvgCachedImage
            {
                HeightRequest = 30,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness (0, 0, 24, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Source = SvgResource ("resource://VirtualTracker.Resources.Icons.icon-task-icon-call.svg")
            };
            var supportCallTap = new TapGestureRecognizer ();
            // The command comes from the page's BindingContext through the explicit source, while
            // the parameter path below resolves against the recognizer's inherited binding
            // context, passing the support phone number to PhoneCall.
            supportCallTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.PhoneCall", source: support));
            supportCallTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("SupportData.SupportPhone"));
            supportCallImage.GestureRecognizers.Add (supportCallTap);
            supportRow.Children.Add (supportCallImage);
            supportBody.Children.Add (supportRow);

            var emailRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness (30, 15, 16, 25),
                Margin = new Thickness (0),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = lightGrey
            };
            // The whole email row, icon included, has its visibility bound to SupportEmail through
            // the converter, with "0" as the parameter.
            emailRow.SetBinding (VisualElement.IsVisibleProperty, new Binding ("SupportData.SupportEmail", converter: nullToVisibility, converterParameter: "0"));
            emailRow.Children.Add (new SvgCachedImage
            {
                HeightRequest = 30,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness (0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Source = SvgResource ("resource://VirtualTracker.Resources.Icons.icon-task-icon-notification.svg")
            });
            var emailLabel = new Label
            {
                FontSize = 14,
                LineHeight = 1.8,
                Style = FindStyle ("Body_2_grey1"),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "NoDigitalAccessYet_Desc_Label"
            };
            emailLabel.SetBinding (Label.TextProperty, new Binding ("SupportData.SupportEmail"));
            AutomationProperties.SetIsInAccessibleTree (emailLabel, true);
            var emailView = new ContentView
            {
                Padding = new Thickness (0),
                Margin = new Thickness (15, 0, 0, 0),
                Content = emailLabel
            };
            Grid.SetRow (emailView, 1);
            emailRow.Children.Add (emailView);
            supportBody.Children.Add (emailRow);

            // A 1-unit high stack with a grey background serves as a horizontal divider line under
            // the section.
            supportBody.Children.Add (new StackLayout { HeightRequest = 1, BackgroundColor = dividerGrey });
            supportSection.Children.Add (supportBody);
            content.Children.Add (supportSection);

            // Hiring manager
            var managerSection = new StackLayout
            {
                BackgroundColor = lightGrey,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness (0)
            };
            var managerBody = new StackLayout ();
            // Hides the whole manager block through HiringManager, while the elements inside carry
            // their own bindings; for example, with a manager present but no WorkPhone, only the
            // call icon is hidden.
            managerBody.SetBinding (VisualElement.IsVisibleProperty, new Binding ("SupportData.HiringManager", converter: nullToVisibility, converterParameter: "0"));

            var managerRow = new StackLayout
            {
                Style = bodyStack,
                Padding = new Thickness (0, 20),
                Orientation = StackOrientation.Horizontal
            };
            var managerInitials = new Label
            {
                TextColor = Color.White,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            managerInitials.SetBinding (Label.TextProperty, new Binding ("SupportData.HiringManager.ShortName"));
            // Only the label's visibility is bound; the frame around it has no binding, so its
            // badge still shows when ShortName hides the initials.
            managerInitials.SetBinding (VisualElement.IsVisibleProperty, new Binding ("SupportData.HiringManager.ShortName", converter: nullToVisibility, converterParameter: "0"));
            managerRow.Children.Add (new Frame
            {
                Style = frameCycle,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness (14, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                Content = managerInitials
            });

            var managerNames = new StackLayout { VerticalOptions = LayoutOptions.Center };
            var managerNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness (10, 0, 0, 0),
                TextColor = darkBlue
            };
            managerNameLabel.SetBinding (Label.TextProperty, new Binding ("SupportData.HiringManager.EmployeeName"));
            managerNameLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("SupportData.HiringManager.EmployeeName", converter: nullToVisibility, converterParameter: "0"));
            managerNames.Children.Add (managerNameLabel);
            var managerRoleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness (10, 0, 0, 0),
                FontSize = 14,
                TextColor = darkBlue,
                Text = "Hiring Manager"
            };
            // The fixed "Hiring Manager" caption follows EmployeeName, so it hides together with
            // the name label.
            managerRoleLabel.SetBinding (VisualElement.IsVisibleProperty, new Binding ("SupportData.HiringManager.EmployeeName", converter: nullToVisibility, converterParameter: "0"));
            managerNames.Children.Add (managerRoleLabel);
            managerRow.Children.Add (managerNames);

            var managerCallImage = new SvgCachedImage
            {
                HeightRequest = 30,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness (0, 0, 24, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Source = SvgResource ("resource://VirtualTracker.Resources.Icons.icon-task-icon-call.svg")
            };
            managerCallImage.SetBinding (VisualElement.IsVisibleProperty, new Binding ("SupportData.HiringManager.WorkPhone", converter: nullToVisibility, converterParameter: "0"));
            var managerCallTap = new TapGestureRecognizer ();
            managerCallTap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.PhoneCall", source: support));
            // Same pattern as the support call tap: the command comes from the page's view model
            // and the parameter is the manager's WorkPhone.
            managerCallTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("SupportData.HiringManager.WorkPhone"));
            managerCallImage.GestureRecognizers.Add (managerCallTap);
            managerRow.Children.Add (managerCallImage);
            managerBody.Children.Add (managerRow);

            managerBody.Children.Add (new StackLayout { HeightRequest = 1, BackgroundColor = dividerGrey });
            managerSection.Children.Add (managerBody);
            content.Children.Add (managerSection);

            // Onboarding steps
            stepList = new StackLayout
            {
                Margin = new Thickness (0),
                Padding = new Thickness (0),
                Spacing = 0
            };
            // BindableLayout creates one child per item in SupportData.Steps; Spacing 0 above
            // stacks the items with no gap between them.
            stepList.SetBinding (BindableLayout.ItemsSourceProperty, new Binding ("SupportData.Steps"));
            // Temporary single template; OnAppearing replaces it with the step and card selector
            // before the data is loaded.
            BindableLayout.SetItemTemplate (stepList, new DataTemplate (CreateSupportItemView));
            content.Children.Add (stepList);

            // Additional information
            var informationRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness (16, 25, 16, 25),
                Margin = new Thickness (0),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = lightGrey
            };
            // The information row, icon included, has its visibility bound to
            // SupportData.Information through the converter, in the same way as the email row.
            informationRow.SetBinding (VisualElement.IsVisibleProperty, new Binding ("SupportData.Information", converter: nullToVisibility, converterParameter: "0"));
            informationRow.Children.Add (new SvgCachedImage
            {
                HeightRequest = 30,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness (0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Source = SvgResource ("resource://VirtualTracker.Resources.Icons.icon-task-icon-notification.svg")
            });
            var informationLabel = new Label
            {
                FontSize = 14,
                LineHeight = 1.8,
                Style = FindStyle ("Body_2_grey1"),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "NoDigitalAccessYet_Desc_Label"
            };
            informationLabel.SetBinding (Label.TextProperty, new Binding ("SupportData.Information"));
            AutomationProperties.SetIsInAccessibleTree (informationLabel, true);
            var informationView = new ContentView
            {
                Padding = new Thickness (0),
                Margin = new Thickness (5, 0, 0, 0),
                Content = informationLabel
            };
            Grid.SetRow (informationView, 1);
            informationRow.Children.Add (informationView);
            content.Children.Add (informationRow);

            // Set last, once the tree is complete; the ScrollView lets the stacked sections scroll
            // when they are taller than the screen, and the constructor's iOS margin is applied to
            // it.
            Content = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = content
            };
        }

        /// <summary>
        /// Looks up the page's resources first, including the merged converter dictionary, then the
        /// application's, and returns null when neither has the key or the value is not a Style;
        /// FindStyle("NullToVisibilityConverter") returns null because that value is a converter.
        /// </summary>
        private Style FindStyle (string key)
        {
            if (Resources.TryGetValue (key, out var value))
                return value as Style;
            // The null check lets the lookup fail quietly when no Application instance exists,
            // rather than throwing.
            if (Application.Current != null && Application.Current.Resources.TryGetValue (key, out value))
                return value as Style;
            return null;
        }

        /// <summary>
        /// Picks a value by runtime platform: Android gets the first argument, iOS the second, and
        /// any other platform default(T), which is null for reference types and zero for numbers
        /// and structs such as float or Thickness.
        /// </summary>
        private static T OnPlatformValue<T> (T android, T iOS)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return iOS;
                default:
                    return default (T);
            }
        }

        private static ImageSource SvgResource (string path)
        {
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter ().ConvertFromInvariantString (path);
        }
    }
}
