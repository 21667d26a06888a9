public sealed class ValueMessage : RenderState
{
    readonly MessageKind mMessageType;
    readonly int mValue;
    /// <summary>
    /// Value -1 marks a message without a value.
    /// </summary>
    public ValueMessage()
    {
        mMessageType = default;
        mValue = -1;
    }

    public ValueMessage(MessageKind pType, int pValue)
    {
        mMessageType = pType;
        mValue = pValue;
    }

    public MessageKind MessageType
    {
        get
        {
            return mMessageType;
        }
    }
    public int Value
    {
        get
        {
            return mValue;
        }
    }
}
