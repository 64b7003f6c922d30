// Stand-in for the controller board at the far end of VSido_connect_Clinet's serial line, not the
// board itself: it speaks the board's side on standard input and output (run it under socat on a
// pty), keeps what it is sent, answers, and logs each frame in words on standard error.
using System;
using System.Collections.Generic;
using System.IO;

namespace vsido_board
{
    class Program
    {
        static Stream output;

        /// <summary>
        /// The arguments are the three accelerometer values that 'a' answers with.
        /// </summary>
        static void Main(string[] args)
        {
            int[] acc = new int[3];
            for (int i = 0; i < args.Length && i < 3; i++)
            {
                acc[i] = int.Parse(args[i]);
            }
            SortedDictionary<int, int> angles = new SortedDictionary<int, int>();
            byte[] settings = new byte[256];
            log("accelerometer " + string.Join(" ", acc));
            Stream input = Console.OpenStandardInput();
            output = Console.OpenStandardOutput();
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                if (b != 0xff)
                {
                    continue;
                }
                int op = input.ReadByte();
                int len = input.ReadByte();
                if (len < 4)
                {
                    continue;
                }
                byte[] frame = new byte[len];
                frame[0] = 0xff;
                frame[1] = (byte)op;
                frame[2] = (byte)len;
                for (int got = 3, n; got < len; got += n)
                {
                    if ((n = input.Read(frame, got, len - got)) <= 0)
                    {
                        return;
                    }
                }
                byte crc = 0;
                foreach (byte x in frame)
                {
                    crc ^= x;
                }
                byte[] data = new byte[len - 4];
                Array.Copy(frame, 3, data, 0, data.Length);
                if (crc != 0)
                {
                    log("'" + (char)op + "' frame with a bad checksum, no answer");
                    continue;
                }
                List<byte> reply = new List<byte>();
                switch ((char)op)
                {
                    case 'o':
                        for (int i = 1; i + 2 < data.Length; i += 3)
                        {
                            // Undoes the packing of two 7-bit halves, keeping the sign.
                            angles[data[i]] = (short)((data[i + 1] | data[i + 2] << 7) << 1) >> 2;
                            log("servo " + data[i] + " to angle " + angles[data[i]] + ", cycle " + data[0]);
                        }
                        break;
                    case 's':
                        for (int i = 0; i + 1 < data.Length; i += 2)
                        {
                            settings[data[i]] = data[i + 1];
                        }
                        log("settings set: " + string.Join(" ", data));
                        break;
                    case 'g':
                        foreach (byte i in data)
                        {
                            reply.Add(i);
                            reply.Add(settings[i]);
                        }
                        log("settings asked, answered " + string.Join(" ", reply));
                        break;
                    case 'j':
                        foreach (KeyValuePair<int, int> a in angles)
                        {
                            int packed = a.Value << 1;
                            reply.AddRange(new byte[] { (byte)a.Key, (byte)packed, (byte)((packed >> 8) << 1) });
                            log("joint state: servo " + a.Key + " at " + a.Value);
                        }
                        break;
                    case 'a':
                        foreach (int v in acc)
                        {
                            reply.Add((byte)(v / 2 + 100));
                        }
                        log("accelerometer asked, answered " + string.Join(" ", acc));
                        break;
                    case 'i':
                        log("feedback ids: " + string.Join(" ", data));
                        break;
                    case 't':
                        log("walk: speed " + (data[2] - 100) + " turn " + (data[3] - 100) + " tempo " + (data[4] - 100));
                        break;
                    case 'p':
                        for (int i = 0; i + 2 < data.Length; i += 3)
                        {
                            log("PWM port " + data[i] + " pulse " + (data[i + 1] << 8 | data[i + 2]));
                        }
                        break;
                    case 'w':
                        log("settings written to flash");
                        break;
                    default:
                        log("'" + (char)op + "' frame: " + BitConverter.ToString(data));
                        break;
                }
                send((byte)op, reply);
            }
        }

        /// <summary>
        /// Answers with the command's own op; a frame with no payload is the acknowledgement.
        /// </summary>
        static void send(byte op, List<byte> data)
        {
            data.InsertRange(0, new byte[] { 0xff, op, (byte)(data.Count + 4) });
            byte crc = 0;
            foreach (byte x in data)
            {
                crc ^= x;
            }
            data.Add(crc);
            output.Write(data.ToArray(), 0, data.Count);
            output.Flush();
        }

        static void log(string text)
        {
            Console.Error.WriteLine("board: " + text);
        }
    }
}
