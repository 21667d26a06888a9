/*
 * Records a move of one multi-scene layer from position from to insertion position index, and can
 * apply or undo that move. Execute and InvExecute choose their target from the last opened view. A
 * MultiSceneView whose workspace is a MultiSceneWindowModel uses its Scene; otherwise the last
 * opened window is cast to the other MultiSceneWindow type and its MultiScene is used. Clone and
 * Copy carry both indices, and Clear returns them to -1.
 */
using System.Linq;

using LSS.GUI;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.MultiSceneWindow;

    public sealed class MoveMultiSceneLayerAction : IEditCommand
    {       
        /// <summary>
        /// Insertion position counted in the list as it was before the moved layer is removed.
        /// </summary>
        int index = -1;
        int from = -1;


        public MoveMultiSceneLayerAction() { }

        public MoveMultiSceneLayerAction(int k, int i)
        {
            from = k;
            index = i;
        }

        public override string TypeName
        {
            get { return "MoveMultiSceneLayer"; }
        }

        public override ActionKind ActionType => ActionKind.Edit;

        public override string GenerateDescription( ActionContext w)
        {
            if (w.LastOpenedShellView is MultiSceneView v)
            {
                if (v.Workspace is MultiSceneWindowModel m)
                {
                    SceneLayer layer = m.Scene.Layers[from];
                    return "Move " + layer.Scene.Name;
                }
                else
                    return "Move layer"; 
            }
            else
            {
                // Outside the new view, the description uses the name of the selection group at
                // index from, not a layer name.
                SelectionGroup as_r = w.WESelectionGroups.Groups[from];
                return "Move " + as_r.Name;
            }
        }

        public override void Clear()
        {
            index = -1;
            from = -1;
        }

        public override void Copy(IEditCommand action)
        {
            Clear();

            // Throws InvalidCastException if given another command type.
            MoveMultiSceneLayerAction o = (MoveMultiSceneLayerAction)action;
            
            index = o.index;
            from = o.from;
        }

        public override IEditCommand Clone()
        {
            MoveMultiSceneLayerAction r = new MoveMultiSceneLayerAction();
            r.Copy(this);
            return r;
        }

        public override void Execute( ActionContext workspace)
        {            
            if (workspace.LastOpenedShellView is MultiSceneView v)
            {
                if (v.Workspace is not MultiSceneWindowModel m)
                    return; 

                SceneLayer layer = m.Scene.Layers[from];
                m.Scene.RemoveLayer(layer);
                // Removing the layer first shifts every later position down by one, hence index -
                // 1 when moving forward. Example: A,B,C,D with from 0 and index 3 becomes B,C,D,
                // then inserting at 2 yields B,C,A,D.
                m.Scene.InsertLayer(from < index ? index - 1 : index, layer);
            }
            else
            {
                // Throws InvalidCastException when the last opened window is not this
                // MultiSceneWindow type.
                LSS.GUI.MultiScenes.MultiSceneWindowModel m = ((LSS.GUI.MultiScenes.MultiSceneWindow)workspace.LastOpenedWindow).MultiSceneWindowModel;

                SceneLayer layer = m.MultiScene.Layers[from];
                m.MultiScene.RemoveLayer(layer);
                m.MultiScene.InsertLayer(from < index ? index - 1 : index, layer);
            }

            
        }

        public override void InvExecute( ActionContext workspace)
        {            
            if (workspace.LastOpenedShellView is MultiSceneView v)
            {
                if (v.Workspace is not MultiSceneWindowModel m)
                    return;
                // Recomputes where Execute placed the layer, takes it from there and puts it back
                // at from; in the example above, i is 2 and A returns to position 0.
                int i = from < index ? index - 1 : index;
                SceneLayer layer = m.Scene.Layers[i];
                m.Scene.RemoveLayer(layer);
                m.Scene.InsertLayer(from, layer);
            }
            else
            {
                LSS.GUI.MultiScenes.MultiSceneWindowModel m = ((LSS.GUI.MultiScenes.MultiSceneWindow)workspace.LastOpenedWindow).MultiSceneWindowModel;

                int i = from < index ? index - 1 : index;
                SceneLayer layer = m.MultiScene.Layers[i]; 
                m.MultiScene.RemoveLayer(layer);
                m.MultiScene.InsertLayer(from, layer); 
            }
        }
    }
