/*
 * Builds packet bytes in a ByteArray and provides an undoable edit that shifts scene numbers on
 * timeline clips. PacketBuffer writes header fields at stored offsets, sets the used length to
 * header plus data, and returns the array with the offset where data starts. Its byte reads,
 * writes and header writes do nothing (or read 0) until _currentHeader is non-empty.
 * DecreaseSceneIndexesAction2, also reachable as ShowIndexCommand, lowers each listed clip's scene
 * index by one in Execute and raises it back in InvExecute.
 */
global using ShowIndexCommand = DecreaseSceneIndexesAction2;
using System;
using System.Collections.Generic;
using System.Net;
using FenbeRa.Ethernet;
using FenbeRa.Performance;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

sealed class PacketBuffer
{
    byte[] _currentHeader;
    int _ADDR_Header;
    int _ADDR_Content;
    int _ADDR_ContentLengthLow;
    int _ADDR_ContentLengthHigh;

    ByteArray _byteArray = new ByteArray();

    public PacketBuffer()
    {
    }

    /// <summary>
    /// Only the length of _currentHeader is used below, and it marks where the data begins.
    /// </summary>
    public bool HasBuffer() { if (_currentHeader == null) return false; return (_currentHeader.Length > 0); }

    public void Reset()
    {
    }

    public ByteArray GetBuffer() { return _byteArray; }
    public void SetBuffer(ByteArray byteArray) { _byteArray = byteArray; }

    public byte ReadByte()
    {
        if (!HasBuffer()) return 0;
        return _byteArray.Array[_ADDR_Header];
    }

    public void WriteByte(byte value)
    {
        if (!HasBuffer()) return;
        _byteArray.Array[_ADDR_Header] = value;
    }

    /// <summary>
    /// length is stored little-endian at _ADDR_ContentLengthLow and lengthBE big-endian at
    /// _ADDR_ContentLengthHigh, so for 0x0102 the low pair holds 02 01 and the high pair holds 01
    /// 02. With a 16-byte header and lengthBE 512, UsedLength becomes 528 and offset 16 tells the
    /// caller where to copy the data.
    /// </summary>
    public void WriteHeader(byte header, byte content, UInt16 length, UInt16 lengthBE, out byte[] buffer, out int offset)
    {
        if (!HasBuffer())
        {
            buffer = null;
            offset = 0;
            return;
        }

        _byteArray.IncreaseMaxSize(_currentHeader.Length + lengthBE);
        _byteArray.UsedLength = _currentHeader.Length + lengthBE;

        _byteArray.Array[_ADDR_Header] = header;
        _byteArray.Array[_ADDR_Content] = content;
        _byteArray.Array[_ADDR_ContentLengthLow] = (byte)length;
        _byteArray.Array[_ADDR_ContentLengthLow + 1] = (byte)(length >> 8);
        _byteArray.Array[_ADDR_ContentLengthHigh + 1] = (byte)lengthBE;
        _byteArray.Array[_ADDR_ContentLengthHigh] = (byte)(lengthBE >> 8);

        buffer = _byteArray.Array;
        offset = _currentHeader.Length;
    }

    /// <summary>
    /// Zeroes up to the whole array's length, not just UsedLength, so bytes left from a longer
    /// earlier packet are cleared too, while the header bytes are kept.
    /// </summary>
    public void ClearPadding()
    {
        if (!HasBuffer()) return;
        for (int i = _currentHeader.Length; i < _byteArray.Array.Length; i++)
        {
            _byteArray.Array[i] = 0;
        }
    }

    // The names the universe builder and the UDP sender use: GetData is the packet's bytes, qqr
    // writes the header (priority, 1, universe, data length; out the data and its offset), qqs
    // clears the data after the header.
    public ByteArray GetData() => GetBuffer();

    public void qqr(byte header, byte content, UInt16 length, UInt16 lengthBE, out byte[] buffer, out int offset)
        => WriteHeader(header, content, length, lengthBE, out buffer, out offset);

    public void qqs() => ClearPadding();
}

public sealed class DecreaseSceneIndexesAction2 : IEditCommand
{
    ShowSelection _Selection = ShowSelection.Empty;
    List<int> _ContentIndexes = new List<int>();

    public DecreaseSceneIndexesAction2() { }
    /// <summary>
    /// Copies the indexes one by one, so later changes to the caller's list do not alter the
    /// command.
    /// </summary>
    public DecreaseSceneIndexesAction2(ShowSelection selection, IList<int> contentIndexes)
    {
        _Selection = selection;
        foreach (int contentIndex in contentIndexes) _ContentIndexes.Add(contentIndex);
    }

    public override string TypeName { get { return "DecreaseBankIndexes"; } }

    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    public override string GenerateDescription(ActionContext context) { return "Decrease scene indexes"; }

    public override void Clear()
    {
        _Selection.Reset();
        _ContentIndexes.Clear();
    }

    /// <summary>
    /// Clearing first makes the indexes replace, not append to, any existing ones. The cast throws
    /// if action is another command type.
    /// </summary>
    public override void Copy(IEditCommand action)
    {
        Clear();

        DecreaseSceneIndexesAction2 action2 = (DecreaseSceneIndexesAction2)action;

        _Selection = action2._Selection;
        foreach (int contentIndex in action2._ContentIndexes) _ContentIndexes.Add(contentIndex);
    }

    /// <summary>
    /// Builds an empty command and fills it through Copy, so both share one copying path.
    /// </summary>
    public override IEditCommand Clone()
    {
        DecreaseSceneIndexesAction2 action = new DecreaseSceneIndexesAction2();
        action.Copy(this);

        return action;
    }

    /// <summary>
    /// Each clip must hold a SceneEffect, and the bank index is kept. Scene 5 in bank 2 becomes
    /// scene 4 in bank 2, and InvExecute turns it back to 5. A content index listed twice is
    /// shifted twice.
    /// </summary>
    public override void Execute(ActionContext context)
    {
        Timeline timeline = Timeline.GetTimelineOf(_Selection);
        foreach (int contentIndex in _ContentIndexes)
        {
            TimelineEvent clip = Timeline.GetClipOf(timeline, contentIndex);
            SceneEffect scene = clip.Effect as SceneEffect;
            scene.SceneAddress = new SceneAddress(scene.SceneAddress.SceneIndex - 1, scene.SceneAddress.BankIndex);
        }
    }

    public override void InvExecute(ActionContext context)
    {
        Timeline timeline = Timeline.GetTimelineOf(_Selection);
        foreach (int contentIndex in _ContentIndexes)
        {
            TimelineEvent clip = Timeline.GetClipOf(timeline, contentIndex);
            SceneEffect scene = clip.Effect as SceneEffect;
            scene.SceneAddress = new SceneAddress(scene.SceneAddress.SceneIndex + 1, scene.SceneAddress.BankIndex);
        }
    }
}
