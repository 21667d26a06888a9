/*
 * Describes one undoable edit that replaces the settings of a single ArtNet strip, addressed by
 * device index and strip index in the workspace mapping. Execute writes NewStrip into the existing
 * strip object and InvExecute writes OldStrip back, in both cases only after the indices and the
 * source strip pass their checks, so a failed check leaves the mapping untouched. Any exception is
 * logged and not passed to the caller. CompareProperty and CopyOrigValue let one action take the
 * old strip recorded by another action that targets the same strip.
 */
using LSS.Data;
using LSS.Data.ArtNet;

internal sealed class ArtNetStripChangeAction : ActionBase {
    int m_deviceIndex = 0;
    int m_stripIndex = 0;
    ArtNetStrip? m_newStrip = null;
    ArtNetStrip? m_oldStrip = null;

    public override string TypeName { get => "ArtNetStripChanged"; }

    public override ActionKind ActionType => ActionKind.Edit;

    public int DeviceIndex { get => m_deviceIndex; set => m_deviceIndex = value; }
    public int StripIndex { get => m_stripIndex; set => m_stripIndex = value; }
    public ArtNetStrip? NewStrip { get => m_newStrip; set => m_newStrip = value; }
    public ArtNetStrip? OldStrip { get => m_oldStrip; set => m_oldStrip = value; }

    public override void Copy(IEditCommand origin) {
        this.Clear();

        // The cast throws if origin is a different command type; both strips are cloned, so the
        // copy shares no strip object with the source.
        var src = (ArtNetStripChangeAction)origin;
        m_deviceIndex = src.DeviceIndex;
        m_stripIndex  = src.StripIndex;

        if (src.NewStrip is not null) {
            m_newStrip = src.NewStrip.Clone();
        }

        if (src.OldStrip is not null) {
            m_oldStrip = src.OldStrip.Clone();
        }
    }

    public override IEditCommand Clone() {
        var retval = new ArtNetStripChangeAction();
        retval.Copy(this);
        return retval;
    }

    public override void Execute(ActionContext context) {
        var mapping = context.WEArtNet.Mapping;

        try {
            if (!Arrays.IsInArrayRange(m_deviceIndex, mapping.ADevices)) {
                throw new Exception($"ArtNet DeviceIndex {m_deviceIndex} out of range.");
            }

            var dev = mapping.ADevices[m_deviceIndex];

            if (!Arrays.IsInArrayRange(m_stripIndex, dev.GetStrips())) {
                throw new Exception($"ArtNet StripIndex {m_stripIndex} out of range.");
            }

            if (m_newStrip is null) {
                throw new Exception($"NewStrip is null.");
            }

            // CopyFrom fills the strip already in the device's array instead of replacing the
            // array entry, so anything holding that strip object sees the change.
            dev.GetStrips()[m_stripIndex].CopyFrom(m_newStrip);

            // The flag and SetNeedSave run only after a successful write; any earlier throw skips
            // both.
            context.WEArtNet.MappingChanged = true;

            SetNeedSave(context, null);
        }
        catch (Exception ex) {
            EZLogger.Error("ArtNetStripChanged error: " + ex.Message);
        }
    }

    public override void InvExecute(ActionContext context) {
        var mapping = context.WEArtNet.Mapping;

        try {
            if (!Arrays.IsInArrayRange(m_deviceIndex, mapping.ADevices)) {
                throw new Exception($"ArtNet DeviceIndex {m_deviceIndex} out of range.");
            }

            var dev = mapping.ADevices[m_deviceIndex];

            if (!Arrays.IsInArrayRange(m_stripIndex, dev.GetStrips())) {
                throw new Exception($"ArtNet StripIndex {m_stripIndex} out of range.");
            }

            if (m_oldStrip is null) {
                throw new Exception($"NewStrip is null.");
            }

            // Restores the snapshot the same way, copying into the existing strip object.
            dev.GetStrips()[m_stripIndex].CopyFrom(m_oldStrip);

            context.WEArtNet.MappingChanged = true;

            SetNeedSave(context, null);
        }
        catch (Exception ex) {
            EZLogger.Error("ArtNetStripChanged error: " + ex.Message);
        }
    }

    public override bool CompareProperty(IEditCommand origin) {
        // Two actions match only when they are of this type and address the same device and strip;
        // the strip contents are not compared. For example, (1, 3) matches (1, 3) but not (1, 4).
        if (origin.TypeName != TypeName) return false;
        var osrc = (ArtNetStripChangeAction)origin;

        if (osrc.DeviceIndex != m_deviceIndex || osrc.StripIndex != m_stripIndex) return false;

        return true;
    }

    public override bool CopyOrigValue(IEditCommand origin) {
        if (!CompareProperty(origin)) return false;
        var src = (ArtNetStripChangeAction)origin;

        // Takes a clone of origin's old strip, so undoing this action restores the state origin
        // recorded; a null there clears this action's snapshot.
        OldStrip = src.OldStrip?.Clone();

        return true;
    }
}
