// Stand-in for Xamarin.Forms' Android platform renderers (Xamarin.Forms.Platform.Android): nothing is drawn on a
// device, so the current screen is rendered as text — the top popup (through PopupStack, which the Rg.Plugins.Popup
// stand-in sets), else the top modal page, else the top page of MainPage — with the open dialog of the stand-in console
// above it; and a person's actions are performed on it: Tap, LongPress, Type, Refresh and the back button. Everything runs on
// Cydarex.Stubs.UiThread so it never races the app. No Android types are used here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cydarex.Stubs;

namespace Xamarin.Forms.Platform.Android
{
    public static class TextScreen
    {
        /// <summary>The open popup pages, the top one last (set by the Rg.Plugins.Popup stand-in).</summary>
        public static Func<IReadOnlyList<Page>> PopupStack { get; set; }

        /// <summary>The page a person sees: top popup, else top modal page, else MainPage (a NavigationPage's top page).</summary>
        public static Page CurrentPage => UiThread.Invoke(() => TopPage());

        static Page TopPage()
        {
            var popup = PopupStack?.Invoke()?.LastOrDefault();
            if (popup != null)
                return popup;
            var app = Application.Current;
            var page = app?.ModalStack.LastOrDefault() ?? app?.MainPage;
            while (page is NavigationPage nav && nav.CurrentPage != null)
                page = nav.CurrentPage;
            return page;
        }

        /// <summary>What Android's back button does (the activity calls this): the top modal page or MainPage handles it;
        /// false when the press is left to the activity (which would close the app).</summary>
        public static bool SendBackButtonPressed() => UiThread.Invoke(() =>
        {
            var app = Application.Current;
            var root = app?.ModalStack.LastOrDefault() ?? app?.MainPage;
            return root?.SendBackButtonPressed() ?? false;
        });

        // ------------------------------------------------------------------ rendering

        /// <summary>The screen as text: the page title, the open dialog, then each visible element in tree order.</summary>
        public static string Render() => UiThread.Invoke(() =>
        {
            var names = new ResourceNames();
            var sb = new StringBuilder();
            var page = TopPage();
            sb.AppendLine("== " + (page == null ? "(no page)" : string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : page.Title) + " ==");
            var dialog = StandInConsole.TopDialog;
            if (dialog != null)
            {
                sb.AppendLine("+-- dialog" + (string.IsNullOrEmpty(dialog.Title) ? "" : ": " + dialog.Title));
                if (!string.IsNullOrEmpty(dialog.Message))
                    sb.AppendLine("| " + OneLine(dialog.Message));
                if (dialog.TakesInput)
                    sb.AppendLine($"| [input \"{dialog.InputPlaceholder}\": {dialog.Text}]");
                sb.AppendLine("| " + string.Join("  ", dialog.Options.Select(o => "[" + o + "]")));
                sb.AppendLine("+--");
            }
            if (page != null)
                foreach (var line in Lines(page, names))
                    sb.AppendLine(line);
            return sb.ToString();
        });

        static List<string> Lines(Element root, ResourceNames names)
        {
            var lines = new List<string>();
            Walk(root, lines, names);
            return lines;
        }

        static void Walk(Element element, List<string> lines, ResourceNames names)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var own = Describe(element, names);
            if (own == "")
                return;
            if (own != null)
            {
                lines.Add((Reacts(element) && !(element is CommandView || element is InputView || element is Switch) ? "> " : "") + own);
                return;
            }
            if (element is ItemsView items)
            {
                var realized = items.RealizedItems.Select(r => r.View).ToList();
                foreach (var child in items.LogicalChildren)
                {
                    if (!realized.Contains(child))
                    {
                        Walk(child, lines, names);
                        continue;
                    }
                    var itemLines = Lines(child, names).Select(l => l.StartsWith("> ") ? l.Substring(2) : l).Where(l => l.Length > 0);
                    lines.Add("  * " + string.Join(" | ", itemLines));
                }
                return;
            }
            foreach (var child in element.LogicalChildren.ToList())
                Walk(child, lines, names);
        }

