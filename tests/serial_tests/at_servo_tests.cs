/*
 * Tests at_servos against the rpu10 process, started once by the class fixture and shared by every
 * test, checking both return codes and what the process logs. Each test opens a new at_servos on
 * the fixture's port with a temp channel table. The codes seen are 0 for success, -1 with no table
 * and no init, -2 once the link is closed or init failed, and -3 for a bad motion number.
 */
using System.IO;
using System.Text;
using at_servo;
using Xunit;

namespace serial_tests
{
    public class rpu10_device : device
    {
        /// <summary>
        /// The first three numbers are what getAccel gives in reads_the_accelerometer.
        /// </summary>
        public rpu10_device() : base("rpu10", "512 520 530 1 2 3")
        {
        }
    }

    public class at_servo_tests : IClassFixture<rpu10_device>
    {
        device rpu10;
        // Number 2 drives channel 2 reversed from 5 degrees and channel 3 at half scale; channel 4
        // has no servo.
        string table = Path.GetTempFileName();

        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes its own table file.
        /// </summary>
        public at_servo_tests(rpu10_device rpu10)
        {
            this.rpu10 = rpu10;
            // Rows may separate fields with spaces or commas, as the third row does.
            File.WriteAllText(table, "# channel virID homeAngle multiple\n1 1 0 1\n2 -2 5 1\n3,2,0,0.5\n4 4 0 1\n");
        }

        /// <summary>
        /// The port name goes to init as a NUL-terminated byte string, pinned by fixed only for the
        /// call.
        /// </summary>
        unsafe bool init(at_servos servo, string port, int mode)
        {
            fixed (byte* comNum = Encoding.ASCII.GetBytes(port + "\0"))
            {
                return servo.init((sbyte*)comNum, 115200, mode, 64, false);
            }
        }

        at_servos open(int mode)
        {
            at_servos servo = new at_servos(table);
            Assert.True(init(servo, rpu10.port, mode));
            return servo;
        }

        [Fact]
        public void moves_a_servo_and_reads_it_back()
        {
            at_servos servo = open(0);
            Assert.Equal(0, servo.setTorquemode(1, 1));
            Assert.Equal(0, servo.setAngle(1, 12.3));
            Assert.True(servo.updateALL() > 0);
            Assert.True(rpu10.logged("servo 1 goal 12.3"));
            Assert.Equal(12.3, servo.getAngle(1, false));
            Assert.Equal(12.3, servo.getAngle(1, true));
            Assert.Equal(123, servo.readROM(1));
            servo.close();
        }

        [Fact]
        public void reads_the_accelerometer()
        {
            at_servos servo = open(0);
            servo.updateALL();
            Assert.Equal(new int[] { 512, 520, 530 }, new int[] { servo.getAccel(0), servo.getAccel(1), servo.getAccel(2) });
            servo.close();
        }

        [Fact]
        public void plays_motions_numbered_from_one()
        {
            at_servos servo = open(0);
            Assert.Equal(0, servo.callMotion(7));
            // Motions count from one here and from zero at the controller, so 7 plays 6 and 0 is
            // refused with -3.
            Assert.True(rpu10.logged("controller plays motion 6"));
            Assert.Equal(-3, servo.callMotion(0));
            servo.close();
        }

        [Fact]
        public void sets_compliance_swapped_on_reversed_channels_and_damping()
        {
            at_servos servo = open(0);
            // On the reversed channel the two compliance values are swapped; the plain channel
            // keeps their order.
            Assert.Equal(0, servo.setComp(2, 11, 22));
            Assert.True(rpu10.logged("servo 2 compliance 22 11"));
            Assert.True(rpu10.logged("servo 3 compliance 11 22"));
            Assert.Equal(0, servo.setDamp(2, 33));
            Assert.True(rpu10.logged("servo 2 damping 33"));
            Assert.True(rpu10.logged("servo 3 damping 33"));
            servo.close();
        }

        [Fact]
        public void sets_air_servos_online_and_offline_in_mode_4()
        {
            at_servos servo = open(4);
            Assert.Equal(0, servo.online());
            Assert.True(rpu10.logged("air servos online"));
            Assert.Equal(0, servo.ofline());
            Assert.True(rpu10.logged("air servos offline"));
            servo.close();
        }

        [Fact]
        public void close_drops_the_link()
        {
            at_servos servo = open(0);
            servo.close();
            Assert.False(servo.conected);
            // After close, calls give -2 instead of -1, and Dispose after close does not throw;
            // Dispose alone also drops the link.
            Assert.Equal(-2, servo.setAngle(1, 0));
            Assert.Equal(-2.0, servo.updateALL());
            servo.Dispose();
            at_servos other = open(0);
            other.Dispose();
            Assert.False(other.conected);
        }

        [Fact]
        public void maps_numbers_through_the_table()
        {
            at_servos servo = open(0);
            servo.setTorquemode(2, 1);
            servo.setAngle(2, 10);
            servo.updateALL();
            // Angle 10 on number 2 gives -5 on reversed channel 2 and 10 × 0.5 = 5 on channel 3;
            // reading number 2 back gives 10, and number 9, absent from the table, gives 0.
            Assert.True(rpu10.logged("servo 2 goal -5"));
            Assert.True(rpu10.logged("servo 3 goal 5"));
            Assert.Equal(10.0, servo.getAngle(2, true));
            Assert.Equal(0.0, servo.getAngle(9, true));
            // Channel 4 has no servo, so its cached angle reads -256.
            servo.setAngle(4, 1);
            servo.updateALL();
            Assert.Equal(-256.0, servo.getAngle(4, false));
            servo.close();
        }

        [Fact]
        public void without_table_or_port_nothing_moves()
        {
            at_servos servo = new at_servos("/nonexistent/table.txt");
            // Without a table each number maps to itself, yet calls give -1 before init; setComp
            // after the failed init gives -2.
            Assert.Equal(7, servo.vIDtable[7].virID);
            Assert.Equal(-1, servo.setAngle(1, 0));
            Assert.Equal(-1.0, servo.updateALL());
            Assert.Equal(-1, servo.getAccel(0));
            Assert.Equal(-1, servo.callMotion(1));
            Assert.Equal(-256.0, servo.getAngle(1, true));
            Assert.False(init(servo, "/dev/ttyNONE", 0));
            Assert.Equal(-2, servo.setComp(1, 0, 0));
        }
    }
}
