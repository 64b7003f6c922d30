/*
 * Checks VSido_CMD_GEN byte for byte, its reassembly of replies split across reads, SERVO_PROP
 * packing, and Program.run end to end against the vsido_board process that device starts on a
 * serial port. Every frame is 0xFF, op, total length, payload and a last byte that makes the XOR
 * of all bytes zero.
 */
using System;
using System.IO;
using System.IO.Ports;
using VSido_connect_Clinet;
using Xunit;

namespace serial_tests
{
    public class VSido_tests
    {
        [Fact]
        public void frames_carry_op_length_payload_and_checksum()
        {
            VSido_CMD_GEN gen = new VSido_CMD_GEN();
            // With no payload the length is 4 and the checksum is FF ^ 61 ^ 04 = 9A.
            Assert.Equal(new byte[] { 0xFF, 0x61, 0x04, 0x9A }, gen.gen_cmd_get_Acc());
            Assert.Equal(new byte[] { 0xFF, 0x77, 0x04, 0x8C }, gen.gen_cmd_set_flash());
            Assert.Equal(new byte[] { 0xFF, 0x6A, 0x04, 0x91 }, gen.gen_cmd_get_jointstate());
            // Angles go out doubled, low byte first, each byte shifted clear of bit 0.
            Assert.Equal(new byte[] { 0xFF, 0x6F, 0x08, 0x02, 0x01, 0x90, 0x02, 0x09 }, gen.gen_cmd_set_object(1, 200));
            Assert.Equal(new byte[] { 0xFF, 0x6F, 0x08, 0x02, 0x02, 0x9C, 0xFE, 0xFA }, gen.gen_cmd_set_object(2, -50));
            Assert.Equal(new byte[] { 0xFF, 0x6B, 0x06, 0x38, 0x01, 0xAB }, gen.gen_cmd_get_IK(1));
            // IK values go out offset by 100, so 10, -10, 0 become 110, 90, 100; 156 would be 256,
            // past a byte, hence the OverflowException.
            Assert.Equal(new byte[] { 0xFF, 0x6B, 0x0F, 0x07, 0x03, 110, 90, 100, 0, 0, 0, 0, 0, 0, 0xCF }, gen.gen_cmd_set_IK(3, 10, -10, 0));
            Assert.Throws<OverflowException>(() => gen.gen_cmd_set_IK(3, 156, 0, 0));
            // Walk values take the same offset of 100.
            Assert.Equal(new byte[] { 0xFF, 0x74, 0x09, 0x00, 0x03, 150, 50, 100, 0x41 }, gen.gen_cmd_set_Walk(50, -50, 0));
            // Pulse lengths go out high byte first.
            Assert.Equal(new byte[] { 0xFF, 0x70, 0x07, 0x06, 0x05, 0xDC, 0x57 }, gen.gen_cmd_set_pwm(6, 1500));
            // Pulses 1 and 2 go to ports 6 and 7, giving length 4 + 6 = 10.
            Assert.Equal(new byte[] { 0xFF, 0x70, 0x0A, 0x06, 0x00, 0x01, 0x07, 0x00, 0x02, 0x87 }, gen.gen_cmd_set_pwm_dual(1, 2));
            SETTING_DATA setting = new SETTING_DATA();
            setting.cycletime = 5;
            setting.gpioa_pwm_cycle_l = 9;
            byte[] set = gen.gen_cmd_set_setting(setting);
            // The 14 settings go as id, value pairs from index 3, 28 bytes, so cycletime (id 1)
            // sits at 5 and 6 and gpioa_pwm_cycle_l (id 13) at 29 and 30.
            Assert.Equal(4 + 28, set[2]);
            Assert.Equal(new byte[] { 1, 5 }, set[5..7]);
            Assert.Equal(new byte[] { 13, 9 }, set[29..31]);
            Assert.Equal(new byte[] { 0xFF, 0x67, 0x12, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 0x8B }, gen.gen_cmd_get_setting());
            byte[] servo = gen.gen_cmd_get_servo_Data_all(1);
            Assert.Equal(new byte[] { 0xFF, 0x64, 24, 1, 0, 20 }, servo[..6]);
            Assert.Equal(new byte[] { 0xFF, 0x69, 0x06, 0x01, 0x02, 0x93 }, gen.gen_cmd_set_id(new int[] { 1, 2 }));
            // For frames not spelled out in full, only the XOR rule is checked.
            foreach (byte[] frame in new byte[][] { set, servo, gen.gen_cmd_get_servo_Data(1, 2, 3) })
            {
                byte crc = 0;
                foreach (byte b in frame)
                {
                    crc ^= b;
                }
                Assert.Equal(0, crc);
            }
        }

