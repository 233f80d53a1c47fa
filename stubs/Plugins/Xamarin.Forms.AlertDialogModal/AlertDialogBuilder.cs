// Stand-in for Xamarin.Forms.AlertDialogModal (AlertDialogBuilder): a modal ContentPage with title, message and buttons.
using System;
using System.Threading.Tasks;

namespace Xamarin.Forms.AlertDialogModal
{
    public class AlertDialogBuilder
    {
        bool autoDismiss = true;
        Color background = Color.Default;
        string title;
        string message;
        string positiveText;
        Action positiveAction;
        string negativeText;
        Action negativeAction;

        public AlertDialogBuilder SetAutoDismiss(bool value)
        {
            autoDismiss = value;
            return this;
        }

        public AlertDialogBuilder SetModalPageBackgroundColor(Color color, double opacity)
        {
            background = color.MultiplyAlpha(opacity);
            return this;
        }

        public AlertDialogBuilder SetTitle(string value)
        {
            title = value;
            return this;
        }

        public AlertDialogBuilder SetMessage(string value)
        {
            message = value;
            return this;
        }

        public AlertDialogBuilder SetPositiveButton(string text, Action action)
        {
            positiveText = text;
            positiveAction = action;
            return this;
        }

        public AlertDialogBuilder SetNegativeButton(string text, Action action)
        {
            negativeText = text;
            negativeAction = action;
            return this;
        }

        public AlertDialogPage Build()
        {
            var page = new AlertDialogPage(autoDismiss) { BackgroundColor = background };
            var dialog = new StackLayout { BackgroundColor = Color.White, Padding = new Thickness(20), VerticalOptions = LayoutOptions.Center };
            if (title != null)
                dialog.Children.Add(new Label { Text = title, FontAttributes = FontAttributes.Bold });
            if (message != null)
                dialog.Children.Add(new Label { Text = message });
            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
            if (negativeText != null)
                buttons.Children.Add(page.CreateButton(negativeText, negativeAction));
            if (positiveText != null)
                buttons.Children.Add(page.CreateButton(positiveText, positiveAction));
            dialog.Children.Add(buttons);
            page.Content = dialog;
            return page;
        }
    }

    public class AlertDialogPage : ContentPage
    {
        readonly bool autoDismiss;

        internal AlertDialogPage(bool autoDismiss)
        {
            this.autoDismiss = autoDismiss;
        }

        public Task Show(Page parent)
        {
            return parent.Navigation.PushModalAsync(this, false);
        }

        internal Button CreateButton(string text, Action action)
        {
            var button = new Button { Text = text };
            button.Clicked += async (sender, e) =>
            {
                action?.Invoke();
                if (autoDismiss && Navigation.ModalStack.Count > 0 && Navigation.ModalStack[Navigation.ModalStack.Count - 1] == this)
                    await Navigation.PopModalAsync(false);
            };
            return button;
        }
    }
}
