/*
 * View model that holds an email, a version and a data string and builds a support address from
 * them, adding each non-empty value as an escaped query parameter.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using ReactiveUI;

namespace LSS.GUI;
public class ChatWindowViewModel: ViewModelBase
{
    private string email;
    public string Email
    {
        set => email = value;
        get => email;
    }

    private string version;
    public string Version
    {
        set => version = value;
        get => version;
    }

    private string data;
    public string Data
    {
        set => data = value;
        get => data;
    }

    /// <summary>
    /// The first parameter added is preceded by '?' and each later one by '&amp;'. For example,
    /// email "a b" and version "1.0" give "?email=a%20b&amp;version=1.0", and with all three values
    /// empty the base address comes back unchanged.
    /// </summary>
    public string Address
    {
        get
        {
            string address = "https://support.example/functions/brevo/swsupport.php";

            char separator = '?';

            if (!String.IsNullOrEmpty(email))
            {
                // Uri.EscapeDataString percent-encodes characters such as '&', '=' and spaces, so
                // a value cannot break the query into extra parameters.
                address += separator + $"email={Uri.EscapeDataString(email)}";
                separator = '&';
            }

            if (!String.IsNullOrEmpty(version))
            {
                address += separator + $"version={Uri.EscapeDataString(version)}";
                separator = '&';
            }

            if (!String.IsNullOrEmpty(Data))
            {
                address += separator + $"data={Uri.EscapeDataString(Data)}";
                separator = '&';
            }

            return address;
        }
    }
}