        [Fact]
        public void replies_are_parsed_across_chunks_and_checked()
        {
            VSido_CMD_GEN gen = new VSido_CMD_GEN();
            // The stray 0x12 before 0xFF is skipped and the 7-byte frame is incomplete, so 1 comes
            // back until the next chunk ends it.
            Assert.Equal(1, gen.add_data(new byte[] { 0x12, 0xFF, 0x61, 0x07, 0x6E }));
            Assert.Equal(0, gen.add_data(new byte[] { 0x5A, 0x66, 0xCB }));
            Assert.Equal(97, gen.decode_buf());
            // Bytes 0x6E, 0x5A, 0x66 are 110, 90, 102, read as (v - 100) * 2 = 20, -20, 4.
            Assert.Equal(new int[] { 20, -20, 4 }, gen.get_acc_data());
            // The same frame with its last byte one off.
            Assert.Equal(-1, gen.add_data(new byte[] { 0xFF, 0x61, 0x07, 0x6E, 0x5A, 0x66, 0xCC }));
            // A length below 4 drops the frame; the next 0xFF starts a good one.
            Assert.Equal(0, gen.add_data(new byte[] { 0xFF, 0x61, 0x02, 0x9C, 0xFF, 0x6F, 0x04, 0x94 }));
            Assert.Equal(111, gen.decode_buf());
            // What follows a frame in the same chunk, good or bad, is kept for the next.
            Assert.Equal(-1, gen.add_data(new byte[] { 0xFF, 0x6F, 0x04, 0x95, 0xFF, 0x61 }));
            Assert.Equal(0, gen.add_data(new byte[] { 0x07, 0x6E, 0x5A, 0x66, 0xCB, 0xFF, 0x6F }));
            Assert.Equal(97, gen.decode_buf());
            Assert.Equal(0, gen.add_data(new byte[] { 0x04, 0x94 }));
            Assert.Equal(111, gen.decode_buf());
        }

        [Fact]
        public void servo_values_go_out_packed_like_angles()
        {
            VSido_CMD_GEN gen = new VSido_CMD_GEN();
            SERVO_PROP servo = new SERVO_PROP();
            servo.ram_goal_pos = 200;
            servo.ram_pres_pos = -50;
            byte[] bytes = gen.svm_to_protocol_bytes(servo);
            // ram_goal_pos is the fourth Int16, at offsets 6 and 7, and packs like the angle 200;
            // bit_shift_from_protocol undoes the packing.
            Assert.Equal(new byte[] { 0x90, 0x02 }, bytes[6..8]);
            Assert.Equal(new byte[] { 0x9C, 0xFE }, bytes[10..12]);
            Assert.Equal(-50, gen.bit_shift_from_protocol(BitConverter.ToInt16(bytes, 10)));
        }

        [Fact]
        public void typed_commands_get_the_boards_replies()
        {
            using (device board = new device("vsido_board", "20 -20 4"))
            using (SerialPort port = new SerialPort(board.port, 115200))
            {
                port.ReadTimeout = 2000;
                port.Open();
                StringWriter output = new StringWriter();
                // The setik line overflows (200 + 100 is over 255), prints the error and the usage
                // and sends nothing, so lines[5] is the object command's reply.
                Program.run(port, new StringReader("acc\nsetik 1 200 0 0\nobject 1 200\n"), output);
                string[] lines = output.ToString().Split('\n');
                Assert.Equal("sent: FF 61 04 9A", lines[0]);
                Assert.Equal("reply: FF 61 07 6E 5A 66 CB type 97 acc 20 -20 4", lines[1]);
                Assert.StartsWith("Value was either too large", lines[2]);
                Assert.Equal("reply: FF 6F 04 94 type 111", lines[5]);
            }
        }
    }
}
