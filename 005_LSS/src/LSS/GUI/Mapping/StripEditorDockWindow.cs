/*
 * Defines a selection command for Art-Net devices or strips, and a dock window whose content is
 * the strip editor control. The command stores a target path and a remembered original path, both
 * starting as NotSet and carried between instances by Copy and Clone. Its description is built by
 * resolving the target path against the view model's Art-Net workbench.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using SkiaSharp;
using LSS.GUI.StripEditor;
using FenbeRa.Mapping;
using FenbeRa.SystemUtils;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using LSS4.Util;
using LSS4.MacrosOperation;
using Avalonia.Input;
using FenbeRa.IO;
using Avalonia.Platform;
using FenbeRa.GUIUtils;
using Avalonia.Collections;
using System.Runtime.CompilerServices;

namespace LSS.GUI.Mapping
{
  [Obsolete("The selection command doesn't have any meaning")]
  public class SelectArtNetDev: CommandBase2
  {
    /// <summary>
    /// Path the command targets; it is set by the path constructor or by Copy and stays NotSet for
    /// the parameterless constructor.
    /// </summary>
    ArtNetDevStripPath newPath = ArtNetDevStripPath.NotSet;

    ArtNetDevStripPath originalPath = ArtNetDevStripPath.NotSet;

    public SelectArtNetDev()
    {
      
    }

    public SelectArtNetDev(ArtNetDevStripPath path)
    {
      this.newPath = path;
    }

    public override string TypeName => "SelectArtNetDev";

    public override ActionKind ActionType => ActionKind.Select;
    /// <summary>
    /// The path is tried as a strip first and then as a device, so a path that resolves to a strip
    /// is always described as a strip; when neither lookup finds anything, the unselect text is
    /// returned.
    /// </summary>
    public override string GenerateDescription(MainViewModel context)
    {
      var strip = context.WEArtNet.GetArtDevStrip(newPath);

      if (strip != null)
        return "Select Art-Net strip " + strip.GetOutputName();

      var dev = context.WEArtNet.GetArtDevice(newPath);

      if (dev != null)
        return $"Select Art-Net device {dev}";

      return "Unselect Art-Net device or strip";
    }

    public override void Clear()
    {
      this.newPath = ArtNetDevStripPath.NotSet;
      this.originalPath = ArtNetDevStripPath.NotSet;
    }

    /// <summary>
    /// The cast means passing any command that is not a SelectArtNetDev throws
    /// InvalidCastException.
    /// </summary>
    public override void Copy(CommandBase2 cmd)
    {
      this.Clear();

      SelectArtNetDev c = (SelectArtNetDev)cmd;

      this.newPath = c.newPath;
      this.originalPath = c.originalPath;
    }

    public override CommandBase2 Clone()
    {
      var newCmd = new SelectArtNetDev(); 
      newCmd.Copy(this);
      return newCmd;
    }
    public override void Execute(MainViewModel context)
    {
      
    }
    public override void InvExecute(MainViewModel context)
    {
      
    }
    
    /// <summary>
    /// Only the type name is compared, so any two SelectArtNetDev commands match whatever their
    /// paths.
    /// </summary>
    public override bool CompareProperty(CommandBase2 cmd)
    {
      CommandBase2 c = cmd;

      return (c.TypeName == this.TypeName);
    }
    
    public override void RememberOrigValue(MainViewModel context)
    {
      
    }
    
    /// <summary>
    /// Takes only the remembered original path, leaves newPath untouched, and returns true whenever
    /// the cast succeeds.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 cmd)
    {
      SelectArtNetDev c = (SelectArtNetDev)cmd;
      this.originalPath = c.originalPath;

      return true;
    }
  }

  public class StripEditorDockWindow : ParentDockWindow
  {
    public StripEditorDockWindow() : base()
    {
      this.Content = new StripEditorUC();
    }

    /// <summary>
    /// The cast throws if Content has been replaced by something other than a StripEditorUC.
    /// </summary>
    public StripEditorUC UC => (StripEditorUC)this.Content;
  }
}
