/*
 * Collects likes, dislikes, suggestions and an email address from the window's text boxes and
 * posts them, together with the product name and version, as a URL-encoded form to a URL built
 * from the application context. The server's reply is logged with its HTML line breaks turned into
 * newlines, and a modal message box reports success or failure. The window never saves its
 * geometry and takes no dock group.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using Avalonia.Interactivity;
using System.Text;
using Avalonia;
using NP.Ava.UniDock;
using Avalonia.Layout;
using FenbeRa;
using FenbeRa.SystemUtils;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace LSS.GUI.Others;

public partial class FeedbackWindow : LSSWindow
{
    // The feedback form posts to the company's site, as the about window links to it.
    string feedbackLink = "http://" + ApplicationController.GetInstance().Context.Info.CompanyUrl;

    public FeedbackWindow()
    {
        Init();
        InitializeComponent();
    }

    public override bool AllowSavingWindowsGeometries => false;

    public override RootDockGroup RootDockGroup => null;

    /// <summary>
    /// Always returns true; there is no confirmation or pending work to wait for.
    /// </summary>
    protected override async Task<bool> OnClosing()
    {

        return true;
    }

    private void OnSendFeedbackClick(object sender, RoutedEventArgs e)
    {
        string like = this.likeTextBox.Text;
        string dislike = this.dislikeTextBox.Text;
        string suggestion = this.suggestionTextBox.Text;
        string email = this.emailTextBox.Text;

         // Fired without awaiting; SendPHPRequest reads the text boxes again itself, so the values
         // read above are not passed on.
         SendPHPRequest();
    }


    /// <summary>
    /// Because the post is awaited through .Result, any network or URI failure reaches the catch
    /// below wrapped in an AggregateException.
    /// </summary>
    private async void SendPHPRequest()
    {
        try
        {
          
            HttpClient httpClient = new HttpClient();
      

                var dict = new List<KeyValuePair<string, string>>();


                dict.Add(new KeyValuePair<string, string>("software", ApplicationController.GetInstance().Context.Info.ProductName));
                dict.Add(new KeyValuePair<string, string>("version", ApplicationController.GetInstance().Context.Info.Version));

                // A null Text becomes "", so all six form fields are always sent.
                dict.Add(new KeyValuePair<string, string>("like", this.likeTextBox.Text != null? this.likeTextBox.Text : ""));
                dict.Add(new KeyValuePair<string, string>("dislike", this.dislikeTextBox.Text != null ? this.dislikeTextBox.Text : ""));
             dict.Add(new KeyValuePair<string, string>("suggestion", this.suggestionTextBox.Text != null ? this.suggestionTextBox.Text : ""));
            dict.Add(new KeyValuePair<string, string>("email", this.emailTextBox.Text != null ? this.emailTextBox.Text : ""));


            var req = new FormUrlEncodedContent(dict);
               
                var x = httpClient.PostAsync(new Uri(this.feedbackLink), req);
                // Blocks until the whole reply body has arrived.
                string res = x.Result.Content.ReadAsStringAsync().Result;

                // The reply is logged as text, e.g. "ok<br>thanks" becomes "ok\r\nthanks".
                EZLogger.Info(ReplaceBRwithNewline(res));
                Console.WriteLine(x.Result.StatusCode);
          
        }
        catch (AggregateException ex)
        {
            StringBuilder errorMessage = new StringBuilder();
            // Flatten unwraps nested aggregates so each real inner exception is logged on its own
            // line.
            foreach (var error in ex.Flatten().InnerExceptions)
            {
                errorMessage.AppendLine(error.ToString());
            }

            EZLogger.Error(errorMessage.ToString());
            this.ShowMessageBox("Can't send feedback :(. Please send us an email to info@mail.example!", "Invalid Request", MsBox.Avalonia.Enums.ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Warning);

            return;
        }

        // Reached for any HTTP reply, since PostAsync does not throw on an error status code; only
        // exceptions lead to the warning box.
        this.ShowMessageBox("Thank you for your help!", "Feedback Sent", MsBox.Avalonia.Enums.ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Success);
    }

    /// <summary>
    /// Shows a dialog owned by this window, centred on it and 300 pixels wide; async void, so
    /// callers continue without waiting for it to close.
    /// </summary>
    public async void ShowMessageBox(string message, string title, MsBox.Avalonia.Enums.ButtonEnum button, MsBox.Avalonia.Enums.Icon icon)
    {
        var messageBox = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
        {
            ContentTitle = title,
            ContentMessage = message,
            ButtonDefinitions = button,
            Icon = icon,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Width = 300,
            WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico")))
        });

        await messageBox.ShowWindowDialogAsync(this);
    }

    public string ReplaceBRwithNewline(string txtVal)
    {
        string Replace_Value;
        // The alternatives cover the usual spellings of a break tag; each match is replaced by a
        // Windows-style CRLF.
        System.Text.RegularExpressions.Regex regx = new System.Text.RegularExpressions.Regex("(<br />|<br/>|</ br>|</br>|<br>)");
        Replace_Value = regx.Replace(txtVal, "\r\n");
        return Replace_Value;
    }


    private void closeButton_OnClick(object sender, RoutedEventArgs args)
    {
        Close();
    }



}
