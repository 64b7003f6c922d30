using System;
using System.Windows.Forms;

namespace V_Sido_Lite
{
    static class Program
    {
        /// <summary>
        /// The words on the command line are the ones that speech recognition listens for.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new Form1(args));
        }
    }
}
