/*
 * Pairs a strip's preview path with its glow size, both set once in the constructor and exposed
 * read-only.
 */
namespace LSS.GUI.MainWindow.Preview.Config
{
    internal class StripPreviewConfig
    {
        private StripPath ssr;
        public StripPreviewConfig(StripPath ssr, float glowSize)
        {
            this.ssr = ssr;
            this.glowSize = glowSize;
        }
        private float glowSize;

        public float GlowSize { get { return glowSize; } }
        public StripPath Representation { get { return ssr; } }
    }
}
