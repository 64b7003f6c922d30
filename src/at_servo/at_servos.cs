using System;
using System.Runtime.InteropServices;

namespace at_servo
{
public partial class at_servos : IDisposable
{
	static at_servos()
	{
		at_servos.MODE_AIRSERVO_KOKORO = 4;
		at_servos.MODE_RS485_DYNAMIXEL = 3;
		at_servos.MODE_RS485_FUTABA = 2;
		at_servos.MODE_RPU10_SPECIAL = 1;
		at_servos.MODE_RPU10_NATIVE = 0;
	}

	/// <summary>
	/// Slots 1 to 128 map physical channels; slot 0 is allocated but no loop reads it.
	/// </summary>
	public at_servos(string filename)
	{
		this.mode = 0;
		this.vIDtable = new VIDTABLE[129];
		int num = 0;
		do
		{
			this.vIDtable[num] = new VIDTABLE();
			num++;
		}
		while (num <= 128);
		if (this.loadVIDtable(filename) < 0)
		{
			this.initVIDtable();
		}
		this.conected = false;
		this.flg_stop = false;
	}

	private unsafe void acf()
	{
		this.flg_stop = true;
		uint num = 0U;
		at_comRPU10* ptr = this.atRPU;
		num = (uint)(*(int*)((byte*)ptr + 16));
		if (num != 0U)
		{
			Module1.CloseHandle(num);
			*(int*)((byte*)ptr + 16) = 0;
		}
		*(sbyte*)((byte*)ptr + 30) = 0;
		this.conected = false;
	}

	/// <summary>
	/// Only MODE_AIRSERVO_KOKORO (4) sends anything; other modes return 0 without effect.
	/// </summary>
	public unsafe int online()
	{
		if (this.mode != 4)
		{
			return 0;
		}
		at_comRPU10* ptr = this.atRPU;
		Module1.sz(*(int*)((byte*)ptr + 68), *(int*)((byte*)ptr + 16));
		return 0;
	}

	public unsafe int ofline()
	{
		if (this.mode != 4)
		{
			return 0;
		}
		at_comRPU10* ptr = this.atRPU;
		Module1.ta(*(int*)((byte*)ptr + 68), *(int*)((byte*)ptr + 16));
		return 0;
	}

	/// <summary>
	/// Identity mapping: virtual k is channel k, no offset, unit scale.
	/// </summary>
	public int initVIDtable()
	{
		int num = 1;
		do
		{
			this.vIDtable[num].virID = (short)num;
			this.vIDtable[num].homeAngle = 0.0;
			this.vIDtable[num].multiple = 1.0;
			num++;
		}
		while (num <= 128);
		return 0;
	}

	public void stop_mainloop()
	{
		this.flg_stop = true;
	}

	/// <summary>
	/// conected follows the byte at offset 30, which close and Dispose clear.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe bool init(sbyte* comNum, int baud_rate, int connect_mode, int max_packlen, [MarshalAs(UnmanagedType.U1)] bool flow_control)
	{
		if (this.atRPU != null)
		{
			this.Dispose(true);
		}
		this.mode = connect_mode;
		at_comRPU10* ptr = (at_comRPU10*)Module1.@new(7296U);
		at_comRPU10* ptr3;
		try
		{
			if (ptr != null)
			{
				ptr3 = Module1.tg(ptr, comNum, baud_rate, connect_mode, true, max_packlen, flow_control);
			}
			else
			{
				ptr3 = null;
			}
		}
		catch
		{
			Module1.delete((void*)ptr);
			throw;
		}
		this.atRPU = ptr3;
		byte b = *((byte*)ptr3 + 30);
		this.conected = (b != 0);
		return b != 0;
	}

	public unsafe void close()
	{
		if (this.conected)
		{
			this.conected = false;
			uint num = 0U;
			at_comRPU10* ptr = this.atRPU;
			num = (uint)(*(int*)((byte*)ptr + 16));
			if (num != 0U)
			{
				Module1.CloseHandle(num);
				*(int*)((byte*)ptr + 16) = 0;
			}
			*(sbyte*)((byte*)ptr + 30) = 0;
		}
	}

