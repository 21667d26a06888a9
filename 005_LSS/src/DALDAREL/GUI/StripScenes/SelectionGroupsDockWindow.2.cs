using Avalonia.Layout;
using DALDAREL.GUI.Sessions;
using DALDAREL.GUI.Systems;
using DALDAREL.GUI.UserControls;
using DALDAREL.GUI.UserControls.ColorPicker;
using DALDAREL.GUI.Util.StateHolding;
using FenbeRa;
using Spectra;

namespace DALDAREL.GUI.StripScenes
{
    public class SelectionGroupsDockWindow : ParentDockWindow
    {
        public SelectionGroupsDockWindow()
        {
            Content = new SelectionGroupsUC();
        }

        public SelectionGroupsUC UC
        {
            get
            {
                // The cast assumes Content still holds the SelectionGroupsUC set in the
                // constructor; replacing Content makes this getter throw InvalidCastException.
                return (SelectionGroupsUC)Content;
            }
        }
    }
}
