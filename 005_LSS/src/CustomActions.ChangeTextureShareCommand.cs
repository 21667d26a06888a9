using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.GUI;
using FenbeRa.Xml;
using Spectra.Capture.TextureShare;
using System;
using System.Xml;

/// <summary>
/// Undoable edit of the texture-share settings of one video scene element, addressed by its index
/// in scene.Elements.
/// </summary>
public class ChangeTextureShareCommand : IEditCommand
{
    int element_index;
    string server_key;
    TextureShareProcessingMode mode;
    double phase_lock_fps;
    int sampling_window_size;

    // Undo
    string orig_server_key;
    TextureShareProcessingMode orig_mode;
    double orig_phase_lock_fps;
    int orig_sampling_window_size;

    public override string TypeName { get { return "SetIGTextureShareSettings"; } }
    public override ActionKind ActionType { get { return ActionKind.Edit; } }
    public override string GenerateDescription(ActionContext obj)
    {
        VideoScene scene = obj.VideoSceneForEdit;
        VideoSceneElement element = scene.Elements[element_index];
        return $"Set texture share settings: ServerKey='{server_key}', Mode={mode}, PhaseLockFPS={phase_lock_fps}, WindowSize={sampling_window_size}";
    }
    public override void Clear()
    {
        // -1 marks that no element is set. Copy overwrites it right after, so Clear only matters
        // for a fresh or reset command.
        element_index = -1;
    }
    public override void Copy(IEditCommand source_action)
    {
        Clear();

        ChangeTextureShareCommand action = (ChangeTextureShareCommand)source_action;
        element_index = action.element_index;
        server_key = action.server_key;
        mode = action.mode;
        phase_lock_fps = action.phase_lock_fps;
        sampling_window_size = action.sampling_window_size;
        orig_server_key = action.orig_server_key;
        orig_mode = action.orig_mode;
        orig_phase_lock_fps = action.orig_phase_lock_fps;
        orig_sampling_window_size = action.orig_sampling_window_size;
    }
    public override IEditCommand Clone()
    {
        ChangeTextureShareCommand clone = new ChangeTextureShareCommand();
        clone.Copy(this);
        return clone;
    }
    /// <summary>
    /// The element at element_index must carry an IGTextureShare generator. The as-cast yields null
    /// otherwise and the first assignment throws.
    /// </summary>
    public override void Execute(ActionContext obj)
    {
        VideoScene scene = obj.VideoSceneForEdit;
        IGTextureShare element = scene.Elements[element_index].IG as IGTextureShare;
        element.ServerKey = server_key;
        // Mode is set on TextureShare itself, not on the element. Execute and InvExecute change it
        // for everything that reads TextureShare.Mode, not just this element.
        TextureShare.Mode = mode;
        element.PhaseLockSourceFpsOverride = phase_lock_fps;
        element.SamplingWindowSize = sampling_window_size;

        // The old window is updated only when no new shell window exists. If the shell exists but
        // its active view is not a VideoSceneView, nothing is refreshed.
        ShellWindow new_window = obj.NewShellWindow;
        if (new_window != null)
        {
            VideoSceneView view = new_window.ActiveView as VideoSceneView;
            if (view != null)
            {
                view.Refresh();
            }
        }
        else
        {
            LSSWindow window = obj.LastOpenedWindow;
            if (window != null)
            {
                window.UpdateControls();
            }
        }
    }
    public override void InvExecute(ActionContext obj)
    {
        // Writes back the values captured by RememberOrigValue, or taken over by CopyOrigValue.
        VideoScene scene = obj.VideoSceneForEdit;
        IGTextureShare element = scene.Elements[element_index].IG as IGTextureShare;
        element.ServerKey = orig_server_key;
        TextureShare.Mode = orig_mode;
        element.PhaseLockSourceFpsOverride = orig_phase_lock_fps;
        element.SamplingWindowSize = orig_sampling_window_size;

        ShellWindow new_window = obj.NewShellWindow;
        if (new_window != null)
        {
            VideoSceneView view = new_window.ActiveView as VideoSceneView;
            if (view != null)
            {
                view.Refresh();
            }
        }
        else
        {
            LSSWindow window = obj.LastOpenedWindow;
            if (window != null)
            {
                window.UpdateControls();
            }
        }
    }
    /// <summary>
    /// Must run before Execute, with element_index already set, so undo has the pre-edit values.
    /// </summary>
    public override void RememberOrigValue(ActionContext obj)
    {
        VideoScene scene = obj.VideoSceneForEdit;
        IGTextureShare element = scene.Elements[element_index].IG as IGTextureShare;
        orig_server_key = element.ServerKey;
        orig_mode = TextureShare.Mode;
        orig_phase_lock_fps = element.PhaseLockSourceFpsOverride;
        orig_sampling_window_size = element.SamplingWindowSize;
    }
    /// <summary>
    /// Only a command for the same element may hand over its originals. Undo then returns to the
    /// state before source_action, not just before this command.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand source_action)
    {
        if (!CompareProperty(source_action)) return false;

        ChangeTextureShareCommand action = source_action as ChangeTextureShareCommand;
        orig_server_key = action.orig_server_key;
        orig_mode = action.orig_mode;
        orig_phase_lock_fps = action.orig_phase_lock_fps;
        orig_sampling_window_size = action.orig_sampling_window_size;
        return true;
    }
    /// <summary>
    /// Equal when both are texture-share commands for the same element index. The new values
    /// themselves are not compared.
    /// </summary>
    public override bool CompareProperty(IEditCommand source_action)
    {
        if (source_action.TypeName != TypeName) return false;

        ChangeTextureShareCommand action = source_action as ChangeTextureShareCommand;
        return element_index == action.element_index;
    }
}
