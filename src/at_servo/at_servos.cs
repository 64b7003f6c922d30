/*
 * Wraps a native servo controller block behind C# calls addressed by virtual ID. The constructor
 * fills a 129-row channel table with loadVIDtable, or with initVIDtable defaults when that returns
 * a negative value. init allocates the native block, hands it with the port settings to
 * Module1.tg, and takes conected from the link byte of the result. Each setter or getter finds
 * every channel whose |virID| equals the caller's n, converting degrees to tenths with that row's
 * home offset, scale and sign. Most calls return -1 without a native block and -2 when not
 * connected. close, acf and Dispose clear the handle and link; only Dispose frees the block.
 */
using System;
using System.Runtime.InteropServices;

namespace at_servo
{
public partial class at_servos : IDisposable
{
	static at_servos()
	{
		// online and ofline act only when mode equals MODE_AIRSERVO_KOKORO.
		at_servos.MODE_AIRSERVO_KOKORO = 4;
		at_servos.MODE_RS485_DYNAMIXEL = 3;
		at_servos.MODE_RS485_FUTABA = 2;
		at_servos.MODE_RPU10_SPECIAL = 1;
		at_servos.MODE_RPU10_NATIVE = 0;
	}

	public at_servos(string filename)
	{
		this.mode = 0;
		// 129 rows let channels 1..128 index directly; row 0 is created, but every channel loop
		// starts at 1.
		this.vIDtable = new VIDTABLE[129];
		int ch = 0;
		do
		{
			this.vIDtable[ch] = new VIDTABLE();
			ch++;
		}
		while (ch <= 128);
		// The fallback mapping is virID = channel, home 0 and scale 1.
		if (this.loadVIDtable(filename) < 0)
		{
			this.initVIDtable();
		}
		this.conected = false;
		this.flg_stop = false;
	}

	private unsafe void acf()
	{
		// This is close's teardown without the conected check, plus setting flg_stop; the native
		// block stays allocated.
		this.flg_stop = true;
		at_comRPU10* ptr = this.atRPU;
		uint handle = (uint)ptr->handle;
		if (handle != 0U)
		{
			Module1.CloseHandle(handle);
			ptr->handle = 0;
		}
		ptr->link = 0;
		this.conected = false;
	}

	public unsafe int online()
	{
		if (this.mode != at_servos.MODE_AIRSERVO_KOKORO)
		{
			// In any other mode this does nothing and still reports 0.
			return 0;
		}
		at_comRPU10* ptr = this.atRPU;
		Module1.sz(ptr->controller_id, ptr->handle);
		return 0;
	}

	public unsafe int ofline()
	{
		if (this.mode != at_servos.MODE_AIRSERVO_KOKORO)
		{
			return 0;
		}
		at_comRPU10* ptr = this.atRPU;
		Module1.ta(ptr->controller_id, ptr->handle);
		return 0;
	}

	public int initVIDtable()
	{
		int ch = 1;
		do
		{
			this.vIDtable[ch].virID = (short)ch;
			this.vIDtable[ch].homeAngle = 0.0;
			this.vIDtable[ch].multiple = 1.0;
			ch++;
		}
		while (ch <= 128);
		return 0;
	}

	public void stop_mainloop()
	{
		this.flg_stop = true;
	}

	/// <summary>
	/// conected follows the link byte, which close and Dispose clear.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool init(sbyte* comNum, int baud_rate, int connect_mode, int max_packlen, [MarshalAs(UnmanagedType.U1)] bool flow_control)
	{
		// Calling init again first disposes the previous controller, which frees its native block.
		if (this.atRPU != null)
		{
			this.Dispose(true);
		}
		this.mode = connect_mode;
		at_comRPU10* ptr = (at_comRPU10*)Module1.@new(7296U);
		try
		{
			if (ptr != null)
			{
				this.atRPU = Module1.tg(ptr, comNum, baud_rate, connect_mode, true, max_packlen, flow_control);
			}
			else
			{
				this.atRPU = null;
			}
		}
		catch
		{
			// The block is freed here only when tg throws; otherwise atRPU owns it until Dispose.
			Module1.delete(ptr);
			throw;
		}
		this.conected = this.atRPU->link != 0;
		return this.conected;
	}