	public unsafe double updateALL()
	{
		uint num2 = 0U;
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
		num2 = Module1.atTIME_get();
		// Unsigned subtraction keeps the gap right across counter wraparound, and the +1 prevents
		// division by zero; a gap of 19 gives 1000/20 = 50.
		this.fpsUpdate = 1000.0 / (num2 - this.timeUpdate + 1U);
		this.timeUpdate = num2;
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
		// Every channel whose |virID| equals n is driven, so one virtual number can move several
		// servos.
		int num = 1;
		do
		{
			short num2 = 0;
			VIDTABLE virIDtable = this.vIDtable[num];
			int num3 = virIDtable.virID;
			if (Math.Abs(num3) == n)
			{
				// Sent in tenths: angle 12.34 with multiple 1 gives 123; home 5.0 adds 50, so 173
				// goes out, or 50 - 123 = -73 when virID is negative.
				num2 = (short)(virIDtable.multiple * (angle * 10.0));
				if (num3 < 0)
				{
					num2 = (short)(-num2);
				}
				Module1.tp(this.atRPU, num, (short)((short)(virIDtable.homeAngle * 10.0) + num2));
			}
			num++;
		}
		while (num <= 128);
		return 0;
	}

	public unsafe double getAngle(int n, [MarshalAs(UnmanagedType.U1)] bool measur_now)
	{
		int num = 0;
		double num2 = 0.0;
		at_comRPU10* ptr = this.atRPU;
		if (ptr == null)
		{
			return -256.0;
		}
		if (!this.conected)
		{
			return -256.0;
		}
		num = 1;
		VIDTABLE[] vIDtable = this.vIDtable;
		VIDTABLE virIDtable;
		int num3 = 0;
		do
		{
			num3 = (int)vIDtable[num].virID;
			if (Math.Abs(num3) == n)
			{
				break;
			}
			num++;
		}
		while (num <= 128);
		// Only the first match is read; unmapped n gives 0.0, while -256 marks no link or no valid
		// reading.
		if (num > 128)
		{
			return 0.0;
		}
		if (measur_now)
		{
			num2 = Module1.tz(ptr, (ushort)num);
		}
		else
		{
			num2 = *(short*)((byte*)ptr + num * 56 + 82);
		}
		if (*((byte*)ptr + num * 56 + 72) == 0)
		{
			return -256.0;
		}
		if (num2 == -32768.0)
		{
			return -256.0;
		}
		virIDtable = this.vIDtable[num];
		// Inverse of setAngle: raw 173 with home 5.0 gives 17.3 - 5.0 = 12.3.
		num2 = num2 / 10.0 - virIDtable.homeAngle;
		if (num3 < 0)
		{
			num2 = num2 * -1.0;
		}
		return num2 / virIDtable.multiple;
	}

	public unsafe short readROM(int n)
	{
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
		return (int)(*(ushort*)((byte*)ptr + pol * 2 + 56));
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
		// Callers number motions from 1; the device call takes them from 0.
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
		int num = 1;
		do
		{
			int num2 = this.vIDtable[num].virID;
			if (Math.Abs(num2) == n)
			{
				if (num2 > 0)
				{
					Module1.to(this.atRPU, num, comp1, comp2);
				}
				else
				{
					// Reversed channels receive the two compliance values in swapped order.
					Module1.to(this.atRPU, num, comp2, comp1);
				}
			}
			num++;
		}
		while (num <= 128);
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
		int num = 1;
		do
		{
			if (Math.Abs((int)this.vIDtable[num].virID) == n)
			{
				Module1.ty(this.atRPU, (byte)num, damp);
			}
			num++;
		}
		while (num <= 128);
		return 0;
	}

	public unsafe int setTorquemode(int n, int mode)
	{
		int num = 0;
		at_comRPU10* ptr = this.atRPU;
		if (ptr == null)
		{
			return -1;
		}
		if (!this.conected)
		{
			return -2;
		}
		// Numbers of 255 and above bypass the table and go to the device unchanged.
		if (n >= 255)
		{
			Module1.tx(ptr, n, mode);
			return 0;
		}
		num = 1;
		do
		{
			if (Math.Abs((int)this.vIDtable[num].virID) == n)
			{
				Module1.tx(this.atRPU, num, mode);
				Module1.Sleep(1U);
			}
			num++;
		}
		while (num <= 128);
		return 0;
	}

	protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			this.flg_stop = true;
			uint num = 0U;
			at_comRPU10* ptr = this.atRPU;
			if (ptr == null)
			{
				return;
			}
			num = (uint)(*(int*)((byte*)ptr + 16));
			if (num != 0U)
			{
				Module1.CloseHandle(num);
				*(int*)((byte*)ptr + 16) = 0;
			}
			*(sbyte*)((byte*)ptr + 30) = 0;
			this.conected = false;
			Module1.delete((void*)ptr);
			this.atRPU = null;
			return;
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

	public VIDTABLE[] vIDtable;

	public bool conected;

	public unsafe at_comRPU10 *atRPU;

	public bool flg_stop;

	public uint timeUpdate;

	public double fpsUpdate;
}
}
