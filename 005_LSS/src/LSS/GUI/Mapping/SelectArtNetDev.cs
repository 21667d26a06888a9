/*
 * A select-kind edit command that holds the path of an Art-Net device or strip and turns it into a
 * description by looking that path up in the action context. Copy and Clone carry both newPath and
 * originalPath. Clear resets both paths to NotSet. CompareProperty matches on type name alone, and
 * CopyOrigValue moves only originalPath between commands.
 */
using LSS.GUI.StripEditor;
using System;

namespace LSS.GUI.Mapping
{
    [Obsolete("The selection command doesn't have any meaning")]
    public class SelectArtNetDev : IEditCommand
    {
        public SelectArtNetDev()
        {

        }

        /// <summary>
        /// The given path becomes newPath, which is the only path GenerateDescription reads.
        /// </summary>
        public SelectArtNetDev(ArtNetDevStripPath path)
        {
            newPath = path;
        }

        public override string TypeName
        {
            get
            {
                return "SelectArtNetDev";
            }
        }

        public override ActionKind ActionType
        {
            get
            {
                return ActionKind.Select;
            }
        }

        /// <summary>
        /// The strip lookup runs first, so a path that resolves to a strip is described as a strip.
        /// The device lookup runs only when no strip is found. If neither lookup returns an object,
        /// the text falls back to the unselect wording.
        /// </summary>
        public override string GenerateDescription(ActionContext context)
        {
            ArtNetStrip artNetStrip = context.WEArtNet.GetArtNetStrip(newPath);

            if (artNetStrip != null)
            {
                return $"Select Art-Net strip {artNetStrip.GetDisplayName()}";
            }

            ControllerSettings artNetDev = context.WEArtNet.GetArtNetDev(newPath);

            if (artNetDev != null)
            {
                return $"Select Art-Net device {artNetDev}";
            }

            return $"Unselect Art-Net device or strip";
        }

        public override void Clear()
        {
            newPath = ArtNetDevStripPath.NotSet;
            originalPath = ArtNetDevStripPath.NotSet;
        }

        /// <summary>
        /// Clear runs first, so both fields start from NotSet. The cast throws InvalidCastException
        /// when cmd is another command type.
        /// </summary>
        public override void Copy(IEditCommand cmd)
        {
            Clear();

            SelectArtNetDev selArtNet = (SelectArtNetDev)cmd;

            newPath = selArtNet.newPath;
            originalPath = selArtNet.originalPath;
        }


        /// <summary>
        /// Clone builds an empty instance and then fills it through Copy, so both paths carry over.
        /// </summary>
        public override IEditCommand Clone()
        {
            SelectArtNetDev res = new SelectArtNetDev();

            res.Copy(this);

            return res;
        }

        public override void Execute(ActionContext context)
        {

        }

        public override void InvExecute(ActionContext context)
        {

        }

        /// <summary>
        /// Only TypeName is compared, so any two SelectArtNetDev commands match whatever paths they
        /// hold.
        /// </summary>
        public override bool CompareProperty(IEditCommand cmd)
        {
            return cmd.TypeName == TypeName;
        }

        public override void RememberOrigValue(ActionContext context)
        {
        }

        /// <summary>
        /// Only originalPath is copied and newPath is left as it is. The result is true whenever
        /// the cast succeeds.
        /// </summary>
        public override bool CopyOrigValue(IEditCommand cmd)
        {
            SelectArtNetDev selArtNet = (SelectArtNetDev)cmd;

            originalPath = selArtNet.originalPath;

            return true;
        }

        /// <summary>
        /// Both paths start at NotSet, the same value Clear restores.
        /// </summary>
        ArtNetDevStripPath newPath = ArtNetDevStripPath.NotSet;
        ArtNetDevStripPath originalPath = ArtNetDevStripPath.NotSet;
    }
}
