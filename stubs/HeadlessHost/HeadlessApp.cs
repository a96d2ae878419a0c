// Stand-in for the WinUI head and the screen: starts the real MauiProgram, App and shells as the
// head's OnLaunched does, makes shown pages appear as a platform does, takes typed commands and
// prints the screen as text.
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using CalraZo;
using GhostMode.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

namespace HeadlessHost;

public sealed class HeadlessApp
{
    private static readonly TimeSpan WorkTimeout = TimeSpan.FromSeconds(30);
    private static readonly MethodInfo SendTapped =
        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>
    /// MAUI keeps its dispatcher and main thread in statics, so one UI thread serves the process.
    /// </summary>
    public static UiThread Ui { get; } = new();

    private Page? _appearedPage;

    public ConsoleLauncher Launcher { get; } = new();
    public ConsoleClipboard Clipboard { get; } = new();
    public Window Window { get; private set; } = null!;

    public HeadlessApp(string dataDir) => PlatformServices.Install(dataDir, Launcher, Clipboard);

    /// <summary>
    /// Does what the WinUI head's OnLaunched does, then waits until App has left its blank page.
    /// </summary>
    public string Start()
    {
        Ui.Invoke(() =>
        {
            var mauiApp = MauiProgram.CreateMauiApp();
            var context = new MauiContext(mauiApp.Services);
            var app = (App)mauiApp.Services.GetRequiredService<IApplication>();
            Application.Current = app;
            app.Handler = new HostHandler(context);
            Window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
            Window.Handler = new HostHandler(context);
            app.TriggerNavigationIfNeeded();
            _ = MauiProgram.Services!.GetService<ITrayIconService>()?.InitializeAsync();
        });
        return Settle(() => Window.Page is not null && Window.Page.GetType() != typeof(ContentPage));
    }

    /// <summary>
    /// Runs one typed command and returns the screen once its work is done.
    /// </summary>
    public string Run(string line)
    {
        var match = Regex.Match(line.Trim(), @"^(\w+)\s*(.*)$");
        var (verb, rest) = (match.Groups[1].Value, match.Groups[2].Value.Trim());
        var error = Ui.Invoke(() => verb switch
        {
            "type" => Type(rest),
            "tap" => Tap(rest),
            "tab" => SelectTab(rest),
            "show" => null,
            _ => $"Unknown command '{verb}'. Commands: type NAME TEXT, tap NAME, tap \"TEXT\" [#N], tab TITLE, show, quit."
        });
        return error is null ? Settle() : error + Environment.NewLine;
    }

