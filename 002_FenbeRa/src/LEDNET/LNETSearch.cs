/*
 * Finds LEDNET devices on the local network by broadcasting from each matching local IPv4 address
 * and collecting the id byte of each valid reply. GetLocalAddresses filters the host's addresses
 * through IsLocalNetworkAddress and ends its sequence with a null sentinel, which the search loop
 * treats as the end of the list. The search stops at the first address that gets any reply. It
 * then keeps only 16-byte replies tagged "LEDN" and returns their last bytes, sorted.
 */
using System.Net.Sockets;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System;
using FenbeRa.Ethernet;

namespace FenbeRa.LEDNET
{
    public static class LNETSearch
    {
        public static List<byte> FindDALDARELEthernets2()
        {
            List<byte[]> _responses = null;
            foreach (IPAddress _address in GetLocalAddresses())
            {
                // A null from the sentinel ends the loop. If no local address matched at all,
                // _responses is still null after the loop.
                if (_address == null)
                {
                    break;
                }
                _responses = null;
                // A failed broadcast from any address returns null at once, so callers must tell
                // null (failure) apart from an empty list (no devices).
                if (!Broadcast.SendBroadcastOnLocal2(_address, 25000, FenbeRa.ULTRUpdate.AA_zQWBLGVG1_ejd, out _responses, 5000))
                {
                    return null;
                }

                // Later addresses are tried only while every earlier one got no reply.
                if (_responses.Count > 0)
                {
                    break;
                }
            }

            // Reached only when no local address matched, so an empty list is returned instead of
            // null.
            if (_responses == null)
            {
                _responses = new List<byte[]>();
            }

            List<byte> _ids = new();

            foreach (byte[] _response in _responses)
            {
                // A valid reply is exactly 16 bytes with ASCII L, E, D, N in bytes 0 to 3, and
                // byte 15 is taken as the id. Duplicate ids are kept.
                if (_response.Length == 16)
                {
                    if (_response[0] == 'L' &&
                        _response[1] == 'E' &&
                        _response[2] == 'D' &&
                        _response[3] == 'N')
                    {
                        _ids.Add(Convert.ToByte(_response[15]));
                    }
                }
            }

            // Sorted ascending, so replies with ids 7, 2 and 5 return 2, 5, 7.
            _ids.Sort();

            return _ids;
        }

        private static IEnumerable GetLocalAddresses()
        {
            IPHostEntry _hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress _address in _hostEntry.AddressList)
            {
                if (_address.AddressFamily == AddressFamily.InterNetwork && IsLocalNetworkAddress(_address))
                {
                    yield return _address;
                }
            }
            // The trailing null is the sentinel that stops the loop in FindDALDARELEthernets2.
            yield return null;
        }

        private static bool IsLocalNetworkAddress(IPAddress address)
        {
            var _parts = address.ToString().Split('.');
            // Only the first three dotted parts are compared, as strings, with the three
            // ULTRUpdate values, so the fourth part may be anything. Text that does not split into
            // exactly four parts fails.
            if (_parts.Length == 4 &&
                (_parts[0] == FenbeRa.ULTRUpdate.AA_zQWBLGVG1_ejd) &&
                (_parts[1] == FenbeRa.ULTRUpdate.AA_zG9V8F4V2_ejd) &&
                (_parts[2] == FenbeRa.ULTRUpdate.AA_zLT7UV322_ejd))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
