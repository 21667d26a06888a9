global using XmlPersistableObject = RenderState;
using ReactiveUI;

/// <summary>
/// A reactive state object that can be saved to and loaded from XML.
/// </summary>
public class RenderState: ReactiveObject
{
	/// <summary>
	/// Save to XML.
	/// </summary>
	/// <param name="file">The file to be saved.</param>
	/// <param name="elem">XML element to save us in.</param>
	public virtual void SaveXml(  FenbeRa.Xml.XmlSaveFile file, System.Xml.XmlElement elem)
	{
	}

	/// <summary>
	/// Load from XML element.
	/// </summary>
	/// <param name="file">The file being loaded.</param>
	/// <param name="elem">XML node to load me from.</param>
	/// <returns><b>true</b> if loaded successfully.</returns>
	public virtual bool LoadXml(  FenbeRa.Xml.XmlLoadFile file, System.Xml.XmlNode elem)
	{
		// The base saves nothing and reports every load as failed. A subclass with state must
		// override both methods.
		return false;
	}

	// The same pair under the names the files of the other name set override and call (joined from
	// the XmlPersistableObject of src/a.cs; its OnDeserialize is the LoadXmlState they use).
	public virtual void SaveXmlState(FenbeRa.Xml.XmlSaveFile xmlSaveFile, System.Xml.XmlElement xmlElement)
	{
	}

	public virtual bool LoadXmlState(FenbeRa.Xml.XmlLoadFile xmlLoadFile, System.Xml.XmlNode xmlNode)
	{
		return false;
	}
}
