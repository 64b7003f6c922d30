// Stand-in for the servo controller and its servos on at_servo's serial line, not the device
// itself: it speaks the device's side on standard input and output (run it under socat on a pty),
// keeps each id's memory, and logs each packet in words on standard error.
using System;
using System.IO;

namespace rpu10
{
	class Program
	{
		const int ADDR_COMPLIANCE = 0x18;
		const int ADDR_DAMP = 0x1C;
		const int ADDR_GOAL = 0x1E;
		const int ADDR_TORQUE = 0x24;
		const int ADDR_PRESENT = 0x2A;
		const int ADDR_ACC = 0x10;
		const int ADDR_MOTION = 0x20;
		const int ADDR_AIR = 0x22;

		/// <summary>
		/// The arguments: the three accelerometer values, then the servo ids that answer.
		/// </summary>
		static void Main(string[] args)
		{
			byte[][] memory = new byte[256][];
			memory[0] = new byte[256];
			for (int i = 0; i < args.Length; i++)
			{
				if (i < 3)
				{
					BitConverter.GetBytes(ushort.Parse(args[i])).CopyTo(memory[0], ADDR_ACC + 2 * i);
				}
				else
				{
					memory[int.Parse(args[i])] = new byte[256];
				}
			}
			log("accelerometer " + string.Join(" ", args, 0, 3) + ", servo ids " + string.Join(" ", args, 3, args.Length - 3));
			Stream input = Console.OpenStandardInput();
			Stream output = Console.OpenStandardOutput();
			int b, prev = 0;
			while ((b = input.ReadByte()) >= 0)
			{
				if (prev != 0xFA || b != 0xAF)
				{
					prev = b;
					continue;
				}
				prev = 0;
				// id, flags, address, length, count, then count · length data bytes and the sum.
				byte[] packet = new byte[5];
				if (!fill(input, packet))
				{
					return;
				}
				int id = packet[0], address = packet[2], length = packet[3];
				Array.Resize(ref packet, 6 + length * packet[4]);
				if (!fill(input, packet, 5))
				{
					return;
				}
				byte sum = 0;
				foreach (byte x in packet)
				{
					sum ^= x;
				}
				if (sum != 0)
				{
					log("packet for id " + id + " with a bad checksum, dropped");
					continue;
				}
				for (int t = 0; t < 256; t++)
				{
					byte[] mem = memory[t];
					if (mem == null || t != id && (id != 255 || t == 0))
					{
						continue;
					}
					if (packet[4] > 0)
					{
						Array.Copy(packet, 5, mem, address, length);
						log(t == 0 ? controller(address, mem) : servo(t, address, mem));
					}
					else if (id != 255)
					{
						// While its torque is on, a servo has reached its goal by the time it is read.
						if (mem[ADDR_TORQUE] == 1)
						{
							Array.Copy(mem, ADDR_GOAL, mem, ADDR_PRESENT, 2);
						}
						byte[] reply = new byte[8 + length];
						reply[0] = 0xFD;
						reply[1] = 0xDF;
						Array.Copy(packet, 0, reply, 2, 4);
						reply[6] = 1;
						Array.Copy(mem, address, reply, 7, length);
						for (int i = 2; i < reply.Length - 1; i++)
						{
							reply[reply.Length - 1] ^= reply[i];
						}
						output.Write(reply, 0, reply.Length);
						output.Flush();
						log("id " + t + " read " + length + " bytes at 0x" + address.ToString("X2") + ": " + BitConverter.ToString(reply, 7, length));
					}
				}
			}
		}

		static string servo(int id, int address, byte[] mem)
		{
			switch (address)
			{
				case ADDR_GOAL:
					return "servo " + id + " goal " + BitConverter.ToInt16(mem, ADDR_GOAL) / 10.0;
				case ADDR_TORQUE:
					return "servo " + id + " torque " + new string[] { "off", "on", "brake" }[mem[ADDR_TORQUE] % 3];
				case ADDR_COMPLIANCE:
					return "servo " + id + " compliance " + mem[ADDR_COMPLIANCE] + " " + mem[ADDR_COMPLIANCE + 1];
				case ADDR_DAMP:
					return "servo " + id + " damping " + mem[ADDR_DAMP];
			}
			return "servo " + id + " written at 0x" + address.ToString("X2");
		}

		static string controller(int address, byte[] mem)
		{
			switch (address)
			{
				case ADDR_MOTION:
					return "controller plays motion " + mem[ADDR_MOTION];
				case ADDR_AIR:
					return "air servos " + (mem[ADDR_AIR] != 0 ? "online" : "offline");
			}
			return "controller written at 0x" + address.ToString("X2");
		}

		static bool fill(Stream input, byte[] buf, int from = 0)
		{
			for (int n; from < buf.Length; from += n)
			{
				if ((n = input.Read(buf, from, buf.Length - from)) <= 0)
				{
					return false;
				}
			}
			return true;
		}

		static void log(string text)
		{
			Console.Error.WriteLine("rpu10: " + text);
		}
	}
}
