using System.Collections.Generic;
using System.Text;

namespace FenbeRa.SystemUtils.Log
{
    /// <summary>
    /// A log message
    /// </summary>
    public class LogMessage
    {
        /// <summary>
        /// The type of message
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// Information
            /// </summary>
            Info,

            /// <summary>
            /// Error
            /// </summary>
            Error
        }

        /// <summary>
        /// Message
        /// </summary>
        string msg;

        /// <summary>
        /// Message type
        /// </summary>
        MessageType msgType;

        /// <summary>
        /// Default constructor
        /// </summary>
        public LogMessage()
        {
        }

        /// <summary>
        /// The type of the message
        /// </summary>
        public MessageType MsgType
        {
            // The default is Info, the first enum member, until this is set.
            get
            {
                return msgType;
            }
            set
            {
                msgType = value;
            }
        }

        /// <summary>
        /// The message
        /// </summary>
        public string Msg
        {
            get
            {
                // This stays null until set; ToString then prints nothing after the separator.
                return msg;
            }
            set
            {
                msg = value;
            }
        }

        /// <summary>
        /// Returns a string representation of the <see cref="LogMessage"/>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A message of type Error with text "disk full" renders as "Error : disk full".
            return msgType.ToString() + " : " + msg;
        }
    }

    /// <summary>
    /// A simple log
    /// </summary>
    public class SimpleLog
    {
        /// <summary>
        /// Messages
        /// </summary>
        List<LogMessage> messages = new List<LogMessage>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public SimpleLog()
        {
        }

        /// <summary>
        /// Adds an information log message
        /// </summary>
        /// <param name="msg">The message</param>
        public void Info(string msg)
        {
            // Messages are kept in the order they were added, and duplicates are allowed; the list
            // is never trimmed, so it grows with each call.
            messages.Add(new LogMessage() { Msg = msg, MsgType = LogMessage.MessageType.Info });
        }

        /// <summary>
        /// Adds an error log message
        /// </summary>
        /// <param name="msg"></param>
        public void Error(string msg)
        {
            messages.Add(new LogMessage() { Msg = msg, MsgType = LogMessage.MessageType.Error });
        }

        /// <summary>
        /// Returns the list of messages
        /// </summary>
        public List<LogMessage> Messages
        {
            get
            {
                // The live list is returned, so callers can add to it or clear it directly.
                return messages;
            }
            set
            {
                // Assigning null here makes Info, Error and ToString throw later.
                messages = value;
            }
        }

        /// <summary>
        /// Returns a string representation of the log
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            // Each message ends with a line break, so an empty log gives an empty string.
            foreach(var msg in messages)
            {
                str.AppendLine(msg.ToString());
            }
            return str.ToString();
        }
    }
}
