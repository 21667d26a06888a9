using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3.VisualRepresentation
{
    public partial class VRDistr
    {
        /// <summary>
        /// The form ImportFromBin reads: the VDIS header with the strips' total size, then each
        /// strip as its VSTR header and one (x, y) float pair per pixel.
        /// </summary>
        public byte[] ExportToBin()
        {
            var strips = new MemoryStream();
            foreach (VRStrip strip in _strips)
            {
                var stripHeader = new VRStrip.VSTRHeader();
                stripHeader.Init((uint)(strip.Points.Count * 2 * 4), strip.StripIndex, strip.Type, (ushort)strip.Points.Count);
                MarshalFileUtils.WriteStructToStream(strips, stripHeader);
                var bw = new BinaryWriter(strips);
                foreach (var point in strip.Points)
                {
                    bw.Write(point.X);
                    bw.Write(point.Y);
                }
                bw.Flush();
            }

            var header = new VDISHeader();
            header.Init(_distrIndex, (uint)strips.Length, (ushort)_strips.Count);
            var result = new MemoryStream();
            MarshalFileUtils.WriteStructToStream(result, header);
            strips.WriteTo(result);
            return result.ToArray();
        }
    }
}
