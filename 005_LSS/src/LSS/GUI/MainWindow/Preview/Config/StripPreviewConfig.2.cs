/*
 * Read-only pairing of a strip layout with its glow size, exposed through SSR and GlowSize.
 */
namespace LSS.GUI.MainWindow.Preview.Config
{
    using static M;

    class StripPreviewConfig
    {
        StripLayout ssr;
        float glowSize;

        public StripPreviewConfig(StripLayout ssr, float glowSize)
        {
            this.ssr = ssr;
            this.glowSize = glowSize;
        }

        public float GlowSize => glowSize;

        public StripLayout SSR => ssr;
    }
}
