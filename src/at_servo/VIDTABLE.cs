/*
 * One channel's mapping: signed virtual ID, home offset and angle scale.
 */
namespace at_servo 
{
	public class VIDTABLE 
	{
		public VIDTABLE()
		{
		}

		public short virID;
		public double homeAngle;
		public double multiple;
		public string ss;
	}
}
