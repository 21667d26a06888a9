/*
 * Keeps a preview snapshot of each LED strip, keyed by strip id, holding a cloned preview path and
 * the glow size. UpdateConfig replaces the whole dictionary, but only when IsRebuildRequired finds
 * a different strip count, an unknown id or a changed path.
 */
using System.Collections.Generic;
using System.Linq;

namespace LSS.GUI.MainWindow.Preview.Config
{
    internal class WorkspacePreviewConfig
    {
        private Dictionary<int,StripPreviewConfig> reps = new Dictionary<int,StripPreviewConfig>();

        internal Dictionary<int, StripPreviewConfig> Reps { get { return reps; } set { reps = value;} }

        static public WorkspacePreviewConfig GenerateConfig(LedStripCollection weStrips)
        {
            var config = new WorkspacePreviewConfig();
            config.UpdateConfig(weStrips);
            return config;
        }

        public void UpdateConfig(LedStripCollection weStrips)
        {
            if (!IsRebuildRequired(weStrips)) return;
            // A new dictionary is assigned instead of clearing the old one, so anyone holding the
            // previous Reps keeps the old snapshot.
            reps = new Dictionary<int,StripPreviewConfig>();
            foreach (var strip in weStrips.LEDStrips)
            {
                // Add throws if two strips share an id.
                reps.Add(strip.Id, new StripPreviewConfig(strip.PreviewRepresentation.Clone(),strip.GlowSize));
            }
        }

        bool IsRebuildRequired(LedStripCollection weStrips)
        {
            if (weStrips.LEDStrips.Count != reps.Count) return true;
            bool ret = false;
            foreach (var strip in weStrips.LEDStrips) {
                if (!reps.Keys.Contains(strip.Id))
                {
                    return true;
                } else
                {
                    // Only the path is compared, so a change of glow size alone does not trigger a
                    // rebuild.
                    if (reps[strip.Id].Representation != strip.PreviewRepresentation)
                    {
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
