/*
 * Holds one red, green, blue and white colour as four bytes and reports changes through ReactiveUI
 * property notifications. The R, G, B and W setters and CopyFrom raise notifications, while
 * SetChannels and the indexer write the bytes silently. SaveXml and LoadXml store the bytes as an
 * unsigned integer array named Channels.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class RgbwColor : ReactiveObject
{
    /// <summary>
    /// Index 0 is red, 1 green, 2 blue and 3 white; outside code can change these bytes directly
    /// without any notification.
    /// </summary>
    public readonly byte[] channels = new byte[4];

    public RgbwColor()
    {
    }

    public byte R
    {
        get
        {
            return channels[0];
        }
        set
        {
            // An equal value returns early without notifying; a change raises both the channel's
            // name and "Channels".
            if (channels[0] == value)
            {
                return;
            }

            channels[0] = value;
            this.RaisePropertyChanged("R");
            this.RaisePropertyChanged("Channels");
        }
    }

    public byte G
    {
        get
        {
            return channels[1];
        }
        set
        {
            if (channels[1] == value)
            {
                return;
            }

            channels[1] = value;
            this.RaisePropertyChanged("G");
            this.RaisePropertyChanged("Channels");
        }
    }

    public byte B
    {
        get
        {
            return channels[2];
        }
        set
        {
            if (channels[2] == value)
            {
                return;
            }

            channels[2] = value;
            this.RaisePropertyChanged("B");
            this.RaisePropertyChanged("Channels");
        }
    }

    public byte W
    {
        get
        {
            return channels[3];
        }
        set
        {
            if (channels[3] == value)
            {
                return;
            }

            channels[3] = value;
            this.RaisePropertyChanged("W");
            this.RaisePropertyChanged("Channels");
        }
    }

    /// <summary>
    /// White keeps its current value, and no notification is raised, so bound views do not see the
    /// change.
    /// </summary>
    public void SetChannels(byte r, byte g, byte b)
    {
        channels[0] = r;
        channels[1] = g;
        channels[2] = b;
    }

    public void SetChannels(byte r, byte g, byte b, byte w)
    {
        channels[0] = r;
        channels[1] = g;
        channels[2] = b;
        channels[3] = w;
    }

    /// <summary>
    /// Valid indexes are 0 to 3; any other index throws from the array access.
    /// </summary>
    public byte this[int index]
    {
        get
        {
            return channels[index];
        }
        set
        {
            channels[index] = value;
        }
    }

    public RgbwColor Clone()
    {
        RgbwColor copy = new RgbwColor();
        copy.CopyFrom(this);
        return copy;
    }

    /// <summary>
    /// Every property is notified even when no byte actually changed.
    /// </summary>
    public void CopyFrom(RgbwColor source)
    {
        for (int i = 0; i < source.channels.Length; i++)
        {
            channels[i] = source.channels[i];
        }

        this.RaisePropertyChanged("R");
        this.RaisePropertyChanged("G");
        this.RaisePropertyChanged("B");
        this.RaisePropertyChanged("W");
        this.RaisePropertyChanged("Channels");
    }

    public void SaveXml(XmlSaveFile file, XmlElement element)
    {
        uint[] values = new uint[channels.Length];
        for (int i = 0; i < channels.Length; i++)
        {
            values[i] = channels[i];
        }

        XmlUtils.SaveUInt32Array(file, element, "Channels", values);
    }

    public bool LoadXml(XmlLoadFile file, XmlNode node)
    {
        List<uint> values;
        int i;
        bool loaded = false;
        values = new List<uint>();
        foreach (XmlNode child in node.ChildNodes)
        {
            if (XmlUtils.TryToLoadUInt32Array(child, "Channels", ref values))
            {
                // Lists of any other length are skipped; if several Channels children qualify, the
                // last one wins.
                if (values.Count == 3 || values.Count == 4)
                {
                    for (i = 0; i < values.Count; i++)
                    {
                        // Channels before the rejected value have already been overwritten.
                        if (values[i] > byte.MaxValue)
                        {
                            return false;
                        }

                        channels[i] = (byte)values[i];
                    }

                    // For example, 10,20,30 loads as R 10, G 20, B 30 and W 0.
                    if (values.Count == 3)
                    {
                        channels[3] = 0;
                    }

                    loaded = true;
                }
            }
        }

        return loaded;
    }
}
