/*
 * Tests at_joystick and at_speach without hardware. The joystick tests append 8-byte joystick
 * event records to a temp file named in JS_DEVICE. The speech test sets SPEECH_WAV to a temp file
 * and swaps Console input for a reader that hands over the heard words slowly.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using V_Sido_Lite;
using Xunit;

namespace lite_tests
{
    public class at_joystick_tests
    {
        /// <summary>
        /// Records follow the Linux js_event layout: 4-byte time, 2-byte value, type byte, number
        /// byte. Append lets a later call add events after those already read.
        /// </summary>
        static void write(string path, params int[] events)
        {
            // Each event is type, number, value; the time is left 0.
            using (FileStream file = new FileStream(path, FileMode.Append))
            {
                for (int i = 0; i < events.Length; i += 3)
                {
                    byte[] e = new byte[8];
                    BitConverter.GetBytes((short)events[i + 2]).CopyTo(e, 4);
                    e[6] = (byte)events[i];
                    e[7] = (byte)events[i + 1];
                    file.Write(e, 0, 8);
                }
            }
        }

        [Fact]
        public void reads_axes_and_buttons_from_joystick_events()
        {
            string path = Path.GetTempFileName();
            // Type 0x82 is an initial axis event, 0x81 an initial button event and 1 a plain
            // button press. Each axis reads value + 32768, so 32767, -32767, 0 and 1000 give
            // 65535, 1, 32768 and 33768, and a pressed button reads 128.
            write(path, 0x82, 0, 32767, 0x82, 1, -32767, 0x82, 2, 0, 0x82, 3, 1000, 0x81, 0, 0, 0x81, 1, 0, 0x81, 2, 0, 1, 1, 1);
            Environment.SetEnvironmentVariable("JS_DEVICE", path);
            at_joystick joystick = new at_joystick(new Control());
            joystick.poling();
            Assert.Equal(new int[] { 65535, 1, 32768, 33768 }, new int[] { joystick.X, joystick.Y, joystick.Z, joystick.Rz });
            // Button 1 lands in slot 2.
            Assert.Equal(new int[] { 0, 0, 128, 0 }, joystick.btn.Take(4));
            // Button 1 released and button 0 pressed: slot 1 now holds 128, and btn_ keeps the
            // previous poll's buttons.
            write(path, 1, 1, 0, 1, 0, 1);
            joystick.poling();
            Assert.Equal(new int[] { 0, 128, 0, 0 }, joystick.btn.Take(4));
            Assert.Equal(new int[] { 0, 0, 128, 0 }, joystick.btn_.Take(4));
        }

        [Fact]
        public void centred_without_a_controller()
        {
            Environment.SetEnvironmentVariable("JS_DEVICE", "/nonexistent/js0");
            at_joystick joystick = new at_joystick(new Control());
            joystick.poling();
            Assert.Equal(new int[] { 32768, 32768, 32768, 32768 }, new int[] { joystick.X, joystick.Y, joystick.Z, joystick.Rz });
        }
    }

    public class at_speach_tests
    {
        class slow_reader : StringReader
        {
            public slow_reader(string text) : base(text)
            {
            }

            public override string ReadLine()
            {
                // Each line comes 2 s late, so a 1 s recognition times out before the first word
                // is read.
                Thread.Sleep(2000);
                return base.ReadLine();
            }
        }

        [Fact]
        public void speaks_japanese_and_recognises_listed_words()
        {
            // Before init the call gives a fixed text at once.
            Assert.Equal("未初期化", at_speach.StartRecognition(10));
            string wav = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("SPEECH_WAV", wav);
            Console.SetIn(new slow_reader("ロボット\nさようなら\n"));
            at_speach.init(new string[] { "ロボット", "こんにちは" });
            Assert.Equal("411", at_speach.VoiceSpeeach.Voice.GetAttribute("Language"));
            Assert.True(new FileInfo(wav).Length > 1000);
            // Nothing heard in the timeout; the word comes to the next call.
            Assert.Equal("え？", at_speach.StartRecognition(1));
            Assert.Equal("ロボット", at_speach.StartRecognition(10));
            // The second word is not in the list given to init, so it gets the same answer as
            // silence.
            Assert.Equal("え？", at_speach.StartRecognition(10));
        }
    }
}
