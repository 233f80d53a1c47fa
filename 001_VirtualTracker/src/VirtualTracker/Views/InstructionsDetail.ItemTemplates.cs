/*
 * Builds in code the view for each instruction item on the instructions page. Each view is a
 * two-column grid: the right column holds the instruction body, an attachment link that can be
 * hidden, a URL link that can be hidden and a nested list of checkbox rows, with a separator
 * below. The instruction template creates a checkbox template, gives it the same page reference
 * and passes its loader to a DataTemplate, so the page's controller item template produces each
 * checkbox row. Both template classes need root set before LoadDataTemplate runs, because the
 * control templates, the "screeningDetails" element and the checkbox template are all reached
 * through it.
 */
using Xamarin.Forms;

namespace VirtualTracker.Views
{
    public partial class InstructionsDetail : ContentPage
    {
        private sealed partial class InstructionItemTemplate
        {
            /// <summary>
            /// Must be assigned before LoadDataTemplate is called: it is used to look up resources
            /// and to find the element whose binding context supplies the link commands.
            /// </summary>
            internal InstructionsDetail root;

            internal object LoadDataTemplate()
            {
                // The first row is star-sized for content and the second is 2 units high for the
                // separator. The 40-unit first column stays empty, because content and separator
                // are both placed in column 1.
                var grid = new Grid
                {
                    Padding = new Thickness(0, 10, 0, 0),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(2, GridUnitType.Absolute) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };

                var instructionView = new StackLayout { Padding = new Thickness(0, 10, 0, 20) };
                Grid.SetColumn(instructionView, 1);

                var instruction = new ContentView { ControlTemplate = FindTemplate("instructionBaseTemplate") };
                instructionView.Children.Add(instruction);

                var attachmentSection = new StackLayout();
                attachmentSection.SetBinding(VisualElement.IsVisibleProperty, "IsAttachmentVisible");
                // The IsVisible binding alone hides the section. The trigger also sets
                // HeightRequest to 0 while the bound value is false.
                attachmentSection.Triggers.Add(CollapseWhenFalse("IsAttachmentVisible"));

                var instructionAttachment = new Label { FontSize = 13d, Margin = new Thickness(0, 0, 0, 10) };
                var fileNameSpan = new Span { TextColor = Color.FromRgb(51, 138, 255) };
                fileNameSpan.SetBinding(Span.TextProperty, "Attachment.FileName");
                var attachmentTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command binds through the BindingContext of the named "screeningDetails"
                // element rather than the item's own context, so the page's view model supplies
                // it. The parameter "." passes the whole item.
                attachmentTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.AttachmentLinkClickCommand", source: root.FindByName<object>("screeningDetails")));
                attachmentTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                fileNameSpan.GestureRecognizers.Add(attachmentTap);
                var fileSizeSpan = new Span { TextColor = Color.Black };
                // The format adds parentheses and a leading space, so a size of "2 MB" shows as "
                // (2 MB)" right after the file name.
                fileSizeSpan.SetBinding(Span.TextProperty, "Attachment.FileSizeFormatString", stringFormat: " ({0})");
                instructionAttachment.FormattedText = new FormattedString { Spans = { fileNameSpan, fileSizeSpan } };
                attachmentSection.Children.Add(instructionAttachment);
                instructionView.Children.Add(attachmentSection);

                var urlSection = new StackLayout();
                urlSection.SetBinding(VisualElement.IsVisibleProperty, "IsDescriptionUrlVisible");
                urlSection.Triggers.Add(CollapseWhenFalse("IsDescriptionUrlVisible"));

                var instructionUrl = new Label { FontSize = 13d, Margin = new Thickness(0, 0, 0, 10) };
                var urlSpan = new Span { TextColor = Color.FromRgb(51, 138, 255) };
                urlSpan.SetBinding(Span.TextProperty, "DescriptionUrl");
                var urlTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                urlTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DescriptionLinkClickCommand", source: root.FindByName<object>("screeningDetails")));
                // Unlike the attachment tap, the parameter here is the URL string itself, not the
                // whole item.
                urlTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "DescriptionUrl");
                urlSpan.GestureRecognizers.Add(urlTap);
                instructionUrl.FormattedText = new FormattedString { Spans = { urlSpan } };
                urlSection.Children.Add(instructionUrl);
                instructionView.Children.Add(urlSection);

                var checkboxList = new StackLayout();
                checkboxList.SetBinding(VisualElement.IsVisibleProperty, "IsInstructionCheckboxVisible");
                // BindableLayout creates one checkbox row per element of
                // TaskInstructionCheckboxes. Unlike the two link sections, this list has no
                // collapse trigger.
                checkboxList.SetBinding(BindableLayout.ItemsSourceProperty, "TaskInstructionCheckboxes");
                var checkboxTemplate = new CheckboxItemTemplate();
                checkboxTemplate.root = root;
                BindableLayout.SetItemTemplate(checkboxList, new DataTemplate(checkboxTemplate.LoadDataTemplate));
                instructionView.Children.Add(checkboxList);

                grid.Children.Add(instructionView);

                var separator = new ContentView { ControlTemplate = FindTemplate("instructionSeparatorTemplate") };
                Grid.SetColumn(separator, 1);
                Grid.SetRow(separator, 1);
                grid.Children.Add(separator);

                return grid;
            }

            /// <summary>
            /// The setter applies while the bound value matches "false" and is undone when it stops
            /// matching.
            /// </summary>
            private static DataTrigger CollapseWhenFalse(string path)
            {
                return new DataTrigger(typeof(StackLayout))
                {
                    Binding = new Binding(path),
                    Value = "false",
                    Setters = { new Setter { Property = VisualElement.HeightRequestProperty, Value = 0d } }
                };
            }

            /// <summary>
            /// The page's own resources are checked first, then the application-wide ones. If the
            /// key is in neither, the application indexer throws, and a value that is not a
            /// ControlTemplate fails the cast.
            /// </summary>
            private ControlTemplate FindTemplate(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return (ControlTemplate)value;
                return (ControlTemplate)Application.Current.Resources[key];
            }
        }

        private sealed class CheckboxItemTemplate
        {
            internal InstructionsDetail root;

            internal object LoadDataTemplate()
            {
                // Each call creates fresh content from the page's controller item template, so
                // every checkbox row gets its own view tree.
                return root.CreateControllerItemTemplate().CreateContent();
            }
        }
    }
}
