/*
 * Runs the plug-in end to end through TestHost: building the host sets it as the plug-in's host
 * and calls Init, clicking the plug-in's menu item has the host create and show the form, and the
 * tests then reach its controls by name, click its buttons and read what the host got through
 * Execute. Modal dialogs the buttons open are closed by CloseDialog's timer. Parallel runs are off
 * for the assembly; CloseDialog's scan of Application.OpenForms and the environment variable one
 * test sets are both process-wide.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalleRex.DBaseImport.Tests
{
	/// <summary>A host as the program is one: it loads the plug-in, opens its form and keeps what it saves.</summary>
	class TestHost : IHostBI
	{
		public IPlugBI PlugIn = new DBaseImportInterface();
		public DBaseImportForm Form;
		public PWStatusBarPanel[] Panels;
		public ArrayList Saved = new ArrayList();
		/// <summary>
		/// Called after every Execute, save or not; tests hook it to throw or to close the form in
		/// the middle of an import.
		/// </summary>
		public EventHandler Saving;
		public bool Fail;

		public TestHost()
		{
			PlugIn.Host = this;
			PlugIn.Init();
		}

		void IHostBI.CreatePlugInForm(IPlugBI a_objPlugIn, int a_intFormID, object a_objData, PlugInFormFlags a_enuFlags)
		{
			if (Fail)
				throw new InvalidOperationException("no room for a form");
			Form = (DBaseImportForm) a_objPlugIn.CreateForm(a_intFormID, a_objData);
			Panels = ((IPlugInForm) Form).StatusBarPanels;
			Form.Show();
		}

		void IHostBI.Execute(PlugCmd a_objCommand)
		{
			if (a_objCommand.Target == "DataBase" && a_objCommand.Command == "saveloggeddata")
				Saved.Add(a_objCommand.Data);
			if (Saving != null)
				Saving(this, EventArgs.Empty);
		}
	}

	public class JobTests : IDisposable
	{
		/// <summary>
		/// Texts are looked up in the plug-in's own resources, so assertions match whatever those
		/// resources hold rather than literal wording.
		/// </summary>
		static readonly ResourceManager s_objTexts = new ResourceManager("DBaseImport.Language", typeof(DBaseImportForm).Assembly);
		static readonly string[] s_astrDataFields = {"CHANNEL C 5", "DATE D 8", "TIME C 8", "INTERVAL N 6", "NUMRDGS N 4", "R1 N 8", "R2 N 8", "R3 N 8", "R4 N 8"};

		private string m_strFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		private TestHost m_objHost = new TestHost();

		/// <summary>
		/// North logs 4-character channels (D0001.dbf), Valley 5-character ones (P0002.dbf); Empty's
		/// data file is missing. North's D101 is a Cumulative channel, the rest Average.
		/// </summary>
		public JobTests()
		{
			DBaseTable.Write(Path.Combine(m_strFolder, "_sitecfg.dbf"), new[] {"SITENAME C 20", "LOGGERID C 8"},
				new object[] {"North: Reservoir", "0001"}, new object[] {"Valley", "0002"}, new object[] {"Empty", "0003"});
			DBaseTable.Write(Path.Combine(m_strFolder, "_param.dbf"), new[] {"LOGGERID C 8", "CHANNEL C 5", "CHANDESC C 20", "UNITS C 10", "INTERVAL N 6"},
				new object[] {"0001", "D102", "Inflow", "", 900}, new object[] {"0001", "D101", "Volume", "m^3", 900},
				new object[] {"0001", "D202", "Pressure", "m", 900}, new object[] {"0002", "P0012", "Level", "", 900},
				new object[] {"0003", "D102", "Flow", "", 900});
			// North's D102 runs 00:00-00:45, 01:00-01:15 and 03:00-03:15 at 15 minutes: the 01:00
			// block starts where the first ends, the 03:00 block after a gap; D202 has a gap
			// before 02:00.
			DBaseTable.Write(Path.Combine(m_strFolder, "D0001.dbf"), s_astrDataFields,
				new object[] {"D102", "20261201", "00:00:00", 900, 4, 1, 2, 3, 4},
				new object[] {"D101", "20261205", "00:00:00", 900, 4, 10, 20, 30, 40},
				new object[] {"D102", "20261201", "01:00:00", 900, 2, 5, 6, "", ""},
				new object[] {"D202", "20261201", "00:00:00", 900, 4, 30.1, 30.2, 30.3, 30.4},
				new object[] {"D202", "20261201", "02:00:00", 900, 2, 30.5, 30.6, "", ""},
				new object[] {"D102", "20261201", "03:00:00", 900, 2, 7, 8, "", ""});
			// Valley's single block of four readings runs from 06:00, so its data ends at 07:00;
			// Empty (0003) gets no data file at all.
			DBaseTable.Write(Path.Combine(m_strFolder, "P0002.dbf"), s_astrDataFields,
				new object[] {"P0012", "20261202", "06:00:00", 900, 4, 11, 12, 13, 14});
		}

		public void Dispose()
		{
			if (m_objHost.Form != null)
				m_objHost.Form.Dispose();
			Directory.Delete(m_strFolder, true);
		}

		private T Find<T>(string a_strName) where T : Control
		{
			return (T) m_objHost.Form.Controls.Find(a_strName, true)[0];
		}

		/// <summary>runs the action, closing the modal dialog it opens; gives a message box's text</summary>
		private static string CloseDialog(Action a_actOpen)
		{
			string strText = null;
			// The timer ticks on the UI thread every 50 ms and keeps ticking while the action's
			// modal dialog runs its own message loop, so it can find that dialog and close it.
			Timer objTimer = new Timer();
			objTimer.Interval = 50;
			objTimer.Tick += delegate
			{
				foreach (Form objDialog in Application.OpenForms)
				{
					if (objDialog.Modal)
					{
						// Reads the message box form's private msgbox_text field; a dialog without
						// that field gives null.
						FieldInfo objText = objDialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						strText = objText == null ? null : (string) objText.GetValue(objDialog);
						// Setting DialogResult ends the modal loop so the action returns; the
						// timer stops after one dialog.
						objDialog.DialogResult = DialogResult.Cancel;
						objTimer.Stop();
						return;
					}
				}
			};
			objTimer.Start();
			try
			{
				a_actOpen();
			}
			finally
			{
				objTimer.Stop();
			}
			return strText;
		}

		/// <summary>opens the dialog and chooses the data folder, its dialog cancelled on the folder set</summary>
		private void OpenWithFolder()
		{
			m_objHost.PlugIn.MenuItems[0].PerformClick();
			ChooseFolder(m_strFolder);
		}

		private void ChooseFolder(string a_strFolder)
		{
			// The folder is put in the form's private field first; the test then expects
			// cancelling the folder dialog to keep it.
			typeof(DBaseImportForm).GetField("m_strFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m_objHost.Form, a_strFolder);
			CloseDialog(Find<Button>("btnSelectFolder").PerformClick);
		}

		private string Import()
		{
			return CloseDialog(Find<Button>("btnImport").PerformClick);
		}

		private static string Describe(LoggingFunction a_objFunction)
		{
			LoggedDataBlock objBlock = (LoggedDataBlock) a_objFunction.DataBlocks[0];
			return String.Join("|", a_objFunction.SiteName, a_objFunction.Name, a_objFunction.Type, a_objFunction.ReadingsType,
				a_objFunction.DataUnits, a_objFunction.DataInterval, objBlock.Start.ToString("dd HH:mm"), String.Join(" ", objBlock.Readings.ToArray()));
		}

		[Fact]
		public void Load_AnswersItsNamesAndOffersOneMenuItem()
		{
			IPlugBI objPlugIn = m_objHost.PlugIn;

			Assert.Equal(new[] {"DBaseImport", "Importer (DBase)", "1.0.0.0"}, new[] {objPlugIn.PlugID, objPlugIn.Name, objPlugIn.Version});
			Assert.False(objPlugIn.Support("import"));
			Assert.False(objPlugIn.Exec(new PlugCmd(objPlugIn, "DBaseImport", "import", null)));
			PWMenuItem objItem = Assert.Single(objPlugIn.MenuItems);
			Assert.Equal(s_objTexts.GetString("srImportMenu"), objItem.Text);
			Assert.Equal(s_objTexts.GetString("srImportExport"), objItem.ParentMenu);
		}

		[Fact]
		public void OpenDialog_HostGetsTheFormWithOneProgressPanel_OrTheImportError()
		{
			// The dialog opens on the desktop folder, here one that holds sites.
			Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", m_strFolder);
			m_objHost.PlugIn.MenuItems[0].PerformClick();
			Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", null);

			Assert.True(m_objHost.Form.Visible);
			// North counts 5 records: its three D102 and two D202 records, not the Cumulative D101
			// one.
			Assert.Equal(5, ((DBaseSiteEntry) m_objHost.Form.SiteList[0]).RecordCount);
			Assert.Single(m_objHost.Panels);
			Assert.True(Find<Button>("btnImport").Enabled);
			Assert.Null(m_objHost.PlugIn.CreateForm(1, null));

			m_objHost.Fail = true;
			// With the host failing, the click surfaces as ImportDBException carrying the
			// srErrorInitialisingDialog text.
			ImportDBException objError = Assert.Throws<ImportDBException>(() => m_objHost.PlugIn.MenuItems[0].PerformClick());
			Assert.Equal(s_objTexts.GetString("srErrorInitialisingDialog"), objError.Message);
		}

		[Fact]
		public void ChooseFolder_ListsSitesWithTheRangeAndCountOfTheirAverageRecords()
		{
			OpenWithFolder();

			Assert.Equal(new object[] {"North: Reservoir", "Valley", "Empty"}, Find<ListBox>("lstSites").Items.Cast<object>().ToArray());
			Assert.True(Find<Button>("btnImport").Enabled);
			DBaseSiteEntry objNorth = (DBaseSiteEntry) m_objHost.Form.SiteList[0];
			// Max is the end of North's last block, 03:00 plus two readings at 900 s, so 03:30;
			// Min is its earliest start.
			Assert.Equal(new object[] {5, new DateTime(2026, 12, 1, 0, 0, 0), new DateTime(2026, 12, 1, 3, 30, 0)}, new object[] {objNorth.RecordCount, objNorth.Min, objNorth.Max});
			Assert.Equal(1, ((DBaseSiteEntry) m_objHost.Form.SiteList[1]).RecordCount);
			Assert.Equal(0, ((DBaseSiteEntry) m_objHost.Form.SiteList[2]).RecordCount);

			ChooseFolder(Directory.CreateDirectory(Path.Combine(m_strFolder, "none")).FullName);
			Assert.Empty(Find<ListBox>("lstSites").Items);
			Assert.False(Find<Button>("btnImport").Enabled);
		}

		[Fact]
		public void SelectSites_SpansTheirDataAndNoneShowsNow()
		{
			OpenWithFolder();
			DateTimePicker dtpStart = Find<DateTimePicker>("dtpStart");
			DateTimePicker dtpEnd = Find<DateTimePicker>("dtpEnd");
			// With no site selected both pickers show the time the form set, which must lie within
			// a minute before now.
			Assert.InRange(DateTime.Now - dtpStart.Value, TimeSpan.Zero, TimeSpan.FromMinutes(1));
			Assert.InRange(DateTime.Now - dtpEnd.Value, TimeSpan.Zero, TimeSpan.FromMinutes(1));

			ListBox lstSites = Find<ListBox>("lstSites");
			lstSites.SetSelected(0, true);
			lstSites.SetSelected(1, true);

			// Selecting North and Valley spans from North's earliest start to 07:00, where
			// Valley's four-reading block from 06:00 ends.
			Assert.Equal(new DateTime(2026, 12, 1, 0, 0, 0), dtpStart.Value);
			Assert.Equal(new DateTime(2026, 12, 2, 7, 0, 0), dtpEnd.Value);
		}

		[Fact]
		public void Import_SavesABlockPerUnbrokenRunOfAverageReadings()
		{
			OpenWithFolder();
			for (int i = 0; i < 3; i++)
				Find<ListBox>("lstSites").SetSelected(i, true);

			Assert.Equal("2 " + s_objTexts.GetString("srFiles") + " " + s_objTexts.GetString("srImported"), Import());
			// North's D102 blocks at 00:00 and 01:00 join, since 00:00 plus four readings of 15
			// minutes is 01:00, giving 1 to 6; the 03:00 block follows a gap and stands alone, as
			// does D202's 02:00 block. D101, being Cumulative, is not saved, and "North:
			// Reservoir" arrives without its colon.
			Assert.Equal(new[] {
				"North Reservoir|Flow 1|Flow|Average|LitresPerSecond|00:15:00|01 00:00|1 2 3 4 5 6",
				"North Reservoir|Flow 1|Flow|Average|LitresPerSecond|00:15:00|01 03:00|7 8",
				"North Reservoir|Pressure 2|Pressure|Average|Metres|00:15:00|01 00:00|30.1 30.2 30.3 30.4",
				"North Reservoir|Pressure 2|Pressure|Average|Metres|00:15:00|01 02:00|30.5 30.6",
				"Valley|Pressure 1|Pressure|Average|Metres|00:15:00|02 06:00|11 12 13 14"},
				m_objHost.Saved.Cast<LoggingFunction>().Select(Describe).ToArray());
		}

		[Fact]
		public void Import_DropsReadingsOutsideFromAndTo()
		{
			OpenWithFolder();
			Find<ListBox>("lstSites").SetSelected(0, true);
			Find<DateTimePicker>("dtpStart").Value = new DateTime(2026, 12, 1, 1, 15, 0);
			Find<DateTimePicker>("dtpEnd").Value = new DateTime(2026, 12, 1, 3, 0, 0);

			Import();

			// From 01:15 to 03:00, both ends kept: of the joined D102 run only 6 (at 01:15) stays,
			// of the 03:00 block only 7; D202's 00:00 block falls wholly before the start and its
			// 02:00 block stays whole. Each string is Describe's start and readings fields.
			Assert.Equal(new[] {"01 01:15|6", "01 03:00|7", "01 02:00|30.5 30.6"},
				m_objHost.Saved.Cast<LoggingFunction>().Select(objFunction => String.Join("|", Describe(objFunction).Split('|'), 6, 2)).ToArray());
		}

		[Fact]
		public void Import_AFailedSaveReachesTheHostAndImportCanRunAgain()
		{
			OpenWithFolder();
			Find<ListBox>("lstSites").SetSelected(0, true);
			m_objHost.Saving += delegate { throw new InvalidOperationException("the database is full"); };

			// Every Execute throws, so the first save fails; the failure reaches the test as
			// ImportDBException, and Import is enabled again afterwards.
			Assert.Throws<ImportDBException>(() => Import());
			Assert.True(Find<Button>("btnImport").Enabled);
		}

		[Fact]
		public void Cancel_ClosesTheDialog()
		{
			m_objHost.PlugIn.MenuItems[0].PerformClick();

			Find<Button>("btnCancel").PerformClick();

			Assert.True(m_objHost.Form.IsDisposed);
		}

		[Fact]
		public void Cancel_StopsAnImportAtItsNextProgressStep()
		{
			OpenWithFolder();
			Find<ListBox>("lstSites").SetSelected(0, true);
			Find<ListBox>("lstSites").SetSelected(1, true);
			// The form closes during the first save; the import then stops, saving nothing more
			// and reporting 0 files imported.
			m_objHost.Saving += delegate { m_objHost.Form.Close(); };

			Assert.StartsWith("0 ", Import());
			Assert.Single(m_objHost.Saved);
		}
	}
}
