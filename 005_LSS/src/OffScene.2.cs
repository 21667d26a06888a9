/*
 * Provides the single "Off" scene, shared through GetInstance. It has zero length, is always ready
 * to render, contains no other scene types and prepares nothing for rendering. CreateCopy builds a
 * new OffScene, so copies are separate objects and not the shared instance.
 */
using System;
using System.Collections.Generic;
using LSS.Data.Scenes;

/// <summary>
/// This scene is singleton.
/// </summary>
public sealed class OffScene : SceneItem {
    private OffScene() {
        SetName("Off123");
    }

    private static readonly OffScene instance = new OffScene();
    public static OffScene GetInstance() => instance;

    public override long Duration {
        get => 0;
        // Writes are ignored, so Duration always reads 0.
        set {
            // do nothing. can not be changed.
        }
    }

    public override string TypeName => "OffScene";

    public override bool IsReadyToRendering => true;

    public override bool ContainsSceneType(Type type) => false;

    public override void PrepareForRender(ref List<ExtensionBase> rparams, RenderState2 machine) {
        // do nothing...
    }

    #region OPERATION: Copy

    protected override SceneItem CreateCopy() {
        return new OffScene();
    }

    protected override void CopyMembers(SceneItem sce) {
    }
    #endregion
}
