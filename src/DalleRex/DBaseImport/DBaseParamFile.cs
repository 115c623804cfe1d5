using System;

namespace DalleRex.DBaseImport
{
	/// <summary>
	/// The channel parameters of every logger, _param.dbf.
	/// </summary>
	public class DBaseParamFile : DBaseFile
	{
		public DBaseParamFile(string a_strFolder)
			: base(a_strFolder)
		{
		}

		public bool Open()
		{
			return OpenFile("_param.dbf", "LOGGERID", "CHANNEL", "CHANDESC", "UNITS", "INTERVAL");
		}

		/// <summary>moves to the next record of the logger; false at the end</summary>
		public bool Find(string a_strLoggerID)
		{
			while (ReadNext())
			{
				if (FieldText("LOGGERID") == a_strLoggerID)
					return true;
			}
			return false;
		}

		/// <summary>the channel code, e.g. D102 or P0012</summary>
		public string ChannelNumber
		{
			get { return FieldText("CHANNEL"); }
		}

		public string ChannelDesc
		{
			get { return FieldText("CHANDESC"); }
		}

		public string MeasUnits
		{
			get { return FieldText("UNITS"); }
		}

		/// <summary>interval between readings, in seconds</summary>
		public int MeasInterval
		{
			get { return (int) FieldNumber("INTERVAL"); }
		}
	}
}