	public unsafe void close()
	{
		if (this.conected)
		{
			this.conected = false;
			at_comRPU10* ptr = this.atRPU;
			uint handle = (uint)ptr->handle;
			if (handle != 0U)
			{
				Module1.CloseHandle(handle);
				ptr->handle = 0;
			}
			ptr->link = 0;
		}
	}

	public unsafe double updateALL()
	{
		at_comRPU10* ptr = this.atRPU;
		if (ptr == null)
		{
			return -1.0;
		}
		if (!this.conected)
		{
			return -2.0;
		}
		Module1.tq(ptr);
		uint now = Module1.atTIME_get();
		// Adding 1 avoids division by zero: 19 ticks since the last call gives 1000/20 = 50.
		// Unsigned subtraction stays correct across a timer wrap.
		this.fpsUpdate = 1000.0 / (now - this.timeUpdate + 1U);
		this.timeUpdate = now;
		return this.fpsUpdate;
	}

	public unsafe int setAngle(int n, double angle)
	{
		if (this.atRPU == null)
		{
			return -1;
		}
		if (!this.conected)
		{
			return -2;
		}
		int ch = 1;
		do
		{
			// Every matching channel gets the command, so one virtual ID can drive several
			// channels.
			VIDTABLE row = this.vIDtable[ch];
			int virID = row.virID;
			if (Math.Abs(virID) == n)
			{
				// Example: angle 12.5, multiple 2, homeAngle 3, virID -5 gives tenths 250, negated
				// to -250, and sends 30 - 250 = -220.
				short tenths = (short)(row.multiple * (angle * 10.0));
				if (virID < 0)
				{
					tenths = (short)(-tenths);
				}
				Module1.tp(this.atRPU, ch, (short)((short)(row.homeAngle * 10.0) + tenths));
			}
			ch++;
		}
		while (ch <= 128);
		return 0;
	}

	public unsafe double getAngle(int n, [MarshalAs(UnmanagedType.U1)] bool measur_now)
	{
		double angle;
		at_comRPU10* ptr = this.atRPU;
		if (ptr == null)
		{
			return -256.0;
		}
		if (!this.conected)
		{
			return -256.0;
		}
		int ch = 1;
		int virID;
		do
		{
			virID = this.vIDtable[ch].virID;
			if (Math.Abs(virID) == n)
			{
				break;
			}
			ch++;
		}
		while (ch <= 128);
		// With no matching row the result is 0.0, not -256.
		if (ch > 128)
		{
			return 0.0;
		}
		if (measur_now)
		{
			angle = Module1.tz(ptr, (ushort)ch);
		}
		else
		{
			// Without measur_now, this reads the cached 16-bit value in the channel's 56-byte
			// stride of the native block.
			angle = *(short*)((byte*)ptr + ch * 56 + 82);
		}
		// A zero byte at offset 72 of the channel's stride, or a reading of -32768, is reported as
		// -256.
		if (*((byte*)ptr + ch * 56 + 72) == 0)
		{
			return -256.0;
		}
		if (angle == -32768.0)
		{
			return -256.0;
		}
		VIDTABLE row = this.vIDtable[ch];
		// This reverses setAngle's steps: raw -220 with homeAngle 3, virID -5, multiple 2 gives
		// -25, then 25, then 12.5.
		angle = angle / 10.0 - row.homeAngle;
		if (virID < 0)
		{
			angle = angle * -1.0;
		}
		return angle / row.multiple;
	}

	public unsafe short readROM(int n)
	{
		// n goes straight through as a channel, with no table lookup and no connection checks.
		return Module1.tz(this.atRPU, (ushort)n);
	}

	public void calibAngle(int n)
	{
	}