        /// <summary>The line of a leaf element (null for containers).</summary>
        static string Describe(Element element, ResourceNames names)
        {
            switch (element)
            {
                case Label label:
                    var text = names.Glyphs(LabelText(label));
                    return string.IsNullOrWhiteSpace(text) ? "" : OneLine(text);
                case Button button:
                    return $"[Button{Disabled(button)}: {OneLine(button.Text ?? button.StyleId ?? "")}]";
                case ImageButton imageButton:
                    return $"[ImageButton{Disabled(imageButton)}: {imageButton.StyleId ?? imageButton.Source?.Describe() ?? ""}]";
                case InputView input:
                    var kind = input.GetType().Name;
                    var label2 = string.Join(" ", new[] { input.StyleId, input.Placeholder != null ? "\"" + input.Placeholder + "\"" : null }.Where(s => s != null));
                    return $"[{kind}{Disabled(input)} {label2}: {input.Text}]";
                case Switch toggle:
                    return $"[Switch{Disabled(toggle)} {toggle.StyleId}: {(toggle.IsToggled ? "on" : "off")}]";
                case Image image:
                    return image.Source == null || image.Source.IsEmpty ? "" : "[image " + image.Source.Describe() + "]";
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "[busy]" : "";
                case BoxView _:
                    return "";
                default:
                    return null;
            }
        }

        static string Disabled(VisualElement element) => element.IsEnabled ? "" : " (disabled)";

        static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static string OneLine(string text) => text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();

        /// <summary>Glyph strings and styles named by their resource keys, so that icons read as [Back] or [BackIconFont].</summary>
        sealed class ResourceNames
        {
            readonly Dictionary<string, string> glyphs = new Dictionary<string, string>();
            readonly Dictionary<Style, string> styles = new Dictionary<Style, string>();

            public ResourceNames()
            {
                if (Application.Current != null)
                    Collect(Application.Current.Resources, 0);
            }

            void Collect(ResourceDictionary dictionary, int depth)
            {
                if (depth > 10)
                    return;
                foreach (var pair in dictionary)
                {
                    if (pair.Value is string s && s.Length > 0 && s.All(IsPrivateUse) && !glyphs.ContainsKey(s))
                        glyphs[s] = pair.Key;
                    else if (pair.Value is Style style && !styles.ContainsKey(style) && !pair.Key.Contains('.'))
                        styles[style] = pair.Key;
                }
                foreach (var merged in dictionary.MergedDictionaries)
                    Collect(merged, depth + 1);
            }

            static bool IsPrivateUse(char c) => c >= '\uE000' && c <= '\uF8FF';

            public string Glyphs(string text)
            {
                if (string.IsNullOrEmpty(text) || !text.Any(IsPrivateUse))
                    return text;
                if (glyphs.TryGetValue(text, out var whole))
                    return "[" + whole + "]";
                return string.Concat(text.Select(c => !IsPrivateUse(c) ? c.ToString() : glyphs.TryGetValue(c.ToString(), out var k) ? "[" + k + "]" : "[icon]"));
            }

            public string StyleKey(Style style)
            {
                for (var s = style; s != null; s = s.BasedOn)
                    if (styles.TryGetValue(s, out var key))
                        return key;
                return null;
            }
        }

        // ------------------------------------------------------------------ finding elements

        static IEnumerable<Element> Visible(Element root)
        {
            if (root is VisualElement v && !v.IsVisible)
                yield break;
            yield return root;
            foreach (var child in root.LogicalChildren.ToList())
                foreach (var e in Visible(child))
                    yield return e;
        }