    /// <summary>
    /// The page the user sees: the window's page, or the shown tab's page of a shell, which the
    /// shell creates on demand as its platform renderer would.
    /// </summary>
    public Page? CurrentPage => Window.Page is Shell shell
        ? (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent()
        : Window.Page;

    private string Settle(Func<bool>? done = null)
    {
        Ui.WaitIdle(WorkTimeout, done);
        Ui.Invoke(() =>
        {
            if (CurrentPage is { } page && page != _appearedPage)
            {
                _appearedPage?.SendDisappearing();
                _appearedPage = page;
                page.SendAppearing();
            }
        });
        Ui.WaitIdle(WorkTimeout);
        return Ui.Invoke(Render);
    }

    private string? Type(string rest)
    {
        var parts = rest.Split(' ', 2);
        var entry = Views().OfType<Entry>().FirstOrDefault(e => e.StyleId == parts[0]);
        if (entry is null) return $"No entry named '{parts[0]}'.";
        entry.Text = parts.Length > 1 ? parts[1] : string.Empty;
        return null;
    }

    /// <summary>
    /// Taps a button or a view with a tap gesture, found by x:Name or by its text; #N picks the
    /// Nth of several.
    /// </summary>
    private string? Tap(string rest)
    {
        var match = Regex.Match(rest, @"^(?:""(?<text>[^""]*)""|(?<name>\S+))(?:\s+#(?<n>\d+))?$");
        var (name, text) = (match.Groups["name"].Value, match.Groups["text"].Value);
        var index = match.Groups["n"].Success ? int.Parse(match.Groups["n"].Value) - 1 : 0;
        var target = Views()
            .Where(v => v is Button || v is View { GestureRecognizers.Count: > 0 })
            .Where(v => match.Groups["name"].Success ? v.StyleId == name : TextOf(v).Contains(text))
            .ElementAtOrDefault(index);
        switch (target)
        {
            case null: return $"Nothing to tap for '{rest}'.";
            case { IsEnabled: false }: return $"Disabled: {rest}";
            case Button button: button.SendClicked(); break;
            case View view:
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    SendTapped.Invoke(tap, [view, null]);
                break;
        }
        return null;
    }

    private string? SelectTab(string title)
    {
        var section = (Window.Page as Shell)?.CurrentItem?.Items.FirstOrDefault(s => s.Title == title);
        if (section is null) return $"No tab '{title}'.";
        ((Shell)Window.Page!).CurrentItem.CurrentItem = section;
        return null;
    }

    /// <summary>
    /// The visible views of the current page in order.
    /// </summary>
    private IEnumerable<VisualElement> Views() => Walk(CurrentPage).Select(v => v.View);

    private static IEnumerable<(VisualElement View, int Depth)> Walk(IVisualTreeElement? element, int depth = 0)
    {
        if (element is VisualElement { IsVisible: false }) yield break;
        if (element is VisualElement visual) yield return (visual, depth);
        foreach (var child in element?.GetVisualChildren() ?? [])
            foreach (var item in Walk(child, element is Border ? depth + 1 : depth))
                yield return item;
    }

    private static string TextOf(VisualElement view) => view switch
    {
        Button button => button.Text ?? string.Empty,
        Label label => label.Text ?? string.Empty,
        _ => string.Join(" ", Walk(view).Select(v => v.View).OfType<Label>().Select(l => l.Text))
    };

    private string Render()
    {
        var screen = new StringBuilder();
        if (Window.Page is Shell shell)
        {
            var tabs = shell.CurrentItem?.Items.Where(s => !string.IsNullOrEmpty(s.Title))
                .Select(s => s == shell.CurrentItem.CurrentItem ? $"[{s.Title}]" : s.Title);
            screen.AppendLine($"== {shell.GetType().Name} {string.Join(" | ", tabs ?? [])}");
        }
        screen.AppendLine($"-- {CurrentPage?.Title ?? CurrentPage?.GetType().Name}");
        foreach (var (view, depth) in Walk(CurrentPage))
        {
            var name = string.IsNullOrEmpty(view.StyleId) ? "" : $" {view.StyleId}";
            var tap = view is View { GestureRecognizers.Count: > 0 } && view is not Layout ? " (tap)" : "";
            var disabled = view.IsEnabled || tap.Length == 0 && view is not Button ? "" : " (disabled)";
            var line = view switch
            {
                Label { Text.Length: > 0 } label => $"{label.Text}{tap}{disabled}",
                Entry entry => $"[entry{name}] {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}",
                Button button => $"[button{name}] {button.Text}{disabled}",
                ActivityIndicator { IsRunning: true } => "[busy]",
                Border => $"*{tap}{disabled}",
                _ => null
            };
            if (line is not null) screen.Append(' ', 2 * depth).AppendLine(line);
        }
        return screen.ToString();
    }

    /// <summary>
    /// A handler with no platform view, carrying the MauiContext from which Shell resolves its
    /// pages through DI.
    /// </summary>
    private sealed class HostHandler : ElementHandler<IElement, object>
    {
        public HostHandler(IMauiContext context) : base(new PropertyMapper<IElement, HostHandler>()) => SetMauiContext(context);

        protected override object CreatePlatformElement() => new();
    }
}
