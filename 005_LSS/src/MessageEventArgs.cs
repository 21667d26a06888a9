/*
 * Read-only pair of a message kind and an integer value, both fixed at construction. The
 * parameterless constructor gives MessageKind.Unknown with a value of -1.
 */
global using ValueMessage = MessageEventArgs;
using LSS.ExceptionHandler;
using FenbeRa.SystemUtils;

public sealed class MessageEventArgs : XmlPersistableObject
{
    private readonly MessageKind _messageType;
    private readonly int _value;

    public MessageEventArgs()
    {
        _messageType = MessageKind.Unknown;
        _value = -1;
    }

    public MessageEventArgs(MessageKind messageType, int value)
    {
        _messageType = messageType;
        _value = value;
    }

    public MessageKind MessageType
    {
        get
        {
            return _messageType;
        }
    }

    public int Value
    {
        get
        {
            return _value;
        }
    }
}
