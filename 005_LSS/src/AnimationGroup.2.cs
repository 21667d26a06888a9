public partial class AnimationGroup
{
    #region Constructor

    public AnimationGroup(string name)
    {
        this.Name = name;
        // Each group made by this constructor starts with an empty animation collection.
        mAnimations = new();
    }

    #endregion
}
