using System;
using System.Collections.Generic;
using System.Drawing;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.GUI.NewDesign.Mapping;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.Bezier;
using FenbeRa.Performance;
using Avalonia.Media;
using ReactiveUI;

/// <summary>
/// Undoable font change for one IGText element. It follows the same index, refresh and
/// original-value rules as the colour command.
/// </summary>
public sealed class SetFontCommand : IEditCommand
{

    FontSettings _fontToSet;

    FontSettings _fontOrg;

    int _indEl = -1;

    public SetFontCommand() { }
            
    public SetFontCommand(int ind, FontSettings font) 
    {
        _indEl = ind;
        _fontToSet = font;
    }

    /// <summary>
    /// сообщается для Undo, а так же для приведения действий к их Id числовому
    /// </summary>          
    public override string TypeName => "SetIGTextFont";

    /// <summary>
    /// сообщается для Undo, а так же для приведения действий к их Id числовому
    /// </summary>          
    public override ActionKind ActionType => ActionKind.Edit;
    

    public override string GenerateDescription(ActionContext fw) => "Set font";
    

    public override void Clear()
    {
        _indEl = -1;
    }

    public override void Copy(IEditCommand y)
    {
        Clear();

        SetFontCommand x = (SetFontCommand)y;

        _indEl = x._indEl;

        _fontOrg = x._fontOrg;
        _fontToSet = x._fontToSet;
    }

    public override IEditCommand Clone()
    {
        SetFontCommand newA = new SetFontCommand();

        newA.Copy(this);

        return newA;
    }


    public override void Execute(ActionContext fw)
    {
        var scene = fw.VideoSceneForEdit;
        var vp = scene.Elements[_indEl];
        var el = vp.IG as IGText;
        el.Font = _fontToSet;

        var shellWindow = fw.NewShellWindow;
        if (shellWindow is not null)
        {
            var scView = shellWindow.ActiveView as VideoSceneView;
            if (scView is not null)
            {
                scView.Refresh();
            }
            return;
        }

        var videoSceneWindow = fw.LastOpenedWindow;
        if (videoSceneWindow is not null)
        {
            videoSceneWindow.UpdateControls();
        }
    }

    public override void InvExecute(ActionContext fw)
    {
        var scene = fw.VideoSceneForEdit;
        var vp = scene.Elements[_indEl];
        var el = vp.IG as IGText;
        el.Font = _fontOrg;

        var shellWindow = fw.NewShellWindow;
        if (shellWindow is not null)
        {
            var scView = shellWindow.ActiveView as VideoSceneView;
            if (scView is not null)
            {
                scView.Refresh();
            }
            return;
        }

        var videoSceneWindow = fw.LastOpenedWindow;
        if (videoSceneWindow is not null)
        {
            videoSceneWindow.UpdateControls();
        }
    }


    /// <summary>
    /// This must be called before Execute, or undo restores whatever _fontOrg held before, which is
    /// initially unset.
    /// </summary>
    public override void RememberOrigValue(ActionContext fw)
    {
        var scene = fw.VideoSceneForEdit;
        var vp = scene.Elements[_indEl];
        var el = vp.IG as IGText;
        _fontOrg = el.Font;
    }

    public override bool CopyOrigValue(IEditCommand a)
    {
        if (!CompareProperty(a))
            return false;

        var x = a as SetFontCommand;
        _fontOrg = x._fontOrg;

        return true;
    }

    public override bool CompareProperty(IEditCommand a)
    {
        if (a.TypeName != this.TypeName)
            return false;

        var x = a as SetFontCommand;
        return _indEl == x._indEl;
    }

}
