using System;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace FenbeRa.SystemUtils
{
    /// <summary>
    /// Log message online
    /// </summary>
    public static class OnlineLogger
    {
        /// <summary>
        /// The URL of the log collection service
        /// </summary>
        static string sLogUri = "http://127.0.0.1:8000/api/infolog/new";

        /// <summary>
        /// Gets or sets the URL
        /// </summary>
        public static string LogUri 
        {
            get
            {
                return sLogUri;
            }
            set
            {
                sLogUri = value;
            }
        }

        /// <summary>
        /// Logs a message
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="data">Additional data</param>
        /// <param name="emailsToNotify">Email to notify</param>
        /// <param name="emailsSent">True if emails sent</param>
        public static void Info(string message, string data = "", string emailsToNotify = "", bool emailsSent = false)
        {
            // The numeric codes 2, 8 and 16 are the type values the log service receives for info,
            // warning and error.
            LogOnline(2, message, data, emailsToNotify, emailsSent);
        }

        /// <summary>
        /// Logs an error
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="data">Additional data</param>
        /// <param name="emailsToNotify">Email to notify</param>
        /// <param name="emailsSent">True if emails sent</param>
        public static void Error(string message, string data = "", string emailsToNotify = "", bool emailsSent = false)
        {
            LogOnline(16, message, data, emailsToNotify, emailsSent);
        }

        /// <summary>
        /// Logs a warning
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="data">Additional data</param>
        /// <param name="emailsToNotify">Email to notify</param>
        /// <param name="emailsSent">True if emails sent</param>
        public static void Warning(string message, string data = "", string emailsToNotify = "", bool emailsSent = false)
        {
            LogOnline(8, message, data, emailsToNotify, emailsSent);
        }

        /// <summary>
        /// Logs online
        /// </summary>
        /// <param name="type">The message type</param>
        /// <param name="msg">The message</param>
        /// <param name="data">Additional data</param>
        /// <param name="emailsToNotify">Email to notify</param>
        /// <param name="emailsSent">True if emails sent</param>
        static async void LogOnline(int type, string msg, string data, string emailsToNotify, bool emailsSent)
        {
            StringBuilder strContent = new StringBuilder();

            // Keys and values are percent-escaped to form an application/x-www-form-urlencoded
            // body.
            strContent.Append(string.Format("{0}={1}",
                Uri.EscapeDataString("Message"),
                Uri.EscapeDataString(msg)));

            // Empty optional fields are left out of the body; Type and EmailsSent are always sent.
            if (!String.IsNullOrEmpty(data))
            {
                strContent.Append(string.Format("&{0}={1}",
                    Uri.EscapeDataString("Data"),
                    Uri.EscapeDataString(data)));
            }

            strContent.Append(string.Format("&{0}={1}",
                Uri.EscapeDataString("Type"),
                Uri.EscapeDataString(type.ToString())));

            if (!String.IsNullOrEmpty(emailsToNotify))
            {
                strContent.Append($"&{Uri.EscapeDataString("NotifyEmails")}={Uri.EscapeDataString(emailsToNotify)}");
            }

            // bool.ToString gives "True" or "False".
            strContent.Append($"&{Uri.EscapeDataString("EmailsSent")}={Uri.EscapeDataString(emailsSent.ToString())}");

            StringContent content = new StringContent(strContent.ToString(),
                                    Encoding.UTF8,
                                    "application/x-www-form-urlencoded");

            using HttpClient client = new HttpClient();
            // The reply body is read but not used.
            string postback = await (await client.PostAsync(LogUri, content)).Content.ReadAsStringAsync();
        }
    }

}
