/*
 * Holds a window's size and position as four doubles, plus a container whose attributes fix the
 * XML root and element names when serialized.
 */
using System.Xml.Serialization;

namespace LSS.GUI
{
    public class WindowGeometry
    {
        public double Width { get; set; } = 0;
        public double Height { get; set; } = 0;
        public double Left { get; set; } = 0;
        public double Top { get; set; } = 0;
    }

    [XmlRoot("WindowGeometryContainer")]
    public class WindowGeometryContainer
    {
        /// <summary>
        /// Nullable, so a container may carry no geometry.
        /// </summary>
        [XmlElement("WindowGeometry")]
        public WindowGeometry? WindowGeometry { get; set; }
    }
}
