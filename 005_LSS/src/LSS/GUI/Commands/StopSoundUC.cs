using LSS.Commands.Controls;

namespace LSS.GUI.Commands;

/// <summary>
/// Editor row for a StopSound command, which has nothing to set.
/// </summary>
public class StopSoundUC : CommandUC
{
    public StopSoundUC(IEditCommand command, ActionKind cmdActionType) : base(command, cmdActionType) {
    }
}
