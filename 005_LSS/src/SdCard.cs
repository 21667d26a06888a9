/*
 * Holds the settings of one SD card export: a name, an output folder, an upload flag, device slots
 * kept in line with the network mappings, and a fixed array of file slots that each point at a
 * scene or a show. Setters and SetFile raise change notifications for the values that derive from
 * them. SaveXml writes every field and every file slot in order. LoadXml reads them back by
 * element name and position, then rebuilds the device list through SyncDevices when it no longer
 * matches the workspace mappings.
 */
using System.IO;
using System.Xml;

using Avalonia.Collections;
using ReactiveUI;

using FenbeRa.SystemUtils;
using FenbeRa.Xml;

public sealed partial class SdCard : ReactiveObject
{
   private string _name;
   private string _outputDirPath;
   private bool _uploadToDevice;
   private AvaloniaList<DeviceSlot> _devices;
   private SdCardFile[] _files;

   public string Name
   {
      get
      {
         return _name;
      }
      set
      {
         if (_name == value)
            return;
         _name = value;
         this.RaisePropertyChanged( "SDCard" );
      }
   }

   public string OutputDirPath
   {
      get
      {
         return _outputDirPath;
      }
      set
      {
         // Normalizes the path for the OS and makes it relative to the workspace folder when it
         // can; the workspace folder itself stays as given. The comparison runs on the converted
         // path, so a value that converts to the stored path raises nothing.
         string path = value;
         FileUtils.PreparePathOSDependingPath( ref path );

         if (path != ApplicationController.GetInstance( ).Context.Paths.WorkspaceDirectoryPath)
            path = FileUtils.ToRelativePathIfCan( path, ApplicationController.GetInstance( ).Context.Paths.WorkspaceDirectoryPath );

         if (_outputDirPath == path)
            return;
         _outputDirPath = path;
         this.RaisePropertyChanged( "OutputDirPath" );
         this.RaisePropertyChanged( "OutputDirPathIsEmpty" );
         this.RaisePropertyChanged( "OutputDirPathIsNotEmpty" );
      }
   }

   public bool OutputDirPathIsEmpty => _outputDirPath == "";

   public bool OutputDirPathIsNotEmpty => _outputDirPath != "";

   public bool IsEmpty => FilledFiles.Count == 0;

   public bool IsNotEmpty => FilledFiles.Count != 0;

   public bool UploadToDevice
   {
      get
      {
         return _uploadToDevice;
      }
      set
      {
         if (_uploadToDevice == value)
            return;
         _uploadToDevice = value;
         this.RaisePropertyChanged( "UploadToDevice" );
         this.RaisePropertyChanged( "UploadToDeviceReadonly" );
      }
   }

   public bool UploadToDeviceReadonly => _uploadToDevice;

   public SdCardFile[] Files => _files;

   public AvaloniaList<SdCardFile> FilledFiles
   {
      get
      {
         // Builds a new list on each read, and IsEmpty and IsNotEmpty each read it, so every such
         // check scans all slots.
         var res = new AvaloniaList<SdCardFile>();

         foreach( SdCardFile file in _files )
         {
            if( file.SceneAddr != SceneAddress.Unset || file.ShowIndex != -1 )
               res.Add( file );
         }

         return res;
      }
   }

   public AvaloniaList<DeviceSlot> Devices => _devices;

   public void SetFile( int index, SdCardFile file )
   {
      // The two values go into the existing slot rather than replacing it, so the slot object held
      // in Files stays the same.
      _files[index].SceneAddr = file.SceneAddr;
      _files[index].ShowIndex = file.ShowIndex;

      this.RaisePropertyChanged( "Files" );
      this.RaisePropertyChanged( "FilledFiles" );
      this.RaisePropertyChanged( "IsEmpty" );
      this.RaisePropertyChanged( "IsNotEmpty" );
   }

   public void ClearAll()
   {
      // Raises no notifications and leaves the upload flag as it was, so LoadXml keeps the
      // previous flag when that element is absent.
      _name = "";
      _outputDirPath = "";
      _devices.Clear();

      foreach( SdCardFile file in _files )
         file.Reset();
   }

