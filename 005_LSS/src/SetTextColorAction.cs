using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using FenbeRa.Performance;

/// <summary>
/// Змінює колір тексту в текстовому генераторі картинки.
/// </summary>
public sealed class SetTextColorAction : CommandBase2
{
    /// <summary>
    /// Stays -1 until the index constructor runs. Execute, InvExecute and RememberOrigValue index
    /// Elements with it, so -1 throws.
    /// </summary>
    private int elementIndex = -1;

    private ColorRGBW newColor = ColorRGBWs.White;

    private ColorRGBW origColor = ColorRGBWs.White;

    public SetTextColorAction()
    {
    }

    /// <summary>
    /// Змінює колір тексту в текстовому генераторі картинки.
    /// </summary>
    public SetTextColorAction(int index, ColorRGBW color)
    {
        elementIndex = index;
        newColor = color;
    }

    /// <summary>
    /// Повертає назву типу події.
    /// </summary>
    public override string TypeName => "SetIGTextColor";

    /// <summary>
    /// Повертає тип події.
    /// </summary>
    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Повертає текстовий опис події.
    /// </summary>
    public override string GenerateDescription(MainViewModel model)
    {
        VideoScene videoScene = model.VideoSceneForEdit;
        _ = videoScene.Elements[elementIndex];
        return "Set color: " + newColor;
    }

    /// <summary>
    /// Скидає поточну подію.
    /// </summary>
    public override void Clear()
    {
        // Only the index is reset. Copy overwrites both colours anyway.
        elementIndex = -1;
    }

    /// <summary>
    /// Копіює події з іншого об'єкта.
    /// </summary>
    public override void Copy(CommandBase2 action)
    {
        Clear();
        SetTextColorAction obj = (SetTextColorAction)action;
        elementIndex = obj.elementIndex;
        newColor = obj.newColor;
        origColor = obj.origColor;
    }

    /// <summary>
    /// Клонує події.
    /// </summary>
    public override CommandBase2 Clone()
    {
        SetTextColorAction obj = new SetTextColorAction();
        obj.Copy(this);
        return obj;
    }

    /// <summary>
    /// Виконує подію.
    /// </summary>
    public override void Execute(MainViewModel model)
    {
        VideoScene videoSceneForEdit = model.VideoSceneForEdit;
        // The element's IG must be an IGText. Otherwise `as` gives null and the assignment throws
        // NullReferenceException.
        IGText iGText = videoSceneForEdit.Elements[elementIndex].IG as IGText;
        iGText.TextColorRGBW = newColor;
        // The new shell window takes precedence, and only an active VideoSceneView is refreshed
        // there. The last opened window is updated only when there is no shell window.
        ShellWindow newShellWindow = model.NewShellWindow;
        if (newShellWindow != null)
        {
            if (newShellWindow.ActiveView is VideoSceneView videoSceneView)
            {
                videoSceneView.Refresh();
            }
            return;
        }
        model.LastOpenedWindow?.UpdateControls();
    }

    /// <summary>
    /// Скасовує подію.
    /// </summary>
    public override void InvExecute(MainViewModel model)
    {
        VideoScene videoSceneForEdit = model.VideoSceneForEdit;
        IGText iGText = videoSceneForEdit.Elements[elementIndex].IG as IGText;
        iGText.TextColorRGBW = origColor;
        ShellWindow newShellWindow = model.NewShellWindow;
        if (newShellWindow != null)
        {
            if (newShellWindow.ActiveView is VideoSceneView videoSceneView)
            {
                videoSceneView.Refresh();
            }
            return;
        }
        model.LastOpenedWindow?.UpdateControls();
    }

    /// <summary>
    /// Запам'ятовує старе значення параметру для його зміни.
    /// </summary>
    public override void RememberOrigValue(MainViewModel model)
    {
        VideoScene videoSceneForEdit = model.VideoSceneForEdit;
        IGText iGText = videoSceneForEdit.Elements[elementIndex].IG as IGText;
        origColor = iGText.TextColorRGBW;
    }

    /// <summary>
    /// Копіює старе значення з іншого об'єкта.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 action)
    {
        if (!CompareProperty(action))
        {
            return false;
        }
        SetTextColorAction obj = (SetTextColorAction)action;
        // Only the original colour is taken over, so after merging, undo returns to the colour the
        // other action recorded.
        origColor = obj.origColor;
        return true;
    }

    /// <summary>
    /// Повертає, чи співпадають події.
    /// </summary>
    public override bool CompareProperty(CommandBase2 action)
    {
        // Matching is by TypeName. The cast below throws InvalidCastException if another class
        // reports the same name.
        if (action.TypeName != TypeName)
        {
            return false;
        }
        SetTextColorAction obj = (SetTextColorAction)action;
        // Actions on the same element match whatever their new colours are.
        return elementIndex == obj.elementIndex;
    }
}
