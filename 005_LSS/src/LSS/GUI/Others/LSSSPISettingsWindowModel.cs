/*
 * Window model exposing SPI settings and a color-mapping address to bindings.
 */
using System.Collections.Generic;
using FenbeRa;

namespace LSS.GUI.Others
{
    public class LSSSPISettingsWindowModel : WindowModel
    {
        /// <summary>
        /// Looked up on each access; null when the key is absent or the value is not a
        /// SettingsObject.
        /// </summary>
        public SettingsObject? LSSSPISett => ApplicationController.GetInstance().Context.WESingletons.GetValueOrDefault("LSSSPISettings") as SettingsObject;

        /// <summary>
        /// Each read returns a new StripRef.
        /// </summary>
        public StripRef LSSSPISettColorMappingAddr => new StripRef(StripRef.AddressKind.ColorMapping);
    }
}
