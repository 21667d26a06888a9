/*
 * Plain holder for a caption string, an optional timestamp and a note string, each with a getter
 * and a setter; GetText and GetLabel return the caption and the note again under other names.
 */
global using StampedLabel = TimedNote;
using System;

public sealed class TimedNote
{
    string ipAddress;

    DateTime? lastValidityKnown;

    string lastErrorMessage;

    public string GetCaption ()
    {
        return ipAddress;
    }

    public void SetCaption (string ipAddress)
    {
        this.ipAddress = ipAddress;
    }

    public DateTime? GetTimestamp()
    {
        return lastValidityKnown;
    }

    public void SetTimestamp(DateTime? value)
    {
        lastValidityKnown = value;
    }

    public string GetNote()
    {
        return lastErrorMessage;
    }

    public void SetNote(string lastErrorMessage)
    {
        this.lastErrorMessage = lastErrorMessage;
    }

    public string GetText() => GetCaption();

    public string GetLabel() => GetNote();
}
