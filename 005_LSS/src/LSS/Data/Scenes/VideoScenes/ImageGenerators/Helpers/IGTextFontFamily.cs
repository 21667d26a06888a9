/*
 * Holds a font family name as a small value type and turns it into an Avalonia FontFamily on
 * demand. The Name setter accepts either a plain name or a longer description containing " Name=",
 * from which it keeps the text up to the next comma or closing bracket. Equality and copying
 * consider only that name.
 */
using System;
using Avalonia.Media;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers
{
    public struct IGTextFontFamily
    {
        public IGTextFontFamily()
        {            
            this.name = "";
        }

        public IGTextFontFamily(string name)
        {
            // name is assigned first because a struct constructor must set every field before it
            // calls a property setter.
            this.name = "";
            this.Name = name;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // E.g. "Font[ Name=Arial, Size=12]" yields "Arial"; a value without " Name=" is
                // stored unchanged.
                string tempValue = value;
                int indexStart = tempValue.IndexOf(" Name=");
                if(indexStart != -1)
                {
                    tempValue = tempValue.Substring(indexStart + 6);
                    int indexEnd = tempValue.IndexOf(",");
                    if(indexEnd == -1)
                    {
                        indexEnd = tempValue.IndexOf("]");
                    }
                    tempValue = tempValue.Substring(0, indexEnd);
                }

                if(this.name == tempValue)
                {
                    return;
                }

                this.name = tempValue;
            }
        }

        public FontFamily AvaloniaFontFamily
        {
            // Creates a new FontFamily on every read.
            get
            {
                FontFamily fontFamily = new FontFamily(name);              
                return fontFamily;
            }
        }

        public void Clear()
        {
            this.name = "";
        }        

        public IGTextFontFamily Clone()
        {
            IGTextFontFamily textFont = new IGTextFontFamily();

            textFont.Copy(this);

            return textFont;
        }

        public void Copy(IGTextFontFamily fontFamily)
        {
            this.name = fontFamily.name;            
        }

        public static bool operator ==(IGTextFontFamily left, IGTextFontFamily right)
        {
            return left.name == right.name;
        }

        public static bool operator !=(IGTextFontFamily left, IGTextFontFamily right)
        {
            return !(left == right);
        }

        private string name;
    }
}
