/*
 * Keeps one ItemCollection2 per label in a dictionary shared by all instances and keyed by
 * GetLabel(), so instances with the same label see the same collection. EnsureRegistered or
 * RefreshGroup must run before any lookup, because GetCurrentGroup indexes the dictionary directly
 * and throws a KeyNotFoundException for an unregistered label. Lookups by position, by reference
 * and by name all go through GetCurrentGroup. The name-based read and write helpers first resolve
 * the name to an element and then delegate.
 */
using System.Collections.Generic;

public sealed class SceneLibraryRegistry : ReadableDescriptor
{
    #region Constants and fields

    /// <summary>
    /// The dictionary is static, so its entries outlive any single instance.
    /// </summary>
    protected static Dictionary<string, ItemCollection2> registry = new Dictionary<string, ItemCollection2>();

    #endregion

    #region Public Methods

    public void Initialize2()
    {
    }

    public void WriteAnimation(ShowElement animation, TypedValue value)
    {
    }

    public TypedValue ReadAnimation(ShowElement animation)
    {
        return null;
    }

    public void RegisterGroup(ItemCollection2 group)
    {
    }

    public TypedValue ReadAnimationByName(string name)
    {
        var animation = FindAnimationByName(name);
        return ReadAnimation(animation);
    }

    public TypedValue ReadAnimationAt(int first, int second, string name)
    {
        var animation = FindAnimationByName(name);
        return ReadAnimationAtHandle(first, second, animation);
    }

    public TypedValue ReadAnimationAtHandle(int first, int second, ShowElement animation)
    {
        return new TypedValue();
    }

    public void WriteAnimationByName(string name, TypedValue value)
    {
        var animation = FindAnimationByName(name);
        WriteAnimation(animation, value);
    }

    public ItemCollection2 CreateGroup()
    {
        // The new collection is named with the current label and passed to RegisterGroup before it
        // is returned.
        var group = new ItemCollection2(GetLabel());
        RegisterGroup(group);
        return group;
    }

    public void RefreshGroup()
    {
        // The first call for a label creates and stores a collection. Later calls empty the
        // existing one and register it again, so the dictionary keeps the same instance.
        if (!registry.ContainsKey(GetLabel()))
        {
            var created = CreateGroup();
            registry.Add(GetLabel(), created);
            return;
        }

        var group = registry[GetLabel()];
        group.ClearEntries();
        RegisterGroup(group);
    }

    public ShowElement GetAnimationAt(int index)
    {
        // Any index outside the collection, including a negative one, gives null instead of
        // throwing.
        if (index < 0 || index >= GetCurrentGroup().GetEntries().Count)
            return null;

        return GetCurrentGroup().GetEntries()[index];
    }

    public int IndexOfAnimation(ShowElement animation)
    {
        // Elements are compared by reference, so an equal but distinct element is not found. The
        // result is -1 when the element is absent.
        for (var i = 0; i < CountAnimations(); i++)
        {
            if (ReferenceEquals(GetAnimationAt(i), animation))
                return i;
        }

        return -1;
    }

    public ShowElement FindAnimationByName(string name)
    {
        for (var i = 0; i < CountAnimations(); i++)
        {
            var animation = GetAnimationAt(i);
            // Names are compared with ordinal string equality and the first match in collection
            // order wins. The result is null when nothing matches.
            if (animation.GetName() == name)
                return animation;
        }

        return null;
    }

    public int CountAnimations()
    {
        return GetCurrentGroup().GetEntries().Count;
    }

    public void SetAnimationByName(string name, TypedValue value)
    {
        var animation = FindAnimationByName(name);
        WriteAnimation(animation, value);
    }

    public TypedValue GetAnimationByName(string name)
    {
        var animation = FindAnimationByName(name);
        return ReadAnimation(animation);
    }

    public ItemCollection2 GetCurrentGroup()
    {
        return registry[GetLabel()];
    }

    #endregion

    #region Protected Methods

    protected void EnsureRegistered()
    {
        // The same check-then-add as RefreshGroup's first branch, but an existing collection is
        // left untouched.
        if (!registry.ContainsKey(GetLabel()))
        {
            var group = CreateGroup();
            registry.Add(GetLabel(), group);
        }
    }

    protected void Release2()
    {
    }

    #endregion
}