   public SdCard Clone()
   {
      SdCard res = new SdCard();

      res.CopyFrom( this );

      return res;
   }

   public void CopyFrom( SdCard src )
   {
      ClearAll();

      _name = src._name;
      _outputDirPath = src._outputDirPath;
      _uploadToDevice = src._uploadToDevice;

      foreach( DeviceSlot device in src._devices )
         _devices.Add( device.Clone() );

      // Copies slots 0 to 254, so both file arrays need at least 255 entries.
      for( int i = 0; i < 255; i++ )
         _files[i].CopyFrom( src.Files[i] );
   }

   public void SaveXml( XmlSaveFile file, XmlElement ownerElement )
   {
      XmlUtils.AppendElement( file.XmlDoc, ownerElement, "Name", _name );
      XmlUtils.AppendElement( file.XmlDoc, ownerElement, "OutputDirPath", _outputDirPath );
      XmlUtils.AppendElement( file.XmlDoc, ownerElement, "UploadToDevice", _uploadToDevice.ToString() );

      XmlElement devicesElement = file.XmlDoc.CreateElement( "Devices" );
      foreach( DeviceSlot device in _devices )
      {
         XmlElement deviceElement = file.XmlDoc.CreateElement( "Device" );
         device.SaveToXml( file, deviceElement );
         devicesElement.AppendChild( deviceElement );
      }
      ownerElement.AppendChild( devicesElement );

      XmlElement filesElement = file.XmlDoc.CreateElement( "Files" );
      // Empty slots are written as well, which keeps the order LoadXml relies on to put each file
      // back in its own slot.
      foreach( SdCardFile cardFile in _files )
      {
         XmlElement fileElement = file.XmlDoc.CreateElement( "File" );
         cardFile.SaveXml( file, fileElement );
         filesElement.AppendChild( fileElement );
      }
      ownerElement.AppendChild( filesElement );
   }

   public bool LoadXml( XmlLoadFile file, XmlNode ownerElement )
   {
      ClearAll();

      int nrData = 0;

      foreach( XmlNode node in ownerElement.ChildNodes )
      {
         if( XmlUtils.TryToLoadString( node, "Name", ref _name ) )
            nrData++;
         else if( XmlUtils.TryToLoadString( node, "OutputDirPath", ref _outputDirPath ) )
            nrData++;
         else if( XmlUtils.TryToLoadBool( node, "UploadToDevice", ref _uploadToDevice ) )
            nrData++;
         else if( node.Name == "Devices" )
         {
            foreach( XmlNode deviceNode in node.ChildNodes )
            {
               DeviceSlot device = new DeviceSlot();

               if( device.LoadFromXml( file, deviceNode ) )
                  _devices.Add( device );
            }
         }
         else if( node.Name == "Files" )
         {
            // Child nodes fill slots in order from 0; slots past the last node keep the state
            // ClearAll reset them to.
            int idx = 0;

            foreach( XmlNode fileNode in node.ChildNodes )
               _files[idx++].LoadXml( file, fileNode );

            // The Files element counts once however many files it holds; Devices is never counted.
            nrData++;
         }
      }

      SyncDevices( ApplicationController.GetInstance( ).Context.WEMapping );

      // Success needs four counted elements. Name, OutputDirPath, UploadToDevice and Files all
      // present gives 4, while a missing Name gives 3 and fails, unless some element repeats.
      return 4 <= nrData;
   }

   public void SyncDevices( MappingContext mapping )
   {
      // Rebuilds when the count differs from the mappings or a slot's DeviceIndex is not its
      // position. With 3 mappings and slots indexed 0 and 2, the counts differ, so the list
      // becomes three new slots 0, 1 and 2, dropping any settings the old ones held.
      bool changed = _devices.Count != mapping.NetMappings.Count;

      if( changed == false )
      {
         for( int i = 0; i < _devices.Count; i++ )
         {
            if( _devices[i].DeviceIndex != i )
            {
               changed = true;
               break;
            }
         }
      }

      if( changed )
      {
         _devices.Clear();

         for( int i = 0; i < mapping.NetMappings.Count; i++ )
            _devices.Add( new DeviceSlot( i, true ) );
      }
   }
}
