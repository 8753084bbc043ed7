using Microsoft.Maui.Controls;

namespace MelveNex.AdminApp.Views;

/// <summary>
/// Main page of the Region Admin application
/// </summary>
public partial class MainPage : ContentPage
{
    /// <summary>
    /// Initializes a new instance of the MainPage class
    /// </summary>
    public MainPage()
    {
        // Builds the page from MainPage.xaml; without it, the title and label stay unset.
        InitializeComponent();
    }
}
