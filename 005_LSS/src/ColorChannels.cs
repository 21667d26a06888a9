using FenbeRa.Xml;
using ReactiveUI;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// <see cref="ColorChannels"/> contains R, G, B and W channels, which are of <see cref="byte"/> type.
/// Is a reactive object, which means that it raises events when a property changes.
/// </summary>
[ByteMarker(1)]
[ByteTag(0)]
public sealed class ColorChannels : ReactiveObject
{
    /// <summary>
    /// Index order is R, G, B, W. The array always has four entries, and every member here assumes
    /// that.
    /// </summary>
    public readonly byte[] channels = new byte[4];

    public ColorChannels()
    {
    }

    /// <summary>
    /// Gets or sets the amount of red.
    /// </summary>
    public byte R
    {
        get => channels[0];
        set
        {
            // Skipping equal values means listeners never hear about a change that did not happen.
            if (channels[0] == value)
            {
                return;
            }
            channels[0] = value;
            this.RaisePropertyChanged(nameof(R));
            // Every channel setter also raises "Channels", so one listener on that name hears a
            // change to any of the four.
            this.RaisePropertyChanged("Channels");
        }
    }

    /// <summary>
    /// Gets or sets the amount of green.
    /// </summary>
    public byte G
    {
        get => channels[1];
        set
        {
            if (channels[1] == value)
            {
                return;
            }
            channels[1] = value;
            this.RaisePropertyChanged(nameof(G));
            this.RaisePropertyChanged("Channels");
        }
    }

    /// <summary>
    /// Gets or sets the amount of blue.
    /// </summary>
    public byte B
    {
        get => channels[2];
        set
        {
            if (channels[2] == value)
            {
                return;
            }
            channels[2] = value;
            this.RaisePropertyChanged(nameof(B));
            this.RaisePropertyChanged("Channels");
        }
    }

    /// <summary>
    /// Gets or sets the amount of white.
    /// </summary>
    public byte W
    {
        get => channels[3];
        set
        {
            if (channels[3] == value)
            {
                return;
            }
            channels[3] = value;
            this.RaisePropertyChanged(nameof(W));
            this.RaisePropertyChanged("Channels");
        }
    }

    /// <summary>
    /// Sets the RGB channels.
    /// </summary>
    public void SetChannels(byte r, byte g, byte b)
    {
        // W keeps its current value. Neither overload raises change notifications.
        channels[0] = r;
        channels[1] = g;
        channels[2] = b;
    }

    /// <summary>
    /// Sets the RGBW channels.
    /// </summary>
    public void SetChannels(byte r, byte g, byte b, byte w)
    {
        channels[0] = r;
        channels[1] = g;
        channels[2] = b;
        channels[3] = w;
    }

    /// <summary>
    /// Gets or sets the value of <see cref="channels"/> at a given index.
    /// </summary>       
    public byte this[int i]
    {
        // An index outside 0..3 throws IndexOutOfRangeException. No notification is raised.
        get => channels[i];
        set => channels[i] = value;
    }

    /// <summary>
    /// Returns a new <see cref="ColorChannels"/> with the same values of this.
    /// </summary>
    public ColorChannels Clone()
    {
        ColorChannels DTOChannels = new ColorChannels();
        DTOChannels.CopyFrom(this);

        return DTOChannels;
    }

    /// <summary>
    /// Copies all values of <paramref name="DTOChannels"/> into this.
    /// </summary>
    public void CopyFrom(ColorChannels DTOChannels)
    {
        // The source array is always four long, so all four channels are copied.
        for (int i = 0; i < DTOChannels.channels.Length; i++)
        {
            channels[i] = DTOChannels.channels[i];
        }

        // All five notifications are raised even when no value changed.
        this.RaisePropertyChanged(nameof(R));
        this.RaisePropertyChanged(nameof(G));
        this.RaisePropertyChanged(nameof(B));
        this.RaisePropertyChanged(nameof(W));
        this.RaisePropertyChanged("Channels");
    }

    /// <summary>
    /// Saves the DTO to an <see cref="XmlDocument"/>.
    /// </summary>
    public void SaveXml(XmlSaveFile xmlSaveFile, XmlElement xmlElement)
    {
        // The values are widened to uint because the XML helper takes that element type. All four
        // channels are always written.
        uint[] uintArray = new uint[channels.Length];

        for (int i = 0; i < channels.Length; i++)
        {
            uintArray[i] = channels[i];
        }

        XmlUtils.SaveUInt32Array((XmlDocument)xmlSaveFile, xmlElement, "Channels", uintArray);
    }

    /// <summary>
    /// Loads the DTO from an <see cref="XmlDocument"/>.
    /// </summary>
    public bool LoadXml(XmlLoadFile xmlLoadFile, XmlNode xmlNode)
    {
        List<uint> DTOInts = new List<uint>();
        bool ret = false;

        foreach (XmlNode xmlChild in xmlNode.ChildNodes)
        {
            if (XmlUtils.TryToLoadUInt32Array(xmlChild, "Channels", ref DTOInts))
            {
                // Lists of any other length are skipped and leave the channels untouched.
                if (DTOInts.Count == 3 || DTOInts.Count == 4)
                {
                    for (int i = 0; i < DTOInts.Count; i++)
                    {
                        // A value above 255 stops the load with false. Channels before it have
                        // already been overwritten by then.
                        if (DTOInts[i] > 255)
                        {
                            return false;
                        }

                        channels[i] = (byte)DTOInts[i];
                    }
                    // Three values are read as RGB only, and white is forced to 0.
                    if (DTOInts.Count == 3)
                    {
                        channels[3] = 0;
                    }
                    // If several Channels elements are valid, each overwrites the previous one, so
                    // the last wins. Loading raises no change notifications.
                    ret = true;
                }
            }
        }

        return ret;
    }
}
