/*
 * Runs every public at_servos call once from the command line: port, table file, mode, then
 * number:angle pairs. Each listed number gets torque and an angle, updateALL sends them and its
 * rate is printed, then each is read back. The accelerometer, motion, online/offline and close
 * calls follow.
 */
using System;
using System.Globalization;
using System.Text;
using at_servo;

namespace at_servo_example
{
	/// <summary>
	/// Calls each public job of at_servos once and prints what it gives.
	/// </summary>
	class Program
	{
		static unsafe void Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.WriteLine("usage: at_servo_example PORT TABLE MODE number:angle ...");
				return;
			}
			at_servos servo = new at_servos(args[1]);
			// init reads the port name as a NUL-terminated C string; fixed pins the ASCII bytes
			// only for that call.
			fixed (byte* comNum = Encoding.ASCII.GetBytes(args[0] + "\0"))
			{
				Console.WriteLine("init: " + servo.init((sbyte*)comNum, 115200, int.Parse(args[2]), 64, false));
			}
			for (int i = 3; i < args.Length; i++)
			{
				string[] pair = args[i].Split(':');
				int n = int.Parse(pair[0]);
				Console.WriteLine("setTorquemode " + n + ": " + servo.setTorquemode(n, 1));
				// InvariantCulture makes "12.5" parse with a dot whatever the locale; a pair
				// without ':' throws at pair[1].
				Console.WriteLine("setAngle " + n + " " + pair[1] + ": " + servo.setAngle(n, double.Parse(pair[1], CultureInfo.InvariantCulture)));
			}
			Console.WriteLine("updateALL: " + servo.updateALL() + " per second");
			for (int i = 3; i < args.Length; i++)
			{
				int n = int.Parse(args[i].Split(':')[0]);
				Console.WriteLine("getAngle " + n + " live: " + servo.getAngle(n, true) + ", cached: " + servo.getAngle(n, false));
				Console.WriteLine("readROM channel " + n + ": " + servo.readROM(n));
				Console.WriteLine("setComp " + n + " 10 20: " + servo.setComp(n, 10, 20));
				Console.WriteLine("setDamp " + n + " 5: " + servo.setDamp(n, 5));
			}
			Console.WriteLine("getAccel: " + servo.getAccel(0) + " " + servo.getAccel(1) + " " + servo.getAccel(2));
			Console.WriteLine("callMotion 1: " + servo.callMotion(1));
			Console.WriteLine("online: " + servo.online());
			Console.WriteLine("ofline: " + servo.ofline());
			servo.close();
			Console.WriteLine("close: conected " + servo.conected);
		}
	}
}
