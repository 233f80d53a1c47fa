/*
 * Shows one checkbox per controller of a chosen tracker, sends the checked controllers' positions
 * to the API as a status update and, for the "sdk" plugin, follows installation progress before
 * opening the trackers page. ShowControllers must run first, because it stores the target and
 * reset flag that Submit_Click reads and fills the stack layout whose child order becomes the
 * controller numbers. CreateControllerItemTemplate builds a read-only row bound to IsChecked and
 * Name. Its style and converter come from FindResource, which looks in page resources before
 * application resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VirtualTracker.Dependencies;
using VirtualTracker.Models;
using VirtualTracker.API;
using VirtualTracker.API.Model;
using VirtualTracker.API.Responses;
using VirtualTracker.Controls;
using VirtualTracker.Dependencies.Interfaces;
using VirtualTracker.Helpers;
using VirtualTracker.ViewModels;
using Acr.UserDialogs;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VirtualTracker.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstructionsDetail : ContentPage
    {
        /// <summary>
        /// Lazy, so the resource manager is only built on the first string lookup.
        /// </summary>
        private readonly Lazy<LocalizationResourceManager> _localizationResourceManager = new Lazy<LocalizationResourceManager>(() => new LocalizationResourceManager());
        private TrackerTarget _target;
        /// <summary>
        /// Set by ShowControllers and cleared in Submit_Click's finally block, so a second submit
        /// without a new ShowControllers call sends reset as false.
        /// </summary>
        private bool _isResetConfigChecked;

        public void ShowControllers(TrackerTarget target, bool resetConfig = false)
        {
            _target = target;
            _isResetConfigChecked = resetConfig;
            // Clearing first keeps the children limited to this target's checkboxes, which the
            // position numbers sent on submit depend on.
            _stackLayout.Children.Clear();
            // Details must be a TrackersResponse.Tracker, or the cast throws InvalidCastException.
            foreach (var controller in ((TrackersResponse.Tracker)target.Details).Controllers)
            {
                _stackLayout.Children.Add(new CheckBox { BindingContext = controller });
            }
            TrackerSection.IsVisible = true;
        }

        private async void Submit_Click(object sender, EventArgs e)
        {
            try
            {
                // Checked boxes keep their layout order, which is the order their numbers are sent
                // in.
                var checkedControllers = _stackLayout.Children.OfType<CheckBox>().Where(checkbox => checkbox.IsChecked)
                    .ToList();

                // With nothing checked, only a toast is shown and no API call is made, though the
                // finally block still clears the reset flag.
                if (!checkedControllers.Any())
                {
                    UserDialogs.Instance.Toast(_localizationResourceManager.Value.GetValue("ViewInstructions_NoControllersChosen"));
                    return;
                }

                // The using block disposes the loading dialog even when a call below throws.
                using (var dialog = UserDialogs.Instance.Loading(
                    _localizationResourceManager.Value.GetValue(_target.PluginName == "sdk" ? "BaseSettingsPage_SDKUpdate" : "BaseSettingsPage_PluginUpdate")))
                {
                    dialog.Show();
                    await VirtualTrackerApi.Instance.UpdateTrackerStatus((TrackersResponse.Tracker) _target.Details, controllers: GetIndexesOfControllerCheckboxes(checkedControllers), reset: _isResetConfigChecked);

                    if (_target.PluginName == "sdk")
                    {
                        // Fixed 1.5 second pause before the SDK layout is changed.
                        await Task.Delay(1500);
                        DependencyService.Get<ISDKService>().RestoreLayoutToFitInstallationInstructions(20);

                        // Waiting for progress is capped at five minutes; the callback cancels
                        // earlier on a progress value of 12 or any error.
                        var timeout = new CancellationTokenSource();
                        timeout.CancelAfter(TimeSpan.FromMinutes(5));
                        await VirtualTrackerApi.Instance.SDK.ReceiveSDKInstallationProgress(async data =>
                            {
                                // The progress callback is not assumed to run on the UI thread, so
                                // the update is marshalled to the main thread.
                                Device.BeginInvokeOnMainThread(() =>
                                    DependencyService.Get<ISDKService>().ProcessInstallationUpdate(data)
                                );
                                if (data.Progress == 12 || data.Error != null)
                                {
                                    timeout.Cancel();
                                    dialog.Hide();
                                    await Task.Delay(2000);
                                }
                            }, async () =>
                            {
                                // The second callback also hides the dialog and waits two seconds.
                                dialog.Hide();
                                await Task.Delay(2000);
                            }, timeout.Token
                        );
                        // Runs once progress reception has returned.
                        VirtualTrackerApi.Instance.EnsureConnected();
                    }
                    else
                    {
                        dialog.Hide();
                        await Task.Delay(2000);
                    }

                    // Both branches reach this only after the dialog has been hidden and the two
                    // second pause has passed.
                    await Navigation.PushModalAsync(new TrackersPage());
                }
            }
            catch (TimeoutException ex)
            {
                // TimeoutException is caught before the general handler, so it is logged as a
                // warning and gets its own message.
                Logger.Instance.LogWarning(ex.Message);
                await DisplayAlert(
                    _localizationResourceManager.Value.GetValue("Error_Title"),
                    _localizationResourceManager.Value.GetValue("Error_TimeoutException"),
                    _localizationResourceManager.Value.GetValue("OK")
                );
            }
            catch (Exception ex)
            {
                // Any other failure is logged as an error, and its message is appended to the
                // localized text.
                Logger.Instance.LogError(ex);
                await DisplayAlert(
                    _localizationResourceManager.Value.GetValue("Error_Title"),
                    $"{_localizationResourceManager.Value.GetValue("Error_GenericException")}{Environment.NewLine}{ex.Message}",
                    _localizationResourceManager.Value.GetValue("OK")
                );
            }
            finally
            {
                _isResetConfigChecked = false;
            }
        }

        private List<int> GetIndexesOfControllerCheckboxes(List<CheckBox> controllers)
        {
            var output = new List<int>();
            // Positions are 1-based: if the second and fourth children are checked, the result is
            // [2, 4].
            controllers.ForEach(controller => output.Add(_stackLayout.Children.IndexOf(controller) + 1));
            return output;
        }

        private DataTemplate CreateControllerItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The negative bottom margin pulls consecutive rows closer together.
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, -20)
                };

                // Disabled, so the checkbox only displays the bound IsChecked value.
                var checkBox = new CheckBox
                {
                    Style = (Style) FindResource("DescriptionCheckBox"),
                    IsEnabled = false
                };
                checkBox.SetBinding(CheckBox.IsCheckedProperty, "IsChecked");
                layout.Children.Add(checkBox);

                var label = new Label
                {
                    Margin = new Thickness(-5, 10, 0, 10),
                    FontSize = 13
                };
                label.SetBinding(Label.TextProperty, "Name");
                // Label visibility follows Name through the converter.
                label.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Name", converter: (IValueConverter) FindResource("TextToBoolConverter")));

                // Checked items get black text; unchecked ones keep the default label color.
                var checkedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsChecked"),
                    Value = true
                };
                checkedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
                label.Triggers.Add(checkedTrigger);
                layout.Children.Add(label);

                return layout;
            });
        }

        private object FindResource(string key)
        {
            // Page resources win over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // When Application.Current is null, the result is null.
            return Application.Current?.Resources[key];
        }
    }
}
