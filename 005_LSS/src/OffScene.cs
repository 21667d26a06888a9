/// <summary>
/// Off-Szene, die nichts rendert.
/// </summary>
public sealed class OffScene : Scene
{
	
	#region Statische Members

    /// <summary>
    /// Shared instance. The private constructor allows new instances only here and in CreateCopy.
    /// </summary>
    private static readonly OffScene _instance = new();

    #endregion
    
    #region methode

    /// <summary>
    /// Gibt den statischen Standard-Off-Scene-Singleton zurück.
    /// </summary>
	public static OffScene GetInstance()
	{
		return _instance;
	}

    private OffScene()
    {
        Name = "Off123";
    }
	
	#endregion
	
	#region Members

	/// <summary>
	/// Die Dauer ist immer 0.
	/// </summary>
	public override long Duration
	{
		get => 0;
		// Assignments are ignored, so Duration always reads 0.
		set { }
	}

    /// <summary>
    /// Gibt den Typnamen des OffScene-Objects zurück.
    /// </summary>
    public override string TypeName => "OffScene";

    /// <summary>
    /// Dieses Off-Scene ist immer bereit zur Rendering.
    /// </summary>
    public override bool IsReadyToRendering => true;

    #endregion

    /// <summary>
    /// Default Off-Scene enthält keine Scene-Types.
    /// </summary>
    /// <param name="sceneType">Scene Type.</param>
    public override bool ContainsSceneType(Type sceneType)
    {
        return false;
    }

    /// <summary>
    /// Default Off-Scene rendert nichts.
    /// </summary>
    /// <param name="rules">Render-Liste.</param>
    /// <param name="clipState">Clip-Zustand.</param>
    public override void PrepareForRender(ref List<RuleBase> rules, ClipState clipState)
    {
    }

    /// <summary>
    /// Gibt ein neues Default Off-Scene-Object zurück.
    /// </summary>
    /// <returns>Ein frische Default Off-Scene.</returns>
    protected override Scene CreateCopy()
    {
        // A copy is a new instance, so it is never reference-equal to GetInstance().
        return new OffScene();
    }

    /// <summary>
    /// Default Off-Scene copiert keine zusätzlichen Members.
    /// </summary>
    /// <param name="target">Zielobject.</param>
    protected override void CopyMembers(Scene target)
    {
    }
}
