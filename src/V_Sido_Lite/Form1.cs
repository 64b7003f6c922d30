/*
 * Shows a game controller's state and runs a listen-and-repeat speech loop in one window. A UI
 * timer polls at_joystick every 50 ms and rewrites its label on the UI thread. A background thread
 * started on Load loops over at_speach recognition and speech, posting its text back with
 * BeginInvoke.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace V_Sido_Lite
{
    /// <summary>
    /// Shows the game controller's axes and pressed buttons, and each word that speech recognition
    /// hears, which is spoken back.
    /// </summary>
    class Form1 : Form
    {
        at_joystick joystick;
        Label joystick_label = new Label();
        Label speech_label = new Label();
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public Form1(string[] recog_words)
        {
            Text = "V_Sido_Lite";
            joystick_label.SetBounds(10, 10, 400, 40);
            speech_label.SetBounds(10, 60, 400, 40);
            Controls.Add(joystick_label);
            Controls.Add(speech_label);
            joystick = new at_joystick(this);
            timer.Interval = 50;
            timer.Tick += (sender, e) => show_joystick();
            timer.Start();
            Thread speech = new Thread(() => listen(recog_words));
            speech.IsBackground = true;
            // Starting on Load waits for the window handle that BeginInvoke in show_speech needs;
            // IsBackground lets the process end when the window closes mid-listen.
            Load += (sender, e) => speech.Start();
        }

        void show_joystick()
        {
            joystick.poling();
            string pressed = "";
            for (int i = 1; i < joystick.btn.Length; i++)
            {
                if (joystick.btn[i] != 0)
                {
                    pressed += " " + i;
                }
            }
            joystick_label.Text = "X " + joystick.X + "  Y " + joystick.Y + "  Z " + joystick.Z + "  Rz " + joystick.Rz + "\r\nbuttons:" + pressed;
        }

        void listen(string[] recog_words)
        {
            at_speach.init(recog_words);
            while (true)
            {
                string heard = at_speach.StartRecognition(10);
                at_speach.StartSpeechAsync(heard);
                show_speech("heard: " + heard + "\r\nspeaking: " + at_speach.IsSpeaking());
                // The next recognition waits until speaking ends, and the label is redrawn then so
                // its second line shows that it stopped.
                while (at_speach.IsSpeaking())
                {
                    Thread.Sleep(100);
                }
                show_speech("heard: " + heard + "\r\nspeaking: " + at_speach.IsSpeaking());
            }
        }

        void show_speech(string text)
        {
            BeginInvoke((Action)(() => speech_label.Text = text));
        }
    }
}
