/*
 * Builds and animates the attachment and link sections of an instructions page whose data comes
 * from an InstructionsDetailViewModel. The view-model constructor sets the binding context,
 * applies header text and image sizing, then subscribes to the view model's PropertyChanged. When
 * Attachments or Links changes to a non-empty collection, the matching stack is made visible at
 * zero opacity and faded in after a delay. A code-built DataTemplate lays out each instruction
 * item: an info icon, an optional attachment link with its size, an optional description link and
 * a separator. Taps on these links go to commands found on the binding context of
 * screeningDetails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Svg.Forms;
using VirtualTracker.Helpers;
using VirtualTracker.Services;
using VirtualTracker.ViewModels;
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class InstructionsDetail : ContentPage
    {
        /// <summary>
        /// Chains to the parameterless constructor before any step below runs. The handler is
        /// subscribed last, so it reacts only to changes raised after construction.
        /// </summary>
        public InstructionsDetail(InstructionsDetailViewModel viewModel) : this()
        {
            screenDetailViewModel = viewModel;
            BindingContext = viewModel;
            Title = "Instructions";

            AssignLocalizedText();
            AssignLocalizedUrlText();
            WatchSections(viewModel);
        }

        private void WatchSections(InstructionsDetailViewModel viewModel)
        {
            viewModel.PropertyChanged += (sender, e) =>
            {
                // A change to a collection that is empty leaves the stack as it was. Each
                // qualifying notification restarts the animation, which resets opacity to 0 first.
                if (e.PropertyName == nameof(viewModel.Attachments) && viewModel.Attachments.Any())
                    PdfLinkClicked();
                else if (e.PropertyName == nameof(viewModel.Links) && viewModel.Links.Any())
                    HyperlinkClicked();
            };
        }

        private void AssignLocalizedText()
        {
            FileStackHeader.Text = "ATTACHMENTS";
            HyperlinkStackHeader.Text = "LINKS";
        }

        public void PdfLinkClicked()
        {
            AnimateOpacityToFullOpacity(FileStack);
        }

        public void HyperlinkClicked()
        {
            AnimateOpacityToFullOpacity(HyperlinkStack);
        }

        /// <summary>
        /// Makes the layout visible but transparent, waits 650 ms, then fades it to opacity 1 over
        /// 175 ms, so it is fully shown about 825 ms after the call. Both UI changes are sent to
        /// the main thread because the sequence runs on a pool thread.
        /// </summary>
        private void AnimateOpacityToFullOpacity(StackLayout layout)
        {
            Task.Run(async () =>
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        layout.Opacity = 0;
                        layout.IsVisible = true;
                    });

                    await Task.Delay(650);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        layout.FadeTo(1, 175);
                    });
                }
                catch (Exception ex)
                {
                    AppCenterLogger.TrackError(ex);
                }
            });
        }

        /// <summary>
        /// Despite its name, this sets no text: it finds an SvgCachedImage in the
        /// instructionBaseTemplate resource and sets its downsample size to 36 by 38. If that child
        /// is not an SvgCachedImage, nothing is changed.
        /// </summary>
        private void AssignLocalizedUrlText()
        {
            var baseTemplate = this.Resources["instructionBaseTemplate"] as DataTemplate;
            var svgImage = Extensions.GetChildInTemlpate(baseTemplate, 0, 0) as SvgCachedImage;

            if (svgImage != null)
            {
                svgImage.DownsampleHeight = 38;
                svgImage.DownsampleWidth = 36;
            }
        }

        private DataTemplate CreateInstructionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var linkColor = Color.FromRgb(51, 138, 255);

                // Row 0 takes the remaining height and row 1 is fixed at 20 for the separator.
                // Column 0 is 40 wide for the icon, and column 1 takes the rest for content.
                var grid = new Grid
                {
                    Padding = new Thickness(0, 10, 0, 0),
                    RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, 20"),
                    ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("40, *")
                };

                var infoIcon = new SvgCachedImage
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    HeightRequest = 24,
                    WidthRequest = 24,
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://VirtualTracker.Resources.Icons.info_icon.svg"),
                    VerticalOptions = LayoutOptions.Start
                };
                var iconStack = new StackLayout();
                iconStack.Children.Add(infoIcon);
                grid.Children.Add(iconStack);

                var contentStack = new StackLayout
                {
                    Padding = new Thickness(0, 4, 0, 20)
                };
                Grid.SetColumn(contentStack, 1);

                var baseView = new ContentView
                {
                    ControlTemplate = (ControlTemplate)Resources["instructionBaseTemplate"]
                };
                contentStack.Children.Add(baseView);

                // Attachment link with file size
                var attachmentStack = new StackLayout();
                // The visibility binding hides the stack, and the trigger also sets its
                // HeightRequest to 0 when IsAttachmentVisible matches "false".
                attachmentStack.SetBinding(IsVisibleProperty, "IsAttachmentVisible");
                var attachmentTrigger = new DataTrigger(typeof(StackLayout))
                {
                    Binding = new Binding("IsAttachmentVisible"),
                    Value = "false"
                };
                attachmentTrigger.Setters.Add(new Setter { Property = HeightRequestProperty, Value = 0d });
                attachmentStack.Triggers.Add(attachmentTrigger);

                var attachmentLabel = new Label
                {
                    FontSize = 13,
                    Margin = new Thickness(0, 0, 0, 10)
                };
                var attachmentNameSpan = new Span { TextColor = linkColor };
                attachmentNameSpan.SetBinding(Span.TextProperty, "Attachment.FileName");
                var attachmentTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command is taken from the binding context of screeningDetails, not from the
                // item. The "." parameter passes the whole item to that command.
                attachmentTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttachmentLinkClickCommand", source: screeningDetails));
                attachmentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                attachmentNameSpan.GestureRecognizers.Add(attachmentTap);

                var attachmentSizeSpan = new Span { TextColor = Color.Black };
                // The size is appended after the file name, so a value of "2 MB" renders as " (2
                // MB)".
                attachmentSizeSpan.SetBinding(Span.TextProperty, new Binding("Attachment.FileSizeFormatString", stringFormat: " ({0})"));

                var attachmentText = new FormattedString();
                attachmentText.Spans.Add(attachmentNameSpan);
                attachmentText.Spans.Add(attachmentSizeSpan);
                attachmentLabel.FormattedText = attachmentText;
                attachmentStack.Children.Add(attachmentLabel);
                contentStack.Children.Add(attachmentStack);

                // Description link
                var descriptionStack = new StackLayout();
                descriptionStack.SetBinding(IsVisibleProperty, "IsDescriptionUrlVisible");
                var descriptionTrigger = new DataTrigger(typeof(StackLayout))
                {
                    Binding = new Binding("IsDescriptionUrlVisible"),
                    Value = "false"
                };
                descriptionTrigger.Setters.Add(new Setter { Property = HeightRequestProperty, Value = 0d });
                descriptionStack.Triggers.Add(descriptionTrigger);

                var descriptionLabel = new Label
                {
                    FontSize = 13,
                    Margin = new Thickness(0, 0, 0, 10)
                };
                var descriptionSpan = new Span { TextColor = linkColor };
                descriptionSpan.SetBinding(Span.TextProperty, "DescriptionUrl");
                var descriptionTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // Unlike the attachment tap, this passes only the item's DescriptionUrl string as
                // the command parameter.
                descriptionTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DescriptionLinkClickCommand", source: screeningDetails));
                descriptionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "DescriptionUrl");
                descriptionSpan.GestureRecognizers.Add(descriptionTap);

                var descriptionText = new FormattedString();
                descriptionText.Spans.Add(descriptionSpan);
                descriptionLabel.FormattedText = descriptionText;
                descriptionStack.Children.Add(descriptionLabel);
                contentStack.Children.Add(descriptionStack);

                grid.Children.Add(contentStack);

                var separatorView = new ContentView
                {
                    Padding = new Thickness(0, 10, 0, 0),
                    ControlTemplate = (ControlTemplate)Resources["instructionSeparatorTemplate"]
                };
                // The separator sits in row 1, column 1, under the content. It starts after the
                // 40-unit icon column.
                Grid.SetColumn(separatorView, 1);
                Grid.SetRow(separatorView, 1);
                grid.Children.Add(separatorView);

                return grid;
            });
        }
    }
}
