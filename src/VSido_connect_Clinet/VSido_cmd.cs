/*
 * Builds and parses byte frames for a serial command protocol. Each frame is 0xFF, an op byte, the
 * total frame length and a payload, closed by an XOR checksum. Each gen_cmd_* method packs its
 * arguments into a payload and passes it to a gen_cmd overload, which adds header, length and
 * checksum. For receiving, add_data is fed raw chunks until it returns 0, then decode_buf reads
 * the frame left in r_buf and get_acc_data exposes what it stored. That order matters because the
 * next add_data call overwrites r_buf.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace VSido_connect_Clinet
{
    /// <summary>
    /// Receive state persists between add_data calls, so one instance should parse one byte stream;
    /// the builder methods touch no fields.
    /// </summary>
    class VSido_CMD_GEN
    {
        /// <summary>
        /// Smallest frame: start byte, op, length and checksum with no payload; it is also the
        /// length assumed until the length byte arrives.
        /// </summary>
        static int VSIDO_MIN_LEN = 4;
        /// <summary>
        /// A frame that grows past these 256 bytes without completing is discarded by the range
        /// check in add_data.
        /// </summary>
        byte[] r_buf = new byte[256];
        /// <summary>
        /// Expected length of the frame being received, taken from the byte at index 2.
        /// </summary>
        int buf_len = VSIDO_MIN_LEN;
        int buf_end;
        /// <summary>
        /// Next write position in r_buf, kept between calls so a frame can arrive split over
        /// several chunks.
        /// </summary>
        int pre_sl;
        /// <summary>
        /// Set once a 0xFF start byte is seen; bytes before it are written to r_buf but never
        /// complete a frame.
        /// </summary>
        bool flag_vsido = false;
        int[] acc_data = new int[3];
        /// <summary>
        /// Bytes that followed the last completed frame; add_data puts them in front of the next
        /// chunk.
        /// </summary>
        byte[] rest = new byte[0];
        /// <summary>
        /// Returns 1 when all input is consumed without finishing a frame, 0 when a frame with a
        /// good checksum sits in r_buf, and -1 when a complete frame fails the checksum. It stops
        /// at the first complete frame, so a second frame in the same chunk needs another call,
        /// even with an empty array.
        /// </summary>
        public int add_data(byte[] r_data)
        {
            r_data = rest.Concat(r_data).ToArray();
            rest = new byte[0];
            int d_len = r_data.Length;
            for (int i = 0; i < d_len; i++)
            {
                // Restarts after a frame has run past the buffer end.
                if (pre_sl < 0 || pre_sl >= r_buf.Length)
                {
                    pre_sl = 0;
                    flag_vsido = false;
                    buf_len = VSIDO_MIN_LEN;
                }
                r_buf[pre_sl] = r_data[i];
                // Any 0xFF byte, even inside a frame, restarts framing at index 0 and drops what
                // was gathered.
                if (((byte)0xff) == r_buf[pre_sl])
                {
                    r_buf[0] = 0xff;
                    pre_sl = 0;
                    flag_vsido = true;
                }
                if (true == flag_vsido)
                {
                    // Index 2 is the length byte; a value below 4 cannot be a frame, so bytes are
                    // ignored until the next 0xFF.
                    if (2 == pre_sl)
                    {
                        buf_len = r_buf[pre_sl];
                        if (buf_len < VSIDO_MIN_LEN)
                        {
                            flag_vsido = false;
                            buf_len = VSIDO_MIN_LEN;
                        }
                    }
                    // The frame ends at index buf_len - 1; a length byte of 4 completes it at
                    // index 3.
                    if (true == flag_vsido && pre_sl == (buf_len - 1))
                    {
                        // XOR over every byte including the checksum is 0 for a frame built the
                        // way gen_cmd builds it.
                        byte crc = 0;
                        for (int t = 0; t <= pre_sl; t++)
                        {
                            crc ^= r_buf[t];
                        }
                        // Reset so the next byte starts a fresh frame.
                        buf_len = VSIDO_MIN_LEN;
                        pre_sl = 0;
                        // The bytes after this frame wait for the next call.
                        rest = r_data.Skip(i + 1).ToArray();
                        if (0 != crc) return -1;
                        return 0;
                    }

                }
                pre_sl++;
            }
            // Input ran out mid-frame; pre_sl and r_buf keep the partial frame for the next call.
            return 1;
        }
        /// <summary>
        /// Call after add_data returns 0 and before calling it again. Returns the op byte at index
        /// 1; only type 97, the code of 'a' that gen_cmd_get_Acc sends, updates acc_data.
        /// </summary>
        public byte decode_buf()
        {
            byte type = r_buf[1];

            switch (type)
            {
                case 97:
                    // Each axis byte is offset by 100 and doubled: 110 gives (110 - 100) * 2 = 20,
                    // and 90 gives -20.
                    acc_data[0] = (r_buf[3] - 100) * 2;
                    acc_data[1] = (r_buf[4] - 100) * 2;
                    acc_data[2] = (r_buf[5] - 100) * 2;
                    break;
            }
            return type;
        }
        /// <summary>
        /// Returns the same array that decode_buf overwrites, not a copy, so callers see later
        /// updates.
        /// </summary>
        public int[] get_acc_data()
        {
            return acc_data;
        }
        /// <summary>
        /// Doubles the angle, then returns its low byte and its high byte shifted left once. For
        /// example, 100 becomes 200 = 0x00C8, giving { 0xC8, 0x00 }. Index 0 is the low byte on
        /// little-endian machines.
        /// </summary>
        private byte[] conv_angle(Int16 angle)
        {
            Int16 local = (Int16)(angle<<1);
            byte [] byte_data = System.BitConverter.GetBytes(local);
            byte b1, b0;
            b1 = byte_data[0];
            b0 = byte_data[1];
            byte[] retdata = { b1, (byte)(b0<<1) };
            return retdata;
        }
        /// <summary>
        /// Reverses bit_shift_to_protocol. For example, 0x0458 splits into low 0x58 and high 0x04.
        /// The high byte shifts right to 0x02, giving 0x0258, and the final right shift gives
        /// 0x012C = 300 with the sign bit kept.
        /// </summary>
        public Int16 bit_shift_from_protocol(Int16 raw_data)
        {
            Byte[] byte_data = System.BitConverter.GetBytes(raw_data);
            Byte b1, b0;
            b1 = byte_data[0];
            b0 = byte_data[1];
            Int16 d0 = (Int16)b1;
            Int16 temp = (Int16)(((b0 & 0x80) | (b0 >> 1)));
            Int16 d1 = (Int16)((temp << 8) & 0xff00);
            Int16 t1 = (Int16)(d1 | (d0 & 0x00ff));
            Int16 ret = (Int16)((t1 & 0x8000) | (t1 >> 1) );
            return ret;
        }
        /// <summary>
        /// Doubles the value, then shifts its high byte left once more. For example, 300 becomes
        /// 600 = 0x0258, and high byte 0x02 becomes 0x04, giving 0x0458.
        /// </summary>
        public Int16 bit_shift_to_protocol(Int16 raw_data)
        {
            raw_data =(Int16)( raw_data << 1);
            Byte[] byte_data = System.BitConverter.GetBytes(raw_data);
            Byte b1, b0;
            b1 = byte_data[1];
            b0 = byte_data[0];
            Int16 d0 = (Int16)(b1 << 1);
            Int16 d1 = (Int16)b0;
            Int16 t1 = (Int16)((d0 << 8) & 0xff00);
            Int16 ret = (Int16)(t1 | (d1 & 0x00ff));
            return ret;
        }
        /// <summary>
        /// Runs each listed 16-bit field through bit_shift_to_protocol before converting the struct
        /// to bytes; fields not listed keep their values.
        /// </summary>
        public byte[] svm_to_protocol_bytes(SERVO_PROP svm_data)
        {
            int structsize = Marshal.SizeOf(svm_data);
            byte[] _ret = new byte[structsize];
            SERVO_PROP ret = svm_data;
            ret.rom_model_num = bit_shift_to_protocol( svm_data.rom_model_num);
            ret.rom_cw_agl_lmt = bit_shift_to_protocol(svm_data.rom_cw_agl_lmt);
            ret.rom_ccw_agl_lmt = bit_shift_to_protocol(svm_data.rom_ccw_agl_lmt);
            ret.ram_goal_pos = bit_shift_to_protocol(svm_data.ram_goal_pos);
            ret.ram_goal_tim = bit_shift_to_protocol(svm_data.ram_goal_tim);
            ret.ram_pres_pos = bit_shift_to_protocol(svm_data.ram_pres_pos);
            ret.ram_pres_time = bit_shift_to_protocol(svm_data.ram_pres_time);
            ret.ram_pres_spd = bit_shift_to_protocol(svm_data.ram_pres_spd);
            ret.ram_pres_curr = bit_shift_to_protocol(svm_data.ram_pres_curr);
            ret.ram_pres_temp = bit_shift_to_protocol(svm_data.ram_pres_temp);
            _ret = (byte[])ret;
            return _ret;
        }
        /// <summary>
        /// The length byte is a cast, so a payload longer than 251 bytes wraps it.
        /// </summary>
        private byte[] gen_cmd(byte op, byte[] data)
        {
            int data_len = data.Length;

            byte[] frame = new byte[4 + data_len];
            int cnt_array = 0;
            byte _check_sum = 0x00;
            frame[cnt_array++] = 255;
            frame[cnt_array++] = op;
            frame[cnt_array++] = (byte)(4 + data_len);

            for (int i = 0; i < data_len; i++)
            {
                frame[cnt_array++] = data[i];
            }
            // The checksum covers the start byte, op, length and data; cnt_array then points at
            // the last slot.
            for (int i = 0; i < cnt_array; i++)
            {
                _check_sum ^= frame[i];
            }
            frame[cnt_array] = _check_sum;

            return frame;
        }

        /// <summary>
        /// Same layout with no payload, always four bytes: op 'j' gives FF 6A 04 91.
        /// </summary>
        private byte[] gen_cmd(byte op)
        {
            byte[] data = new byte[0];
            byte[] frame = new byte[4 + data.Length];
            int cnt_array = 0;
            byte _check_sum = 0x00;
            frame[cnt_array++] = 255;
            frame[cnt_array++] = op;
            frame[cnt_array++] = 4;

            for (int i = 0; i < cnt_array; i++)
            {
                _check_sum ^= frame[i];
            }
            frame[cnt_array] = _check_sum;
            return frame;
        }
        /// <summary>
        /// Payload is 2, the id and the two bytes from conv_angle, sent with op 'o'.
        /// </summary>
        public byte[] gen_cmd_set_object(byte id ,Int16 angle )
        {
            byte[] angle_byte = new byte[4];
            byte[] raw_data = conv_angle(angle);

            angle_byte[0] = 2;
            angle_byte[1] = id;
            angle_byte[2] = raw_data[0];
            angle_byte[3] = raw_data[1];
            byte[] data = gen_cmd((byte)'o', angle_byte);
            return data;
        }
        /// <summary>
        /// Shares op 'k' with gen_cmd_set_IK; the first payload byte is what tells the two apart.
        /// </summary>
        public byte[] gen_cmd_get_IK(byte id)
        {
            byte[] ik_data = new byte[2];
            byte set_mode = 0x38;
            byte target_angle = id;

            ik_data[0] = set_mode;
            ik_data[1] = target_angle;
            byte[] data = gen_cmd((byte)'k', ik_data);
            return data;
        }
        public byte[] gen_cmd_set_IK(byte id, int ik_x, int ik_y, int ik_z)
        {
            byte[] ik_data = new byte[11];
            byte set_mode = 0x07;
            byte target_angle = id;
            ik_data[0] = set_mode;
            ik_data[1] = target_angle;
            // Convert.ToByte throws OverflowException outside 0..255, so each coordinate must lie
            // in -100..155; for example, -30 is sent as 70.
            ik_data[2] = Convert.ToByte(ik_x + 100);
            ik_data[3] = Convert.ToByte(ik_y + 100);
            ik_data[4] = Convert.ToByte(ik_z + 100);
            ik_data[5] = 0;        //Xc
            ik_data[6] = 0;     //Yc
            ik_data[7] = 0;     //Zc
            ik_data[8] = 0;     //R
            ik_data[9] = 0;     //p
            ik_data[10] = 0;     //Y

            byte[] data = gen_cmd((byte)'k', ik_data);
            return data;
        }

        /// <summary>
        /// Uses the same +100 offset and range of -100..155 as the IK coordinates, with fixed mode
        /// and type bytes.
        /// </summary>
        public byte[] gen_cmd_set_Walk( int wspeed ,int wturn ,int wtempo)
        {
            byte[] walk_data = new byte[5];
            byte set_mode = (byte)0x00;
            byte set_type = (byte)0x03;


            walk_data[0] = set_mode;
            walk_data[1] = set_type;
            walk_data[2] = Convert.ToByte(wspeed + 100);
            walk_data[3] = Convert.ToByte(wturn + 100);
            walk_data[4] = Convert.ToByte(wtempo + 100);


            byte[] data = gen_cmd((byte)'t', walk_data);
            return data;
        }


        public byte[] gen_cmd_set_pwm(int port_num, int pulse_length)
        {
            byte[] pwm = new byte[3];
            long cnt_array = 0;
            
            pwm[cnt_array++] = Convert.ToByte(port_num);
            // On a little-endian machine index 1 holds bits 8 to 15, so the width goes high byte
            // first and anything above 16 bits is dropped: 1500 = 0x05DC is sent as 05 DC.
            byte[] pl_temp = BitConverter.GetBytes(pulse_length);
            pwm[cnt_array++] = pl_temp[1];
            pwm[cnt_array++] = pl_temp[0];
            byte[] data = gen_cmd((byte)'p', pwm);
            return data;
        }

        /// <summary>
        /// Sets ports 6 and 7 in one 'p' frame, each as a port byte followed by its width high byte
        /// first.
        /// </summary>
        public byte[] gen_cmd_set_pwm_dual(int pulse_length1 ,int pulse_length2)
        {
            byte[] pwm = new byte[6];
            long cnt_array = 0; 

            pwm[cnt_array++] = (byte)6;
            byte[] pl1_temp = BitConverter.GetBytes(pulse_length1);
            pwm[cnt_array++] = pl1_temp[1];
            pwm[cnt_array++] = pl1_temp[0];

            pwm[cnt_array++] = (byte)7;
            byte[] pl2_temp = BitConverter.GetBytes(pulse_length2);
            pwm[cnt_array++] = pl2_temp[1];
            pwm[cnt_array++] = pl2_temp[0];

            byte[] data = gen_cmd((byte)'p', pwm);
            return data;
        }
        
        /// <summary>
        /// Sends each struct byte as an (index, value) pair, so the payload is twice the struct
        /// size. The cast through vsido_id leaves the index as the number i.
        /// </summary>
        public byte[] gen_cmd_set_setting(SETTING_DATA setting_data)
        {
            int Size = Marshal.SizeOf(setting_data);
            
            byte[] by =( byte[]) setting_data;
            byte[] data = new byte[Size * 2];
            int cnt_array = 0;
            for (int i = 0; i < Size; i++)
            {
                data[cnt_array++] = (byte)(vsido_id)i;
                data[cnt_array++] = by[i];
            }
            byte[] send_data = gen_cmd((byte)'s', data);
            return send_data;
        }

        /// <summary>
        /// Requests every setting by listing indices 0 to size - 1 with op 'g', without values.
        /// </summary>
        public byte[] gen_cmd_get_setting()
        {
            int Size = Marshal.SizeOf(typeof(SETTING_DATA));
            byte[] data = new byte[Size];
            int cnt_array = 0;

            for (int i = 0; i < Size; i++)
            {
                data[cnt_array++] = (byte)(vsido_id)i;
            }
            byte[] send_data = gen_cmd((byte)'g', data);
            return send_data;
        }
        public byte[] gen_cmd_set_flash()
        {
            byte[] data = gen_cmd((byte)'w');
            return data;
        }
        public byte[] gen_cmd_get_jointstate()
        {
            byte[] data= gen_cmd((byte)'j');
            return data;
        }
            
        /// <summary>
        /// The payload begins with id, start address and byte count, sent with op 'd'.
        /// </summary>
        public byte[] gen_cmd_get_servo_Data(int id, int address, int data_len)
        {
            int Size = Marshal.SizeOf(typeof(SERVO_PROP));
            byte[] data = new byte[Size];
            int cnt_array = 0;


            data[cnt_array++] = (byte)id;
            data[cnt_array++] = (byte)address;
            data[cnt_array++] = (byte)data_len;

            byte[] g_data = gen_cmd((byte)'d', data);
            return g_data;
        }
 

        public byte[] gen_cmd_get_servo_Data_all(int id)
        {
            int Size = Marshal.SizeOf(typeof(SERVO_PROP));
            byte[] data = new byte[Size];
            int cnt_array = 0;


            data[cnt_array++] = (byte)id;
            data[cnt_array++] = 0x00;
            // Requests from address 0 the full SERVO_PROP size; the cast keeps only its low 8
            // bits.
            data[cnt_array++] = (byte)Size;

            byte[] g_data = gen_cmd((byte)'d', data);
            return g_data;
        }
        public byte[] gen_cmd_set_id(int id)
        {
            byte[] data = new byte[1];
            int cnt_array = 0;
            data[cnt_array++] = (byte)id;

            byte[] g_data = gen_cmd((byte)'i', data);
            return g_data;
        }
        /// <summary>
        /// One payload byte per id, with each cast keeping the low 8 bits; an empty list gives a
        /// 4-byte frame.
        /// </summary>
        public byte[] gen_cmd_set_id(int[] id_list)
        {
            int Size = id_list.Length;
            byte[] data = new byte[Size];
            int cnt_array = 0;
            for (int i = 0; i < Size; i++)
            {
                data[cnt_array++] = (byte)id_list[i];
            }

            byte[] g_data = gen_cmd((byte)'i', data);
            return g_data;
        }

        public byte[] gen_cmd_get_Acc()
        {
            byte[] data = gen_cmd((byte)'a');
            return data;
        }
    }

    /// <summary>
    /// Members take values 0 to 15 in declaration order, since only the first is set explicitly.
    /// </summary>
    enum CMD_TYPE {
        set_Object = 0,
        set_Conpriance,
        set_Min_max,
        set_Feedback_ID,
        get_Read_feedback_data,
        get_Data_of_servo,
        set_Set_flash_data,
        get_Get_flash_data,
        set_Write_flash_data,
        set_IO,
        set_PWM,
        get_Joint_state,
        set_get_IK,
        set_walk_To,
        get_Acc_data,
        get_Voltage_data
    };
    /// <summary>
    /// These are numbered from 0 in declaration order, matching the indices the setting commands
    /// send: index 0 is VID_Theta_th. Indices past 13 have no named member but still cast.
    /// </summary>
    enum vsido_id
    {
        VID_Theta_th= 0,
        VID_Cycletime ,
        VID_Min_cmp ,
        VID_Flag_ack ,
        VID_Volt_th,
        VID_Servo_type_rs485,
        VID_Servo_type_ttl,
        VID_IMU_type,
        VID_Inspection_type,
        VID_GPIOA_IO_mode ,
        VID_GPIOA_Analog_mode ,
        VID_GPIOA_PWM_mode,
        VID_GPIOA_PWM_CYCLE_H,
        VID_GPIOA_PWM_CYCLE_L
    };

}
