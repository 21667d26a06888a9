/// <summary>
/// Base type for show items. It stores an owning collection, a kind, a name, a title and an enabled
/// flag. Its virtual timing, label and property methods return neutral defaults (0, empty text,
/// null or false) or do nothing until a subclass overrides them. ResetState and SetState leave the
/// element enabled and ownerless, ClearState disables it, and ClearAll clears the other fields
/// without touching Enabled. CopyFrom copies owner, kind, name and title but not Enabled, and
/// SetName and SetTitle return early when the value is unchanged.
/// </summary>
public class ShowElement
{
    protected ItemCollection2 Owner;
    protected Owner Kind;
    protected string Name;
    protected string Title;
    protected bool Enabled;

    public void Initialize()
    {
    }
    #region Virtuals
    public virtual ShowElement Duplicate()
    {  return null;  }
    public virtual double GetStartTime()
    {  return 0.0;  }
    public virtual double GetEndTime()
    {  return 0.0;  }
    public virtual double GetDuration()
    {  return 0.0;  }
    public virtual double GetOpacity()
    { return 0.0; }
    public virtual int GetPriority()
    { return 0; }
    public virtual bool IsVisible()
    { return false; }
    public virtual CommandBase2 GetStartAction()
    {  return null;  }
    public virtual CommandBase2 GetEndAction()
    {  return null;  }
    public virtual string GetLabel()
    { return ""; }
    public virtual string GetNote()
    { return ""; }
    public virtual string GetCategory()
    {  return "";  }
    public virtual System.Collections.Generic.Dictionary<string, string> GetProperties()
    { return null; }
    public virtual System.Collections.Generic.List<System.Drawing.Rectangle> GetBounds()
    { return null; }
    public virtual void SetStartTime(double value)
    {  }
    public virtual void SetEndTime(double value)
    {  }
    public virtual void SetDuration(double value)
    {  }
    public virtual void SetStartAction(CommandBase2 action)
    {  }
    public virtual void SetEndAction(CommandBase2 action)
    {  }
    public virtual void SetLabel(string value)
    {  }
    public virtual void SetNote(string value)
    {  }
    public virtual void SetCategory(string value)
    {  }
    #endregion
    protected virtual void ResetState()
    {
        Enabled = true;
        Owner = null;
        Kind = default;
        Name = "";
        Title = "";
    }
    protected void SetState(Owner kind, string name, string title)
    {
        Enabled = true;
        Owner = null;
        Kind = kind;
        Name = name;
        Title = title;
    }
    protected void ClearState()
    {
        Enabled = false;
        Owner = null;
        Kind = default;
        Name = "";
        Title = "";
    }
    public string GetName()
    {  return Name;  }
    public string GetTitle()
    {  return Title;  }
    public Owner GetKind()
    {  return Kind;  }
    public void ClearAll()
    {
        Owner = null;
        Kind = default;
        Name = "";
        Title = "";
    }
    public void CopyFrom(ShowElement other)
    {
        ClearAll();
        Owner = other.Owner;
        Kind = other.Kind;
        Name = other.Name;
        Title = other.Title;
    }
    public IntPair CreateMeta()
    {  return new IntPair();  }
    public bool IsEnabled() { return Enabled; }
    public void ApplyMeta(IntPair meta)
    {  }
    public void SetEnabled(bool enabled)
    {
        Enabled = enabled;
    }
    public void SetName(string name)
    {  if (name == Name)
        return;
        Name = name;  }
    public void SetTitle(string title)
    {
        if (title == Title)
            return;
        Title = title;
    }
    public void SetOwner(ItemCollection2 owner)
    {
        Owner = owner;
    }
}
