/*
 * Holds one adapter's IP addresses, name, description and Connection value behind get-only
 * properties, plus a comma-joined text form of the addresses.
 */
using System.Collections.Generic;
using System.Net;

namespace FenbeRa.Ethernet
{
    public struct NetworkAdapter
    {
        /// <summary>
        /// Copies listOfIps into a new list, so later changes to the caller's list do not show
        /// here; a null list makes the List constructor throw.
        /// </summary>
        public NetworkAdapter(List<IPAddress> listOfIps, string adapterName, string description, Connection isConnected)
        {
            this.Ips = new List<IPAddress>(listOfIps);
            this.AdapterNameProperty = adapterName;
            this.ConnectionProperty = isConnected;
            this.DescriptionProperty = description;
        }

        private List<IPAddress> Ips;
        private string AdapterNameProperty;
        private string DescriptionProperty;
        private Connection ConnectionProperty;


        /// <summary>
        /// Returns the internal list itself, so adding or removing through it changes this
        /// adapter's addresses, and struct copies share that same list.
        /// </summary>
        public List<IPAddress> AllIPAddrs
        {
            get
            {
                return Ips; 
            }
        }

        public string IpsToString
        {
            get
            {
                string retVal =  string.Empty;
                for (int i = 0; i < Ips.Count; i++)
                {
                    retVal += Ips[i]?.ToString();
                    if (i != Ips.Count - 1)
                    {
                        retVal += ", ";
                    }
                }
                return retVal;
            }
        }

        public string AdapterName
        {
            get
            {
                return AdapterNameProperty; 
            }
        }
        public string Description
        {
            get
            {
                return this.DescriptionProperty;
            }
        }

        public Connection Connection
        {
            get
            {
                return ConnectionProperty; 
            }
        }
    }
}
