using LSS.Commands.Controls;

namespace LSS.GUI.Commands
{
    /// <summary>
    /// The editor of a Stop Sound command, which has no property to edit.
    /// </summary>
    public partial class StopSoundUC : CommandUC
    {
        public StopSoundUC(
            IEditCommand command,
            ActionKind cmdActionType) :
            base(command, cmdActionType)
        {
            InitializeComponent();
        }
    }
}
