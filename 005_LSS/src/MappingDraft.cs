/// <summary>
/// Holds one mapping's editable fields.
/// </summary>
internal sealed class MappingDraft
{
  private string label;
  private string host;
  private int port;
  private string comment;
  private bool isLocked;

  public string GetLabel()
  {
    return label;
  }

  public void SetLabel(string value)
  {
    label = value;
  }

  public string GetHost()
  {
    return host;
  }

  public void SetHost(string value)
  {
    host = value;
  }

  public int GetPort()
  {
    return port;
  }

  public void SetPort(int value)
  {
    port = value;
  }

  public bool GetIsLocked()
  {
    return isLocked;
  }

  public void SetIsLocked(bool value)
  {
    isLocked = value;
  }

  public string GetComment()
  {
    return comment;
  }

  public void SetComment(string value)
  {
    comment = value;
  }

  /// <summary>
  /// Clears the lock, comment and port only; label and host keep their values.
  /// </summary>
  public void Reset()
  {
    isLocked = false;
    SetComment("");
    SetPort(0);
  }
}
