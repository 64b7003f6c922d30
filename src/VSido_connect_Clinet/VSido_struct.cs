/*
 * Defines the two fixed byte layouts used for frame payloads and the marshalling that turns them
 * into byte arrays. Sequential layout with Pack = 1 leaves no padding, so SERVO_PROP is ten Int16
 * in 20 bytes and SETTING_DATA is 14 bytes, and both byte[] casts go through to_bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace VSido_connect_Clinet
{
    /// <summary>
    /// One servo's fields, sent byte for byte in this order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct SERVO_PROP
    {
        public Int16 rom_model_num;
        public Int16 rom_cw_agl_lmt;
        public Int16 rom_ccw_agl_lmt;
        public Int16 ram_goal_pos;
        public Int16 ram_goal_tim;
        public Int16 ram_pres_pos;
        public Int16 ram_pres_time;
        public Int16 ram_pres_spd;
        public Int16 ram_pres_curr;
        public Int16 ram_pres_temp;

        public static explicit operator byte[](SERVO_PROP data)
        {
            return SETTING_DATA.to_bytes(data);
        }
    }

    /// <summary>
    /// One byte per vsido_id entry; the field's byte position is its vsido_id.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct SETTING_DATA
    {
        /// <summary>
        /// So theta_th is id 0 and gpioa_pwm_cycle_l id 13.
        /// </summary>
        public byte theta_th;
        public byte cycletime;
        public byte min_cmp;
        public byte flag_ack;
        public byte volt_th;
        public byte servo_type_rs485;
        public byte servo_type_ttl;
        public byte imu_type;
        public byte inspection_type;
        public byte gpioa_io_mode;
        public byte gpioa_analog_mode;
        public byte gpioa_pwm_mode;
        public byte gpioa_pwm_cycle_h;
        public byte gpioa_pwm_cycle_l;

        public static explicit operator byte[](SETTING_DATA data)
        {
            return to_bytes(data);
        }

        /// <summary>
        /// Copies the boxed struct into a new array of Marshal.SizeOf bytes while it is pinned;
        /// fDeleteOld is false because the array holds nothing to release. Int16 fields come out in
        /// the machine's byte order, with no protocol packing.
        /// </summary>
        internal static byte[] to_bytes(object data)
        {
            byte[] bytes = new byte[Marshal.SizeOf(data)];
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(data, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return bytes;
        }
    }
}
