/// <summary>
/// The behaviours a scene carries beside its content. The strip-scene window hands the set of the
/// scene being edited on to the restored copy of the scene when its edits are discarded; nothing
/// reads inside the set.
/// </summary>
public sealed class BehaviorSet
{
}
