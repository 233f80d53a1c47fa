// Stand-in for Acr.UserDialogs (UserDialogs.Instance): the loading dialog and toasts are kept for the phone to print.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
        string Title { get; }

        bool IsShowing { get; }

        void Show();

        void Hide();
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null);

        void HideLoading();

        IProgressDialog Loading(string title = null, bool show = true);

        IDisposable Toast(string message, TimeSpan? dismissTimer = null);
    }

    public class UserDialogs : IUserDialogs
    {
        static readonly List<string> toasts = new List<string>();
        static ProgressDialog shown;
        ProgressDialog loading;

        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        public static string LoadingText => shown?.Title;

        public static IList<string> TakeToasts()
        {
            lock (toasts)
            {
                var taken = toasts.ToArray();
                toasts.Clear();
                return taken;
            }
        }

        public void ShowLoading(string title = null)
        {
            loading?.Hide();
            loading = new ProgressDialog(title);
            loading.Show();
        }

        public void HideLoading()
        {
            loading?.Hide();
            loading = null;
        }

        public IProgressDialog Loading(string title = null, bool show = true)
        {
            var dialog = new ProgressDialog(title);
            if (show)
                dialog.Show();
            return dialog;
        }

        /// <summary>
        /// dismissTimer is ignored here, so the message stays in the list until TakeToasts or the
        /// returned handle's Dispose removes it. The real toast is shown on screen and goes away by
        /// itself after the timer.
        /// </summary>
        public IDisposable Toast(string message, TimeSpan? dismissTimer = null)
        {
            lock (toasts)
                toasts.Add(message ?? string.Empty);
            return new Dismiss(message);
        }

        class ProgressDialog : IProgressDialog
        {
            public ProgressDialog(string title)
            {
                Title = title ?? "Loading";
            }

            public string Title { get; }

            public bool IsShowing => shown == this;

            public void Show()
            {
                shown = this;
            }

            public void Hide()
            {
                if (shown == this)
                    shown = null;
            }

            public void Dispose() => Hide();
        }

        class Dismiss : IDisposable
        {
            readonly string message;

            public Dismiss(string message)
            {
                this.message = message;
            }

            public void Dispose()
            {
                lock (toasts)
                    toasts.Remove(message);
            }
        }
    }
}
