/*
 * Turns remote input into edit commands for a show project. Start passes handler methods to
 * ServiceHub.jsu() and binds a UDP socket. Those handlers queue brightness, speed and scene
 * selections as RenderItems in pendingItems. Each CollectCommands call stores the current
 * ShowProject, takes the queue, drains every waiting datagram through HandlePacket, answers the
 * sender when a reply is built, and appends the queued commands to the caller's list. Status text
 * and an HTML page are built from the last stored project; project is only set by CollectCommands,
 * so everything reading it depends on at least one earlier call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FenbeRa.SystemUtils;

public sealed class RemoteController
{
    /// <summary>
    /// Stays null when binding fails or after Stop, and CollectCommands then skips all network
    /// work.
    /// </summary>
    private UdpClient udpClient;
    /// <summary>
    /// The last project handed to CollectCommands, read by the callbacks and the info builders.
    /// </summary>
    private ShowProject project;
    /// <summary>
    /// Guards udpClient, project and pendingItems. Monitor locks are reentrant, so BuildFullInfo
    /// can lock again while CollectCommands already holds it.
    /// </summary>
    private readonly object syncRoot = new object();
    /// <summary>
    /// Commands queued by the int callbacks until the next CollectCommands call with a.jub set.
    /// </summary>
    private readonly List<RenderItem> pendingItems = new List<RenderItem>();

    public RemoteController()
    {
    }

    /// <summary>
    /// Hands the three int handlers and the two text providers to ServiceHub.jsu(), and opens the
    /// socket between them under the lock.
    /// </summary>
    public void Start()
    {
        ServiceHub.jsu().jsw(new Action<int>(this.OnBrightnessChanged));
        ServiceHub.jsu().jsy(new Action<int>(this.OnSpeedChanged));
        ServiceHub.jsu().jta(new Action<int>(this.OnAnimationSelected));
        object obj = this.syncRoot;
        lock (obj)
        {
            try
            {
                this.udpClient = new UdpClient();
                this.udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
                // Listens on every local interface at port 25000; a port already in use lands in
                // the catch below.
                this.udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 25000));
            }
            catch (Exception ex)
            {
                // The failure is only logged, so Start still completes with the handlers
                // registered and no socket.
                EZLogger.Error("LSSRemoteController: Failed to start UDP - " + ex.Message);
                this.udpClient = null;
            }
        }
        ServiceHub.jsu().jtc(new Func<string>(this.GetStatusText));
        ServiceHub.jsu().jtd(new Func<string, string>(this.GetHomePage));
    }

    /// <summary>
    /// Passes the same three handler methods to jsx, jsz and jtb, then closes the socket; the text
    /// providers from jtc and jtd are not passed on here.
    /// </summary>
    public void Stop()
    {
        ServiceHub.jsu().jsx(new Action<int>(this.OnBrightnessChanged));
        ServiceHub.jsu().jsz(new Action<int>(this.OnSpeedChanged));
        ServiceHub.jsu().jtb(new Action<int>(this.OnAnimationSelected));
        object obj = this.syncRoot;
        lock (obj)
        {
            if (this.udpClient != null)
            {
                this.udpClient.Close();
                this.udpClient = null;
            }
        }
    }

    /// <summary>
    /// Scales the 0-255 input to a fraction, e.g. 128 gives 128 / 255.0 ≈ 0.502.
    /// </summary>
    private void OnBrightnessChanged(int a)
    {
        object obj = this.syncRoot;
        lock (obj)
        {
            this.pendingItems.Add(new RenderItem(null, new BrightnessAction((double)a / 255.0)));
        }
    }

    /// <summary>
    /// Scales the 0-255 input to 0-200 and truncates, e.g. 128 gives 128 * 200 / 255 ≈ 100.39, so
    /// 100.
    /// </summary>
    private void OnSpeedChanged(int a)
    {
        object obj = this.syncRoot;
        lock (obj)
        {
            this.pendingItems.Add(new RenderItem(null, new SpeedCommand((int)((double)a * 200.0 / 255.0))));
        }
    }

    /// <summary>
    /// Value 0 clears the selection, 1 to juk pick a show, and larger values are looked up as an
    /// LED output index among the scenes.
    /// </summary>
    private void OnAnimationSelected(int a)
    {
        object obj = this.syncRoot;
        lock (obj)
        {
            if (a == 0)
            {
                this.pendingItems.Add(new RenderItem(null, new LSS.Commands.Controls.UnselectScene()));
            }
            else if (this.project.juk > 0 && a <= this.project.juk)
            {
                // Shows are zero-based here, so input 3 selects show index 2.
                this.pendingItems.Add(new RenderItem(null, new LSS.Commands.Controls.ShowControl(a - 1, 0, 0L, false)));
            }
            else if (this.project.juc.Count > 0)
            {
                // Bank count is the number of distinct BankIndex values, not the highest index
                // plus one.
                int bankCount = this.project.juc.Select((SceneAddress s) => s.BankIndex).Distinct().Count();
                int[] array = OutputBankMapper.CountLedsPerBank(this.project.juc, bankCount);
                // The cast keeps only the low 8 bits, so an input of 300 is looked up as 44.
                byte num = (byte)a;
                SceneAddress? value = OutputBankMapper.FindLedAt(this.project.juc, bankCount, array, num, this.project.juk);
                // When FindLedAt returns no scene, the value is dropped and nothing is queued.
                if (value != null)
                {
                    SceneAddress value2 = value.Value;
                    this.pendingItems.Add(new RenderItem(null, new LSS.Commands.Controls.SceneControl(value2, true, true, true)));
                }
            }
        }
    }

    /// <summary>
    /// Stores a as the current project and keeps the jsv state in line with a.jub by calling jte or
    /// jtf, then, only while a.jub is set, moves queued and received commands into b.
    /// </summary>
    public void CollectCommands(ShowProject a, ref List<IEditCommand> b)
    {
        object obj = this.syncRoot;
        lock (obj)
        {
            this.project = a;
            if (a.jub && !ServiceHub.jsu().jsv())
            {
                ServiceHub.jsu().jte();
            }
            else if (!a.jub && ServiceHub.jsu().jsv())
            {
                ServiceHub.jsu().jtf();
            }
            // While a.jub is false, pendingItems is left untouched and keeps growing until a later
            // call with a.jub set.
            if (a.jub)
            {
                List<RenderItem> list = new List<RenderItem>();
                list.AddRange(this.pendingItems);
                // The queue is emptied before the socket check, so when udpClient is null the
                // taken items are discarded and b gets nothing.
                this.pendingItems.Clear();
                if (this.udpClient == null)
                {
                    return;
                }
                // Reads only datagrams already waiting, so the loop ends once the socket's buffer
                // is empty.
                while (this.udpClient.Available > 0)
                {
                    IPEndPoint ipendPoint = null;
                    byte[] array = this.udpClient.Receive(ref ipendPoint);
                    // Datagrams shorter than four bytes get no reply and add no commands.
                    if (array != null && array.Length >= 4)
                    {
                        ValueTuple<byte[], List<RenderItem>> valueTuple = this.HandlePacket(array);
                        byte[] item = valueTuple.Item1;
                        List<RenderItem> item2 = valueTuple.Item2;
                        if (item != null)
                        {
                            try
                            {
                                // The reply goes back to the endpoint the request came from; a
                                // send failure is logged and the loop goes on with the next
                                // datagram.
                                this.udpClient.Send(item, item.Length, ipendPoint);
                            }
                            catch (Exception ex)
                            {
                                EZLogger.Error("LSSRemoteController: Failed to send UDP response - " + ex.Message);
                            }
                        }
                        foreach (RenderItem item3 in item2)
                        {
                            RenderItem adgOp = item3;
                            if (adgOp.hgs != null)
                            {
                                list.Add(adgOp);
                            }
                        }
                    }
                }
                // Items without an hgs command are skipped, including queued ones.
                foreach (RenderItem adgOp2 in list)
                {
                    if (adgOp2.hgs != null)
                    {
                        b.Add(adgOp2.hgs);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the reply bytes, or null for no reply, together with a list of commands, which every
    /// path here leaves empty.
    /// </summary>
    private ValueTuple<byte[], List<RenderItem>> HandlePacket(byte[] a)
    {
        List<RenderItem> list = new List<RenderItem>();
        if (a == null || a.Length < 4)
        {
            return new ValueTuple<byte[], List<RenderItem>>(null, list);
        }
        // The whole datagram is read as ASCII so the text queries match anywhere in it.
        string @string = Encoding.ASCII.GetString(a);
        if (@string.Contains("Get LEC3 Full Info"))
        {
            byte[] array = this.BuildFullInfo();
            PacketHeader amd = new PacketHeader
            {
                jox = 154U,
                joy = (uint)array.Length
            };
            // A reply is the header from joz, with jox set to the reply code and joy to the body
            // length, followed by the body.
            byte[] array2 = amd.joz().Concat(array).ToArray<byte>();
            return new ValueTuple<byte[], List<RenderItem>>(array2, list);
        }
        if (@string.Contains("Get LEC3 Info"))
        {
            byte[] array3 = this.BuildNetworkInfo();
            PacketHeader amd2 = new PacketHeader
            {
                jox = 151U,
                joy = (uint)array3.Length
            };
            byte[] array4 = amd2.joz().Concat(array3).ToArray<byte>();
            return new ValueTuple<byte[], List<RenderItem>>(array4, list);
        }
        // Binary requests must start with these four fixed bytes before the header is parsed.
        if (a.Length >= 4 && a[0] == 76 && a[1] == 69 && a[2] == 68 && a[3] == 78)
        {
            PacketHeader amd3 = PacketHeader.jpa(a);
            uint jox = amd3.jox;
            switch (jox)
            {
                case 151U:
                {
                    byte[] array5 = this.BuildNetworkInfo();
                    PacketHeader amd4 = new PacketHeader
                    {
                        jox = 151U,
                        joy = (uint)array5.Length
                    };
                    byte[] array6 = amd4.joz().Concat(array5).ToArray<byte>();
                    return new ValueTuple<byte[], List<RenderItem>>(array6, list);
                }
                // Codes 152 and 153 fall through to the final no-reply return, as does any code
                // other than 151, 154 and 201.
                case 152U:
                    return new ValueTuple<byte[], List<RenderItem>>(null, list);
                case 153U:
                    break;
                case 154U:
                {
                    byte[] array7 = this.BuildFullInfo();
                    PacketHeader amd5 = new PacketHeader
                    {
                        jox = 154U,
                        joy = (uint)array7.Length
                    };
                    byte[] array8 = amd5.joz().Concat(array7).ToArray<byte>();
                    return new ValueTuple<byte[], List<RenderItem>>(array8, list);
                }
                default:
                    if (jox == 201U)
                    {
                        // The acknowledge is sent as is, with no PacketHeader in front.
                        byte[] array9 = this.BuildAcknowledge();
                        return new ValueTuple<byte[], List<RenderItem>>(array9, list);
                    }
                    break;
            }
        }
        return new ValueTuple<byte[], List<RenderItem>>(null, list);
    }

    /// <summary>
    /// file is the current scene's output index, or 0 when there is no current scene or no scenes.
    /// </summary>
    private string BuildStatusText()
    {
        object obj = this.syncRoot;
        string text;
        lock (obj)
        {
            ShowProject show = this.project;
            int num = 0;
            if (show.jud != null && show.juc.Count > 0)
            {
                SceneAddress value = show.jud.Value;
                int num2 = show.juc.Select((SceneAddress s) => s.BankIndex).Distinct().Count<int>();
                int[] array = OutputBankMapper.CountLedsPerBank(show.juc, num2);
                num = OutputBankMapper.GetOutputIndex(show.juc, num2, array, value.BankIndex, value.SceneIndex, show.juk);
            }
            int jue = show.jue;
            // Maps speed from 0-200 back to 0-255 and truncates, e.g. 100 gives 127.
            int juf = (int)(show.juf * 255.0 / 200.0);
            int[] array2 = OutputBankMapper.CountLedsPerBank(show.juc, show.juc.Select((SceneAddress s) => s.BankIndex).Distinct<int>().Count<int>());
            string text2 = this.BuildAnimationList(array2, show.juk);
            text = string.Format(string.Concat(new string[]
            {
                "[status]\r\nfile = {0}\r\nbrightness = {1}\r\nspeed = {2}\r\nanim = {3}\r\n",
                "<hr />"
            }), new object[] { num, jue, juf, text2 });
        }
        return text;
    }

    /// <summary>
    /// a holds the LED count per bank and b the show count; positions whose output index is not
    /// positive are left out of the comma-joined list.
    /// </summary>
    private string BuildAnimationList(int[] a, int b)
    {
        List<int> list = new List<int>();
        for (int i = 0; i < a.Length; i++)
        {
            for (int j = 0; j < a[i]; j++)
            {
                int num = OutputBankMapper.GetOutputIndex(this.project.juc, a.Length, a, i, j, this.project.juk);
                if (num > 0)
                {
                    list.Add(num);
                }
            }
        }
        return string.Join(",", list);
    }

    /// <summary>
    /// Fills a DeviceInfoPacket from the current project under the lock and returns its serialized
    /// bytes from hpn.
    /// </summary>
    private byte[] BuildFullInfo()
    {
        object obj = this.syncRoot;
        byte[] array2;
        lock (obj)
        {
            ShowProject show = this.project;
            DeviceInfoPacket aea = new DeviceInfoPacket();
            aea.hmv = 260;
            aea.hmw = RandomSource.jmg();
            aea.hmx = 1;
            // A version like "4.2.1" packs as 4 << 16 | 2 << 8 | 1 = 262657; fewer than three
            // parts, or a part that fails to parse, leaves 0 in that slot.
            string[] array = show.jug.Split('.', StringSplitOptions.None);
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            if (array.Length >= 3)
            {
                int.TryParse(array[0], out num);
                int.TryParse(array[1], out num2);
                int.TryParse(array[2], out num3);
            }
            aea.hmy = (uint)(num << 16 | num2 << 8 | num3);
            aea.hmz = 0;
            aea.hna = 1;
            aea.hnb = 0;
            aea.hnc = 0;
            aea.hnd = 0;
            aea.hne = 0U;
            aea.hnf = new EffectSettings();
            aea.hnh = 0;
            aea.hni = 0;
            byte[] bytes = Encoding.ASCII.GetBytes(show.juj ?? "LSS 4");
            // The name is cut to at most 18 bytes, and a null juj falls back to the default name.
            Array.Copy(bytes, 0, aea.hnj, 0, Math.Min(bytes.Length, 18));
            aea.hnl = 0;
            aea.hnm = 0;
            aea.hnn = 0;
            aea.hno.kis = 257;
            aea.hno.kit = 1;
            int num4 = 0;
            int[] array4;
            int num5;
            if (show.juc.Count > 0)
            {
                num4 = show.juc.Select(delegate(SceneAddress a)
                {
                    return a.BankIndex;
                }).Distinct().Count<int>();
                array4 = OutputBankMapper.CountLedsPerBank(show.juc, num4);
                // num5 is the largest LED count in any bank, 0 when there are no banks.
                num5 = ((array4.Length != 0) ? array4.Max() : 0);
            }
            else
            {
                array4 = new int[0];
                num5 = 0;
            }
            int num6 = 0;
            if (show.jud != null && show.juc.Count > 0)
            {
                SceneAddress value = show.jud.Value;
                int num7 = OutputBankMapper.GetOutputIndex(show.juc, num4, array4, value.BankIndex, value.SceneIndex, show.juk);
                // The current output index is reported only if it fits a byte from 1 to 255;
                // otherwise 0 is sent.
                if (num7 >= 1 && num7 <= 255)
                {
                    num6 = num7;
                }
            }
            aea.hno.kiu = (byte)num6;
            aea.hno.kiv = 0;
            aea.hno.kiw.feo = 256;
            aea.hno.kiy = 1;
            aea.hno.kiz.ezl = 256;
            aea.hno.kja = 0;
            aea.hno.kjb = -1;
            aea.hnf.ejw = 1;
            aea.hnf.ejx = 0;
            for (int i = 0; i < 256; i++)
            {
                // Every one of the 256 entries carries the same speed, scaled from 0-200 to 0-255.
                aea.hno.kix[i] = (byte)((double)show.juf * 255.0 / 200.0);
            }
            aea.hno.kiw.fep = show.jue;
            OutputBankMapper.GetOutputCapacity(show.juk, num5, num4);
            for (int i = 0; i < 256; i++)
            {
                aea.hnp[i] = 0;
            }
            // Marks each scene's output index from 1 to 255 as present in hnp.
            for (int j = 0; j < array4.Length; j++)
            {
                for (int k = 0; k < array4[j]; k++)
                {
                    int num8 = OutputBankMapper.GetOutputIndex(show.juc, num4, array4, j, k, show.juk);
                    if (num8 >= 1 && num8 <= 255)
                    {
                        aea.hnp[num8] = 1;
                    }
                }
            }
            // Also marks indexes 1 to juk, where the shows sit.
            for (int l = 0; l < show.juk && l < 256; l++)
            {
                aea.hnp[l + 1] = 1;
            }
            aea.hnq = 0;
            aea.hnr = 0;
            aea.hns = 0;
            aea.hnt = 0;
            aea.hnu = 0;
            aea.hnv = 0;
            aea.hnw = 0;
            aea.hnx = 0UL;
            aea.hny = 0;
            aea.hnz = 0;
            aea.hoa = 0;
            aea.hob = 0;
            aea.hoc = 0;
            aea.hod = 0;
            aea.hoe = 0;
            aea.hof = 0UL;
            aea.hog = 0;
            aea.hoh = 0;
            aea.hoi = 0;
            Array.Clear(aea.hoj, 0, 18);
            aea.hok = 0;
            aea.hol = 0;
            aea.hom = 0;
            aea.hon = 0;
            aea.hoo = 0;
            aea.hop = 0;
            aea.hoq = 0;
            aea.hor = 0;
            // Gives 0 when no address is found.
            uint num9 = GetLocalAddress();
            aea.hos = num9;
            aea.hot = (ushort)(9766U + RandomSource.jmg());
            aea.hou = 0;
            aea.hov = 0;
            aea.how = 1;
            aea.hox = 0U;
            aea.hoy = 0U;
            aea.hoz = 0U;
            aea.hpa = 2;
            aea.hpb = 4;
            aea.hpc = 0;
            aea.hpd = 0;
            aea.hpe = 0;
            aea.hpf = 0;
            aea.hpg = byte.MaxValue;
            aea.hph = 0;
            aea.hpi = byte.MaxValue;
            aea.hpj = 0;
            aea.hpk = 0;
            aea.hpl = 0;
            array2 = aea.hpn();
        }
        return array2;
    }

    /// <summary>
    /// The project name is cut to at most 18 bytes, and a null juj uses the default name.
    /// </summary>
    private byte[] BuildNetworkInfo()
    {
        NetworkInfoPacket anp = new NetworkInfoPacket();
        anp.jwp = 1;
        anp.jwq = 167772417U;
        byte[] bytes = Encoding.ASCII.GetBytes(this.project.juj ?? "LSS 4");
        Array.Copy(bytes, 0, anp.jwr, 0, Math.Min(bytes.Length, 18));
        anp.jws = RandomSource.jmg();
        anp.jwt = 1;
        anp.jwu = 16384;
        anp.jwv = 6;
        return anp.jww();
    }

    /// <summary>
    /// Eight bytes: the four-letter tag, code 201 as a ushort at offset 4, and a zero length at
    /// offset 6, both in the machine's byte order.
    /// </summary>
    private byte[] BuildAcknowledge()
    {
        byte[] array = new byte[8];
        Encoding.ASCII.GetBytes("LEDN").CopyTo(array, 0);
        byte[] bytes = BitConverter.GetBytes((ushort)201);
        Array.Copy(bytes, 0, array, 4, 2);
        byte[] bytes2 = BitConverter.GetBytes((ushort)0);
        Array.Copy(bytes2, 0, array, 6, 2);
        return array;
    }

    /// <summary>
    /// Returns the first IPv4 address of this host that is not loopback, or 0 when there is none or
    /// the lookup throws.
    /// </summary>
    private static uint GetLocalAddress()
    {
        try
        {
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ipaddress in hostEntry.AddressList)
            {
                if (ipaddress.AddressFamily == AddressFamily.InterNetwork && !ipaddress.Equals(IPAddress.Loopback))
                {
                    return (uint)ipaddress.Address;
                }
            }
        }
        catch
        {
        }
        return 0U;
    }

    /// <summary>
    /// a is the host text placed in the sample control URLs; the mapping panel appears only when
    /// there is at least one bank and one scene.
    /// </summary>
    private string BuildHomePage(string a)
    {
        ShowProject show = this.project;
        int num = 0;
        if (show.juc != null)
        {
            num = show.juc.Select((SceneAddress o) => o.BankIndex).Distinct<int>().Count<int>();
        }
        int num2 = ((show.juc != null) ? show.juc.Count : 0);
        int[] array = OutputBankMapper.CountLedsPerBank(show.juc, num);
        string text = "";
        if (num > 0 && num2 > 0)
        {
            string text2 = this.BuildMappingHtml(show.juk, num, num2, array);
            text = string.Concat(new string[]
            {
                "<div style='margin-top:12px;padding:12px;background:#16213e;border-radius:8px;text-align:left;'>\n\t\t\t\t\t<h3 style='color:#e63946;margin:0 0 8px 0;font-size:15px;'>Scene Mapping</h3>\n\t\t\t\t\t<p style='color:#a8dadc;font-size:12px;margin-bottom:8px;'>",
                show.juk.ToString(),
                " show(s), ",
                num.ToString(),
                " bank(s), ",
                num2.ToString(),
                " scenes</p>\n\t\t\t\t\t<div style='max-height:35vh;overflow-y:auto;font-size:13px;color:#a8dadc;'>\n\t\t\t\t\t\t",
                text2,
                "\n\t\t\t\t\t</div>\n\t\t\t\t\t<div style='margin-top:10px;padding-top:8px;border-top:1px solid #333;'>\n\t\t\t\t\t\t<div style='color:#888;font-size:10px;margin-bottom:4px;'>HTTP Control</div>\n\t\t\t\t\t\t<div style='font-size:11px;color:#a8dadc;margin-bottom:2px;'>Animation:</div>\n\t\t\t\t\t\t<code style='display:block;background:#0f3460;padding:4px 8px;border-radius:4px;font-size:10px;word-break:break-all;margin-bottom:4px;'>http://",
                a,
                ":80/setautoplay.html?anim=1</code>\n\t\t\t\t\t\t<div style='font-size:11px;color:#a8dadc;margin-bottom:2px;'>Brightness (0-255):</div>\n\t\t\t\t\t\t<code style='display:block;background:#0f3460;padding:4px 8px;border-radius:4px;font-size:10px;word-break:break-all;margin-bottom:4px;'>http://",
                a,
                ":80/setautoplay.html?brightness=128</code>\n\t\t\t\t\t\t<div style='font-size:11px;color:#a8dadc;margin-bottom:2px;'>Speed (0-255):</div>\n\t\t\t\t\t\t<code style='display:block;background:#0f3460;padding:4px 8px;border-radius:4px;font-size:10px;word-break:break-all;'>http://",
                a,
                ":80/setautoplay.html?speed=128</code>\n\t\t\t\t\t</div>\n\t\t\t\t</div>"
            });
        }
        return string.Concat(new string[]
        {
            "<!DOCTYPE html>\n<html lang='en'>\n<head>\n<meta charset='UTF-8'>\n<meta name='viewport' content='width=device-width, initial-scale=1.0'>\n<title>LSS4 Remote</title>\n<style>\n* { margin: 0; padding: 0; box-sizing: border-box; }\nhtml, body { height:100%;overflow:hidden;background:#1a1a2e;color:#fff;font-family:-apple-system,BlinkMacSystemFont,'Segoe UI',Roboto,sans-serif; }\n.container { max-width:400px;width:100%;text-align:center;display:flex;flex-direction:column;justify-content:center;height:100vh;padding:20px; }\n.logo { font-size:48px;font-weight:700;color:#e63946;margin-bottom:4px;letter-spacing:-1px; }\n.version { color:#a8dadc;font-size:14px;margin-bottom:12px; }\n.subtitle { color:#888;font-size:14px;margin-bottom:16px;line-height:1.3; }\n.link { display:inline-block;color:#e63946;text-decoration:none;font-size:14px;margin-bottom:12px;border:1px solid #e63946;padding:8px 20px;border-radius:5px; }\n.tab-btn { transition: all 0.2s; cursor:pointer; }\n.mapping-text { font-size:13px;line-height:1.5;color:#a8dadc;white-space:pre-line;padding:4px 0; }\n.tab-content { max-height:35vh;overflow-y:auto;font-size:13px;color:#a8dadc; }\n.tab-content::-webkit-scrollbar { width:4px; }\n.tab-content::-webkit-scrollbar-thumb { background:#e63946;border-radius:2px; }\n</style>\n<script>\nfunction showTab(idx) {\n\tvar tabs = document.querySelectorAll('.tab-content');\n\tvar btns = document.querySelectorAll('.tab-btn');\n\tfor (var i = 0; i < tabs.length; i++) {\n\t\ttabs[i].style.display = i === idx ? 'block' : 'none';\n\t\tbtns[i].style.background = i === idx ? '#e63946' : 'transparent';\n\t\tbtns[i].style.color = i === idx ? '#fff' : '#a8dadc';\n\t}\n}\n</script>\n</head>\n<body>\n<div class='container'>\n\t<div class='logo'>",
            show.juj ?? "LSS 4",
            "</div>\n\t<div class='version'>",
            show.jug ?? "Unknown",
            "</div>\n\t<p class='subtitle'>Remote Control Server<br>Brightness, Speed & Scene via HTTP</p>\n\t<a class='link' href='",
            show.jui ?? "https://www.vendor-site.example/app/",
            "' target='_blank'>LED Strip Studio</a>\n\t",
            text,
            "\n</div>\n</body>\n</html>"
        });
    }

    /// <summary>
    /// a is the show count, b the bank count, c the scene count and d the LED count per bank; it
    /// lists at most 8 shows and the first 4 banks.
    /// </summary>
    private string BuildMappingHtml(int a, int b, int c, int[] d)
    {
        string text = "<div class='mapping-text'>";
        int num = ((d.Length != 0) ? d.Max() : 0);
        int num2 = OutputBankMapper.GetOutputCapacity(a, num, b);
        for (int i = 0; i < a && i < 8; i++)
        {
            text += $"\nanim={i + 1} → Show {i + 1}";
        }
        if (a > 8)
        {
            text += "\n...";
        }
        int num3 = Math.Min(4, b);
        for (int j = 0; j < num3; j++)
        {
            int num4 = ((j < d.Length) ? d[j] : 0);
            // Bank j starts right after j+1 blocks of num2 outputs, e.g. with num2 = 10, bank 1
            // starts at 11 and bank 2 at 21.
            int num5 = (j + 1) * num2 + 1;
            text += string.Format("\nanim={0} → Bank {1}, Scene 1", num5, j + 1);
            if (num4 > 1)
            {
                text += string.Format("\nanim={0} → Bank {1}, Scene 2", num5 + 1, j + 1);
            }
            if (num4 > 2)
            {
                text += string.Format("\nanim={0} → Bank {1}, Scene 3", num5 + 2, j + 1);
            }
            if (num4 > 3)
            {
                text += "\n...";
            }
            if (j < num3 - 1 && j < b - 1)
            {
                text += "\n...";
            }
        }
        if (b > 4)
        {
            // For the last bank this shows b * num2 plus its LED count, e.g. 5 banks, num2 = 10
            // and 3 LEDs gives anim=53 as Scene 3.
            text += string.Format("\n...\nanim={0} → Bank {1}, Scene {2}", b * num2 + d[b - 1], b, d[b - 1]);
        }
        text += "</div>";
        return text;
    }

    /// <summary>
    /// Provider passed to jtc in Start; it takes syncRoot through BuildStatusText.
    /// </summary>
    private string GetStatusText()
    {
        return this.BuildStatusText();
    }

    /// <summary>
    /// Provider passed to jtd in Start; a is the host text used in the page's sample URLs.
    /// </summary>
    private string GetHomePage(string a)
    {
        return this.BuildHomePage(a);
    }
}
