// Stand-in for the host program's common library (DalleRex.CommonLib), which can't be had here:
// only the members DBaseImport uses.
using System;

namespace DalleRex.CommonLib
{
	/// <summary>Julian time: seconds since the start of the Julian period, in local time</summary>
	public class JulianConversion
	{
		// 1899-12-30 00:00 is Julian day 2,415,018.5.
		private static readonly DateTime s_dtBase = new DateTime(1899, 12, 30);
		private const long c_lngBaseSeconds = 208657598400;

		public double GetCurrentJulianTime()
		{
			return c_lngBaseSeconds + (DateTime.Now - s_dtBase).TotalSeconds;
		}

		public DateTime JulianToDateTime(long a_lngJulianTime)
		{
			return s_dtBase.AddSeconds(a_lngJulianTime - c_lngBaseSeconds);
		}
	}
}
