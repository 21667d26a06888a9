global using SetTextTypeCommand = LSS4_NORVANIX_CALIBRATION.SetIgTextTypeAction;
using LSS.Data.Scenes;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using System.Collections.Generic;
using LSS.GUI.NewDesign.VideoSceneWindow;

namespace LSS4_NORVANIX_CALIBRATION
{
    public sealed class SetIgTextTypeAction : CommandBase2
    {
        private int m_indexInList = -1;
        private IGText.TextAnimationType m_newType = IGText.TextAnimationType.Unknown;
        private IGText.TextAnimationType m_oldType = IGText.TextAnimationType.Unknown;

        public SetIgTextTypeAction()
        {
        }
        public SetIgTextTypeAction(int indexInList, IGText.TextAnimationType newType)
        {
            m_indexInList = indexInList;
            m_newType = newType;
        }

        public override string TypeName => "SetIGTextType"; // Name has to be unqique and stable
        public override ActionKind ActionType => ActionKind.Edit;


        // Description of the action
        public override string GenerateDescription(MainViewModel iface)
        {
            VideoScene videoScene = iface.VideoSceneForEdit;
            IList<SceneElement> elements = videoScene.Elements;
            SceneElement element = elements[m_indexInList];

            return ("Set type: " + m_newType.ToString());
        }

        // Clear
        public override void Clear()
        {
            m_indexInList = -1;
        }

        // Copy
        public override void Copy(CommandBase2 a)
        {
            Clear();
            SetIgTextTypeAction src = (SetIgTextTypeAction)a;

            m_indexInList = src.m_indexInList;
            m_newType = src.m_newType;
            m_oldType = src.m_oldType;
        }
        public override CommandBase2 Clone()
        {
            SetIgTextTypeAction dst = new SetIgTextTypeAction();
            dst.Copy(this);

            return dst;
        }

        // Execute
        public override void Execute(MainViewModel iface)
        {
            VideoScene videoScene = iface.VideoSceneForEdit;
            IGText ig = videoScene.Elements[m_indexInList].IG as IGText;
            ig.TextType = m_newType;

            LSS.GUI.NewDesign.Shell.ShellWindow shellWnd = iface.NewShellWindow;
            if (shellWnd != null)
            {
                VideoSceneView view = shellWnd.ActiveView as VideoSceneView;
                if (view != null)
                    view.Refresh();
            }
            else
            {
                LSS.GUI.LSSWindow lastOpenedWindow = iface.LastOpenedWindow;
                if (lastOpenedWindow != null)
                    lastOpenedWindow.UpdateControls();
            }
        }
        public override void InvExecute(MainViewModel iface)
        {
            VideoScene videoScene = iface.VideoSceneForEdit;
            IGText ig = videoScene.Elements[m_indexInList].IG as IGText;
            ig.TextType = m_oldType;

            LSS.GUI.NewDesign.Shell.ShellWindow shellWnd = iface.NewShellWindow;
            if (shellWnd != null)
            {
                VideoSceneView view = shellWnd.ActiveView as VideoSceneView;
                if (view != null)
                    view.Refresh();
            }
            else
            {
                LSS.GUI.LSSWindow lastOpenedWindow = iface.LastOpenedWindow;
                if (lastOpenedWindow != null)
                    lastOpenedWindow.UpdateControls();
            }
        }

        // Remember original value
        public override void RememberOrigValue(MainViewModel iface)
        {
            VideoScene videoScene = iface.VideoSceneForEdit;
            IGText ig = videoScene.Elements[m_indexInList].IG as IGText;
            m_oldType = ig.TextType;
        }
        public override bool CopyOrigValue(CommandBase2 a)
        {
            if (!CompareProperty(a))
                return false;

            SetIgTextTypeAction src = a as SetIgTextTypeAction;
            m_oldType = src.m_oldType;

            return true;
        }
        public override bool CompareProperty(CommandBase2 a)
        {
            if (a.TypeName != TypeName)
                return false;

            SetIgTextTypeAction s = a as SetIgTextTypeAction;
            return (m_indexInList == s.m_indexInList);
        }
    }
}
