// Stand-in for the phone and its MAUI platform, which can't be had here (no MAUI workload can be
// installed): it backs the device APIs the app calls, starts the app as the platform does, gives
// the shown pages stand-in handlers, sends them Appearing and Disappearing, and answers the app's
// dialogs from an input (the console, or a test's own answers). Screen.cs shows the pages as text.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using MelveNex.AdminApp;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;
using Plugin.Fingerprint;

namespace PhoneHost;

public class Phone
{
    private readonly Func<string?> _readAnswer;
    private readonly TextWriter _out;
    private readonly IMauiContext _context;
    private Page? _shown;
    private int _openDialogs;

    public Window Window { get; }
    public DeviceConnectivity Connectivity { get; } = new();
    public bool IsDialogOpen => _openDialogs > 0;

    /// <summary>
    /// Starts the app with the device state kept in the JSON file at statePath.
    /// </summary>
    public Phone(string statePath, Func<string?> readAnswer, TextWriter output)
    {
        _readAnswer = readAnswer;
        _out = output;
        DispatcherProvider.SetCurrent(new InlineDispatcher());
        var mauiApp = MauiProgram.CreateMauiApp();

        var storage = new DeviceStorage(statePath);
        SetDevice(typeof(Preferences), "SetDefault", storage);
        SetDevice(typeof(SecureStorage), "SetDefault", storage.Secure);
        SetDevice(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Connectivity);
        SetDevice(typeof(Clipboard), "SetDefault", new DeviceClipboard());
        SetDevice(typeof(Launcher), "SetDefault", new DeviceLauncher(output));
        CrossFingerprint.Current.Scan = request =>
            Ask($"FINGERPRINT {request.Title}: {request.Reason}\nDoes the touch match? (yes/no)")?.Trim().ToLowerInvariant() is "y" or "yes";

        _context = new MauiContext(new PhoneServices(mauiApp.Services, this));
        var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        app.Handler = new ElementStandIn(_context);
        Window = (Window)((IApplication)app).CreateWindow(null);
        Window.Handler = new ElementStandIn(_context);
        Window.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(Window.Page)) ShowCurrentPage();
        };
        ShowCurrentPage();
    }

    private static void SetDevice(Type api, string setter, object implementation) =>
        api.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);

    /// <summary>
    /// The page on screen: the window's page, or in the tabs the shown tab's top page.
    /// </summary>
    public Page CurrentPage => Window.Page is Shell shell ? shell.CurrentPage : Window.Page!;

    /// <summary>
    /// Realizes the page on screen as the platform does and sends Appearing and Disappearing when
    /// it changes.
    /// </summary>
    public void ShowCurrentPage()
    {
        lock (this)
        {
            Realize(Window.Page!);
            if (Window.Page is Shell shell)
                Realize((Page)((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent());
            var page = CurrentPage;
            Realize(page);
            if (page == _shown) return;

            var previous = _shown;
            _shown = page;
            (previous as IPageController)?.SendDisappearing();
            ((IPageController)page).SendAppearing();
        }
    }

    private void Realize(Page page)
    {
        if (page.Handler != null) return;
        page.Handler = new PageStandIn(_context);
        if (page is Shell shell)
            shell.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Shell.CurrentState)) ShowCurrentPage();
            };
    }

    private string? Ask(string question)
    {
        Interlocked.Increment(ref _openDialogs);
        try
        {
            _out.WriteLine(question);
            return _readAnswer();
        }
        finally
        {
            Interlocked.Decrement(ref _openDialogs);
        }
    }

    private Task<bool> Alert(Page page, AlertArguments alert)
    {
        var text = $"ALERT {alert.Title}\n{alert.Message}";
        bool result;
        if (alert.Accept == null)
        {
            _out.WriteLine($"{text}\n[{alert.Cancel}]");
            result = false;
        }
        else
        {
            var answer = Ask($"{text}\n[{alert.Accept}] [{alert.Cancel}]")?.Trim();
            result = string.Equals(answer, alert.Accept, StringComparison.OrdinalIgnoreCase);
        }
        alert.SetResult(result);
        return Task.FromResult(result);
    }

    private Task<string> ActionSheet(Page page, ActionSheetArguments sheet)
    {
        var choices = sheet.Buttons.Prepend(sheet.Destruction).Append(sheet.Cancel).Where(c => c != null).ToList();
        var answer = Ask($"CHOOSE {sheet.Title}\n" + string.Join("\n", choices.Select(c => $"[{c}]")))?.Trim();
        var result = choices.FirstOrDefault(c => string.Equals(c, answer, StringComparison.OrdinalIgnoreCase)) ?? sheet.Cancel;
        sheet.SetResult(result);
        return Task.FromResult(result);
    }

    private Task<string> Prompt(Page page, PromptArguments prompt)
    {
        // An empty answer cancels, as the prompt's cancel button does.
        var answer = Ask($"PROMPT {prompt.Title}\n{prompt.Message}\n(an empty line is [{prompt.Cancel}])");
        var result = string.IsNullOrEmpty(answer) ? null : answer;
        prompt.SetResult(result!);
        return Task.FromResult(result!);
    }

    /// <summary>
    /// The app's services, and the three dialog services the window's alert manager looks up.
    /// </summary>
    private class PhoneServices(IServiceProvider services, Phone phone) : IKeyedServiceProvider
    {
        public object? GetService(Type serviceType) => services.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => new Func<Page, AlertArguments, Task<bool>>(phone.Alert),
            "Microsoft.Maui.Controls.DisplayActionSheet" => new Func<Page, ActionSheetArguments, Task<string>>(phone.ActionSheet),
            "Microsoft.Maui.Controls.DisplayPrompt" => new Func<Page, PromptArguments, Task<string>>(phone.Prompt),
            _ => ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey)
        };

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No {serviceType} for {serviceKey}");
    }

    private class ElementStandIn : ElementHandler<IElement, object>
    {
        public ElementStandIn(IMauiContext context) : base(new PropertyMapper<IElement>()) => SetMauiContext(context);
        protected override object CreatePlatformElement() => new();
    }

    private class PageStandIn : ViewHandler<IView, object>
    {
        public PageStandIn(IMauiContext context) : base(new PropertyMapper<IView>()) => SetMauiContext(context);
        protected override object CreatePlatformView() => new();
    }
}

