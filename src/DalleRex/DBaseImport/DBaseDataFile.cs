using System;

namespace DalleRex.DBaseImport
{
	/// <summary>
	/// A logger's readings, D&lt;LOGGERID&gt;.dbf or P&lt;LOGGERID&gt;.dbf: each record holds a
	/// channel's readings from its start on, at its interval.
	/// </summary>
	public class DBaseDataFile : DBaseFile
	{
		private double[] m_adblReadings;

		public DBaseDataFile(string a_strFolder)
			: base(a_strFolder)
		{
		}

		public bool Open(string a_strFileName)
		{
			return OpenFile(a_strFileName, "CHANNEL", "DATE", "TIME", "INTERVAL", "NUMRDGS");
		}

		public override bool ReadNext()
		{
			if (!base.ReadNext())
				return false;

			m_adblReadings = new double[NumReadings];
			for (int i = 0; i < m_adblReadings.Length; i++)
				m_adblReadings[i] = FieldNumber("R" + (i + 1));
			return true;
		}

		/// <summary>moves to the next record of the channel at the interval; false at the end</summary>
		public bool Find(string a_strChannel, int a_intInterval)
		{
			while (ReadNext())
			{
				if (ChannelNumber == a_strChannel && MeasInterval == a_intInterval)
					return true;
			}
			return false;
		}

		public string ChannelNumber
		{
			get { return FieldText("CHANNEL"); }
		}

		/// <summary>time of the first reading</summary>
		public DateTime Start
		{
			get { return FieldDate("DATE") + TimeSpan.Parse(FieldText("TIME")); }
		}

		/// <summary>interval between readings, in seconds</summary>
		public int MeasInterval
		{
			get { return (int) FieldNumber("INTERVAL"); }
		}

		public int NumReadings
		{
			get { return (int) FieldNumber("NUMRDGS"); }
		}

		/// <summary>the readings R1 to R&lt;NUMRDGS&gt;, in order</summary>
		public double[] Readings
		{
			get { return m_adblReadings; }
		}
	}
}
