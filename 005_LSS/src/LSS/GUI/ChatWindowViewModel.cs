/*
 * Holds the email, version and data values for a chat window and builds the support page address
 * it loads, appending each non-empty value as an escaped query parameter.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;


namespace LSS.GUI;

public partial class ChatWindowViewModel:ViewModelBase
{ 
    public string Email { get; set; }
    public string Version { get; set; }
    public string Data { get; set; }
     
    public string Address
    {
        get
        {
            var addr = "https://support.example/functions/brevo/swsupport.php";

            // sep starts as '?' for the first parameter and becomes '&' after any is added; e.g.
            // only Version "2.1" gives base?version=2.1, and adding Email "a@b" gives
            // base?email=a%40b&version=2.1.
            char sep = '?';
            if(!string.IsNullOrEmpty(Email))
            {
                addr += $"{sep}email={Uri.EscapeDataString(Email)}";
                sep = '&';
            }
            
            if (!string.IsNullOrEmpty(Version))
            {
                addr += $"{sep}version={Uri.EscapeDataString(Version)}";
                sep = '&';
            }
            
            if(!string.IsNullOrEmpty(Data))
            {
                addr += $"{sep}data={Uri.EscapeDataString(Data)}";
                sep = '&';
            }
            
            return addr;
        }
    }
}
