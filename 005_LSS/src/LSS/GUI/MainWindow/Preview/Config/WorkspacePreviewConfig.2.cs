/*
 * Keeps per-strip preview settings keyed by strip Id, built from a StripCollection. UpdateConfig
 * rebuilds the whole dictionary from cloned layouts, but only when IsRebuildRequired sees a change
 * in the strip count, the Ids or the layouts.
 */
using System.Collections.Generic;
using System.Linq;

namespace LSS.GUI.MainWindow.Preview.Config
{
    using static M;

    class WorkspacePreviewConfig
    {
        Dictionary<int, StripPreviewConfig> reps = new Dictionary<int, StripPreviewConfig>();

        public WorkspacePreviewConfig()
        {
        }

        internal Dictionary<int, StripPreviewConfig> Reps
        {
            get => reps;
            set => reps = value;
        }

        public static WorkspacePreviewConfig GenerateConfig(StripCollection weStrips)
        {
            var config = new WorkspacePreviewConfig();
            config.UpdateConfig(weStrips);
            return config;
        }

        public void UpdateConfig(StripCollection weStrips)
        {
            if (!IsRebuildRequired(weStrips))
                return;

            // A fresh dictionary replaces the old one, so a dictionary obtained earlier from Reps
            // keeps its old contents. A duplicate strip Id makes Add throw.
            reps = new Dictionary<int, StripPreviewConfig>();

            foreach (LedStrip led in weStrips.LEDStrips)
                reps.Add(led.Id, new StripPreviewConfig(led.PreviewRepresentation.Clone(), led.GlowSize));
        }

        private bool IsRebuildRequired(StripCollection weStrips)
        {
            // Equal counts plus every current Id being present mean the key sets match. For
            // example, with 3 strips against 3 keys where one Id differs, the check fails at
            // Contains.
            if (weStrips.LEDStrips.Count != reps.Count)
                return true;

            foreach(LedStrip led in weStrips.LEDStrips)
            {
                if (!reps.Keys.Contains(led.Id))
                    return true;

                if (reps[led.Id].SSR != led.PreviewRepresentation)
                    return true;
            }

            return false;
        }
    }
}
