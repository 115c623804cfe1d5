/*
 * Checks the dBase readers against small tables that DBaseTable writes into a folder of the test's
 * own: trimming and skipping deleted rows, Find resuming after its last match, data records chosen
 * by channel and interval, and the three outcomes of Open. xUnit makes a new instance for each
 * test, so each test gets a fresh folder named by a new Guid, and Dispose deletes it with its
 * files.
 */
using System;
using System.IO;
using Xunit;

namespace DalleRex.DBaseImport.Tests
{
	public class DBaseReaderTests : IDisposable
	{
		private string m_strFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

		public void Dispose()
		{
			Directory.Delete(m_strFolder, true);
		}

		[Fact]
		public void SiteFile_TrimsCharacterFieldsAndSkipsDeletedRecords()
		{
			// The second record starts with "*", so it is written as deleted and its other values
			// move one place left; SiteName is 20 wide, so "North" compares equal only because
			// FieldText trims the padding.
			DBaseTable.Write(Path.Combine(m_strFolder, "_sitecfg.dbf"), new[] {"SITENAME C 20", "LOGGERID C 8"},
				new object[] {"North", "0001"}, new object[] {"*", "Gone", "0002"}, new object[] {"South", "0003"});
			DBaseSiteFile objFile = new DBaseSiteFile(m_strFolder);

			Assert.True(objFile.Open());
			Assert.True(objFile.ReadNext());
			Assert.Equal("North", objFile.SiteName);
			Assert.Equal("0001", objFile.LoggerID);
			Assert.True(objFile.ReadNext());
			Assert.Equal("South", objFile.SiteName);
			Assert.False(objFile.ReadNext());
			objFile.Close();
		}

		[Fact]
		public void ParamFile_FindGoesOnFromTheLastMatchAndIsFalseAtTheEnd()
		{
			DBaseTable.Write(Path.Combine(m_strFolder, "_param.dbf"), new[] {"LOGGERID C 8", "CHANNEL C 5", "CHANDESC C 20", "UNITS C 10", "INTERVAL N 6"},
				new object[] {"0001", "D102", "Inflow", "l/s", 900}, new object[] {"0002", "D202", "Other", "m", 300}, new object[] {"0001", "D101", "Volume", "m^3", 60});
			DBaseParamFile objFile = new DBaseParamFile(m_strFolder);

			Assert.True(objFile.Open());
			// Find scans on from the current record: the first call stops at record 0 (D102), the
			// second starts at record 1, passes logger 0002 and stops at record 2 (D101), and the
			// third runs off the end.
			Assert.True(objFile.Find("0001"));
			Assert.Equal("D102", objFile.ChannelNumber);
			Assert.True(objFile.Find("0001"));
			Assert.Equal(new object[] {"D101", "Volume", "m^3", 60}, new object[] {objFile.ChannelNumber, objFile.ChannelDesc, objFile.MeasUnits, objFile.MeasInterval});
			Assert.False(objFile.Find("0001"));
		}

		[Fact]
		public void DataFile_FindsChannelAtIntervalWithStartAndReadingsInOrder()
		{
			// Find("D102", 900) passes the first record on its 300 s interval and the second on
			// its channel; the third has NUMRDGS 2, so its blank R3 is never parsed.
			DBaseTable.Write(Path.Combine(m_strFolder, "D0001.dbf"), new[] {"CHANNEL C 5", "DATE D 8", "TIME C 8", "INTERVAL N 6", "NUMRDGS N 4", "R1 N 8", "R2 N 8", "R3 N 8"},
				new object[] {"D102", "20261201", "00:00:00", 300, 3, 1, 2, 3},
				new object[] {"D101", "20261201", "00:00:00", 900, 3, 1, 2, 3},
				new object[] {"D102", "20261202", "13:45:30", 900, 2, 4.5, 5.25, ""});
			DBaseDataFile objFile = new DBaseDataFile(m_strFolder);

			Assert.True(objFile.Open("D0001.dbf"));
			Assert.True(objFile.Find("D102", 900));
			Assert.Equal(new DateTime(2026, 12, 2, 13, 45, 30), objFile.Start);
			Assert.Equal(2, objFile.NumReadings);
			Assert.Equal(new double[] {4.5, 5.25}, objFile.Readings);
			Assert.False(objFile.Find("D102", 900));
		}

		[Fact]
		public void Open_IsFalseForAMissingFileAndThrowsForNoTableOrAMissingField()
		{
			Assert.False(new DBaseParamFile(m_strFolder).Open());

			// 27 bytes of text, shorter than 33 and not starting with 0x03, so Open throws rather
			// than returning false.
			File.WriteAllText(Path.Combine(m_strFolder, "_param.dbf"), "LOGGERID,CHANNEL\n0001,D102\n");
			Assert.Throws<DBaseFileException>(() => new DBaseParamFile(m_strFolder).Open());

			DBaseTable.Write(Path.Combine(m_strFolder, "_sitecfg.dbf"), new[] {"SITENAME C 20"}, new object[] {"North"});
			Assert.Throws<DBaseFileException>(() => new DBaseSiteFile(m_strFolder).Open());
		}
	}
}