/// <summary>
/// The main thread: work sent to it runs at once on the calling thread, one piece at a time. Every
/// thread is told to dispatch, so that MainThread's work takes its turn too.
/// </summary>
internal class InlineDispatcher : IDispatcherProvider, IDispatcher
{
    public IDispatcher? GetForCurrentThread() => this;
    public bool IsDispatchRequired => true;

    public bool Dispatch(Action action)
    {
        lock (this) action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => action());
        return true;
    }

    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The phone stand-in has no dispatcher timer.");
}

/// <summary>
/// Preferences and SecureStorage, kept in one JSON file so that a restart keeps them.
/// </summary>
internal class DeviceStorage : IPreferences
{
    private readonly string _path;
    private readonly Dictionary<string, Dictionary<string, string>> _stores;

    public DeviceStorage(string path)
    {
        _path = path;
        _stores = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))!
            : new() { ["preferences"] = new(), ["secure"] = new() };
        Secure = new SecureStore(this);
    }

    public ISecureStorage Secure { get; }

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (_stores) return _stores["preferences"].ContainsKey(key);
    }

    public void Remove(string key, string? sharedName = null) => Change("preferences", s => s.Remove(key));

    public void Clear(string? sharedName = null) => Change("preferences", s => s.Clear());

    public void Set<T>(string key, T value, string? sharedName = null) =>
        Change("preferences", s => s[key] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_stores)
        {
            return _stores["preferences"].TryGetValue(key, out var value)
                ? (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
        }
    }

    private void Change(string store, Action<Dictionary<string, string>> change)
    {
        lock (_stores)
        {
            change(_stores[store]);
            // Written whole and then moved, so a reader never sees half a file.
            File.WriteAllText(_path + ".tmp", JsonSerializer.Serialize(_stores));
            File.Move(_path + ".tmp", _path, overwrite: true);
        }
    }

    private class SecureStore(DeviceStorage storage) : ISecureStorage
    {
        public Task<string?> GetAsync(string key)
        {
            lock (storage._stores) return Task.FromResult(storage._stores["secure"].GetValueOrDefault(key));
        }

        public Task SetAsync(string key, string value)
        {
            storage.Change("secure", s => s[key] = value);
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            var removed = false;
            storage.Change("secure", s => removed = s.Remove(key));
            return removed;
        }

        public void RemoveAll() => storage.Change("secure", s => s.Clear());
    }
}

/// <summary>
/// The network: Internet until a test sets another access.
/// </summary>
public class DeviceConnectivity : IConnectivity
{
    public NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.WiFi];

    public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged
    {
        add { }
        remove { }
    }
}

internal class DeviceClipboard : IClipboard
{
    private string? _text;

    public bool HasText => !string.IsNullOrEmpty(_text);

    public Task SetTextAsync(string? text)
    {
        _text = text;
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_text);

    public event EventHandler<EventArgs>? ClipboardContentChanged
    {
        add { }
        remove { }
    }
}

/// <summary>
/// Prints each address the app asks to open.
/// </summary>
internal class DeviceLauncher(TextWriter output) : ILauncher
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    public Task<bool> OpenAsync(Uri uri)
    {
        output.WriteLine($"OPEN {uri}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        output.WriteLine($"OPEN {request.File?.FullPath}");
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}
