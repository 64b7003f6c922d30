// Stand-in for Managed DirectX's DirectInput, not the library itself: only the members that
// at_joystick calls, reading the Linux joystick interface from /dev/input/js0, or from the file or
// FIFO that the environment variable JS_DEVICE names.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public enum DeviceClass
    {
        GameControl = 4
    }

    public enum EnumDevicesFlags
    {
        AttachedOnly = 1
    }

    [Flags]
    public enum CooperativeLevelFlags
    {
        NonExclusive = 2,
        Background = 8
    }

    public enum DeviceDataFormat
    {
        Joystick
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid;
    }

    public class DeviceCaps
    {
        public int NumberAxes, NumberButtons, NumberPointOfViews;
    }

    public class DeviceInformation
    {
        public string ProductName;
    }

    public static class Manager
    {
        internal static string path
        {
            get { return Environment.GetEnvironmentVariable("JS_DEVICE") ?? "/dev/input/js0"; }
        }

        /// <summary>
        /// Lists the one game controller when its file exists.
        /// </summary>
        public static DeviceInstance[] GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
        {
            return File.Exists(path) ? new DeviceInstance[] { new DeviceInstance() } : new DeviceInstance[0];
        }
    }

    public class JoystickState
    {
        internal int[] axes = new int[256];
        internal byte[] buttons = new byte[256];

        public int X { get { return axes[0]; } }
        public int Y { get { return axes[1]; } }
        public int Z { get { return axes[2]; } }
        public int Rz { get { return axes[3]; } }

        public byte[] GetButtons()
        {
            return buttons;
        }

        public int[] GetPointOfView()
        {
            return new int[] { -1, -1, -1, -1 };
        }
    }

    public class Device
    {
        [DllImport("libc")]
        static extern int open(string path, int flags);

        [DllImport("libc")]
        static extern IntPtr read(int fd, byte[] buf, IntPtr count);

        const int O_NONBLOCK = 0x800;

        int fd = -1;
        JoystickState state = new JoystickState();
        public DeviceCaps Caps = new DeviceCaps();
        public DeviceInformation DeviceInformation = new DeviceInformation();

        public Device(Guid instance)
        {
            DeviceInformation.ProductName = Manager.path;
            for (int i = 0; i < state.axes.Length; i++)
            {
                state.axes[i] = 32768;
            }
        }

        public void SetCooperativeLevel(Control parent, CooperativeLevelFlags flags)
        {
        }

        public void SetDataFormat(DeviceDataFormat format)
        {
        }

        /// <summary>
        /// Opens the device without blocking and reads the initial state that it sends.
        /// </summary>
        public void Acquire()
        {
            fd = open(Manager.path, O_NONBLOCK);
            Poll();
        }

        /// <summary>
        /// Reads every js_event that has come: uint time in ms, short value, byte type (1 button,
        /// 2 axis, 0x80 added for the initial state), byte number.
        /// </summary>
        public void Poll()
        {
            byte[] e = new byte[8];
            while (fd >= 0 && (long)read(fd, e, (IntPtr)8) == 8)
            {
                short value = BitConverter.ToInt16(e, 4);
                if ((e[6] & 0x7f) == 1)
                {
                    state.buttons[e[7]] = (byte)(value != 0 ? 128 : 0);
                    Caps.NumberButtons = Math.Max(Caps.NumberButtons, e[7] + 1);
                }
                else if ((e[6] & 0x7f) == 2)
                {
                    state.axes[e[7]] = value + 32768;
                    Caps.NumberAxes = Math.Max(Caps.NumberAxes, e[7] + 1);
                }
            }
        }

        public JoystickState CurrentJoystickState
        {
            get
            {
                JoystickState copy = new JoystickState();
                state.axes.CopyTo(copy.axes, 0);
                state.buttons.CopyTo(copy.buttons, 0);
                return copy;
            }
        }
    }
}
