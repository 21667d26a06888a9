/*
 * Holds a font family name and turns it into an Avalonia FontFamily on request. The Name setter
 * accepts either a plain name or a longer description string containing " Name=", and from the
 * latter keeps only the name text. Equality compares names only.
 */
using System;
using Avalonia.Media;


namespace LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers
{
	public struct IGTextFontFamily
	{
		string name;

		public IGTextFontFamily()
		{
			name = "";
		}
		public IGTextFontFamily(string name)
		{
			this.name = "";
			Name = name;
		}

		public string Name
		{
			get => name;
			set
			{
				var fontName = value;
				// For "X Name=Arial, Y" the text after the six-character " Name=" is "Arial, Y",
				// and cutting at the comma leaves "Arial"; without a comma the cut is at "]".
				int index = fontName.IndexOf(" Name=");
				if (index != -1)
				{
					fontName = fontName.Substring(index + 6);
					index = fontName.IndexOf(",");
					//
					// there is only one entry
					//
					if (index == -1)
						index = fontName.IndexOf("]");
					fontName = fontName.Substring(0, index);
				}
				//
				// if same, return
				//
				if (name == fontName)
					return;
				//
				// update
				//
				this.name = fontName;
			}
		}
		public FontFamily AvaloniaFontFamily => new FontFamily(name);

		public void Clear()
		{
			name = "";
		}
		public IGTextFontFamily Clone()
		{
			IGTextFontFamily fontFamily = new IGTextFontFamily();
			fontFamily.Copy(this);

			return fontFamily;
		}
		public void Copy(IGTextFontFamily fontFamily)
		{
			this.name = fontFamily.name;
		}

		/// <summary>
		/// Uses ordinary string equality, so the comparison is case-sensitive.
		/// </summary>
		public static bool operator ==(IGTextFontFamily left, IGTextFontFamily right)
		{
			return left.name == right.name;
		}
		public static bool operator !=(IGTextFontFamily left, IGTextFontFamily right)
		{
			return !(left == right);
		}
	}
}
