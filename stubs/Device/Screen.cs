// The phone's screen: prints the visible page as text (alerts, popups and dialogs on top) and numbers what can be used.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.AlertDialogModal;
using Xamarin.Forms.Platform.Android;
using FormsCarousel = Xamarin.Forms.CarouselView;

namespace VirtualTracker.Device
{
    // The navigation bar's back arrow of a pushed page.
    public class UpButton
    {
        public Page Page;
    }

    // A button of an open alert or action sheet.
    public class AlertButton
    {
        public string Text;
    }

    public class Screen
    {
        readonly StringBuilder text = new StringBuilder();

        // False below the topmost alert, dialog or popup: it takes the taps, what lies beneath is shown unnumbered.
        bool numbering;

        // What each number on the last screen stands for: an Element, or a ShellSection for a tab.
        public List<object> Numbered { get; } = new List<object>();

        // Every element printed on the last screen with its text, for finding by text.
        public List<(Element Element, string Text)> Shown { get; } = new List<(Element, string)>();

        public static Page CurrentPage(out List<Page> dialogs)
        {
            dialogs = new List<Page>();
            var app = Application.Current;
            if (app == null)
                return null;
            var modal = app.MainPage?.Navigation.ModalStack ?? new List<Page>();
            int i = modal.Count - 1;
            while (i >= 0 && modal[i] is AlertDialogPage)
                dialogs.Insert(0, modal[i--]);
            var page = i >= 0 ? modal[i] : app.MainPage;
            for (int n = 0; n < 32 && page != null; n++)
            {
                var next = page is NavigationPage np ? np.CurrentPage : page is Shell shell ? shell.CurrentPage : null;
                if (next == null)
                    break;
                page = next;
            }
            return page;
        }

        public string Print()
        {
            text.Clear();
            Numbered.Clear();
            Shown.Clear();
            AndroidHost.Refresh();
            var page = CurrentPage(out var dialogs);
            if (page == null)
            {
                text.AppendLine("== (no page)");
                return text.ToString();
            }
            text.AppendLine($"== {page.GetType().Name} {Quote(page.Title ?? "")}");
            numbering = true;
            foreach (var alert in Host.Alerts.AsEnumerable().Reverse())
            {
                var buttons = string.Join(" ", alert.AllButtons.Select(b => Number(new AlertButton { Text = b }) + "<" + b + ">"));
                text.AppendLine($"## {alert.Kind} {Quote(alert.Title)} {Quote(alert.Message)} {buttons}".Replace("  ", " "));
                numbering = false;
            }
            foreach (var dialog in dialogs.AsEnumerable().Reverse())
            {
                text.AppendLine("## Dialog");
                WalkChildren(dialog, 1);
                numbering = false;
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse())
            {
                text.AppendLine($"## Popup {popup.GetType().Name}");
                WalkChildren(popup, 1);
                numbering = false;
            }
            if (UserDialogs.LoadingText != null)
                text.AppendLine($"## Loading {Quote(UserDialogs.LoadingText)}");
            foreach (var toast in UserDialogs.TakeToasts())
                text.AppendLine($"## Toast {Quote(toast)}");
            TabBar(page);
            NavBar(page);
            WalkChildren(page, 1);
            return text.ToString();
        }

        void TabBar(Page page)
        {
            var shell = Shell.Current;
            if (shell == null || !Shell.GetTabBarIsVisible(page) || shell.CurrentItem == null || !IsIn(page, shell))
                return;
            var line = new StringBuilder("Tabs:");
            foreach (var section in shell.CurrentItem.Items.Where(s => s.IsVisible))
            {
                var title = section.Title ?? section.CurrentItem?.Title ?? section.Route;
                Shown.Add((section, title));
                line.Append($" {Number(section)}{Quote(title)}");
                if (section == shell.CurrentItem.CurrentItem)
                    line.Append('*');
            }
            var native = AndroidHost.Describe(shell);
            if (native != null)
                line.Append($" {{{native}}}");
            text.AppendLine(line.ToString());
        }

        void NavBar(Page page)
        {
            bool arrow;
            if (page.Parent is NavigationPage np)
                arrow = np.CurrentPage != np.RootPage && NavigationPage.GetHasNavigationBar(page);
            else
                arrow = page.Parent is ShellSection && Shell.GetNavBarIsVisible(page);
            if (arrow)
                text.AppendLine($"NavBar: {Number(new UpButton { Page = page })}\"<-\"");
        }

        // "[N] " when what is open takes the taps, else "".
        string Number(object usable)
        {
            if (!numbering)
                return "";
            Numbered.Add(usable);
            return $"[{Numbered.Count}] ";
        }

        static bool IsIn(Element e, Element ancestor)
        {
            for (; e != null; e = e.Parent)
                if (e == ancestor)
                    return true;
            return false;
        }

