using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading;

namespace at_servo
{
	/// <summary>
	/// The controller's state block, read by offset: the port handle at +16, the link byte at +30,
	/// the accelerometer at +56 + 2·axis, the controller's id at +68, and for channel ch a record at
	/// +72 + 56·ch: +0 valid reading, +1 goal stored, +2 goal, +10 reading, in tenths of a degree.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 7296)]
	public struct at_comRPU10
	{
		[FieldOffset(16)]
		public int handle;
		[FieldOffset(20)]
		public int mode;
		[FieldOffset(30)]
		public byte link;
		[FieldOffset(68)]
		public int controller_id;
	}

	/// <summary>
	/// The controller driver. Every mode speaks Futaba command-type packets, FA AF id flags address
	/// length count data sum, answered by FD DF ..., the XOR sum taken from id on; id 255 is every
	/// servo and id 0 the controller itself.
	/// </summary>
	internal static unsafe class Module1
	{
		const byte ADDR_COMPLIANCE = 0x18;
		const byte ADDR_DAMP = 0x1C;
		const byte ADDR_GOAL = 0x1E;
		const byte ADDR_TORQUE = 0x24;
		const byte ADDR_PRESENT = 0x2A;
		const byte FLAG_RETURN = 0x0F;
		const int CONTROLLER_ID = 0;
		// The controller's own functions, at CONTROLLER_ID.
		const byte ADDR_ACC = 0x10;
		const byte ADDR_MOTION = 0x20;
		const byte ADDR_AIR = 0x22;

		static Dictionary<int, SerialPort> ports = new Dictionary<int, SerialPort>();
		static int next_handle = 1;

		public static void* @new(uint size)
		{
			return NativeMemory.AllocZeroed(size);
		}

		public static void delete(void* ptr)
		{
			NativeMemory.Free(ptr);
		}

		/// <summary>
		/// Opens the port; the link byte stays 0 when it can't be opened.
		/// </summary>
		public static at_comRPU10* tg(at_comRPU10* ptr, sbyte* comNum, int baud_rate, int connect_mode, bool reset, int max_packlen, bool flow_control)
		{
			ptr->mode = connect_mode;
			ptr->controller_id = CONTROLLER_ID;
			SerialPort port = new SerialPort(new string(comNum), baud_rate);
			port.ReadTimeout = 100;
			if (flow_control)
			{
				port.Handshake = Handshake.RequestToSend;
			}
			try
			{
				port.Open();
			}
			catch (Exception)
			{
				return ptr;
			}
			ptr->handle = next_handle++;
			ports[ptr->handle] = port;
			ptr->link = 1;
			return ptr;
		}

		public static void CloseHandle(uint handle)
		{
			SerialPort port;
			if (ports.Remove((int)handle, out port))
			{
				port.Close();
			}
		}

		static byte* record(at_comRPU10* ptr, int ch)
		{
			return (byte*)ptr + 72 + 56 * ch;
		}

		public static void tp(at_comRPU10* ptr, int ch, short goal)
		{
			record(ptr, ch)[1] = 1;
			*(short*)(record(ptr, ch) + 2) = goal;
		}

		/// <summary>
		/// Sends every stored goal, then reads back those channels and the accelerometer.
		/// </summary>
		public static void tq(at_comRPU10* ptr)
		{
			for (int ch = 1; ch <= 128; ch++)
			{
				if (record(ptr, ch)[1] != 0)
				{
					send(ptr->handle, ch, 0, ADDR_GOAL, 2, 1, BitConverter.GetBytes(*(short*)(record(ptr, ch) + 2)));
				}
			}
			for (int ch = 1; ch <= 128; ch++)
			{
				if (record(ptr, ch)[1] != 0)
				{
					tz(ptr, (ushort)ch);
				}
			}
			byte[] acc = read(ptr->handle, ptr->controller_id, ADDR_ACC, 6);
			for (int axis = 0; acc != null && axis < 3; axis++)
			{
				*(ushort*)((byte*)ptr + 56 + 2 * axis) = BitConverter.ToUInt16(acc, 2 * axis);
			}
		}

		/// <summary>
		/// Reads one channel's present position now; -32768 when nothing answers.
		/// </summary>
		public static short tz(at_comRPU10* ptr, ushort ch)
		{
			byte[] pos = read(ptr->handle, ch, ADDR_PRESENT, 2);
			short angle = pos == null ? (short)-32768 : BitConverter.ToInt16(pos, 0);
			if (ch <= 128)
			{
				record(ptr, ch)[0] = (byte)(pos == null ? 0 : 1);
				*(short*)(record(ptr, ch) + 10) = angle;
			}
			return angle;
		}

		public static void to(at_comRPU10* ptr, int ch, byte comp1, byte comp2)
		{
			send(ptr->handle, ch, 0, ADDR_COMPLIANCE, 2, 1, comp1, comp2);
		}

		public static void ty(at_comRPU10* ptr, byte ch, byte damp)
		{
			send(ptr->handle, ch, 0, ADDR_DAMP, 1, 1, damp);
		}

		/// <summary>
		/// Torque mode: 0 off, 1 on, 2 brake.
		/// </summary>
		public static void tx(at_comRPU10* ptr, int ch, int mode)
		{
			send(ptr->handle, ch, 0, ADDR_TORQUE, 1, 1, (byte)mode);
		}

		public static void tu(at_comRPU10* ptr, int k)
		{
			send(ptr->handle, ptr->controller_id, 0, ADDR_MOTION, 1, 1, (byte)k);
		}

		public static void sz(int id, int handle)
		{
			send(handle, id, 0, ADDR_AIR, 1, 1, 1);
		}

		public static void ta(int id, int handle)
		{
			send(handle, id, 0, ADDR_AIR, 1, 1, 0);
		}

		public static uint atTIME_get()
		{
			return (uint)Environment.TickCount;
		}

		public static void Sleep(uint ms)
		{
			Thread.Sleep((int)ms);
		}

		static SerialPort send(int handle, int id, byte flags, byte address, byte length, byte count, params byte[] data)
		{
			SerialPort port;
			if (!ports.TryGetValue(handle, out port))
			{
				return null;
			}
			byte[] packet = new byte[8 + data.Length];
			packet[0] = 0xFA;
			packet[1] = 0xAF;
			packet[2] = (byte)id;
			packet[3] = flags;
			packet[4] = address;
			packet[5] = length;
			packet[6] = count;
			data.CopyTo(packet, 7);
			for (int i = 2; i < packet.Length - 1; i++)
			{
				packet[packet.Length - 1] ^= packet[i];
			}
			port.DiscardInBuffer();
			port.Write(packet, 0, packet.Length);
			return port;
		}

		/// <summary>
		/// Asks id for length bytes from address; null when no good reply comes in time.
		/// </summary>
		static byte[] read(int handle, int id, byte address, byte length)
		{
			SerialPort port = send(handle, id, FLAG_RETURN, address, length, 0);
			byte[] reply = new byte[8 + length];
			try
			{
				for (int got = 0; port != null && got < reply.Length; )
				{
					got += port.Read(reply, got, reply.Length - got);
				}
			}
			catch (TimeoutException)
			{
				return null;
			}
			byte sum = 0;
			for (int i = 2; i < reply.Length; i++)
			{
				sum ^= reply[i];
			}
			if (reply[0] != 0xFD || reply[1] != 0xDF || reply[2] != id || sum != 0)
			{
				return null;
			}
			return reply[7..^1];
		}
	}
}
