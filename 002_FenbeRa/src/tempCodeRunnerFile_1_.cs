/*
 * Holds several small helper types: a command record, two platform sleepers that block the calling
 * thread for a fractional number of milliseconds, a fixed-size char buffer builder, a protocol
 * handler that does no protocol work, and a pooled byte buffer. Both sleepers implement
 * dje_zQUK6MVD6WEHGYZUHEU266LP8NYJPM8Z86C6XLXD5_ejd, with the wait method dje_zHG6XZZK7_ejd and
 * the label dje_zUE6A9YX5_ejd, so a caller can choose either one by platform. The types share no
 * state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// Mutable holder for a command, its payload and two flags. The setters store values as given, and
/// GetData returns the stored array itself, so a caller's changes to it are visible to every user
/// of the item.
/// </summary>
internal sealed class CommandItem
{
	private FenbeRa.LEDNET3.LEC3Command.Commands command;

	private byte[] data;

	private bool firstFlag;

	private bool secondFlag;

	public FenbeRa.LEDNET3.LEC3Command.Commands GetCommand()
	{
		return command;
	}

	public void SetCommand(FenbeRa.LEDNET3.LEC3Command.Commands value)
	{
		command = value;
	}

	public byte[] GetData()
	{
		return data;
	}

	public void SetData(byte[] value)
	{
		data = value;
	}

	public bool GetFirstFlag()
	{
		return firstFlag;
	}

	public void SetFirstFlag(bool value)
	{
		firstFlag = value;
	}

	public bool GetSecondFlag()
	{
		return secondFlag;
	}

	public void SetSecondFlag(bool value)
	{
		secondFlag = value;
	}
}

internal sealed partial class WindowsPreciseSleeper : dje_zQUK6MVD6WEHGYZUHEU266LP8NYJPM8Z86C6XLXD5_ejd, IDisposable
{
	/// <summary>
	/// Must hold a valid waitable timer handle before dje_zHG6XZZK7_ejd runs.
	/// </summary>
	private readonly IntPtr timerHandle;

	private readonly bool isHighResolution;

	private bool disposed;

	public string dje_zUE6A9YX5_ejd
	{
		get
		{
			if (!isHighResolution)
			{
				return dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032095547);
			}
			return dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032100597);
		}
	}

	[DllImport("kernel32.dll", EntryPoint = "CreateWaitableTimerExW", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern IntPtr CreateWaitableTimerEx(IntPtr timerAttributes, string timerName, uint flags, uint desiredAccess);

	[DllImport("kernel32.dll", EntryPoint = "SetWaitableTimerEx", SetLastError = true)]
	private static extern bool SetWaitableTimerEx(IntPtr timerHandle, ref long dueTime, int period, IntPtr completionRoutine, IntPtr argToCompletionRoutine, IntPtr wakeContext, uint tolerableDelay);

	[DllImport("kernel32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true)]
	private static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

	[DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
	private static extern bool CloseHandle(IntPtr handle);

	public void dje_zHG6XZZK7_ejd(double milliseconds)
	{
		if (!(milliseconds <= 0.0))
		{
			// A negative due time means a relative wait in 100-nanosecond units. For example, 1.5
			// ms gives 15000 units, so dueTime is -15000. Ceiling rounds fractional units up, so
			// the wait is never shortened.
			long dueTime = -(long)Math.Ceiling(milliseconds * 10000.0);
			// Period 0 makes the timer fire once, and a tolerable delay of 0 allows no coalescing.
			if (!SetWaitableTimerEx(timerHandle, ref dueTime, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0u))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			// Waits with no timeout, since uint.MaxValue is INFINITE. Any result other than 0, the
			// signalled state, is thrown as a Win32 error.
			if (WaitForSingleObject(timerHandle, uint.MaxValue) != 0)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}
	}
}

internal sealed class MacPreciseSleeper : dje_zQUK6MVD6WEHGYZUHEU266LP8NYJPM8Z86C6XLXD5_ejd, IDisposable
{
	private struct TimebaseInfo
	{
		public uint Numer;

		public uint Denom;
	}

	private readonly MacPreciseSleeper.TimebaseInfo timebase;

	public string dje_zUE6A9YX5_ejd => dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093776);

	[DllImport("libSystem.dylib", EntryPoint = "mach_absolute_time")]
	private static extern ulong MachAbsoluteTime();

	[DllImport("libSystem.dylib", EntryPoint = "mach_timebase_info")]
	private static extern int MachTimebaseInfo(out TimebaseInfo info);

	[DllImport("libSystem.dylib", EntryPoint = "mach_wait_until")]
	private static extern int MachWaitUntil(ulong deadline);

	public MacPreciseSleeper()
	{
		// mach_timebase_info fills the ratio between absolute ticks and nanoseconds. A failed call
		// or a zero field is rejected here, so ToAbsoluteTicks never divides by zero.
		if (MachTimebaseInfo(out timebase) != 0 || timebase.Numer == 0 || timebase.Denom == 0)
		{
			throw new InvalidOperationException(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032093871));
		}
	}

	public void dje_zHG6XZZK7_ejd(double milliseconds)
	{
		if (!(milliseconds <= 0.0))
		{
			double num = milliseconds * 1000.0 * 1000.0;
			ulong num2 = ToAbsoluteTicks(num);
			// A zero tick count skips the wait. If mach_wait_until reports failure, Thread.Sleep
			// takes over with the time rounded up to whole milliseconds, so 0.3 ms sleeps 1 ms.
			if (num2 != 0L && MachWaitUntil(MachAbsoluteTime() + num2) != 0)
			{
				Thread.Sleep((int)Math.Ceiling(milliseconds));
			}
		}
	}

	private ulong ToAbsoluteTicks(double nanoseconds)
	{
		// Ticks are nanoseconds times Denom over Numer, rounded up. With Numer 125 and Denom 3,
		// 1,000,000 ns gives 24,000 ticks.
		return (ulong)Math.Ceiling(nanoseconds * timebase.Denom / timebase.Numer);
	}

	public void Dispose()
	{
	}
}

internal static class CharBufferHelper
{
	/// <summary>
	/// Returns 12 chars with the text at the start and '\0' padding after it. Text longer than 12
	/// chars makes CopyTo throw.
	/// </summary>
	public static char[] ToFixedCharArray(string text)
	{
		char[] array = new char[12];
		text.ToCharArray().CopyTo(array, 0);
		return array;
	}
}

/// <summary>
/// Does no I/O. Most members return fixed results; only dje_z3J3JWDRL_ejd acts, calling
/// dje_zJV4HE2BEKA2D83Z_ejd on the connection and then returning true.
/// </summary>
internal sealed class NullProtocolHandler : dje_zZGG6BR7QVNGKR8ZEPQRR5RXQSFLUC4ZC34MSFKL3AETKPX3STL7RJ2PZXG6RJ5622ASJ8ZK49DLP8SW9ZZ4JZ_ejd
{
	public bool dje_zDEETNXHVBRUJHS2_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection)
	{
		return false;
	}

	public bool dje_z3J3JWDRL_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection)
	{
		connection.dje_zJV4HE2BEKA2D83Z_ejd();
		return true;
	}

	public void dje_z7CY3K8AF_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection)
	{
	}

	public bool dje_zVFWBJ5P9HP5UWGQ_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection, FenbeRa.LEDNET3.LEC3Command command, byte[] data, int timeout)
	{
		return false;
	}

	public bool dje_z24G8Z8KRWF6QVK2_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection, List<FenbeRa.LEDNET3.LEC3Command> commands)
	{
		return true;
	}

	public bool dje_zL6LZ3FJGVZUVCGUZX56R2_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection, byte[] data)
	{
		return true;
	}

	public bool dje_zKEEXGXFJP29ET9AQK8W3ZQGH3YFQ_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection, byte[] data)
	{
		return true;
	}

	public bool dje_zM7CZR293UL9A8G2XBNG448U4X7PQ_ejd(dje_zCHMCGJRVS62UL5UBZHTGD736JVU5WNQ95FLN2JDBLDX53KELUK2SZWTADK4CAR65ZXSZQVAT_ejd connection, byte[] data)
	{
		return true;
	}

	/// <summary>
	/// Never produces a response: response is null and the result is false.
	/// </summary>
	public bool dje_zL8PUNL2E_ejd(byte[] data, out byte[] response)
	{
		response = null;
		return false;
	}

	public void dje_z6NQPVLAH_ejd()
	{
	}
}

internal sealed class MemoryPoolBuffer : FenbeRa.Performance.Memory.IMemoryPool
{
	private bool inUse;

	private long lastUsed;

	private int usedLength;

	/// <summary>
	/// One-byte placeholder that the constructor replaces with an array of the requested size.
	/// </summary>
	private byte[] buffer = new byte[1];

	public MemoryPoolBuffer(int size)
	{
		FenbeRa.SystemUtils.EZLogger.Info(dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032097776) + size);
		buffer = new byte[size];
	}

	public byte[] Buffer
	{
		get
		{
			return buffer;
		}
		set
		{
			buffer = value;
		}
	}

	/// <summary>
	/// Length follows the current array, while UsedLength is stored as given and is not tied to it.
	/// </summary>
	public int Length => buffer.Length;

	public int UsedLength
	{
		get
		{
			return usedLength;
		}
		set
		{
			usedLength = value;
		}
	}

	public bool IsInUse()
	{
		return inUse;
	}

	public void SetInUse(bool value)
	{
		inUse = value;
	}

	public long GetLastUsed()
	{
		return lastUsed;
	}

	public void SetLastUsed(long value)
	{
		lastUsed = value;
	}

	/// <summary>
	/// Replaces the array with a new zeroed one and discards the old contents. UsedLength is left
	/// unchanged.
	/// </summary>
	public void Allocate(int size)
	{
		buffer = new byte[size];
	}

	public override string ToString()
	{
		// Formats the used length, a separator string, then the capacity, e.g. 100, the separator,
		// 4096.
		return usedLength + dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(-1032103333) + buffer.Length;
	}
}
