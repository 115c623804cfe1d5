// Stand-in for the host program's data library (DalleRex.CommonData), which can't be had here:
// only the members DBaseImport and the example host use.
using System;
using System.Collections;

namespace DalleRex.CommonData
{
	public enum LoggingFunctionEnum { Unknown, Volume, Flow, Pressure }
	public enum ReadingsTypeEnum { Unknown, Average, Minimum, Maximum, Cumulative }
	public enum DataUnitsEnum { Unknown, Litres, CubicMetres, LitresPerSecond, Metres }

	public struct LoggingFunctionType
	{
		private LoggingFunctionEnum m_enuValue;

		public LoggingFunctionType(LoggingFunctionEnum a_enuValue) { m_enuValue = a_enuValue; }
		public static explicit operator LoggingFunctionType(LoggingFunctionEnum a_enuValue) { return new LoggingFunctionType(a_enuValue); }
		public static explicit operator LoggingFunctionEnum(LoggingFunctionType a_objType) { return a_objType.m_enuValue; }
		public override string ToString() { return m_enuValue.ToString(); }

		/// <summary>the function type of that name; throws where the text names none</summary>
		public static LoggingFunctionEnum Parse(string a_strName)
		{
			if (!Enum.IsDefined(typeof(LoggingFunctionEnum), a_strName))
				throw new ArgumentException("not a logging function type: " + a_strName);
			return (LoggingFunctionEnum) Enum.Parse(typeof(LoggingFunctionEnum), a_strName);
		}
	}

	public struct ReadingsType
	{
		private ReadingsTypeEnum m_enuValue;

		public static explicit operator ReadingsType(ReadingsTypeEnum a_enuValue) { ReadingsType objType; objType.m_enuValue = a_enuValue; return objType; }
		public static explicit operator ReadingsTypeEnum(ReadingsType a_objType) { return a_objType.m_enuValue; }
		public override string ToString() { return m_enuValue.ToString(); }
	}

	public struct DataUnitsType
	{
		private DataUnitsEnum m_enuValue;

		public static explicit operator DataUnitsType(DataUnitsEnum a_enuValue) { DataUnitsType objType; objType.m_enuValue = a_enuValue; return objType; }
		public static explicit operator DataUnitsEnum(DataUnitsType a_objType) { return a_objType.m_enuValue; }
		public override string ToString() { return m_enuValue.ToString(); }
	}

	/// <summary>one block of readings at the function's interval, from Start on</summary>
	public class LoggedDataBlock
	{
		public DateTime Start;
		public ArrayList Readings;
	}

	/// <summary>a site's logged channel, with the blocks of readings to save</summary>
	public class LoggingFunction
	{
		public string SiteName;
		public string Name;
		public LoggingFunctionType Type;
		public ReadingsType ReadingsType;
		public DataUnitsType DataUnits;
		public TimeSpan DataInterval;
		public ArrayList DataBlocks = new ArrayList();

		/// <summary>keeps a block of readings; the importer gives them in the function's own units</summary>
		public void AddLoggedDataBlock(DateTime a_dtStart, ArrayList a_arlReadings, DataUnitsEnum a_enuUnits)
		{
			LoggedDataBlock objBlock = new LoggedDataBlock();
			objBlock.Start = a_dtStart;
			objBlock.Readings = a_arlReadings;
			DataBlocks.Add(objBlock);
		}
	}

	public class LoggedDataException : ApplicationException { }
}
