/// <summary>
/// Named entry in the animation library; the name is stored exactly as given.
/// </summary>
public class AnimationGroup
{
    public string Name { get; set; }

    #region Constructor

    public AnimationGroup(string name)
    {
        this.Name = name;
    }

    #endregion
}
