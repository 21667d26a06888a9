/*
 * Draws a two-dimensional colour effect as a timed scene element. The effect is taken from a
 * shared list of effect instances, and a keyframed animation drives it over a configurable
 * duration. The constructor seeds the animation with two keyframes carrying the same two-colour
 * gradient. During playback, PrepareForRender turns the canvas state into the elapsed fraction of
 * the duration and queues a RenderedClip built from copies of the effect and animation, while
 * RenderPreview asks the effect for a bitmap and paints it directly. Load and Save move the
 * animation, the effect (stored as a plugin) and the duration through XML, and Clone/Copy rebuild
 * them through CreateCopy and Clone.
 */
using System.Xml;
using Avalonia;
using Avalonia.Collections;
using LSS;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect;
using LSS.Data.Scenes.StripScene;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators
{
    public class IGColorEffect2D : TimedSceneElement
    {
        public IGColorEffect2D()
        {
            ParentSV = null;
            ParentElem = null;

            // The two gradient stops share a last component of 255 and differ in the other four,
            // which are all 255 for color1 and all 0 for color2.
            var color1 = new ColorRGBW(255, 255, 255, 255, 255);
            var color2 = new ColorRGBW(0, 0, 0, 0, 255);

            animation = new DigitalAnim();
            // Start 0 and end 1 select the whole palette range.
            animation.UsePalettePartStart = 0f;
            animation.UsePalettePartEnd = 1f;

            var keyframe1 = new Keyframe();
            var keyframe2 = new Keyframe();

            // The two keyframes are configured identically except for this value (0 here, 1 for
            // keyframe2) and their positions, 0/1000000 and 999999/1000000. Each gets color1 at
            // 0/1000000 and color2 at 999999/1000000.
            keyframe1.jnf(1.0f);
            keyframe1.jna(0.0f);
            keyframe1.jmy(1.0f);
            keyframe1.jmw(new PositionValue(0, 1000000));
            keyframe1.jnc().ebf().Add(new PositionedColor(new PositionValue(0, 1000000), color1));
            keyframe1.jnc().ebf().Add(new PositionedColor(new PositionValue(999999, 1000000), color2));

            keyframe2.jnf(1.0f);
            keyframe2.jna(1.0f);
            keyframe2.jmy(1.0f);
            keyframe2.jmw(new PositionValue(999999, 1000000));
            keyframe2.jnc().ebf().Add(new PositionedColor(new PositionValue(0, 1000000), color1));
            keyframe2.jnc().ebf().Add(new PositionedColor(new PositionValue(999999, 1000000), color2));

            animation.Keyframes.Add(keyframe1);
            animation.Keyframes.Add(keyframe2);
        }

        #region Effects
        /// <summary>
        /// Static, so every IGColorEffect2D shares these four instances; they are exposed through
        /// AllEffectTypes.
        /// </summary>
        static AvaloniaList<I2DEffect> allEffectTypes = new AvaloniaList<I2DEffect> {
			               new CircleEffect()
			             , new ConeEffect()
			             , new RectEffect()
			             , new LineEffect()
		};
        #endregion

        #region Fields
        /// <summary>
        /// Defaults to a LineEffect, but CurrentEffect can be set to null; both render methods then
        /// return without drawing.
        /// </summary>
        LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect.I2DEffect effect = new LineEffect();

        /// <summary>
        /// This initializer is overwritten by the constructor, and Load replaces the animation
        /// again.
        /// </summary>
        DigitalAnim animation = new DigitalAnim();

        /// <summary>
        /// Duration in milliseconds, persisted by Save and read back by Load.
        /// </summary>
        long duration = 1000;

        #endregion

        #region Properties

        public LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect.I2DEffect CurrentEffect
        {
            get
            {
                return this.effect;
            }
            set
            {
                // The reference comparison skips change notification when the same instance is
                // assigned again.
                if (this.effect == value)
                    return;

                this.effect = value;

                this.RaisePropertyChanged("CurrentEffect");
            }
        }
        
        public LSS.Data.Scenes.StripScene.DigitalAnim Animation
        {
            get
            {
                return this.animation;
            }
            set
            {
                if (this.animation == value)
                    return;

                this.animation = value;

                this.RaisePropertyChanged("Animation");
            }
        }
        
        public static IAvaloniaList<I2DEffect> AllEffectTypes
        {
            get
            {
                return allEffectTypes;
            }
        }
        
        #endregion

        #region TimedSceneElement Members

        public override PixelSize OriginalSize
        {
            get
            {
                return new PixelSize(1, 1);
            }
        }

        public override long PreviewTimeMs
        {
            get
            {
                return 0;
            }
        }

        public override long DurationMs
        {
            get
            {
                return this.duration;
            }
            set
            {
                // The equality test runs before the value goes to PutToRange with bounds 0 and
                // long.MaxValue. DurationStr and Duration are also notified because they are
                // raised alongside DurationMs.
                if (this.duration == value)
                    return;

                this.duration = value;
                MathUtils.PutToRange(ref this.duration, 0, long.MaxValue);

                this.RaisePropertyChanged("DurationMs");
                this.RaisePropertyChanged("DurationStr");
                this.RaisePropertyChanged("Duration");
            }
        }

        public override string DisplayName
        {
            get
            {
                return "Color Effects";
            }
        }

        public override bool IsClearColorRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A fresh DigitalAnim is created first, so a file without an Animation node yields an
        /// animation without the constructor's two keyframes. Each child node is offered to all
        /// three readers in turn: the animation, the plugin loader and the Duration reader. If
        /// several children match, the last one wins. The method returns true whatever was found.
        /// </summary>
        public override bool Load(XmlLoadFile loadFile, XmlNode parent)
        {
            animation = new DigitalAnim();

            XmlNode child;

            foreach (XmlNode curNode in parent.ChildNodes)
            {
                child = curNode;

                if (child.Name == "Animation")
                {
                    animation.Load(loadFile, child);
                }

                IPlugin effectInstance;

                if (PluginUtils.TryToLoadPlugin("I2DEffect", loadFile, child,
                    typeof(LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect.I2DEffect), 
                    System.Reflection.Assembly.GetExecutingAssembly(),
                    out effectInstance))
                {
                    this.effect = (LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect.I2DEffect)effectInstance;
                }

                // Duration is read with the same 0 to long.MaxValue bounds that the DurationMs
                // setter applies.
                XmlUtils.TryToLoadInt64(child, "Duration", 0, long.MaxValue, ref duration);
            }

            return true;
        }

        public override void Save(XmlSaveFile saveFile, XmlElement parent)
        {
            // Saved in the order Animation element, effect plugin, then Duration.
            XmlElement animationChild = saveFile.XmlDoc.CreateElement("Animation");

            animation.Save(saveFile, animationChild);
            parent.AppendChild(animationChild);

            PluginUtils.SavePlugin("I2DEffect", effect, saveFile, parent);

            XmlUtils.AppendElement(saveFile.XmlDoc, parent, "Duration", duration.ToString());
        }

        public override string TypeName { get => "IGColorEffect2D"; }

        public override bool PrepareToPlay()
        {
            return true;
        }

        public override void Play()
        {
        }

        public override void Pause()
        {
        }

        public override void Stop()
        {
        }

        public override bool IsReadyToRendering
        {
            get
            {
                return true;
            }
        }

        public override void SetSpeed(int speedPerc)
        {
        }

        public override void ForcePause(long time)
        {
        }

        public override void PrepareForRender(ref System.Collections.Generic.List<ExtensionBase> refRenderTasks, CanvasState rvc, byte alpha, bool renderPreview)
        {
            if (this.effect == null)
                return;

            double timePercents = 0;

            // Without a canvas state, a fraction is derived from a placeholder position built from
            // SafeModulo(0, duration) and duration. It only feeds lastRenderedSceneTime, because
            // the null check below then returns without queuing a task.
            if (rvc == null)
            {
                if (0 < duration)
                {
                    var previewTime = new PositionValue(0); // dummy time

                    int rest = MathUtils.SafeModulo(0, (int)duration);

                    previewTime.gil(rest, (int)duration);
                    timePercents = previewTime.gij();
                }
            }
            else timePercents = rvc.eaa();

            // Converts the fraction back into milliseconds. For example, 0.25 × 1000 ms gives 250.
            this.lastRenderedSceneTime = (long)(timePercents * this.DurationMs);

            // A task is queued only when the canvas state and both of these values are present.
            if ((rvc == null) || (rvc.eag() == null) || (rvc.eae() == null))
                return;

            ColorAdjustment sizes = rvc.eae().Clone();

            var effectCopy = this.effect.CreateCopy();

            var animCopy = (this.animation.Clone()) as DigitalAnim;

            // The task receives the results of Clone and CreateCopy rather than this element's own
            // fields, together with the fraction and alpha.
            var renderTask = new RenderedClip(
                this,
                rvc.eag(),
                sizes,
                effectCopy,
                animCopy,
                timePercents,
                alpha,
                rvc.eai(),
                rvc.eak(),
                rvc.eam(),
                rvc.eac().jhk,
                rvc.eac().jhl,
                rvc.eac().jhm);

            refRenderTasks.Add(renderTask);
        }

        public override void RenderPreview(SKCanvas canvas, PositionValue previewTime, ColorAdjustment vcs, SKRect boundsOfPreview, byte alpha)
        {
            if (this.effect == null)
                return;

            // Divides in float arithmetic, so a DurationMs of 0 gives infinity or NaN instead of
            // throwing.
            float timePercents = (float)previewTime.gif() / (float)DurationMs;
            
            this.ComputeBitmapSize(out int width, out int height, boundsOfPreview, 1f, 1f);

            // Bounds whose Right is left of Left, or whose Bottom is above Top, mark a mirrored
            // axis. The flags are passed to the effect and also drive the canvas transform below.
            bool horizon = boundsOfPreview.Right < boundsOfPreview.Left;
            bool vert = boundsOfPreview.Bottom < boundsOfPreview.Top;

            var bitmap = this.effect.RenderBitmap(this.animation, timePercents, width, height, horizon, vert);

            using (var paint = new SKPaint())
            {
                paint.Color = new SKColor(255, 255, 255, alpha);

                // The transform moves the origin to the bounds' Left/Top corner, mirrors each
                // reversed axis and shifts by the width or height. ResetMatrix then clears it,
                // which also discards any matrix the caller had set on the canvas.
                canvas.Translate(boundsOfPreview.Left, boundsOfPreview.Top);
                canvas.Scale(horizon ? -1 : 1, vert ? -1 : 1);
                canvas.Translate(horizon ? -boundsOfPreview.Width : 0, vert ? -boundsOfPreview.Height : 0);

                canvas.DrawBitmap(bitmap, new SKRect(0, 0, boundsOfPreview.Width, boundsOfPreview.Height), paint);
                canvas.ResetMatrix();
            }
        }

        public override void Clear()
        {
        }

        public override TimedSceneElement Clone()
        {
            var other = new IGColorEffect2D();

            other.Copy(this);

            return other;
        }

        public override void Copy(TimedSceneElement imageGenerator)
        {
            var cle = imageGenerator as IGColorEffect2D;

            // The effect goes through CreateCopy and the animation through Clone. The last
            // rendered time is copied as well.
            this.effect = cle.effect.CreateCopy();
            this.animation = (cle.animation.Clone() as DigitalAnim);
            
            this.duration = cle.duration;
            this.lastRenderedSceneTime = cle.lastRenderedSceneTime;
        }
        
        #region IUploadable Members

        /// <summary>
        /// Combines the values with the usual 19/31 scheme in unchecked long arithmetic. For
        /// example, a base CRC of 0, a duration of 1000 and no effect give 19×31 = 589, then 589×31
        /// + 1000 = 19259.
        /// </summary>
        public override long GetUploadCRC()
        {
            long crc = 19;
            crc = crc * 31 + base.GetUploadCRC();

            crc = crc * 31 + this.duration;

            if (this.effect != null)
                crc = crc * 31 + this.effect.ComputeHash();

            return crc;
        }
        #endregion

        #endregion

        /// <summary>
        /// Elapsed scene time in milliseconds from the last PrepareForRender call; Copy carries it
        /// over.
        /// </summary>
        long lastRenderedSceneTime;
    }
}
