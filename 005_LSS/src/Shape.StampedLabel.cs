using FenbeRa;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public sealed class StampedLabel
{
    private string text;

    private DateTime? timestamp;

    private string label;

    public string GetText()
    {
        string result = text;

        return result;
    }

    public void SetText(string a)
    {
        text = a;
    }

    public DateTime? GetTimestamp()
    {
        DateTime? result = timestamp;

        return result;
    }

    public void SetTimestamp(DateTime? a)
    {
        timestamp = a;
    }

    public string GetLabel()
    {
        string result = label;

        return result;
    }

    public void SetLabel(string a)
    {
        label = a;
    }
}
