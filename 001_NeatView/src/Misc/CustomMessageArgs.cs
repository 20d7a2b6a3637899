/*
 * Event data with a fixed message id and an optional, settable string parameter.
 */
namespace NeatView.Misc;

using System;

public class CustomMessageArgs : EventArgs
{
    public string MessageId  { get; }
    public string Parameter  { get; set; }

    public CustomMessageArgs(string messageId)
    {
        MessageId = messageId;
    }
}
