/*
 * Holds one TimedSceneElement in a ChildWidget through an Avalonia direct property, and builds an
 * edit command that fits an element's rect to its image's aspect ratio. Assigning Image raises the
 * property change and, for non-null values, calls the OnIGInit hook that subclasses can override.
 * IGIndex finds the held element in the scene being edited, while the static builder works on any
 * scene address and element index.
 */
using Avalonia;
using Avalonia.Data;
using LSS.Data.Scenes.VideoScenes;
using System;
using static FenbeRa.SystemUtils.LockManager;

namespace LSS.GUI.VideoScenes
{
    [ByteTag(1)]
    public class IGUC : ChildWidget
    {
        TimedSceneElement ig;

        /// <summary>
        /// Registered under the name "Image", so bindings refer to Image. Writes through the
        /// property system take the LockManager write lock, and the default binding mode is
        /// one-way.
        /// </summary>
        public static readonly DirectProperty<IGUC, TimedSceneElement> IGProperty =
            AvaloniaProperty.RegisterDirect<IGUC, TimedSceneElement>
            (
                nameof(Image),
                o => o.Image, (o, v) =>
                {
                    using (Instance.WriteLock())
                        o.Image = v;
                },
                null,
                BindingMode.OneWay
            );

        public virtual Type AcceptedIGType
        {
            get { return typeof(TimedSceneElement); }
        }

        public TimedSceneElement Image
        {
            get { return ig; }
            set
            {
                // The value is stored and the change raised before the hook runs, so OnIGInit sees
                // the new value; assigning null skips the hook.
                SetAndRaise(IGProperty, ref ig, value);
                if (ig != null)
                    OnIGInit();
            }
        }

        // The name IGTextureShareUC reads Image by (the element IGProperty holds).
        public TimedSceneElement IG => Image;

        public int IGIndex
        {
            get
            {
                VideoScene videoScene = ApplicationController.GetInstance().Context.VideoSceneForEdit;

                for (int i = 0; i < videoScene.Elements.Count; i++)
                {
                    SceneElement videoElement = videoScene.Elements[i];

                    // Elements are matched with ==; -1 means the held element is not in the edited
                    // scene.
                    if (videoElement.IG == ig)
                        return i;
                }

                return -1;
            }
        }

        protected virtual void OnIGInit()
        {
        }

        public static IEditCommand GenerateCommandForApplyingImageAspectRatio(SceneAddress addr, int IGIndex)
        {
            VideoScene videoScene = ApplicationController.GetInstance().Context.Workspace.Lookup(addr) as VideoScene;

            var ig = videoScene.Elements[IGIndex].IG;

            double igAR, origWdt, origHgt, desWdt, desHgt;

            Rect rect = new Rect(0, 0, 1, 1);

            var ogrImageSize = ig.OriginalSize;
            var center = rect.Center;

            igAR = ogrImageSize.Width / (double)ogrImageSize.Height;

            origWdt = rect.Width;
            origHgt = rect.Height;

            var rectAR = origWdt / origHgt;

            // Fits the rect inside the unit square while keeping the image ratio. For a 1920x1080
            // image, igAR is about 1.78 and rectAR is 1, so the else branch gives width 1 and
            // height 0.5625, and centring on 0.5 places it at (0, 0.21875).
            if (rectAR > igAR)
            {
                desHgt = origHgt;
                desWdt = origHgt * igAR;
            }
            else
            {
                desWdt = origWdt;
                desHgt = origWdt / igAR;
            }

            rect = new Rect
            (
                center.X - desWdt / 2, center.Y - desHgt / 2,
                desWdt, desHgt
            );

            return new SetVideoElementRectAction
            (
                addr,
                IGIndex,
                rect
            );
        }
    }
}
