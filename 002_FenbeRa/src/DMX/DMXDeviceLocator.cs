/*
 * Finds DMX devices attached to the machine by reflecting over DMXDevice subclasses and asking
 * each one for its hardware.
 */
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;

namespace FenbeRa.DMX
{
    public class DMXDeviceLocator
    {
        public static bool GetConnectedDevices(out DMXDevice[] connectedDevices)
        {
            // Each discovered type is created through its public parameterless constructor only as
            // a probe, and the devices it reports are returned in devsList.
            var DMXDeviceTypes = new List<Type>(InheritedFinder.FindInheritedTypes(typeof(DMXDevice)));

            var connectedDevicesList = new List<DMXDevice>();
            foreach (Type t in DMXDeviceTypes)
            {
                ((DMXDevice)Activator.CreateInstance(t)).GetConnectedDevices(out System.Collections.Generic.List<DMXDevice> devsList);
                for (int i = 0; i < devsList.Count; i++)
                {
                    connectedDevicesList.Add(devsList[i]);
                }
            }

            // An empty result is signalled by false and a null array, not by an empty array.
            if (connectedDevicesList.Count == 0)
            {
                connectedDevices = null;
                return false;
            }

            connectedDevices = new DMXDevice[connectedDevicesList.Count];
            for (int i = 0; i < connectedDevicesList.Count; i++)
            {
                connectedDevices[i] = connectedDevicesList[i];
            }

            return true;
        }
    }
}
