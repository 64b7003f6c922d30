/*
 * Reads the first attached game controller through DirectInput and exposes its axes and buttons as
 * public fields. The constructor picks and acquires the device, and each poling call refreshes the
 * fields; with no controller, they keep their starting values.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX.DirectInput;

namespace V_Sido_Lite {
    class at_joystick {

        const int MAXVAL = 65536;
		string deviceName = "";
		Device joystick;
		/// <summary>
		/// Axes start at 32768, half of MAXVAL, until a poll succeeds.
		/// </summary>
		public int X = MAXVAL >> 1, Y = MAXVAL >> 1, Z = MAXVAL >> 1, Rz = MAXVAL >> 1;
		/// <summary>
		/// btn_ keeps each button's value from the previous poll.
		/// </summary>
		public int[] btn = new int[20], btn_ = new int[20];
		public JoystickState state;

        int   numberAxes, numberButtons, numberPointOfViews;

		public at_joystick(Control parent) {
			// Only the first attached controller is used.
			foreach(DeviceInstance instance in Manager.GetDevices(DeviceClass.GameControl
												, EnumDevicesFlags.AttachedOnly)) {
				joystick = new Device(instance.InstanceGuid);
                joystick.SetCooperativeLevel(parent
											, CooperativeLevelFlags.NonExclusive
											| CooperativeLevelFlags.Background);
				break;
			}
			if(joystick == null) return;

			joystick.SetDataFormat(DeviceDataFormat.Joystick);
			joystick.Acquire();

			deviceName		   = joystick.DeviceInformation.ProductName;
			numberAxes		   = joystick.Caps.NumberAxes;
            numberButtons      = joystick.Caps.NumberButtons;
			numberPointOfViews = joystick.Caps.NumberPointOfViews;
		}
		public void poling() {
			if(joystick == null) return;
			try {
				joystick.Poll();

				state = joystick.CurrentJoystickState;
				X	  = state.X;
				Y     = state.Y;
				Z     = state.Z;
                Rz    = state.Rz;
				joystick.CurrentJoystickState.GetPointOfView();
				int btnCount = 0;
				byte[] sta = state.GetButtons();

				foreach(byte val in sta) {
					// btnCount is incremented before indexing, so button byte 0 lands in btn[1];
					// at most 19 buttons (slots 1 to 19) are stored.
					if(btnCount++ >= joystick.Caps.NumberButtons || btnCount >= btn.Length) break;
					btn_[btnCount] = btn[btnCount];
					btn [btnCount] = val;
				}
			}
			catch(Exception) {
				// The controller was lost; acquiring it again lets a later poll read it once it is
				// back.
				try { joystick.Acquire(); } catch(Exception) {}
			}
		}
	}
}
