using LSS.Commands.Controls;
using FenbeRa.Xml;
using Avalonia.Collections;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Base for a set of control commands. Disposing it runs ClearAll once.
/// </summary>
public abstract class ControlCommandSet : ReactiveObject, IDisposable
{
    public abstract string TypeName { get; }

    public abstract void SaveXml(XmlSaveFile fs, XmlElement xElem);

    public abstract void LoadXml(XmlLoadFile fs, XmlNode xNode);

    #region Clone
    /// <summary>
    /// Defines a clone function that returns a copy of the object in a new object.
    /// Must be overridden for each individual command.
    /// </summary>
    /// <returns>Clone of a command</returns>
    public abstract ControlCommandSet Clone();
    #endregion

    public abstract void CopyFrom(ControlCommandSet source);

    public abstract void ClearAll();

    #region SupportedCommands
    /// <summary>
    /// Command Templates - commands available in the content - List of available commands with values for default properties 
    /// </summary>
    private IAvaloniaReadOnlyList<IEditCommand> _SupportedCommands =
        new AvaloniaList<IEditCommand>
        {
            new SceneControl(0, 0, false, true, true),
            new UnselectScene(),
            new SelectBank(0),
            new ShowOverlayScene(0, 0, false, new FadeSettings(500L, 1000L, 500L)),
            new ShowControl(0, default(ShowControl.Type), 0L, false),
            new ActivateDemo(0, true),
            new ExecuteProgram("", ""),
            new PlaySound(""),
            new StopSound()
        };

    public ControlCommandSet()
    {
    }

    /// <summary>
    /// Command Templates - commands available in the content
    /// </summary>
    public IAvaloniaReadOnlyList<IEditCommand> SupportedCommands
    {
        get
        {
            return _SupportedCommands;
        }
    }
    #endregion

    private bool disposed;

    /// <summary>
    /// The disposed flag makes repeated Dispose calls run ClearAll only once.
    /// </summary>
    protected virtual void Dispose2(bool disposing)
    {
        if (disposed) return;
        if (disposing)
        {
            ClearAll();
        }

        disposed = true;
    }

    public void Dispose()
    {
        Dispose2(true);
        GC.SuppressFinalize(this);
    }

    public virtual void ReadCommands(ref List<RenderItem> blks, RenderState state)
    {
    }

    public virtual void ReadCommands(ref List<RenderItem> blks, byte[] commandBuffer)
    {
    }

    /// <summary>
    /// The defaults report no commands: null for any index, and -1 for any lookup.
    /// </summary>
    public virtual IEditCommand? GetCommand(int index)
    {
        return null;
    }

    public virtual int IndexOfCommand(IEditCommand pCmd)
    {
        return -1;
    }
}
