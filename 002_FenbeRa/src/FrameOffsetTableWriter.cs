/*
 * Gathers frame offsets into a temporary file, keeping one of every interval frames, then writes
 * them out as a section: a section header, a FROF header holding the entry count and interval,
 * then the raw offsets. Call Open first, then AddFrameOffset once per frame, then WriteSection,
 * and finally DeleteTempFile.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using FenbeRa;
using FenbeRa.SystemUtils;

internal sealed class FrameOffsetTableWriter
{
	private string lastError;

	private int frameInterval;

	private string tempFilePath;

	private int entryCount;

	private int frameIndex;

	private BinaryWriter writer;

	public FrameOffsetTableWriter()
	{
	}

	public string GetLastError()
	{
		return lastError;
	}

	private void SetLastError(string value)
	{
		lastError = value;
	}

	public int GetFrameInterval()
	{
		return frameInterval;
	}

	private void SetFrameInterval(int value)
	{
		frameInterval = value;
	}

	public string GetTempFilePath()
	{
		return tempFilePath;
	}

	private void SetTempFilePath(string value)
	{
		tempFilePath = value;
	}

	public int GetEntryCount()
	{
		return entryCount;
	}

	private void SetEntryCount(int value)
	{
		entryCount = value;
	}

	/// <summary>
	/// Counts four bytes per entry plus both header sizes; with no entries the section is reported
	/// as zero bytes.
	/// </summary>
	public int GetSectionSize()
	{
		if (GetEntryCount() == 0)
		{
			return 0;
		}
		return GetEntryCount() * 4 + Marshal.SizeOf(typeof(FenbeRa.LEDNET3.LNTFiles.LN2.LN2Structs.LN2Header)) + Marshal.SizeOf(typeof(FenbeRa.LEDNET3.LNTFiles.LN2.LN2Structs.FROFHeader));
	}

	public bool Open(string path, int interval)
	{
		SetFrameInterval(interval);
		try
		{
			// FileMode.Create truncates any existing file at this path.
			writer = new BinaryWriter(File.Open(path, FileMode.Create, FileAccess.Write));
			frameIndex = 0;
		}
		catch (Exception ex)
		{
			SetLastError(ex.ToString());
			return false;
		}
		SetTempFilePath(path);
		return true;
	}

	public void AddFrameOffset(uint offset)
	{
		if (writer == null)
		{
			return;
		}
		// Interval must be nonzero, or the modulo throws; with interval 3, frames 0 to 6 keep
		// frames 0, 3 and 6, giving 3 entries.
		if (frameIndex % GetFrameInterval() == 0)
		{
			writer.Write(offset);
			int num = GetEntryCount();
			SetEntryCount(num + 1);
		}
		frameIndex++;
	}

	public void WriteSection(BinaryWriter output)
	{
		// Closing first flushes buffered offsets to disk before the file is reopened for reading.
		CloseWriter();
		BinaryReader binaryReader = new BinaryReader(File.OpenRead(GetTempFilePath()));
		// The section's data size covers the FROF header plus every offset byte in the temporary
		// file.
		uint dataSize = (uint)(Marshal.SizeOf(typeof(FenbeRa.LEDNET3.LNTFiles.LN2.LN2Structs.FROFHeader)) + binaryReader.BaseStream.Length);
		FenbeRa.LEDNET3.LNTFiles.LN2.LN2Structs.LN2Section structure = default(FenbeRa.LEDNET3.LNTFiles.LN2.LN2Structs.LN2Section);
		structure.Init(1179603526u, dataSize);
		MarshalFileUtils.WriteStructToStream(output.BaseStream, structure);
		FenbeRa.LEDNET3.LNTFiles.LN2.LN2Structs.FROFHeader structure2 = default(FenbeRa.LEDNET3.LNTFiles.LN2.LN2Structs.FROFHeader);
		structure2.Init((uint)GetEntryCount(), (uint)GetFrameInterval());
		MarshalFileUtils.WriteStructToStream(output.BaseStream, structure2);
		FileUtils.CopyFileContent(binaryReader, output, 4 * GetEntryCount());
		binaryReader.Close();
	}

	public void DeleteTempFile()
	{
		// The writer is closed first so the file is no longer held open when it is deleted.
		CloseWriter();
		if (GetTempFilePath() != null)
		{
			File.Delete(GetTempFilePath());
			SetTempFilePath(null);
		}
	}

	private void CloseWriter()
	{
		if (writer != null)
		{
			writer.Close();
			writer = null;
		}
	}
}