	public unsafe int getAccel(int pol)
	{
		at_comRPU10* ptr = this.atRPU;
		if (ptr == null)
		{
			return -1;
		}
		if (!this.conected)
		{
			return -2;
		}
		return *(ushort*)((byte*)ptr + pol * 2 + 56);
	}

	public unsafe int callMotion(int num)
	{
		at_comRPU10* ptr = this.atRPU;
		if (ptr == null)
		{
			return -1;
		}
		if (!this.conected)
		{
			return -2;
		}
		if (num < 1)
		{
			return -3;
		}
		// Callers number motions from 1; the native call receives them from 0.
		Module1.tu(ptr, num - 1);
		return 0;
	}

	public unsafe int setComp(int n, byte comp1, byte comp2)
	{
		if (this.atRPU == null)
		{
			return -1;
		}
		if (!this.conected)
		{
			return -2;
		}
		int ch = 1;
		do
		{
			int virID = this.vIDtable[ch].virID;
			if (Math.Abs(virID) == n)
			{
				if (virID > 0)
				{
					Module1.to(this.atRPU, ch, comp1, comp2);
				}
				else
				{
					// For a negative virID, comp1 and comp2 trade places, since that channel's
					// angles are mirrored.
					Module1.to(this.atRPU, ch, comp2, comp1);
				}
			}
			ch++;
		}
		while (ch <= 128);
		return 0;
	}

	public unsafe int setDamp(int n, byte damp)
	{
		if (this.atRPU == null)
		{
			return -1;
		}
		if (!this.conected)
		{
			return -2;
		}
		int ch = 1;
		do
		{
			if (Math.Abs((int)this.vIDtable[ch].virID) == n)
			{
				Module1.ty(this.atRPU, (byte)ch, damp);
			}
			ch++;
		}
		while (ch <= 128);
		return 0;
	}

	public unsafe int setTorquemode(int n, int mode)
	{
		at_comRPU10* ptr = this.atRPU;
		if (ptr == null)
		{
			return -1;
		}
		if (!this.conected)
		{
			return -2;
		}
		// An n of 255 or more goes straight through as the channel argument, with no table lookup.
		if (n >= 255)
		{
			Module1.tx(ptr, n, mode);
			return 0;
		}
		int ch = 1;
		do
		{
			if (Math.Abs((int)this.vIDtable[ch].virID) == n)
			{
				Module1.tx(this.atRPU, ch, mode);
				Module1.Sleep(1U);
			}
			ch++;
		}
		while (ch <= 128);
		return 0;
	}

	protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			this.flg_stop = true;
			at_comRPU10* ptr = this.atRPU;
			if (ptr == null)
			{
				// Without a native block it returns early, but flg_stop is already set.
				return;
			}
			uint handle = (uint)ptr->handle;
			if (handle != 0U)
			{
				Module1.CloseHandle(handle);
				ptr->handle = 0;
			}
			ptr->link = 0;
			this.conected = false;
			Module1.delete(ptr);
			// Clearing atRPU lets a later Dispose or init find nothing left to free.
			this.atRPU = null;
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}

	public int mode;

	public static int MODE_RPU10_NATIVE;

	public static int MODE_RPU10_SPECIAL;

	public static int MODE_RS485_FUTABA;

	public static int MODE_RS485_DYNAMIXEL;

	public static int MODE_AIRSERVO_KOKORO;

	/// <summary>
	/// Indexed by physical channel; each row maps that channel to a signed virtual ID.
	/// </summary>
	public VIDTABLE[] vIDtable;

	public bool conected;

	/// <summary>
	/// Stays null until init succeeds and again after Dispose; most methods check it first.
	/// </summary>
	public unsafe at_comRPU10 *atRPU;

	/// <summary>
	/// Set by stop_mainloop, acf and Dispose; only the constructor clears it.
	/// </summary>
	public bool flg_stop;

	/// <summary>
	/// Holds the last atTIME_get value, which updateALL uses for fpsUpdate.
	/// </summary>
	public uint timeUpdate;

	public double fpsUpdate;
}
}