        /// <summary>The names a person could use for an element: its text, x:Name, automation id, placeholder, icon name.</summary>
        static IEnumerable<string> NamesOf(Element element, ResourceNames names)
        {
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        yield return OneLine(text);
                        yield return OneLine(names.Glyphs(text)).Trim('[', ']');
                    }
                    if (names.StyleKey(label.Style) is string key)
                        yield return key;
                    break;
                case Button button when button.Text != null:
                    yield return OneLine(button.Text);
                    break;
                case InputView input when input.Placeholder != null:
                    yield return input.Placeholder;
                    break;
                case ImageButton imageButton when imageButton.Source != null:
                    yield return imageButton.Source.Describe();
                    break;
                case Image image when image.Source != null:
                    yield return image.Source.Describe();
                    break;
            }
            if (element.StyleId != null)
                yield return element.StyleId;
            if (element.AutomationId != null)
                yield return element.AutomationId;
            if (element.ClassId != null)
                yield return element.ClassId;
        }

        static Element Find(Element root, string name, Func<Element, bool> filter, ResourceNames names)
        {
            var candidates = Visible(root).Where(filter)
                .Select(e => (element: e, names: NamesOf(e, names).Where(n => !string.IsNullOrEmpty(n)).ToList()))
                .Where(c => c.names.Count > 0).ToList();
            var tiers = new Func<string, bool>[]
            {
                n => n == name,
                n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase),
                n => n.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0,
            };
            foreach (var tier in tiers)
            {
                var matches = candidates.Where(c => c.names.Any(tier)).Select(c => c.element).ToList();
                if (matches.Count > 0)
                    return matches.FirstOrDefault(Reacts) ?? matches[0];
            }
            return null;
        }

        static string VisibleNames(Page page, ResourceNames names) =>
            string.Join(", ", Visible(page).SelectMany(e => NamesOf(e, names)).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().Select(n => "'" + n + "'"));

        // ------------------------------------------------------------------ actions

        /// <summary>A person's tap on the element whose text, x:Name, automation id or placeholder is the argument (exact,
        /// then ignoring case, then contained); the open dialog's options come first. Returns what was done.</summary>
        public static string Tap(string textOrName) => UiThread.Invoke(() =>
        {
            var dialog = StandInConsole.TopDialog;
            if (dialog != null)
            {
                var option = dialog.Options.FirstOrDefault(o => o == textOrName)
                             ?? dialog.Options.FirstOrDefault(o => string.Equals(o, textOrName, StringComparison.OrdinalIgnoreCase))
                             ?? dialog.Options.FirstOrDefault(o => o.IndexOf(textOrName, StringComparison.OrdinalIgnoreCase) >= 0);
                if (option != null)
                {
                    dialog.Choose(option);
                    return "chose [" + option + "] in the dialog";
                }
            }
            // When a dialog is open but none of its options matches the name, the tap goes on to
            // the page beneath it, unlike on Android, where an open dialog is modal and keeps
            // touches from reaching the views behind it.
            var page = TopPage() ?? throw new InvalidOperationException("There is no page to tap on");
            var names = new ResourceNames();
            var element = Find(page, textOrName, e => e is VisualElement, names)
                          ?? throw new InvalidOperationException($"Nothing named '{textOrName}' to tap on {page.GetType().Name}. Visible: {VisibleNames(page, names)}");
            return Perform(element);
        });

        /// <summary>A person's long press on the element named as for Tap: the nearest view (it or an ancestor) with a
        /// Xamarin.CommunityToolkit TouchEffect long-press command runs it.</summary>
        public static string LongPress(string textOrName) => UiThread.Invoke(() =>
        {
            var page = TopPage() ?? throw new InvalidOperationException("There is no page to press on");
            var names = new ResourceNames();
            var element = Find(page, textOrName, e => e is VisualElement, names)
                          ?? throw new InvalidOperationException($"Nothing named '{textOrName}' to press on {page.GetType().Name}. Visible: {VisibleNames(page, names)}");
            for (var e = element; e != null && !(e is Page); e = e.Parent)
                if (e.GetValue(CommunityToolkit.Effects.TouchEffect.LongPressCommandProperty) is System.Windows.Input.ICommand command)
                {
                    var parameter = e.GetValue(CommunityToolkit.Effects.TouchEffect.LongPressCommandParameterProperty);
                    if (command.CanExecute(parameter))
                        command.Execute(parameter);
                    return "long-pressed " + textOrName;
                }
            return "long-pressed " + textOrName + ": nothing reacts to it";
        });

        /// <summary>Whether a tap on the element would do something.</summary>
        static bool Reacts(Element element)
        {
            if (element is CommandView || element is Switch || element is InputView)
                return ((VisualElement)element).IsEnabled;
            var target = RecognizerHost(element, out _);
            if (target != null)
                return target.IsEnabled && !target.InputTransparent;
            return ItemOf(element, out _, out _) != null;
        }

        /// <summary>The nearest view (the element or an ancestor) that carries tap gesture recognizers; stops at an item root.</summary>
        static View RecognizerHost(Element element, out Element itemRoot)
        {
            ItemOf(element, out _, out itemRoot);
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return view;
                if (e == itemRoot)
                    break;
            }
            return null;
        }

        /// <summary>The items view whose realized item contains the element.</summary>
        static ItemsView ItemOf(Element element, out object item, out Element itemRoot)
        {
            for (var e = element; e?.Parent != null; e = e.Parent)
                if (e.Parent is ItemsView items)
                {
                    var found = items.RealizedItems.FirstOrDefault(r => r.View == e);
                    if (found.View != null)
                    {
                        item = found.Item;
                        itemRoot = e;
                        return items;
                    }
                }
            item = null;
            itemRoot = null;
            return null;
        }

        static string Perform(Element element)
        {
            var what = element.GetType().Name + " '" + (NamesOf(element, new ResourceNames()).FirstOrDefault() ?? "") + "'";
            switch (element)
            {
                case CommandView button:
                    if (!button.IsEnabled)
                        return "tapped " + what + ": it is disabled";
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return "tapped " + what;
                case Switch toggle:
                    if (!toggle.IsEnabled)
                        return "tapped " + what + ": it is disabled";
                    toggle.IsToggled = !toggle.IsToggled;
                    return "toggled " + what + (toggle.IsToggled ? " on" : " off");
                case InputView input:
                    input.Focus();
                    return "focused " + what;
            }
            var host = RecognizerHost(element, out _);
            if (host != null)
            {
                if (!host.IsEnabled || host.InputTransparent)
                    return "tapped " + what + ": it is disabled";
                foreach (var recognizer in host.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    recognizer.SendTapped(host);
                return "tapped " + what;
            }
            var items = ItemOf(element, out var item, out var root);
            if (items != null)
            {
                if (root is Cell cell)
                    cell.SendTapped();
                items.SendItemTapped(item);
                return "tapped item " + (item?.ToString() ?? "") + " of " + items.GetType().Name;
            }
            return "tapped " + what + ": nothing reacts to it";
        }

        /// <summary>Types text into the Entry/Editor/SearchBar named by x:Name or placeholder (or into the open prompt), key
        /// by key, as a person would: the field is focused, cleared, each character added, then left.</summary>
        public static string Type(string nameOrPlaceholder, string text) => UiThread.Invoke(() =>
        {
            var dialog = StandInConsole.TopDialog;
            var page = TopPage();
            var names = new ResourceNames();
            var input = page == null ? null : Find(page, nameOrPlaceholder, e => e is InputView, names) as InputView ?? CaptionedInput(page, nameOrPlaceholder);
            if (dialog != null && dialog.TakesInput &&
                (input == null || string.Equals(nameOrPlaceholder, dialog.InputPlaceholder, StringComparison.OrdinalIgnoreCase) || nameOrPlaceholder == "input"))
            {
                dialog.Text = text;
                return "typed into the dialog's input";
            }
            if (input == null)
                throw new InvalidOperationException($"No field named '{nameOrPlaceholder}' on {page?.GetType().Name}");
            if (!input.IsEnabled || input.IsReadOnly)
                return input.GetType().Name + " '" + nameOrPlaceholder + "' is not editable";
            input.Focus();
            if (!string.IsNullOrEmpty(input.Text))
                input.Text = "";
            foreach (var c in text ?? "")
                if ((input.Text?.Length ?? 0) < input.MaxLength)
                    input.Text = (input.Text ?? "") + c;
            input.Unfocus();
            return "typed into " + input.GetType().Name + " '" + nameOrPlaceholder + "'";
        });

        /// <summary>The field a label names, as a person reads a form: the first input after a label with that text.</summary>
        static InputView CaptionedInput(Page page, string caption)
        {
            var captions = new List<string>();
            foreach (var element in Visible(page))
            {
                if (element is Label label && LabelText(label) is string text)
                    captions.Add(OneLine(text).Trim());
                else if (element is InputView input)
                {
                    if (captions.Any(c => string.Equals(c, caption, StringComparison.OrdinalIgnoreCase)))
                        return input;
                    captions.Clear();
                }
            }
            return null;
        }

        /// <summary>Pull-to-refresh on the first visible RefreshView (or pull-to-refresh ListView), or the one whose x:Name
        /// or content matches.</summary>
        public static string Refresh(string nameOrText = null) => UiThread.Invoke(() =>
        {
            var page = TopPage() ?? throw new InvalidOperationException("There is no page");
            var names = new ResourceNames();
            var candidates = Visible(page).Where(e => e is RefreshView || e is ListView list && list.IsPullToRefreshEnabled).ToList();
            if (nameOrText != null)
                candidates = candidates.Where(c => NamesOf(c, names).Contains(nameOrText) || Find(c, nameOrText, e => true, names) != null).ToList();
            switch (candidates.FirstOrDefault())
            {
                case RefreshView refresh:
                    if (!refresh.IsEnabled)
                        return "the RefreshView is disabled";
                    refresh.IsRefreshing = true;
                    return "pulled to refresh";
                case ListView list:
                    list.SendRefreshing();
                    return "pulled to refresh";
                default:
                    throw new InvalidOperationException("Nothing to pull to refresh on " + page.GetType().Name);
            }
        });

        /// <summary>A person's swipe on the first visible card carousel (PanCardView), or the one whose x:Name or content
        /// matches: "left" brings the next card, "right" the previous one.</summary>
        public static string Swipe(string direction, string nameOrText = null) => UiThread.Invoke(() =>
        {
            var page = TopPage() ?? throw new InvalidOperationException("There is no page");
            var names = new ResourceNames();
            var cards = Visible(page).OfType<PanCardView.CardsView>()
                .FirstOrDefault(c => nameOrText == null || NamesOf(c, names).Contains(nameOrText) || Find(c, nameOrText, e => true, names) != null)
                ?? throw new InvalidOperationException("Nothing to swipe on " + page.GetType().Name);
            cards.SelectedIndex += direction == "right" ? -1 : 1;
            return $"swiped {direction}: card {cards.SelectedIndex + 1} of {cards.ItemsCount}";
        });

        /// <summary>The element a person would tap for this name (for tests that need to look closer).</summary>
        public static Element Find(string textOrName) => UiThread.Invoke(() =>
        {
            var page = TopPage();
            return page == null ? null : Find(page, textOrName, e => true, new ResourceNames());
        });

        /// <summary>Runs one command line — "tap X", "hold X" (long press), "type X: text" (or "type X text"), "refresh [X]", "swipe [left|right] [X]", "screen" — and returns
        /// what happened followed by the screen. "back" and "quit" belong to the host (the activity).</summary>
        public static string Execute(string commandLine)
        {
            var line = (commandLine ?? "").Trim();
            int space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string result;
            try
            {
                switch (verb)
                {
                    case "tap":
                        result = Tap(rest);
                        break;
                    case "type":
                        int colon = rest.IndexOf(':');
                        int split = colon >= 0 ? colon : rest.IndexOf(' ');
                        if (split < 0)
                            throw new InvalidOperationException("usage: type <x:Name or placeholder>: <text>");
                        result = Type(rest.Substring(0, split).Trim(), rest.Substring(split + 1).TrimStart());
                        break;
                    case "hold":
                        result = LongPress(rest);
                        break;
                    case "refresh":
                        result = Refresh(rest.Length == 0 ? null : rest);
                        break;
                    case "swipe":
                        var parts = rest.Split(' ', 2);
                        bool hasDirection = parts[0] == "left" || parts[0] == "right";
                        result = Swipe(hasDirection ? parts[0] : "left", hasDirection ? (parts.Length > 1 ? parts[1] : null) : (rest.Length == 0 ? null : rest));
                        break;
                    case "":
                    case "screen":
                        result = null;
                        break;
                    default:
                        result = "unknown command: " + verb + " (tap, hold, type, refresh, swipe, screen, back, quit)";
                        break;
                }
            }
            catch (InvalidOperationException ex)
            {
                result = ex.Message;
            }
            return (result == null ? "" : result + Environment.NewLine) + Render();
        }
    }
}