        void WalkChildren(Element e, int depth)
        {
            IEnumerable<Element> children = Host.Children(e);
            if (e is FormsCarousel cv)
            {
                var items = cv.RealizedItems;
                children = cv.Position >= 0 && cv.Position < items.Count ? new Element[] { items[cv.Position].Value } : new Element[0];
            }
            foreach (var child in children)
                Walk(child, depth);
        }

        void Walk(Element e, int depth)
        {
            if (e is VisualElement ve && !ve.IsVisible || e is SwipeItem si && !si.IsVisible || e is BaseShellItem || e is Page)
                return;
            if (!(e is VisualElement || e is MenuItem || e is Cell || e is SwipeItem))
                return;
            var own = Text(e);
            var usable = Usable(e);
            if (e is Label && own.Length == 0 && !usable)
                return;
            bool plain = own == null && e.GetType().Namespace == typeof(View).Namespace && (e is Layout || e is Cell);
            if (!plain || usable)
            {
                var line = new StringBuilder(new string(' ', depth * 2));
                if (usable)
                {
                    line.Append(Number(e));
                    if (IsItem(e))
                        line.Append("Item ");
                    else if (Host.IsTappable(e) && !(e is Button || e is ImageButton || e is CheckBox || e is SwipeItem || e is MenuItem))
                        line.Append("Tap ");
                }
                if (!(IsItem(e) && plain))
                    line.Append(Describe(e, own));
                var native = AndroidHost.Describe(e);
                if (native != null)
                    line.Append($" {{{native}}}");
                text.AppendLine(line.ToString().TrimEnd());
                Shown.Add((e, e is Entry entry && string.IsNullOrEmpty(own) ? entry.Placeholder : own));
                depth++;
            }
            if (e is Label label && label.FormattedText != null)
            {
                foreach (var span in label.FormattedText.Spans.Where(Host.IsTappable))
                {
                    text.AppendLine($"{new string(' ', depth * 2)}{Number(span)}Tap Span {Quote(span.Text)}");
                    Shown.Add((span, span.Text));
                }
                return;
            }
            WalkChildren(e, depth);
        }

        static bool IsItem(Element e) => (e.Parent is SelectableItemsView s && s.SelectionMode != SelectionMode.None) || e.Parent is ListView;

        public static bool Usable(Element e)
            => Host.IsTappable(e) || Host.IsSwipeable(e) || e is InputView || e is RefreshView || (e is CarouselViewControl cc && cc.IsSwipeEnabled)
                || (e is ListView lv && lv.IsPullToRefreshEnabled);

        // The element's own text: a label's, a button's, an entry's, a span's.
        public static string Text(Element e)
        {
            switch (e)
            {
                case Label l:
                    return l.FormattedText != null ? l.FormattedText.ToString() : l.Text ?? "";
                case Button b:
                    return b.Text;
                case InputView i:
                    return i.Text;
                case Span s:
                    return s.Text;
                case MenuItem m:
                    return m.Text;
                case SwipeItem si:
                    return si.Text;
                case TextCell tc:
                    return tc.Text;
            }
            return null;
        }

        static string Describe(Element e, string own)
        {
            var type = e.GetType().Name;
            switch (e)
            {
                case Label _ when e.GetType() == typeof(Label):
                    return Quote(own);
                case Entry entry:
                    if (string.IsNullOrEmpty(own))
                        return $"{type} \"\"" + (entry.Placeholder != null ? $" (placeholder {Quote(entry.Placeholder)})" : "");
                    return $"{type} {Quote(entry.IsPassword ? new string('*', own.Length) : own)}";
                case CheckBox cb:
                    return $"{type} [{(cb.IsChecked ? "x" : " ")}]";
                case ActivityIndicator ai:
                    return $"{type} {(ai.IsRunning ? "running" : "stopped")}";
                case FormsCarousel cv:
                    return $"{type} {cv.Position + 1}/{cv.RealizedItems.Count}";
                case CarouselViewControl cc:
                    return $"{type} {cc.Position + 1}/{cc.ItemsSource?.Cast<object>().Count() ?? 0}";
                case Xamarin.Forms.Maps.Map map:
                    return $"{type} {map.VisibleRegion}" + string.Concat(map.Pins.Select(p => $"; pin {Quote(p.Label)} {Quote(p.Address)} {p.Position}"));
                case RefreshView rv:
                    return rv.IsRefreshing ? $"{type} refreshing" : type;
                case WebView wv:
                    return $"{type} {Quote((wv.Source as UrlWebViewSource)?.Url ?? (wv.Source as HtmlWebViewSource)?.Html)}";
            }
            if (own != null)
                return $"{type} {Quote(own)}" + (e is VisualElement v && !v.IsEnabled ? " (disabled)" : "");
            var source = e.GetType().GetProperty("Source")?.GetValue(e);
            if (source is ImageSource image)
                return $"{type} {image}";
            return type;
        }

        public static string Quote(string s) => s == null ? "" : "\"" + s.Replace("\r", "").Replace("\n", "\\n") + "\"";
    }
}
