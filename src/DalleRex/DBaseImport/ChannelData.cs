using System;
using System.Collections;

using DalleRex.CommonData;

namespace DalleRex.DBaseImport
{
	/// <summary>
	/// One block of a channel's readings, as the import gathers it.
	/// </summary>
	public class ChannelData
	{
		public string Name;
		public LoggingFunctionType Type;
		public int ChannelNum;
		public ReadingsType RdgsType;
		public DataUnitsType Units;
		public TimeSpan MeasInterval;
		public DateTime StartTime;
		public ArrayList DataReadings = new ArrayList();
	}
}
