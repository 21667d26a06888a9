/*
 * Persists one timestamp, the last displayed request time. It lives in a static field shared by
 * every instance and starts ten years before the type is first initialized. WriteXml saves it
 * under LastDisplayedRequest, and ReadXml tries that name on each child node.
 */
using System;
using System.Xml;
using FenbeRa.Xml;

internal sealed class OnlineActivationState : IXmlNodeSerializable
{
	private static DateTime displayedTime = DateTime.Now.AddYears(-10);

	[System.Runtime.CompilerServices.SpecialName]
	public string GetLabel()
	{
		return "OnlineActivation";
	}

	public static DateTime GetLastDisplayedRequest()
	{
		return displayedTime;
	}

	public static void SetLastDisplayedRequest(DateTime _time)
	{
		displayedTime = _time;
	}

	public void WriteXml(XmlSaveFile _file, XmlElement _parent)
	{
		XmlUtils.SaveDateTime((XmlDocument)_file, _parent, "LastDisplayedRequest", GetLastDisplayedRequest());
	}

	public bool ReadXml(XmlLoadFile _file, XmlNode _nodeMain)
	{
		foreach (XmlNode childNode in _nodeMain.ChildNodes)
		{
			XmlNode current = childNode;
			XmlUtils.TryToLoadDateTime(current, "LastDisplayedRequest", ref displayedTime);
		}
		// Reports success whatever the child nodes held.
		return true;
	}

	/// <summary>
	/// Reset leaves the static time as it is.
	/// </summary>
	public void Reset()
	{
	}
}
