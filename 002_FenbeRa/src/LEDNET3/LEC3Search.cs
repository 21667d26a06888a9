/*
 * Discovers devices by sending a fixed three-byte broadcast from each usable local IPv4 address
 * and turning the replies into command objects. Search gets addresses lazily from
 * GetLocalIpAddress, which filters interfaces and checks each address with IsInNetworkRange. It
 * broadcasts from every address in parallel, pools all replies under a lock and hands the pool to
 * ReadReplies. ReadReplies sorts the replies by the byte at index 3 and builds one LEC3StaticCmd
 * per static reply as its result. It also matches activation replies to stored-file listings by
 * IPv4 address and mask.
 */
using FenbeRa.Ethernet;
using FenbeRa.SystemUtils;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace FenbeRa.LEDNET3;

public static class LEC3Search
{
    /// <summary>
    /// Matches on ipv4 and ipv4Mask only; other fields are ignored, and an empty list gives false.
    /// </summary>
    private static bool IsInList(List<LEC3Structs.LEC3BroadcastActivationReply> list, LEC3Structs.LEC3BroadcastActivationReply item)
    {
        foreach (LEC3Structs.LEC3BroadcastActivationReply item2 in list)
        {
            if (item2.ipv4 == item.ipv4 && item2.ipv4Mask == item.ipv4Mask)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Lazy iterator: nothing is queried until Search's Parallel.ForEach enumerates it, and each
    /// address is yielded as soon as it is found.
    /// </summary>
    private static IEnumerable<IPAddress> GetLocalIpAddress()
    {
        NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        for (int i = 0; i < allNetworkInterfaces.Length; i++)
        {
            NetworkInterface networkInterface = allNetworkInterfaces[i];
            // Skips interfaces that are not up, as well as loopback and tunnel adapters.
            if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
            {
                continue;
            }

            IPInterfaceProperties iPProperties;
            // An interface whose IP properties cannot be read is skipped rather than ending the
            // enumeration.
            try
            {
                iPProperties = networkInterface.GetIPProperties();
            }
            catch
            {
                continue;
            }

            foreach (UnicastIPAddressInformation unicastAddress in iPProperties.UnicastAddresses)
            {
                IPAddress address = unicastAddress.Address;
                // Keeps only IPv4 unicast addresses that pass IsInNetworkRange.
                if (address.AddressFamily == AddressFamily.InterNetwork && IsInNetworkRange(address))
                {
                    yield return address;
                }
            }
        }
    }

    private static bool IsInNetworkRange(IPAddress ipAddress)
    {
        // Implementiervorschlag für IP-Range-Überprüfung
        string[] obj = ipAddress.ToString().Split('.', StringSplitOptions.None);
        if (obj.Length == 4 && obj[0] != "169")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the list from ReadReplies, which is never null, even when no address or reply is
    /// found.
    /// </summary>
    public static List<LEC3StaticCmd>? Search(int waitmillisec, bool waittask = false)
    {
        IEnumerable<IPAddress?> localIpAddress = GetLocalIpAddress();

        List<byte[]> list = new List<byte[]>();
        Parallel.ForEach(localIpAddress, (IPAddress? item) =>
        {
            if (item == (IPAddress?)null)
            {
                return;
            }

            List<byte[]>? l = null;
            // Broadcasts from this address with the fixed arguments 25000 and 5000; a false return
            // drops this address's replies.
            if (!Broadcast.SendBroadcastOnLocal2(item, 25000, System.Text.Encoding.ASCII.GetString(new byte[3] { 1, 48, 16 }), out l, 5000))
            {
                return;
            }

            if (l.Count != 0)
            {
                // The parallel workers share list, so their appends are serialised by locking it.
                lock (list)
                {
                    list.AddRange(l);
                }
            }
        });

        return ReadReplies(list);
    }

    /// <summary>
    /// What Search makes of the replies it received.
    /// </summary>
    internal static List<LEC3StaticCmd> ReadReplies(List<byte[]> list)
    {
        // First pass: buffers whose byte at index 3 is 49 are read from offset 0 as activation
        // replies and kept only if cmdLEDConnect is 48 and cmdLEDActivation is 49.
        List<LEC3Structs.LEC3BroadcastActivationReply> list3 = new List<LEC3Structs.LEC3BroadcastActivationReply>();
        foreach (byte[] item2 in list)
        {
            if (item2[3] == 49)
            {
                LEC3Structs.LEC3BroadcastActivationReply lEC3BroadcastReply =
                    (LEC3Structs.LEC3BroadcastActivationReply)MarshalUtils.ConvertByteToStruct(item2, 0, typeof(LEC3Structs.LEC3BroadcastActivationReply));
                if (lEC3BroadcastReply.cmdLEDConnect == 48 && lEC3BroadcastReply.cmdLEDActivation == 49)
                {
                    list3.Add(lEC3BroadcastReply);
                }
            }
        }

        // Second pass: each buffer whose byte 3 is 33 becomes one LEC3StaticCmd whose Data holds a
        // copy of the static reply; this list is what the method returns.
        List<LEC3StaticCmd> list4 = new List<LEC3StaticCmd>();
        foreach (byte[] item3 in list)
        {
            if (item3[3] == 33)
            {
                LEC3Structs.LEC3BroadcastStaticReply lEC3BroadcastStaticReply =
                    (LEC3Structs.LEC3BroadcastStaticReply)MarshalUtils.ConvertByteToStruct(item3, 0, typeof(LEC3Structs.LEC3BroadcastStaticReply));

                LEC3StaticCmd lEC3StaticCmd = new LEC3StaticCmd();
                lEC3StaticCmd.Data.CopyFromStructure(lEC3BroadcastStaticReply);
                list4.Add(lEC3StaticCmd);
            }
        }

        // list5 aliases the caller's list, so the RemoveAt calls below also shrink the list Search
        // passed in; list is rebound to a fresh list that collects the chosen buffers.
        List<byte[]> list5 = list;
        list = new List<byte[]>();
        for (int i = 0; i < list3.Count; i++)
        {
            long num = 0L;
            byte[]? array = null;
            // Scans backwards so RemoveAt(j) does not skip the next buffer; every buffer is read
            // as an activation reply at offset 8.
            for (int j = list5.Count - 1; j >= 0; j--)
            {
                byte[] array2 = list5[j];
                LEC3Structs.LEC3BroadcastActivationReply lEC3BroadcastReply2 =
                    (LEC3Structs.LEC3BroadcastActivationReply)MarshalUtils.ConvertByteToStruct(array2, 8, typeof(LEC3Structs.LEC3BroadcastActivationReply));
                if (!(lEC3BroadcastReply2.fileID != list3[i].fileID))
                {
                    // All buffers with fileID 0 are taken and removed, so later activation replies
                    // cannot select them again.
                    if (lEC3BroadcastReply2.fileID == 0)
                    {
                        list.Add(array2);
                        list5.RemoveAt(j);
                    }
                    else if ((long)lEC3BroadcastReply2.fileLength > num)
                    {
                        // For a nonzero fileID only the longest file is kept. Because num starts
                        // at 0 and the comparison is strict, a fileLength of 0 is never chosen,
                        // and on a tie the higher index, which is met first, stays.
                        array = array2;
                        num = lEC3BroadcastReply2.fileLength;
                    }
                }
            }

            if (array != null)
            {
                list.Add(array);
            }
        }

        List<LEC3Structs.LEC3StoredFilesStart> list6 = new List<LEC3Structs.LEC3StoredFilesStart>();
        foreach (byte[] item4 in list)
        {
            LEC3Structs.LEC3BroadcastActivationReply reply =
                (LEC3Structs.LEC3BroadcastActivationReply)MarshalUtils.ConvertByteToStruct(item4, 8, typeof(LEC3Structs.LEC3BroadcastActivationReply));
            // Links each chosen buffer to the activation reply with the same ipv4 and ipv4Mask;
            // buffers with no such reply are skipped.
            int num2 = list3.FindIndex((LEC3Structs.LEC3BroadcastActivationReply p) =>
                p.ipv4 == reply.ipv4 && p.ipv4Mask == reply.ipv4Mask);
            if (num2 < 0)
            {
                continue;
            }

            if (reply.fileID != 0)
            {
                // Bit 7 of the matched reply's optionsLow clears ipv4 on the reply read from this
                // buffer.
                if (((list3[num2].optionsLow >> 7) & 1) != 0)
                {
                    reply.ipv4 = 0u;
                }

                reply.lightID = list3[num2].lightID;
            }
            else
            {
                reply.lightID = list3[num2].lightID;
                // A buffer with fileID 0 is parsed from offset 8 as a LEC3StoredFilesStart and
                // added to list6.
                LEC3Structs.LEC3StoredFilesStart item = LEC3Structs.LEC3StoredFilesStart.FromBinary(item4, 8);
                list6.Add(item);
            }
        }

        foreach (LEC3Structs.LEC3StoredFilesStart item5 in list6)
        {
            int num3 = list3.FindIndex((LEC3Structs.LEC3BroadcastActivationReply p) =>
                p.ipv4 == item5.ipv4 && p.ipv4Mask == item5.ipv4Mask);
            // Relies on a match: if FindIndex returned -1, list3[num3] would throw
            // ArgumentOutOfRangeException.
            item5.lightID = list3[num3].lightID;
            for (int m = 0; m < item5.numFiles; m++)
            {
                // When header bytes 1 and 2 are 48 and 16, sectionMask keeps only its low 16 bits
                // if bit 0 of infofileMask is set, and is then multiplied by 16. For example,
                // 0x12345 becomes 0x2345 and then 0x23450.
                if (item5.header[1] == 48 && item5.header[2] == 16)
                {
                    if ((item5.files[m].infofileMask & 1) != 0)
                    {
                        item5.files[m].sectionMask &= 65535u;
                    }

                    item5.files[m].sectionMask *= 16u;
                }

                // The activation reply on the same address whose fileID equals this file's handle
                // supplies positionFilesSection; with no match, the field keeps its parsed value.
                int num4 = list3.FindIndex((LEC3Structs.LEC3BroadcastActivationReply p) =>
                    p.ipv4 == item5.ipv4 &&
                    p.ipv4Mask == item5.ipv4Mask &&
                    p.fileID == item5.files[m].handle);
                if (num4 >= 0)
                {
                    item5.files[m].positionFilesSection = list3[num4].position;
                }
            }
        }

        // Marks every listing that has a later one with the same ipv4 and mask, so only the last
        // listing per address survives: for A, B, A the first A is dropped.
        List<LEC3Structs.LEC3StoredFilesStart> list7 = new List<LEC3Structs.LEC3StoredFilesStart>();
        for (int n = 0; n < list6.Count; n++)
        {
            bool flag = false;
            for (int num5 = n + 1; num5 < list6.Count; num5++)
            {
                if (list6[n].ipv4 == list6[num5].ipv4 && list6[n].ipv4Mask == list6[num5].ipv4Mask)
                {
                    flag = true;
                }
            }

            if (flag)
            {
                list7.Add(list6[n]);
            }
        }

        for (int num6 = list7.Count - 1; num6 >= 0; num6--)
        {
            list6.Remove(list7[num6]);
        }

        // Drops any listing that has a file with positionFilesSection 0; the reverse loop keeps
        // RemoveAt from skipping entries, and break stops after one removal.
        for (int num7 = list6.Count - 1; num7 >= 0; num7--)
        {
            for (int num8 = 0; num8 < list6[num7].numFiles; num8++)
            {
                if (list6[num7].files[num8].positionFilesSection == 0L)
                {
                    list6.RemoveAt(num7);
                    break;
                }
            }
        }

        return list4;
    }
}
