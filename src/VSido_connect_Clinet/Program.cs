/*
 * Turns typed commands into V-Sido frames, writes them to a serial port and prints each frame and
 * its reply as hex. Main opens the port and hands it to run, which reads lines until input ends.
 * For each line, gen_frame picks a VSido_CMD_GEN generator by the first word, and arg parses the
 * numbered words. read_reply then feeds incoming bytes back to the same generator until add_data
 * reports a whole frame or a bad checksum, or a read times out. One generator serves the whole
 * session, so bytes it keeps after one reply are still there for the next.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;

namespace VSido_connect_Clinet
{
    /// <summary>
    /// Reads typed commands, one a line, writes each command's frame to the serial port, and
    /// prints the frame sent and the reply.
    /// </summary>
    class Program
    {
        const string USAGE = "usage: object id angle | getik id | setik id x y z | walk speed turn tempo | pwm port pulse | pwm2 pulse1 pulse2 | set v1 .. v14 | get | flash | joint | servo id address length | servoall id | ids id .. | acc";

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: VSido_connect_Clinet PORT [BAUD]");
                return;
            }
            // The baud rate defaults to 115200; a non-numeric one throws FormatException from
            // int.Parse before the port is opened.
            SerialPort port = new SerialPort(args[0], args.Length > 1 ? int.Parse(args[1]) : 115200);
            // This timeout is what ends read_reply with "no reply" when nothing arrives for half a
            // second.
            port.ReadTimeout = 500;
            port.Open();
            run(port, Console.In, Console.Out);
            port.Close();
        }

        public static void run(SerialPort port, TextReader input, TextWriter output)
        {
            VSido_CMD_GEN gen = new VSido_CMD_GEN();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                // A null separator array splits on any whitespace and RemoveEmptyEntries drops the
                // empties, so w[0] is the first word however the line is spaced; a blank line
                // gives no words.
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                {
                    continue;
                }
                byte[] frame;
                try
                {
                    // Only FormatException and OverflowException are caught: an unknown word, a
                    // missing or non-numeric argument, or a value too big for its type, as "setik
                    // 1 200 0 0" in the serial test. Nothing is sent for such a line, so one reply
                    // is read per frame written.
                    frame = gen_frame(gen, w);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    output.WriteLine(e.Message);
                    output.WriteLine(USAGE);
                    continue;
                }
                output.WriteLine("sent: " + BitConverter.ToString(frame).Replace('-', ' '));
                port.Write(frame, 0, frame.Length);
                output.WriteLine(read_reply(port, gen));
            }
        }

        /// <summary>
        /// A missing word and a non-numeric one both become FormatException, and a number past int
        /// range OverflowException, so run reports them the same way.
        /// </summary>
        static int arg(string[] w, int i)
        {
            if (i >= w.Length)
            {
                throw new FormatException(w[0] + ": missing number");
            }
            return int.Parse(w[i]);
        }

        /// <summary>
        /// Narrowing goes through Convert.ToByte and Convert.ToInt16, which throw OverflowException
        /// instead of wrapping: "object 300 0" fails on the id, since 300 is over 255, before any
        /// frame is built.
        /// </summary>
        static byte[] gen_frame(VSido_CMD_GEN gen, string[] w)
        {
            switch (w[0])
            {
                case "object":
                    return gen.gen_cmd_set_object(Convert.ToByte(arg(w, 1)), Convert.ToInt16(arg(w, 2)));
                case "getik":
                    return gen.gen_cmd_get_IK(Convert.ToByte(arg(w, 1)));
                case "setik":
                    return gen.gen_cmd_set_IK(Convert.ToByte(arg(w, 1)), arg(w, 2), arg(w, 3), arg(w, 4));
                case "walk":
                    return gen.gen_cmd_set_Walk(arg(w, 1), arg(w, 2), arg(w, 3));
                case "pwm":
                    return gen.gen_cmd_set_pwm(arg(w, 1), arg(w, 2));
                case "pwm2":
                    return gen.gen_cmd_set_pwm_dual(arg(w, 1), arg(w, 2));
                case "set":
                    // The fields are declared in vsido_id order, and so are the typed values.
                    object setting = new SETTING_DATA();
                    // setting is held boxed as object so every SetValue writes into the same box;
                    // a SETTING_DATA variable would be boxed afresh on each call and the writes
                    // lost. The cast at the return unboxes the filled values.
                    FieldInfo[] fields = typeof(SETTING_DATA).GetFields();
                    for (int i = 0; i < fields.Length; i++)
                    {
                        // All 14 values must be given, each 0 to 255; words after the fourteenth
                        // are never read.
                        fields[i].SetValue(setting, Convert.ToByte(arg(w, i + 1)));
                    }
                    return gen.gen_cmd_set_setting((SETTING_DATA)setting);
                case "get":
                    return gen.gen_cmd_get_setting();
                case "flash":
                    return gen.gen_cmd_set_flash();
                case "joint":
                    return gen.gen_cmd_get_jointstate();
                case "servo":
                    return gen.gen_cmd_get_servo_Data(arg(w, 1), arg(w, 2), arg(w, 3));
                case "servoall":
                    return gen.gen_cmd_get_servo_Data_all(arg(w, 1));
                case "ids":
                    // Math.Max keeps a bare "ids" reading w[1], so it fails with "missing number"
                    // instead of sending an empty list; "ids 1 2" gives { 1, 2 }.
                    int[] ids = new int[Math.Max(1, w.Length - 1)];
                    for (int i = 0; i < ids.Length; i++)
                    {
                        ids[i] = arg(w, i + 1);
                    }
                    return gen.gen_cmd_set_id(ids);
                case "acc":
                    return gen.gen_cmd_get_Acc();
            }
            throw new FormatException("unknown command: " + w[0]);
        }

        /// <summary>
        /// Feeds what arrives to add_data until a whole frame is in, or a read times out.
        /// </summary>
        static string read_reply(SerialPort port, VSido_CMD_GEN gen)
        {
            byte[] buf = new byte[256];
            string hex = "";
            try
            {
                while (true)
                {
                    int n = port.Read(buf, 0, buf.Length);
                    byte[] chunk = new byte[n];
                    Array.Copy(buf, chunk, n);
                    hex += BitConverter.ToString(chunk).Replace('-', ' ') + " ";
                    // As the tests show, add_data gives 1 while a frame is incomplete, 0 once one
                    // is whole with a good checksum and -1 when the checksum fails; 1 keeps
                    // reading.
                    int ret = gen.add_data(chunk);
                    if (ret == -1)
                    {
                        return "reply: " + hex + "checksum failed";
                    }
                    if (ret == 0)
                    {
                        // decode_buf gives the reply's op byte; 97 is op 0x61, the accelerometer
                        // reply, the only one whose values are printed.
                        byte type = gen.decode_buf();
                        string s = "reply: " + hex + "type " + type;
                        if (type == 97)
                        {
                            s += " acc " + string.Join(" ", gen.get_acc_data());
                        }
                        return s;
                    }
                }
            }
            catch (TimeoutException)
            {
                // A timeout at any point, even after part of a reply came in, gives "no reply" and
                // drops the hex gathered so far.
                return "no reply";
            }
        }
    }
}
