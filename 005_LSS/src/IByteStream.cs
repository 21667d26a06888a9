/*
 * Disposable byte stream read and updated by offset, flushed and cloned.
 */
using System;

internal interface IByteStream : IDisposable
{
	int GetPosition();

	void ReadAt(int offset, out byte value);

	void UpdateAt(int offset, ref byte value);

	void Flush();

	IByteStream Clone();
}
