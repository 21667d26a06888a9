/*
 * Dock window that creates a MappingUC as its content and exposes it typed.
 */
namespace DALDAREL.GUI.Mapping
{
    public class MappingDockWindow : ParentDockWindow
    {
        public MappingDockWindow()
        {
            Content = new MappingUC();
        }

        /// <summary>
        /// Yields null if Content no longer holds a MappingUC.
        /// </summary>
        public MappingUC MappingView => (Content as MappingUC) !;
    }
}
