using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using NP.Ava.UniDock;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace LSS.GUI.Others;

public partial class AboutWindow : LSSWindow
{
    public AboutWindow()
    {
        // The base window setup runs before the XAML content is loaded.
        this.Init();
        this.InitializeComponent();
    }

    public override bool AllowSavingWindowsGeometries => false;

    public override RootDockGroup RootDockGroup => null;

    /// <summary>
    /// Completes at once with true, so the window closes with no prompt or pending work.
    /// </summary>
    protected override Task<bool> OnClosing()
    {
        return Task.FromResult(true);
    }

    public void link_Click(object sender, RoutedEventArgs e)
    {
        string url = AppContext.Info.CompanyUrl;
        if (!url.StartsWith("http://"))
        {
            if (!url.StartsWith("https://"))
            {
                url = "http://" + url;
            }
        }

        try
        {
            // Method to open URL in default web browser
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            else
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "open",
                    Arguments = url,
                    UseShellExecute = true
                });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error opening URL: " + ex.Message);
        }
    }

    public void lssRemoteLink_Click(object sender, RoutedEventArgs e)
    {
        string url = "https://www.product-site.example/remote/";
        if (!url.StartsWith("http://"))
        {
            if (!url.StartsWith("https://"))
            {
                url = "http://" + url;
            }
        }

        try
        {
            // Method to open URL in default web browser
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            else
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "open",
                    Arguments = url,
                    UseShellExecute = true
                });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error opening URL: " + ex.Message);
        }
    }

    private void okButton_OnClick(object sender, RoutedEventArgs args)
    {
        this.Close();
    }
}
