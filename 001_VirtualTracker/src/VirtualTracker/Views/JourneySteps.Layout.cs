/*
 * Builds the journey page's bound view tree in code: converters become page resources, and a
 * refresh view wraps nested grids holding a stage carousel, description, candidate card and task
 * list.
 */
namespace VirtualTracker.Views {
    using System.Collections.Generic;
    using global::FFImageLoading.Svg.Forms;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Internals;
    using global::VirtualTracker.Helpers;


    /// <summary>
    /// Vue pour les ''steps'' du candidat.
    /// </summary>
    public partial class JourneySteps : global::Xamarin.Forms.ContentPage {

        private void InitializeComponent() {
            var boolToVisibilityConverter = new BoolToVisibilityConverter();
            var checklistTaskValueConverter = new ChecklistTaskValueConverter();
            var checklistStageValueConverter = new ChecklistStageValueConverter();
            var dueTimeValueConverter = new DueTimeValueConverter();
            var tastStatusConverter = new TastStatusConverter();
            var durationConverter = new DurationConverter();
            var nullToVisibilityConverter = new NullToVisibilityConverter();
            var textTruncationConverter = new TextTruncationConverter();

            INameScope nameScope = NameScope.GetNameScope(this);
            if (nameScope == null) {
                nameScope = new NameScope();
            }
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("journey", this);
            if (StyleId == null) {
                StyleId = "journey";
            }
            journey = this;

            var _journeyStepsResources = new ResourceDictionary();
            Resources = _journeyStepsResources;
            _journeyStepsResources.Add("BoolToVisibilityConverter", boolToVisibilityConverter);
            _journeyStepsResources.Add("ChecklistTaskValueConverter", checklistTaskValueConverter);
            _journeyStepsResources.Add("ChecklistStageValueConverter", checklistStageValueConverter);
            _journeyStepsResources.Add("DueTimeValueConverter", dueTimeValueConverter);
            _journeyStepsResources.Add("TastStatusConverter", tastStatusConverter);
            _journeyStepsResources.Add("DurationConverter", durationConverter);
            _journeyStepsResources.Add("NullToVisibilityConverter", nullToVisibilityConverter);
            _journeyStepsResources.Add("TextTruncationConverter", textTruncationConverter);
            Visual = VisualMarker.Material;

            // Title view
            var titleLabel = new Label();
            titleLabel.Style = FindStyle("ContactNameLabel");
            titleLabel.HorizontalTextAlignment = TextAlignment.Center;
            titleLabel.VerticalOptions = LayoutOptions.Center;
            titleLabel.FontSize = 14;
            titleLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            titleLabel.Text = global::VirtualTracker.Resources.Labels.Journey;
            var titlePadding = new OnPlatform<Thickness>();
            titlePadding.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = new Thickness(0, 20, 0, 0) });
            titlePadding.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = new Thickness(0, 0, 0, 0) });
            titleLabel.Padding = titlePadding;
            var titleFontFamily = new OnPlatform<string>();
            titleFontFamily.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "bold" });
            titleFontFamily.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "bold" });
            titleLabel.FontFamily = titleFontFamily;
            Shell.SetTitleView(this, titleLabel);

            // Containers
            var refreshView = new RefreshView();
            var verticalScrollContainer = new ScrollView();
            var primayPopupContainer = new Grid();
            var fullContentContainer = new ContentView();
            var primaryGrid = new Grid();

            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshCommand"));

            primayPopupContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            primayPopupContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(140) });

            Grid.SetRow(fullContentContainer, 0);
            fullContentContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCheckList"));

            primaryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            primaryGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(230) });
            primaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            primaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            primaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            primaryGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Stage carousel
            var carouselContainer = new ContentView();
            Grid.SetRow(carouselContainer, 1);
            var carouselView = new CarouselView();
            carouselView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ChecklistData", BindingMode.OneWay));
            carouselView.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            carouselView.PeekAreaInsets = new Thickness(100);
            carouselView.SetBinding(CarouselView.CurrentItemChangedCommandProperty, new Binding("SelectedStageChangedCommand"));
            carouselView.SetBinding(CarouselView.PositionProperty, new Binding("SelectedIndex", BindingMode.OneWay));
            carouselView.SetBinding(CarouselView.CurrentItemChangedCommandParameterProperty, new Binding("CurrentItem", source: RelativeBindingSource.Self));
            carouselView.HorizontalOptions = LayoutOptions.Start;
            carouselView.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
            var stageTemplateLoader = new Journey.StageTemplate();
            var stageTemplate = new DataTemplate(stageTemplateLoader.LoadDataTemplate);
            stageTemplateLoader.parentValues = new object[] {
                stageTemplate,
                carouselView,
                carouselContainer,
                primaryGrid,
                fullContentContainer,
                primayPopupContainer,
                verticalScrollContainer,
                refreshView,
                this };
            stageTemplateLoader.root = this;
            carouselView.ItemTemplate = stageTemplate;
            stepsList = carouselView;
            carouselContainer.Content = carouselView;
            primaryGrid.Children.Add(carouselContainer);

            // Stage description
            var descriptionLayout = new StackLayout();
            Grid.SetRow(descriptionLayout, 2);
            descriptionLayout.Margin = new Thickness(16);
            descriptionLayout.VerticalOptions = LayoutOptions.Center;
            var descriptionLabel = new Label();
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            descriptionLabel.Margin = new Thickness(20, 0);
            descriptionLabel.Style = FindStyle("ItemBodyLabel");
            descriptionLabel.HorizontalTextAlignment = TextAlignment.Center;
            descriptionLayout.Children.Add(descriptionLabel);
            primaryGrid.Children.Add(descriptionLayout);

            // Candidate info
            var candidateInfoContainer = new Frame();
            Grid.SetRow(candidateInfoContainer, 3);
            Grid.SetColumn(candidateInfoContainer, 0);
            candidateInfoContainer.BackgroundColor = new Color(0.9215686321258545, 0.9333333373069763, 0.9529411792755127, 1);
            candidateInfoContainer.HasShadow = true;
            candidateInfoContainer.HorizontalOptions = LayoutOptions.FillAndExpand;
            candidateInfoContainer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFirstDayStepSelected") { FallbackValue = "false" });
            candidateInfoContainer.Margin = new Thickness(12, 20, 12, 20);

            var candidateInfoLayout = new StackLayout();
            candidateInfoLayout.Orientation = StackOrientation.Vertical;

            // Location info
            var locationInfoLayout = new StackLayout();
            Grid.SetRowSpan(locationInfoLayout, 1);

            // Estimated start date
            var dateValueStackLayout = new StackLayout();
            dateValueStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("CandidateData.EstimatedStartDateString", converter: nullToVisibilityConverter, converterParameter: "0"));
            dateValueStackLayout.Orientation = StackOrientation.Horizontal;
            dateValueStackLayout.VerticalOptions = LayoutOptions.Center;
            dateValueStackLayout.Margin = new Thickness(10, 0, 0, 0);

            var dateGrid = new Grid();
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var dateIcon = new SvgCachedImage();
            Grid.SetColumn(dateIcon, 0);
            dateIcon.WidthRequest = 26;
            dateIcon.HeightRequest = 26;
            dateIcon.HorizontalOptions = LayoutOptions.Center;
            dateIcon.VerticalOptions = LayoutOptions.Start;
            dateIcon.Aspect = Aspect.AspectFit;
            dateIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("CandidateData.EstimatedStartDateString", converter: nullToVisibilityConverter, converterParameter: "0"));
            dateIcon.SetValue(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://VirtualTracker.Resources.Icons.estimatedstartdate_icon_new.svg"));
            dateGrid.Children.Add(dateIcon);

            var dateTextLayout = new StackLayout();
            Grid.SetColumn(dateTextLayout, 1);
            dateTextLayout.VerticalOptions = LayoutOptions.Center;
            dateTextLayout.Margin = new Thickness(0, 0, 0, 0);

            var dateHeaderLabel = new Label();
            dateHeaderLabel.HorizontalOptions = LayoutOptions.Start;
            dateHeaderLabel.HorizontalTextAlignment = TextAlignment.Start;
            dateHeaderLabel.VerticalOptions = LayoutOptions.Center;
            dateHeaderLabel.Style = FindStyle("ItemHeaderLabel");
            dateHeaderLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CandidateData.EstimatedStartDateString", converter: nullToVisibilityConverter, converterParameter: "0"));
            dateHeaderLabel.Text = "Estimated Start Date";
            dateTextLayout.Children.Add(dateHeaderLabel);

            var dateValueLabel = new Label();
            dateValueLabel.HorizontalOptions = LayoutOptions.Start;
            dateValueLabel.HorizontalTextAlignment = TextAlignment.Start;
            dateValueLabel.VerticalOptions = LayoutOptions.Center;
            dateValueLabel.Style = FindStyle("ItemBodyLabel");
            dateValueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CandidateData.EstimatedStartDateString", converter: nullToVisibilityConverter, converterParameter: "0"));
            dateValueLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.CandidateData.EstimatedStartDateString", source: this));
            dateTextLayout.Children.Add(dateValueLabel);

            dateGrid.Children.Add(dateTextLayout);
            dateValueStackLayout.Children.Add(dateGrid);
            locationInfoLayout.Children.Add(dateValueStackLayout);

            // Primary facility
            var primaryLocationStackLayout = new StackLayout();
            primaryLocationStackLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("PrimaryFacilityLocation", converter: nullToVisibilityConverter, converterParameter: "0"));
            primaryLocationStackLayout.Orientation = StackOrientation.Horizontal;
            primaryLocationStackLayout.VerticalOptions = LayoutOptions.Center;
            primaryLocationStackLayout.Margin = new Thickness(10, 10, 0, 0);

            var primaryLocationGrid = new Grid();
            primaryLocationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            primaryLocationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var primaryFacilityIcon = new SvgCachedImage();
            Grid.SetColumn(primaryFacilityIcon, 0);
            primaryFacilityIcon.Margin = new Thickness(12, 0);
            primaryFacilityIcon.WidthRequest = 26;
            primaryFacilityIcon.HeightRequest = 26;
            primaryFacilityIcon.HorizontalOptions = LayoutOptions.Center;
            primaryFacilityIcon.VerticalOptions = LayoutOptions.Start;
            primaryFacilityIcon.Aspect = Aspect.AspectFit;
            primaryFacilityIcon.SetValue(global::FFImageLoading.Forms.CachedImage.SourceProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://VirtualTracker.Resources.Icons.primaryfaciltylocation_icon_new.svg"));
            primaryLocationGrid.Children.Add(primaryFacilityIcon);

            var primaryFacilityTextLayout = new StackLayout();
            Grid.SetColumn(primaryFacilityTextLayout, 1);
            primaryFacilityTextLayout.VerticalOptions = LayoutOptions.Center;
            primaryFacilityTextLayout.Margin = new Thickness(0, 0, 0, 0);
            primaryFacilityTextLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("PrimaryFacilityLocation.Name", converter: nullToVisibilityConverter, converterParameter: "0"));

            var locationHeaderLabel = new Label();
            locationHeaderLabel.HorizontalOptions = LayoutOptions.Start;
            locationHeaderLabel.HorizontalTextAlignment = TextAlignment.Start;
            locationHeaderLabel.VerticalOptions = LayoutOptions.Center;
            locationHeaderLabel.Style = FindStyle("ItemHeaderLabel");
            locationHeaderLabel.Text = "Primary Facility";
            primaryFacilityTextLayout.Children.Add(locationHeaderLabel);

            var locationNameLabel = new Label();
            locationNameLabel.HorizontalOptions = LayoutOptions.Start;
            locationNameLabel.HorizontalTextAlignment = TextAlignment.Start;
            locationNameLabel.VerticalOptions = LayoutOptions.Center;
            locationNameLabel.Style = FindStyle("ItemBodyLabel");
            locationNameLabel.SetBinding(Label.TextProperty, new Binding("PrimaryFacilityLocation.Name"));
            primaryFacilityTextLayout.Children.Add(locationNameLabel);

            var locationAddress1Label = new Label();
            locationAddress1Label.HorizontalOptions = LayoutOptions.Start;
            locationAddress1Label.HorizontalTextAlignment = TextAlignment.Start;
            locationAddress1Label.VerticalOptions = LayoutOptions.Center;
            locationAddress1Label.Style = FindStyle("ItemBodyLabel");
            locationAddress1Label.SetBinding(Label.TextProperty, new Binding("PrimaryFacilityLocation.Address1"));
            primaryFacilityTextLayout.Children.Add(locationAddress1Label);

            var locationDisplayAddressLabel = new Label();
            locationDisplayAddressLabel.HorizontalOptions = LayoutOptions.Start;
            locationDisplayAddressLabel.HorizontalTextAlignment = TextAlignment.Start;
            locationDisplayAddressLabel.VerticalOptions = LayoutOptions.Center;
            locationDisplayAddressLabel.Style = FindStyle("ItemBodyLabel");
            locationDisplayAddressLabel.SetBinding(Label.TextProperty, new Binding("PrimaryFacilityLocation.DisplayAddress"));
            primaryFacilityTextLayout.Children.Add(locationDisplayAddressLabel);

            primaryLocationGrid.Children.Add(primaryFacilityTextLayout);
            primaryLocationStackLayout.Children.Add(primaryLocationGrid);
            locationInfoLayout.Children.Add(primaryLocationStackLayout);

            candidateInfoLayout.Children.Add(locationInfoLayout);
            candidateInfoContainer.Content = candidateInfoLayout;
            primaryGrid.Children.Add(candidateInfoContainer);

            // Checklist
            var checklistScrollView = new ScrollView();
            Grid.SetRow(checklistScrollView, 4);
            var journeyTasksLayout = new StackLayout();
            journeyTasksLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("JourneyTasks"));
            var taskTemplateLoader = new Journey.TaskTemplate();
            var taskTemplate = new DataTemplate(taskTemplateLoader.LoadDataTemplate);
            taskTemplateLoader.parentValues = new object[] {
                taskTemplate,
                journeyTasksLayout,
                checklistScrollView,
                primaryGrid,
                fullContentContainer,
                primayPopupContainer,
                verticalScrollContainer,
                refreshView,
                this };
            taskTemplateLoader.root = this;
            BindableLayout.SetItemTemplate(journeyTasksLayout, taskTemplate);
            checklistScrollView.Content = journeyTasksLayout;
            primaryGrid.Children.Add(checklistScrollView);

            fullContentContainer.Content = primaryGrid;
            primayPopupContainer.Children.Add(fullContentContainer);
            verticalScrollContainer.Content = primayPopupContainer;
            refreshView.Content = verticalScrollContainer;
            Content = refreshView;
        }

        private Style FindStyle(string key) {
            object value;
            // Page resources are checked before application resources; a key found in neither
            // throws instead of returning null.
            if (Resources != null && Resources.TryGetValue(key, out value)) {
                return (Style)value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return (Style)value;
            }
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }
    }
}
