// Stand-in for the phone's screen and touch: prints the page that Phone shows as text after each
// action and takes one command a line (tap, type, toggle, pull, tab, back, quit).
using System.Collections;
using System.Collections.Concurrent;
using System.Text;

namespace PhoneHost;

public class Screen(Phone phone)
{
    private readonly List<string> _lines = [];
    private readonly List<Entry> _entries = [];
    private readonly List<View> _toggles = [];
    private readonly List<(string Text, Action Tap)> _targets = [];
    private RefreshView? _refresh;

    public static void Main(string[] args)
    {
        var statePath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "melvenex-phone.json");
        var input = new BlockingCollection<string?>();
        new Thread(() =>
        {
            string? line;
            while ((line = Console.ReadLine()) != null) input.Add(line);
            input.Add(null);
        }) { IsBackground = true }.Start();

        var screen = new Screen(new Phone(statePath, input.Take, Console.Out));
        Console.WriteLine("Commands: tap TEXT, type N TEXT, toggle N, pull, tab TITLE, back, quit");
        while (true)
        {
            Console.WriteLine(screen.RenderWhenSettled());
            Console.Write("> ");
            var command = input.Take()?.Trim();
            if (command == null || command == "quit") break;
            try
            {
                screen.RunAsync(command).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"error: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Waits while a dialog is open, and until the page's text has stopped changing.
    /// </summary>
    public string RenderWhenSettled()
    {
        string? last = null;
        for (int same = 0, waits = 0; same < 2 && waits < 50; waits++)
        {
            Thread.Sleep(200);
            if (phone.IsDialogOpen)
            {
                same = waits = 0;
                continue;
            }
            try
            {
                var text = Render();
                same = text == last ? same + 1 : 0;
                last = text;
            }
            catch (InvalidOperationException)
            {
                // A list changed while it was read, or the new page is not there yet; read again.
            }
        }
        return last ?? Render();
    }

    public string Render()
    {
        _lines.Clear();
        _entries.Clear();
        _toggles.Clear();
        _targets.Clear();
        _refresh = null;

        var page = phone.CurrentPage ?? throw new InvalidOperationException("No page is shown yet.");
        var header = new StringBuilder($"==== {page.Title} ====");
        if (phone.Window.Page is Shell shell)
            header.Append("   tabs: ").AppendJoin(" | ", Tabs(shell).Select(c => c.Title));
        Walk(page);
        return header.AppendLine().AppendJoin(Environment.NewLine, _lines).ToString();
    }

    private static IEnumerable<ShellContent> Tabs(Shell shell) => shell.Items.SelectMany(i => i.Items).SelectMany(s => s.Items);

    private void Walk(Element element)
    {
        if (element is VisualElement { IsVisible: false }) return;
        var start = _lines.Count;
        switch (element)
        {
            case Label label:
                if (!string.IsNullOrEmpty(label.Text)) _lines.Add(label.Text);
                break;
            case Button button:
                _lines.Add($"[{button.Text}]");
                // The tap target calls SendClicked whatever the button's IsEnabled is. On a
                // device, a disabled button takes no tap.
                _targets.Add((button.Text, button.SendClicked));
                break;
            case Entry entry:
                _entries.Add(entry);
                _lines.Add($"entry {_entries.Count}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)} ({entry.Placeholder})");
                break;
            case CheckBox checkBox:
                _toggles.Add(checkBox);
                _lines.Add($"toggle {_toggles.Count}: [{(checkBox.IsChecked ? "x" : " ")}]");
                break;
            case Switch toggle:
                _toggles.Add(toggle);
                _lines.Add($"toggle {_toggles.Count}: {(toggle.IsToggled ? "on" : "off")}");
                break;
            case BoxView box:
                // A bar: one '#' per 10 units of its height.
                if (box.HeightRequest >= 10) _lines.Add(new string('#', (int)(box.HeightRequest / 10)));
                break;
            case RefreshView refresh:
                _refresh ??= refresh;
                break;
            case ItemsView list:
                WalkItems(list, list.ItemsSource, list.ItemTemplate, item => (list as SelectableItemsView)?.SelectedItem = item);
                return;
            case ListView list:
                WalkItems(list, list.ItemsSource, list.ItemTemplate, item => list.SelectedItem = item);
                return;
        }

        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren())
            Walk((Element)child);

        // In MAUI a tap runs every TapGestureRecognizer on the view, raising each one's Tapped
        // event as well as running its Command. Here the view becomes one tap target, named by the
        // text drawn inside it, and a tap runs only the first recognizer's Command.
        if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap)
            _targets.Add((string.Join(" ", _lines.Skip(start)), () => tap.Command?.Execute(tap.CommandParameter)));
    }

    /// <summary>
    /// Draws each item through the list's template, as the platform would realize it.
    /// </summary>
    private void WalkItems(Element list, IEnumerable? items, DataTemplate? template, Action<object> select)
    {
        foreach (var item in items?.Cast<object>().ToList() ?? [])
        {
            var content = (template is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : template)?.CreateContent();
            if (content is not Element element) continue;
            element.BindingContext = item;
            element.Parent = list;

            var start = _lines.Count;
            _lines.Add("-");
            Walk(element is ViewCell cell ? cell.View : element);
            _targets.Add((string.Join(" ", _lines.Skip(start + 1)), () => select(item)));
        }
    }

    public async Task RunAsync(string command)
    {
        var (verb, rest) = command.IndexOf(' ') is var space and > 0 ? (command[..space], command[(space + 1)..]) : (command, "");
        Render();
        switch (verb)
        {
            case "tap":
                var target = _targets.FirstOrDefault(t => string.Equals(t.Text, rest, StringComparison.OrdinalIgnoreCase));
                if (target.Tap == null)
                    target = _targets.FirstOrDefault(t => t.Text.Contains(rest, StringComparison.OrdinalIgnoreCase));
                (target.Tap ?? throw new InvalidOperationException($"nothing to tap holds '{rest}'"))();
                break;
            case "type":
                var (number, text) = rest.IndexOf(' ') is var gap and > 0 ? (rest[..gap], rest[(gap + 1)..]) : (rest, "");
                _entries[int.Parse(number) - 1].Text = text;
                break;
            case "toggle":
                var view = _toggles[int.Parse(rest) - 1];
                if (view is CheckBox checkBox) checkBox.IsChecked = !checkBox.IsChecked;
                if (view is Switch toggle) toggle.IsToggled = !toggle.IsToggled;
                break;
            case "pull":
                // Only the first RefreshView drawn is pulled, and its Command runs directly
                // without IsRefreshing being set. In MAUI a pull sets IsRefreshing to true, and
                // that change is what runs the command.
                _refresh?.Command?.Execute(_refresh.CommandParameter);
                break;
            case "tab" when phone.Window.Page is Shell shell:
                var tab = Tabs(shell).First(c => string.Equals(c.Title, rest, StringComparison.OrdinalIgnoreCase));
                await shell.GoToAsync($"//{tab.Route}");
                break;
            case "back" when phone.Window.Page is Shell shell && shell.Navigation.NavigationStack.Count > 1:
                await shell.Navigation.PopAsync();
                break;
            default:
                throw new InvalidOperationException($"unknown command '{command}'");
        }
    }
}
