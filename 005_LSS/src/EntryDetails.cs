/// <summary>
/// Holds five private values behind get/set method pairs, and Reset returns three of them to
/// defaults. The accessor names differ from the field names: GetName reads
/// ldWrapperProgressStatusText, GetDescription reads ldWrapperProgressStatusText2, GetIndex reads
/// ldWrapperProgressBarValue, GetIsActive reads allowedToRun and GetCategory reads
/// ldWrapperInstallerResultText.
/// </summary>
internal sealed class EntryDetails
{
	private string ldWrapperProgressStatusText;

	private string ldWrapperProgressStatusText2;

	private int ldWrapperProgressBarValue;

	private string ldWrapperInstallerResultText;

	private bool allowedToRun;

	public string GetName()
	{
		return ldWrapperProgressStatusText;
	}

	public void SetName(string progressText)
	{
		ldWrapperProgressStatusText = progressText;
	}

	public string GetDescription()
	{
		return ldWrapperProgressStatusText2;
	}

	public void SetDescription(string progressText)
	{
		ldWrapperProgressStatusText2 = progressText;
	}

	public int GetIndex()
	{
		return ldWrapperProgressBarValue;
	}

	public void SetIndex(int value)
	{
		ldWrapperProgressBarValue = value;
	}

	public bool GetIsActive()
	{
		return allowedToRun;
	}

	public void SetIsActive(bool value)
	{
		allowedToRun = value;
	}

	public string GetCategory()
	{
		return ldWrapperInstallerResultText;
	}

	public void SetCategory(string progressText)
	{
		ldWrapperInstallerResultText = progressText;
	}

	/// <summary>
	/// Clears only the active flag, the category and the index; the name and description keep their
	/// values, and the category becomes an empty string rather than null.
	/// </summary>
	public void Reset()
	{
		allowedToRun = false;
		SetCategory(string.Empty);
		SetIndex(0);
	}
}
