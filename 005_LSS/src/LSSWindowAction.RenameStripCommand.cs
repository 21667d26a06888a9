using System.Collections.Generic;
using System.Numerics;
using System.Xml.Schema;
using System.Linq;
using FenbeRa.Xml;
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.Previews;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.Mapping;

/// <summary>
/// Renames one LED strip and restores the previous name on undo.
/// </summary>
sealed public class RenameStripCommand : IEditCommand
{
    int m_index = 0;
    string m_value = "";
    string m_origValue = "";

    public override string TypeName => "SetStripName";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext app)
    {
        return "Set strip name " + m_value;
    } 

    public override void Clear()
    {
        // After Clear the index is -1, which addresses no strip. It must point to an existing
        // strip before Execute, InvExecute or RememberOrigValue runs.
        m_index = -1;
        m_value = "";
        m_origValue = "";
    }

    public override void Copy(IEditCommand src)
    {
        Clear();
        RenameStripCommand act = (RenameStripCommand)src;
        m_index = act.m_index;
        m_value = act.m_value;
        m_origValue = act.m_origValue;
    }
    public override IEditCommand Clone()
    {
        RenameStripCommand act = new RenameStripCommand();
        act.Copy(this);
        return act;
    }

    public override void Execute(ActionContext app)
    {
        var ws = app.WEStrips.LEDStrips;
        ws[m_index].Name = m_value;

        var mainWindow0 = app.NewShellWindow;
        if (mainWindow0 != null)
        {
            var view = mainWindow0.ActiveView as MappingView;
            if (view != null)
                view.Refresh();
        }
    }

    public override void InvExecute(ActionContext app)
    {
        var ws = app.WEStrips.LEDStrips;
        ws[m_index].Name = m_origValue;

        var mainWindow0 = app.NewShellWindow;
        if (mainWindow0 != null)
        {
            var view = mainWindow0.ActiveView as MappingView;
            if (view != null)
                view.Refresh();
        }
    }

    /// <summary>
    /// Commands match when they rename the same strip, and the new name is not compared.
    /// </summary>
    public override bool CompareProperty(IEditCommand src)
    {
        if (src.TypeName != TypeName)
            return false;
        RenameStripCommand act = (RenameStripCommand)src;
        if (act.m_index != m_index)
            return false;
        return true;
    }
    public override void RememberOrigValue(ActionContext app)
    {
        var ws = app.WEStrips.LEDStrips;
        m_origValue = ws[m_index].Name;
    }
    public override bool CopyOrigValue(IEditCommand src)
    {
        // Casts without a type check, so src must already have matched through CompareProperty.
        RenameStripCommand act = (RenameStripCommand)src;
        m_origValue = act.m_origValue;
        return true;
    }
}
