/*
 * Holds the program's LED strips as an ordered list keyed by integer id, and lets strips be added,
 * inserted, removed and looked up. New strips with id -1 get one greater than the highest id
 * present. The add, insert, remove and clear methods raise ContainsSomeLEDStrip changes. The
 * strips are written to a binary stream that is hashed into a checksum, and are saved to and
 * rebuilt from XML, with Load clearing the list first. The short methods at the end forward to the
 * main ones under the names other callers use.
 */
global using StripCollection = LedStripCollection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Avalonia;
using Avalonia.Collections;
using LSS;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;

[ByteMarker( 1 )]
[ByteTag( 0 )]
public sealed class LedStripCollection : ReactiveObject, IModule, ILedController, IEnumerable<LedStrip>
{
  /// <summary>
  /// Backing list. LEDStrips hands out this same instance, so strips added or removed through it
  /// directly get no ContainsSomeLEDStrip notification from this class.
  /// </summary>
  AvaloniaList<LedStrip> strips = new AvaloniaList<LedStrip>();

  public LedStripCollection() { }

  public string Name => "Strips";
  public AvaloniaList<LedStrip> LEDStrips { get => strips; }

  public bool ContainsSomeLEDStrip { get => strips.Count != 0; }

  /// <summary>
  /// Linear scan that returns the first strip with a matching id, so with duplicate ids later
  /// strips are never found. Returns null when no strip matches.
  /// </summary>
  public LedStrip GetLedStrip(int id)
  {
    foreach ( var ledStrip in strips )
    {
      if ( ledStrip.Id == id )
        return ledStrip;
    }
    return null;
  }

  /// <summary>
  /// Returns the position of the first strip with this id in LEDStrips, or -1 when none has it.
  /// </summary>
  public int IndexOfId(int id)
  {
    for ( int i = 0; i < strips.Count; i++ )
    {
      LedStrip ledStrip = strips[i];
      if ( ledStrip.Id == id )
        return i;
    }
    return -1;
  }

  /// <summary>
  /// An id of -1 means "not yet assigned" and is replaced by NextFreeId. Any other id is kept as
  /// given, even one already in use. Returns the strip's final id.
  /// </summary>
  public int AddStrip(LedStrip strip)
  {
    if ( strip.Id == -1 )
      strip.Id = NextFreeId();
    strips.Add(strip);
    this.RaisePropertyChanged(nameof( ContainsSomeLEDStrip ));
    return strip.Id;
  }

  /// <summary>
  /// Same id rule as AddStrip, but the strip goes in at the given list position.
  /// </summary>
  public int InsertStrip(int index, LedStrip strip)
  {
    if ( strip.Id == -1 )
      strip.Id = NextFreeId();
    strips.Insert(index, strip);
    this.RaisePropertyChanged(nameof( ContainsSomeLEDStrip ));
    return strip.Id;
  }

  /// <summary>
  /// Returns early without a property notification when the strip is not in the list.
  /// </summary>
  public void RemoveStrip(LedStrip strip)
  {
    if ( !strips.Contains(strip) )
      return;
    strips.Remove(strip);
    this.RaisePropertyChanged(nameof( ContainsSomeLEDStrip ));
  }

  /// <summary>
  /// Removes only the first strip with this id. With no match the list and notifications are left
  /// untouched.
  /// </summary>
  public void RemoveStripById(int id)
  {
    int index = -1;
    LedStrip found = null;
    for ( int i = 0; i < strips.Count; i++ )
    {
      LedStrip ledStrip = strips[i];
      if ( ledStrip.Id == id )
      {
        index = i;
        found = ledStrip;
        break;
      }
    }
    if ( found == null )
      return;
    strips.RemoveAt(index);
    this.RaisePropertyChanged(nameof( ContainsSomeLEDStrip ));
  }

  public void Init() { }

  public void CloseSoftware() { }

  public void Preclear() { }

  public void Clear()
  {
    strips.Clear();
    this.RaisePropertyChanged(nameof( ContainsSomeLEDStrip ));
  }

  public LedStrip FindStripById(int id)
  {
    foreach ( var ledStrip in LEDStrips )
    {
      if ( ledStrip.Id == id )
        return ledStrip;
    }
    return null;
  }

  /// <summary>
  /// Writes all strips with WriteStrips into memory, then hashes that data with MD5 twice. The
  /// result is 32 uppercase hex digits with BitConverter's dashes removed. Any exception along the
  /// way yields an empty string instead of throwing.
  /// </summary>
  public string ComputeChecksum()
  {
    string text;

    try
    {
      MemoryStream memoryStream = new MemoryStream();
      BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
      try
      {
        WriteStrips(binaryWriter);
        MD5 mD = MD5.Create();
        // The inner hash is over the serialized bytes and the outer hash is over those 16 hash
        // bytes.
        byte[] hash = mD.ComputeHash(mD.ComputeHash(memoryStream.ToArray()));
        text = BitConverter.ToString(hash).Replace("-", "");
      }
      finally
      {
        ((IDisposable)binaryWriter).Dispose();
      }
    }
    catch
    {
      text = "";
    }
    return text;
  }

