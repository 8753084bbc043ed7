using System.Net.Http.Headers;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.Builder;
using System.Net.Http.Json;
using MelveNex.AdminApp.Services;
using MelveNex.AdminApp.ViewModels;
using PhoneHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveNex.AdminApp.Tests;

/// <summary>
/// The portal stand-in on a free loopback port, and the app started against it on the phone
/// stand-in, whose dialogs take their answers from Answers and print to Screen.
/// </summary>
public sealed class AppHarness : IAsyncDisposable
{
    private readonly WebApplication _portal;
    private readonly string _statePath = Path.Combine(Path.GetTempPath(), $"melvenex-test-{Guid.NewGuid()}.json");

    public Queue<string> Answers { get; } = new();
    public StringWriter Screen { get; private set; } = new();
    public Phone Phone { get; private set; } = null!;
    public string PortalUrl { get; }

    private AppHarness(WebApplication portal)
    {
        _portal = portal;
        PortalUrl = portal.Urls.First();
        Environment.SetEnvironmentVariable("MELVENEX_API_URL", PortalUrl);
        Environment.SetEnvironmentVariable("MELVENEX_ADMIN_URL", PortalUrl);
        Start();
    }

    public static async Task<AppHarness> StartAsync()
    {
        var portal = Portal.Create(["--urls", "http://127.0.0.1:0"]);
        await portal.StartAsync();
        return new AppHarness(portal);
    }

    public static async Task<AppHarness> SignedInAsync()
    {
        var app = await StartAsync();
        await app.SignInAsync("admin", "admin123");
        return app;
    }

    /// <summary>
    /// Starts the app again on the same device state, as a phone restart does.
    /// </summary>
    public async Task RestartAsync()
    {
        await StopAsync();
        Start();
    }

    private void Start()
    {
        Screen = new StringWriter();
        Phone = new Phone(_statePath, () => Answers.TryDequeue(out var answer) ? answer : null, Screen);
    }

    public T Service<T>() where T : notnull =>
        Application.Current!.Handler!.MauiContext!.Services.GetRequiredService<T>();

    public Shell Shell => (Shell)Phone.Window.Page!;

    public LoginViewModel Login => (LoginViewModel)Phone.Window.Page!.BindingContext;

    public async Task SignInAsync(string username, string password, bool rememberMe = false)
    {
        Login.Username = username;
        Login.Password = password;
        Login.RememberMe = rememberMe;
        await Login.LoginCommand.ExecuteAsync(null);
        await SettleAsync();
    }

    /// <summary>
    /// Waits for the loads that the shown page has started.
    /// </summary>
    public async Task SettleAsync()
    {
        var viewModel = Phone.CurrentPage.BindingContext;
        foreach (var command in viewModel?.GetType().GetProperties().Select(p => p.GetValue(viewModel)).OfType<IAsyncRelayCommand>() ?? [])
            await (command.ExecutionTask ?? Task.CompletedTask);
    }

    /// <summary>
    /// Switches tabs and waits for the loads the shown page starts.
    /// </summary>
    public async Task<T> OpenTabAsync<T>(string route)
    {
        await SettleAsync();
        await Shell.GoToAsync($"//{route}");
        await SettleAsync();
        return (T)Phone.CurrentPage.BindingContext;
    }

    /// <summary>
    /// Calls the portal as another account, as that account's own app would.
    /// </summary>
    public async Task<HttpResponseMessage> AsAccountAsync(string username, string password, string path, object body)
    {
        using var http = new HttpClient { BaseAddress = new Uri(PortalUrl) };
        var login = await http.PostAsJsonAsync("/api/auth/login", new { usernameOrEmail = username, password });
        var token = (await login.Content.ReadFromJsonAsync<LoginResponse>())!.Token;
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return await http.PostAsJsonAsync(path, body);
    }

    public static async Task WaitForAsync(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }

    public Task StopPortalAsync() => _portal.StopAsync();

    private async Task StopAsync()
    {
        await SettleAsync();
        Service<NotificationService>().StopPolling();
        Service<ChatViewModel>().OnDisappearing();
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync();
        await _portal.DisposeAsync();
        File.Delete(_statePath);
    }
}
