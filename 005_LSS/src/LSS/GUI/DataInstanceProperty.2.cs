/*
 * Pairs a data instance with one property definition. The parameterless constructor leaves both
 * public fields null, so callers must check them before use.
 */
using LSS.Commands;
using LSS.Data;
using LSS.Data.MTC;
using System.Net.Sockets;

namespace LSS.GUI
{
    public class DataInstanceProperty
    {
        public DataInstanceModel? DataInstance;
        public PropertyDefinition? Property;

        public DataInstanceProperty()
        {
            DataInstance = null;
            Property = null;
        }

        public DataInstanceProperty(DataInstanceModel dataInstance, PropertyDefinition property)
        {
            DataInstance = dataInstance;
            Property = property;
        }
    }

}