  /// <summary>
  /// One more than the largest id present, with 0 as the floor, so gaps are never reused and
  /// negative ids are ignored. Example: ids 2 and 5 give 6, and an empty list gives 1.
  /// </summary>
  public int NextFreeId()
  {
    int num = 0;
    foreach ( var ledStrip in LEDStrips )
    {
      if ( num >= ledStrip.Id )
        continue;
      num = ledStrip.Id;
    }
    return num + 1;
  }

  /// <summary>
  /// Tries "Strip 1", "Strip 2", … and returns the first name no strip has. Example: with "Strip 1"
  /// and "Strip 3" taken, the result is "Strip 2".
  /// </summary>
  public string GenerateUniqueName()
  {
    string result;

    int num = 1;
    while ( true )
    {
      result = "Strip " + num;
      bool flag = false;
      foreach ( var ledStrip in LEDStrips )
      {
        if ( ledStrip.Name == result )
        {
          flag = true;
          break;
        }
      }
      if ( !flag )
        break;
      num++;
    }
    return result;
  }

  /// <summary>
  /// Layout is the strip count as an Int32, then for each strip its id as an Int32 followed by the
  /// strip's own binary form. List order is part of the data, so reordering strips changes the
  /// checksum.
  /// </summary>
  public void WriteStrips(BinaryWriter writer)
  {
    writer.Write(strips.Count);
    foreach ( var ledStrip in strips )
    {
      writer.Write(ledStrip.Id);
      ledStrip.SaveBinary(writer);
    }
  }
  /// <summary>
  /// Writes one LEDStrip element per strip with a Type attribute from IsAnalog and the strip's own
  /// content. The ID attribute that Load requires is appended after the strip has saved itself.
  /// </summary>
  public void Save(XmlSaveFile saveFile, XmlElement parent)
  {
    foreach ( var ledStrip in strips )
    {
      XmlElement xmlElement = saveFile.XmlDoc.CreateElement("LEDStrip");
      XmlUtils.AppendAttribute(saveFile.XmlDoc, xmlElement, "Type", ledStrip.IsAnalog ? "AnalogStrip" : "DigitalStrip");
      ledStrip.Save(saveFile, xmlElement);
      parent.AppendChild(xmlElement);
      XmlUtils.AppendAttribute(saveFile.XmlDoc, xmlElement, "ID", ledStrip.Id.ToString());
    }
  }
  /// <summary>
  /// Clears the list, then rebuilds it from LEDStrip children only. An element with no ID attribute
  /// is skipped silently, and a non-numeric or zero ID is logged and skipped. A strip is kept only
  /// when its own Load returns true, and then its representations are rebuilt. The Type attribute
  /// is not read here.
  /// </summary>
  public void Load(XmlLoadFile loadFile, XmlNode parent)
  {
    Clear();
    foreach ( System.Xml.XmlNode xmlNode in parent.ChildNodes )
    {
      if ( !(xmlNode.Name == "LEDStrip") )
        continue;
      string attributeValue;
      if ( XmlUtils.GetNodeAttribute(xmlNode, "ID", out attributeValue) )
      {
        int val = 0;
        if ( !int.TryParse(attributeValue, out val) || val == 0 )
        {
          EZLogger.Error("Invalid strip ID: " + attributeValue);
        }
        else
        {
          LedStrip ledStrip = new LedStrip();
          ledStrip.Id = val;
          if ( ledStrip.Load(loadFile, xmlNode) )
          {
            strips.Add(ledStrip);
            ledStrip.RebuildRepresentations();
          }
        }
      }
    }
  }
  /// <summary>
  /// Clears this collection, then adds the result of DeepCopy for each strip of the source
  /// collection, in order.
  /// </summary>
  public void Copy(IModule module)
  {
    Clear();
    LedStripCollection source = module as LedStripCollection;
    foreach ( var ledStrip in source.strips )
      strips.Add(ledStrip.DeepCopy());
  }

    // Names the StripCollection callers use (joined from src/StripCollection.cs).
    public LedStrip? GetStrip(int id) => GetLedStrip(id);

    // The names the other callers give IndexOfId (a strip id to its index in LEDStrips),
    // GetLedStrip and ComputeChecksum.
    public int IndexOf(int id) => IndexOfId(id);
    public int FindIndex(int id) => IndexOfId(id);
    public int GetAddress(int id) => IndexOfId(id);
    public int GetStripIndexes(int id) => IndexOfId(id);
    public int GetAnimationTypeId(int id) => IndexOfId(id);
    public LedStrip GetStripByID(int id) => GetLedStrip(id);
    public int IndexOfScene(int id) => IndexOfId(id);
    public int GetStripJumpIndex(int id) => IndexOfId(id);
    // MoveStripAction moves a strip by taking it out (eax) and putting it back at its new place
    // (eaw).
    public void eax(LedStrip strip) => RemoveStrip(strip);
    public int eaw(int index, LedStrip strip) => InsertStrip(index, strip);
    public string GetStripsHash() => ComputeChecksum();
    public string GetMappingStrHash() => ComputeChecksum();
    public string eaz() => ComputeChecksum();
    // Data's step that refreshes a strip by id before its points are remapped.
    public void UpdateStrip(int id) => GetLedStrip(id)?.RebuildRepresentations();
    // The output controllers enumerate the strips themselves (UdpLedController).
    public IEnumerator<LedStrip> GetEnumerator() => strips.GetEnumerator();
    /// <summary>
    /// The non-generic enumerator forwards to the generic one over the same list.
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
