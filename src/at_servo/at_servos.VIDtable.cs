using System;
using System.Globalization;
using System.IO;

namespace at_servo
{
public partial class at_servos
{
	/// <summary>
	/// One row per physical channel: channel, virID, homeAngle, multiple, apart by blanks or
	/// commas; lines starting with # are passed over. Returns the rows read, or -1 when the file
	/// can't be read.
	/// </summary>
	public int loadVIDtable(string filename)
	{
		string[] lines;
		try
		{
			lines = File.ReadAllLines(filename);
		}
		catch (Exception)
		{
			return -1;
		}
		int num = 0;
		foreach (string line in lines)
		{
			string[] w = line.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length < 4 || w[0].StartsWith("#"))
			{
				continue;
			}
			VIDTABLE row = this.vIDtable[int.Parse(w[0])];
			row.virID = short.Parse(w[1]);
			row.homeAngle = double.Parse(w[2], CultureInfo.InvariantCulture);
			row.multiple = double.Parse(w[3], CultureInfo.InvariantCulture);
			row.ss = line;
			num++;
		}
		return num;
	}
}
}
