/*
 * Imports logged readings from a folder of dBase tables and hands them to the host application as
 * logging functions. When the form is created, and again when the folder changes, PopulateSiteList
 * reads the site table "_sitecfg.dbf". For each site, FindMaxMinTimes scans the data file to
 * record its earliest start, latest end and count of permitted records. Picking sites in the list
 * flags their entries and sets the date pickers to the span those sites cover. Import runs
 * ImportData, and ImportFile reads the readings inside the chosen range, converts them and sends
 * each result to the host with a "saveloggeddata" command. All loops report to one shared progress
 * bar through UpdateProgress, which also ends them once the form starts closing.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;
using DalleRex.PlugIn;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using Valmebex.Utilities;

namespace DalleRex.DBaseImport
{
	/// <summary>
	/// The host gets the source plug-in and a single status bar panel through IPlugInForm. It gets
	/// no toolbars or property pages, and CloseAfterCreate is false, so the form stays open after
	/// it is created.
	/// </summary>
	public class DBaseImportForm : System.Windows.Forms.Form, IPlugInForm
	{
		private System.Windows.Forms.Label lblImportFolder;
		private System.Windows.Forms.TextBox txtImportFolder;
		private System.Windows.Forms.Button btnSelectFolder;
		private System.Windows.Forms.Label lblFrom;
		private System.Windows.Forms.Label lblTo;
		/// <summary>
		/// The folder every dBase reader opens from. PopulateSiteList builds the site table path by
		/// appending "\\_sitecfg.dbf" to it.
		/// </summary>
		private string m_strFolder;
		/// <summary>
		/// Holds one DBaseSiteEntry per site table row, in the same order as the lstSites items, so
		/// a list index is also an index into this list.
		/// </summary>
		private ArrayList m_arlSiteList;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.ListBox lstSites;
		private System.Windows.Forms.DateTimePicker dtpStart;
		private System.Windows.Forms.DateTimePicker dtpEnd;
		private PWStatusBarPanel m_objStatusBarPanel;
		private PWStatusBarProgressBar m_objStatusBarProgressBar;
		private PWStatusBarProgressBar.PWStatusBarProgressBarProperties m_objPWStatusBarProgressBarProperties;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblFolder;

		/// <summary>
		/// Supplies the localized status texts and message captions from this assembly's
		/// "DBaseImport.Language" resources.
		/// </summary>
		private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DBaseImport.Language", Assembly.GetExecutingAssembly());

		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Set when the form starts closing. From then on UpdateProgress returns false, which ends
		/// the reading, conversion and save loops.
		/// </summary>
		private bool m_bolAborted ;
		private System.Windows.Forms.TableLayoutPanel tableDates;
		private System.Windows.Forms.TableLayoutPanel tableFolder;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private IPlugBI m_objSourcePlugIn;

		public System.Collections.ArrayList SiteList
		{
			get
			{
				return m_arlSiteList;
			}
			set
			{
				m_arlSiteList = value;
			}
		}

		/// <summary>
		/// Lists the readings types that PermittedType accepts. Only Average is added, so records
		/// that decode as Cumulative, Minimum, Maximum or Unknown are skipped both when times are
		/// scanned and when data is imported.
		/// </summary>
		private ArrayList m_enuPermittedTypes = new ArrayList();

		public DBaseImportForm(IPlugBI objSourcePlugIn)
		{
			// The UI culture is set before InitializeComponent so that the component resources
			// load for the user's culture.
			Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;
			m_objSourcePlugIn = objSourcePlugIn;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			JulianConversion objJulian = new JulianConversion();
			m_strFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
			txtImportFolder.Text = m_strFolder;
			// These starting values last only briefly: UpdateTimes, at the end of
			// PopulateSiteList, sets both pickers again.
			dtpStart.Value = objJulian.JulianToDateTime((long) objJulian.GetCurrentJulianTime());
			dtpEnd.Value = objJulian.JulianToDateTime((long) objJulian.GetCurrentJulianTime());
			m_enuPermittedTypes.Add(ReadingsTypeEnum.Average);
			// The host asks for the status bar panels only once the form is made, so the site
			// list read here shows its progress in a panel of its own.
			m_objStatusBarPanel = new PWStatusBarPanel ();
			// PopulateSiteList on the next line writes to this bar, so the bar must exist first.
			m_objStatusBarProgressBar = new PWStatusBarProgressBar (m_objStatusBarPanel, ref m_objPWStatusBarProgressBarProperties);
			// Import is enabled only when at least one site row was read and the read was not
			// aborted.
			btnImport.Enabled = PopulateSiteList();
		}

		#region Dispose

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose ();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region IPlugInForm Members

		IPlugBI IPlugInForm.SourcePlugIn
		{
			get {return m_objSourcePlugIn;}
		}

		bool IPlugInForm.CloseAfterCreate
		{
			get {return false;}
		}

		PWStatusBarPanel[] IPlugInForm.StatusBarPanels
		{
			get
			{
				// Replaces the panel and bar made in the constructor, so later progress appears in
				// the panel the host actually shows.
				m_objStatusBarPanel = new PWStatusBarPanel ();
				// Sets the panel width to a long sample string measured in a temporary StatusBar's
				// font, plus 4 pixels.
				using (StatusBar objStatusBar = new StatusBar())
				using (Graphics objGraphics = objStatusBar.CreateGraphics())
					((StatusBarPanel) m_objStatusBarPanel).Width = (int) objGraphics.MeasureString ("A very long string to make the progress bar as wide as possible", objStatusBar.Font).Width + 4;
				m_objStatusBarProgressBar = new PWStatusBarProgressBar (m_objStatusBarPanel, ref m_objPWStatusBarProgressBarProperties);
				
				return new PWStatusBarPanel[] {m_objStatusBarPanel};
			}
		}

		PWToolBar[] IPlugInForm.ToolBars
		{
			get {return null;}
		}

		PWTabPage[] IPlugInForm.PropertyPages
		{
			get {return null;}
		}

		/// <summary>
		/// There are no property pages, so there is nothing to apply.
		/// </summary>
		void IPlugInForm.ApplyProperties (object sender, PlugInPropertiesEventArgs e)
		{
		}

		#endregion

		#region InitializeComponent code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DBaseImportForm));
			this.lblImportFolder = new System.Windows.Forms.Label();
			this.txtImportFolder = new System.Windows.Forms.TextBox();
			this.btnSelectFolder = new System.Windows.Forms.Button();
			this.lblFrom = new System.Windows.Forms.Label();
			this.lblTo = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnImport = new System.Windows.Forms.Button();
			this.lstSites = new System.Windows.Forms.ListBox();
			this.dtpStart = new System.Windows.Forms.DateTimePicker();
			this.dtpEnd = new System.Windows.Forms.DateTimePicker();
			this.label1 = new System.Windows.Forms.Label();
			this.lblFolder = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tableDates = new System.Windows.Forms.TableLayoutPanel();
			this.tableFolder = new System.Windows.Forms.TableLayoutPanel();
			this.tableDates.SuspendLayout();
			this.tableFolder.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblImportFolder
			// 
			this.lblImportFolder.AccessibleDescription = null;
			this.lblImportFolder.AccessibleName = null;
			resources.ApplyResources(this.lblImportFolder, "lblImportFolder");
			this.lblImportFolder.Font = null;
			this.lblImportFolder.Name = "lblImportFolder";
			// 
			// txtImportFolder
			// 
			this.txtImportFolder.AccessibleDescription = null;
			this.txtImportFolder.AccessibleName = null;
			resources.ApplyResources(this.txtImportFolder, "txtImportFolder");
			this.txtImportFolder.BackgroundImage = null;
			this.txtImportFolder.Font = null;
			this.txtImportFolder.Name = "txtImportFolder";
			// 
			// btnSelectFolder
			// 
			this.btnSelectFolder.AccessibleDescription = null;
			this.btnSelectFolder.AccessibleName = null;
			resources.ApplyResources(this.btnSelectFolder, "btnSelectFolder");
			this.btnSelectFolder.BackgroundImage = null;
			this.btnSelectFolder.Font = null;
			this.btnSelectFolder.Name = "btnSelectFolder";
			this.btnSelectFolder.Click += new System.EventHandler(this.btnSelectFolder_Click);
			// 
			// lblFrom
			// 
			this.lblFrom.AccessibleDescription = null;
			this.lblFrom.AccessibleName = null;
			resources.ApplyResources(this.lblFrom, "lblFrom");
			this.lblFrom.Font = null;
			this.lblFrom.Name = "lblFrom";
			// 
			// lblTo
			// 
			this.lblTo.AccessibleDescription = null;
			this.lblTo.AccessibleName = null;
			resources.ApplyResources(this.lblTo, "lblTo");
			this.lblTo.Font = null;
			this.lblTo.Name = "lblTo";
			// 
			// btnCancel
			// 
			this.btnCancel.AccessibleDescription = null;
			this.btnCancel.AccessibleName = null;
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.BackgroundImage = null;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Font = null;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnImport
			// 
			this.btnImport.AccessibleDescription = null;
			this.btnImport.AccessibleName = null;
			resources.ApplyResources(this.btnImport, "btnImport");
			this.btnImport.BackgroundImage = null;
			this.btnImport.Font = null;
			this.btnImport.Name = "btnImport";
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// lstSites
			// 
			this.lstSites.AccessibleDescription = null;
			this.lstSites.AccessibleName = null;
			resources.ApplyResources(this.lstSites, "lstSites");
			this.lstSites.BackgroundImage = null;
			this.lstSites.Font = null;
			this.lstSites.Name = "lstSites";
			this.lstSites.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lstSites.SelectedIndexChanged += new System.EventHandler(this.lstSites_SelectedIndexChanged);
			// 
			// dtpStart
			// 
			this.dtpStart.AccessibleDescription = null;
			this.dtpStart.AccessibleName = null;
			resources.ApplyResources(this.dtpStart, "dtpStart");
			this.dtpStart.BackgroundImage = null;
			this.dtpStart.CalendarFont = null;
			this.dtpStart.Font = null;
			this.dtpStart.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpStart.Name = "dtpStart";
			// 
			// dtpEnd
			// 
			this.dtpEnd.AccessibleDescription = null;
			this.dtpEnd.AccessibleName = null;
			resources.ApplyResources(this.dtpEnd, "dtpEnd");
			this.dtpEnd.BackgroundImage = null;
			this.dtpEnd.CalendarFont = null;
			this.dtpEnd.Font = null;
			this.dtpEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpEnd.Name = "dtpEnd";
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// lblFolder
			// 
			this.lblFolder.AccessibleDescription = null;
			this.lblFolder.AccessibleName = null;
			resources.ApplyResources(this.lblFolder, "lblFolder");
			this.lblFolder.Font = null;
			this.lblFolder.Name = "lblFolder";
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.Name = "label2";
			// 
			// tableDates
			// 
			this.tableDates.AccessibleDescription = null;
			this.tableDates.AccessibleName = null;
			resources.ApplyResources(this.tableDates, "tableDates");
			this.tableDates.BackgroundImage = null;
			this.tableDates.Controls.Add(this.dtpStart, 1, 0);
			this.tableDates.Controls.Add(this.label2, 0, 1);
			this.tableDates.Controls.Add(this.label1, 0, 0);
			this.tableDates.Controls.Add(this.dtpEnd, 1, 1);
			this.tableDates.Font = null;
			this.tableDates.Name = "tableDates";
			// 
			// tableFolder
			// 
			this.tableFolder.AccessibleDescription = null;
			this.tableFolder.AccessibleName = null;
			resources.ApplyResources(this.tableFolder, "tableFolder");
			this.tableFolder.BackgroundImage = null;
			this.tableFolder.Controls.Add(this.btnSelectFolder, 2, 0);
			this.tableFolder.Controls.Add(this.txtImportFolder, 1, 0);
			this.tableFolder.Controls.Add(this.lblFolder, 0, 0);
			this.tableFolder.Font = null;
			this.tableFolder.Name = "tableFolder";
			// 
			// DBaseImportForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.tableFolder);
			this.Controls.Add(this.tableDates);
			this.Controls.Add(this.lstSites);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblTo);
			this.Controls.Add(this.lblFrom);
			this.Controls.Add(this.btnImport);
			this.Controls.Add(this.lblImportFolder);
			this.Name = "DBaseImportForm";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DBaseImportForm_Closing);
			this.tableDates.ResumeLayout(false);
			this.tableDates.PerformLayout();
			this.tableFolder.ResumeLayout(false);
			this.tableFolder.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Rebuilds the site list and the list box from the current folder, returning true when at
		/// least one site was found. If the site table is missing or fails to open, the list stays
		/// empty. An abort closes the table and returns false before the list box is filled or
		/// UpdateTimes runs.
		/// </summary>
		private bool PopulateSiteList()
		{
			m_arlSiteList = new ArrayList ();
			this.lstSites.Items.Clear ();
			FileInfo objFileInfo = new FileInfo(m_strFolder + "\\_sitecfg.dbf");

			if (objFileInfo.Exists)
			{
				long lngFileSize = objFileInfo.Length;
				DBaseSiteFile objSiteFile = new DBaseSiteFile (m_strFolder);

				if (objSiteFile.Open())
				{
					m_objStatusBarProgressBar.Text = resourceManager.GetString("srBuilding");
					// The table size divided by 200 estimates the number of rows; for example,
					// 40,000 bytes gives 200 steps, one per row read.
					m_objStatusBarProgressBar.Maximum = (int)(lngFileSize / 200);
					m_objStatusBarProgressBar.Value = 0;

					while (objSiteFile.ReadNext())
					{
						string strSiteName = objSiteFile.SiteName;
						string strLoggerID = objSiteFile.LoggerID;

						DBaseSiteEntry objSiteEntry = new DBaseSiteEntry (strSiteName, strLoggerID);
						// Min, Max and RecordCount are filled in before the entry is stored, so
						// the date span and the import's skip test can rely on them.
						FindMaxMinTimes (ref objSiteEntry);
						m_arlSiteList.Add (objSiteEntry);

						if (!UpdateProgress())
						{
							objSiteFile.Close ();
							return false;
						}
					}
					objSiteFile.Close ();
					m_objStatusBarProgressBar.Clear ();

					// Items are added in list order so that list box indices stay matched to
					// m_arlSiteList.
					object[] arrItemList = new object[m_arlSiteList.Count];
					for (int i=0; i<m_arlSiteList.Count; i++)
					{
						DBaseSiteEntry objSiteEntry = (DBaseSiteEntry) m_arlSiteList[i];
						arrItemList[i] = objSiteEntry.SiteName;
					}
					this.lstSites.Items.AddRange (arrItemList);
				}
			}

			UpdateTimes ();
			return (m_arlSiteList.Count > 0);
		}

		/// <summary>
		/// First clears every Selected flag, then sets the flag for each highlighted index; this
		/// depends on the list box and the site list having the same order.
		/// </summary>
		private void UpdateSitesSelected ()
		{
			foreach (DBaseSiteEntry objSiteEntry in m_arlSiteList)
				objSiteEntry.Selected = false;

			foreach (int intIndex in lstSites.SelectedIndices)
				((DBaseSiteEntry) m_arlSiteList[intIndex]).Selected = true;
		}

		/// <summary>
		/// Sets the pickers to the widest span covered by the selected sites. For example, one site
		/// spanning day 1 to day 5 and another spanning day 3 to day 9 give day 1 to day 9.
		/// </summary>
		public void UpdateTimes()
		{
			DateTime dtMin = DateTime.MaxValue;
			DateTime dtMax = DateTime.MinValue;

			foreach (DBaseSiteEntry objSiteEntry in m_arlSiteList)
			{
				if (objSiteEntry.Selected)
				{
					if (objSiteEntry.Min < dtMin)
						dtMin = objSiteEntry.Min;

					if (objSiteEntry.Max > dtMax)
						dtMax = objSiteEntry.Max;
				}
			}

			// If no site is selected, the sentinels remain unchanged and both pickers fall back to
			// the current time.
			if (dtMin == DateTime.MaxValue)
				this.dtpStart.Value = DateTime.Now; else
				dtpStart.Value = dtMin;

			if (dtMax == DateTime.MinValue)
				dtpEnd.Value = DateTime.Now; else
				dtpEnd.Value = dtMax;
		}

		/// <summary>
		/// Advances the bar by one step and processes pending window messages so the form stays
		/// responsive. It returns false once closing has set the abort flag.
		/// </summary>
		public bool UpdateProgress()
		{
			m_objStatusBarProgressBar.Value ++;
			Application.DoEvents ();

			return (!m_bolAborted) ;
		}

		public void setListItems(int noOfItems, string[] itemString, ListBox listBox)
		{
			listBox.Items.Clear ();
		}

		/// <summary>
		/// Reads the site's parameter record to choose the data file name, then scans that file.
		/// Each permitted record lowers Min to its start and raises Max to its start plus
		/// NumReadings × MeasInterval seconds; for example, a start of 08:00 with 96 readings at
		/// 900 s ends 86,400 s later. A RecordCount of zero makes ImportData skip the site.
		/// </summary>
		public void FindMaxMinTimes(ref DBaseSiteEntry a_objSiteEntry)
		{
			DBaseDataFile objDataFile = new DBaseDataFile (m_strFolder);
			DBaseParamFile objParamFile = new DBaseParamFile (m_strFolder);
			bool bolSplitLevel = false;

			if (objParamFile.Open())
			{
				if (objParamFile.Find(a_objSiteEntry.FileID))
				{
					// The site's first parameter record decides the file name form: a 5-character
					// channel code selects the split-level name.
					bolSplitLevel = (objParamFile.ChannelNumber.Length == 5);
				}
				objParamFile.Close();
			}

			// If the data file does not open, the entry keeps whatever Min, Max and count it was
			// created with.
			if (objDataFile.Open(a_objSiteEntry.MakeFileName(bolSplitLevel)))
			{
				while (objDataFile.ReadNext())
				{
					if (PermittedType(objDataFile.ChannelNumber))
					{
						if (objDataFile.Start < a_objSiteEntry.Min)
							a_objSiteEntry.Min = objDataFile.Start;

						DateTime dtEnd = objDataFile.Start.AddSeconds(objDataFile.NumReadings * objDataFile.MeasInterval);
						if (dtEnd > a_objSiteEntry.Max)
							a_objSiteEntry.Max = dtEnd;

						a_objSiteEntry.RecordCount ++;
					}
				}
				objDataFile.Close();
			}
		}

		/// <summary>
		/// For each selected site, replaces Min and Max with the picked range, which then bounds
		/// the import. Sites with no permitted records are passed over. Returns the number of sites
		/// imported.
		/// </summary>
		public int ImportData(DBaseSiteImport a_objSiteImport)
		{
			string strCurrentSite = "";
			ArrayList arrSitesList = a_objSiteImport.SiteList;
			int intSitesInserted = 0;
			int intSitesSelected = 0;

			foreach (DBaseSiteEntry objSiteEntry in arrSitesList)
			{
				if (objSiteEntry.Selected)
				{
					strCurrentSite = objSiteEntry.SiteName;
					objSiteEntry.Min = a_objSiteImport.Start;
					objSiteEntry.Max = a_objSiteImport.End;

					try
					{
						if (objSiteEntry.RecordCount > 0)
						{
							// A false result, from an abort or a missing data file, ends the loop.
							// The remaining sites are skipped, but the summary message still
							// appears.
							if (!ImportFile(a_objSiteImport.Path, objSiteEntry))
								break;
							intSitesInserted++;
						}
						intSitesSelected++;
					}
					catch (ImportDBException idb_excp)
					{
						MessageBox.Show(strCurrentSite + "\n" + idb_excp.Message, resourceManager.GetString("srImportData"));
						throw idb_excp;
					}
					catch (LoggedDataException ldb_excp)
					{
						MessageBox.Show(strCurrentSite + "\n" + ((Exception) ldb_excp).Message, resourceManager.GetString("srImportData"));
						throw ldb_excp;
					}
					catch (Exception exp)
					{
						// Any other exception is wrapped with the site name and a localized
						// message, with the original kept as the inner exception.
						throw new ImportDBException (strCurrentSite + "\n" + resourceManager.GetString("srErrorImporting"), exp);
					}
				}
			}

			m_objStatusBarProgressBar.Clear ();
			MessageBox.Show(intSitesInserted + " " + resourceManager.GetString("srFiles") + " " + resourceManager.GetString("srImported"));

			return intSitesInserted;
		}

		/// <summary>
		/// Works in three phases: read contiguous blocks of readings inside the site's range,
		/// convert each block to a LoggingFunction, then save each one through the host. Returns
		/// false on abort or when a parameter record names a missing data file. If the parameter
		/// file does not open, it returns true having saved nothing.
		/// </summary>
		private bool ImportFile(string a_strPath, DBaseSiteEntry a_objSiteEntry)
		{
			ArrayList arlImportItems = new ArrayList ();
			ArrayList arlLoggingFunctions = new ArrayList ();
			string strLastFile = "";
			string strNewFile = "";

			DBaseParamFile objParamFile = new DBaseParamFile (a_strPath);

			if (objParamFile.Open())
			{
				// The loop runs once for each parameter record that Find yields for this site's
				// FileID, and it ends only when Find returns false.
				while (objParamFile.Find(a_objSiteEntry.FileID))
				{
					// Each parameter record picks its own file name form, so channels of one site
					// may come from different data files.
					bool bolSplitLevel = (objParamFile.ChannelNumber.Length == 5);
					strNewFile = a_objSiteEntry.MakeFileName(bolSplitLevel);
					DBaseDataFile objDataFile = new DBaseDataFile (a_strPath);

					// A missing data file stops the whole site and returns false, and ImportData
					// treats this the same as an abort.
					FileInfo objDataFileInfo = new FileInfo (a_strPath + "\\" + strNewFile);
					if (!objDataFileInfo.Exists)
					{
						objParamFile.Close ();
						return false;
					}

					if (objDataFile.Open(strNewFile))
					{
						// The bar is reset only when the file name changes, so consecutive
						// channels read from one file continue on the same bar.
						if (strNewFile != strLastFile)
						{
							m_objStatusBarProgressBar.Text = resourceManager.GetString("srReading") + a_objSiteEntry.SiteName + "...";
							m_objStatusBarProgressBar.Value = 0;
							m_objStatusBarProgressBar.Maximum = a_objSiteEntry.RecordCount;
							Application.DoEvents();

							strLastFile = strNewFile;
						}

						if (objDataFile.Find(objParamFile.ChannelNumber, objParamFile.MeasInterval) && PermittedType(objParamFile.ChannelNumber))
						{
							DateTime dtNext = objDataFile.Start;
							ChannelData objChannelData = new ChannelData ();
							SetupChannelData (ref objChannelData, objParamFile, objDataFile);
							objChannelData.StartTime = dtNext;

							do
							{
								// A record whose start is not the expected next time closes the
								// current block and starts a new one, so each block stays evenly
								// spaced. For example, a block starting at 00:00 with 4 readings
								// at 15 minutes expects 01:00; a record starting at 02:00 opens a
								// new block.
								if (dtNext != objDataFile.Start)
								{
									if (objChannelData.DataReadings.Count > 0)
										arlImportItems.Add (objChannelData);

									objChannelData = new ChannelData ();
									SetupChannelData (ref objChannelData, objParamFile, objDataFile);
									dtNext = objDataFile.Start;
									objChannelData.StartTime = dtNext;
								}

								int intReadings = objDataFile.NumReadings;
								int i = 0;

								// Readings before the range start are skipped and the block start
								// moves to the first reading kept. With a 00:00 start, 15-minute
								// steps and a Min of 00:40, three readings are skipped and the
								// block starts at 00:45.
								if (dtNext < a_objSiteEntry.Min)
								{
									while (dtNext < a_objSiteEntry.Min && i < intReadings)
									{
										dtNext = dtNext + objChannelData.MeasInterval;
										i++;
									}
									objChannelData.StartTime = dtNext;
								}

								// Readings are kept up to and including Max. Any left over in the
								// record are dropped, so the next record will not match dtNext and
								// goes into a new block, which is discarded if it stays empty.
								while (dtNext <= a_objSiteEntry.Max && i < intReadings)
								{
									objChannelData.DataReadings.Add (objDataFile.Readings[i++]);
									dtNext = dtNext + objChannelData.MeasInterval;
								}

								// The bar advances one step for each data record read.
								if (!UpdateProgress())
								{
									objDataFile.Close ();
									objParamFile.Close ();
									return false;
								}
							}
							while (objDataFile.Find(objParamFile.ChannelNumber, objParamFile.MeasInterval));

							// The last block is kept only if it holds readings.
							if (objChannelData.DataReadings.Count > 0)
								arlImportItems.Add (objChannelData);
						}

						objDataFile.Close();
					}
				}

				objParamFile.Close();
			}

			m_objStatusBarProgressBar.Text = resourceManager.GetString("srProcessing") + a_objSiteEntry.SiteName + "...";
			m_objStatusBarProgressBar.Value = 0;
			m_objStatusBarProgressBar.Maximum = arlImportItems.Count;

			foreach (ChannelData objChannelData in arlImportItems)
			{
				LoggingFunction import = new LoggingFunction();
				import.SiteName = StringUtilities.RemoveIllegalCharacterrs(a_objSiteEntry.SiteName);
				try
				{
					// If the channel description parses as a type name, that type is used; any
					// failure falls back to the type decoded from the channel code. The function
					// name is that type's text followed by the channel number.
					LoggingFunctionEnum lfEnum = LoggingFunctionType.Parse(objChannelData.Name);
					import.Type = new LoggingFunctionType(lfEnum);
				}
				catch
				{
					import.Type = objChannelData.Type;
				}
				import.Name = import.Type.ToString() + " " + objChannelData.ChannelNum.ToString();
				import.ReadingsType = objChannelData.RdgsType;
				import.DataUnits = objChannelData.Units;
				import.DataInterval = objChannelData.MeasInterval;

				import.AddLoggedDataBlock (objChannelData.StartTime, objChannelData.DataReadings, (DataUnitsEnum) import.DataUnits);
				// Each function carries exactly one data block, starting at the block's start
				// time.
				arlLoggingFunctions.Add (import);

				if (!UpdateProgress())
					return false;
			}

			// Each function is saved in turn as a "saveloggeddata" command to "DataBase". An abort
			// between saves returns false, but the saves already made stay in place.
			m_objStatusBarProgressBar.Text = resourceManager.GetString("srSaving") + a_objSiteEntry.SiteName + "...";
			m_objStatusBarProgressBar.Value = 0;
			m_objStatusBarProgressBar.Maximum = arlLoggingFunctions.Count;

			foreach (LoggingFunction objLoggingFunction in arlLoggingFunctions)
			{
				try
				{
					PlugCmd objPlugCmd = new PlugCmd (m_objSourcePlugIn, "DataBase", "saveloggeddata", objLoggingFunction);
					m_objSourcePlugIn.Host.Execute (objPlugCmd);
				}
				catch
				{
					// A failed save reaches ImportData, which reports it with the site's name.
					throw;
				}
				if (!UpdateProgress())
					return false;
			}
			return true;
		}

		/// <summary>
		/// Decodes the readings type, channel number, type and default units from the data file's
		/// channel code. A known units text in the parameter file overrides those units, and the
		/// interval comes from the parameter file in seconds.
		/// </summary>
		private void SetupChannelData(ref ChannelData a_objChannelData, DBaseParamFile a_objParamFile, DBaseDataFile a_objDataFile)
		{
			a_objChannelData.Name = a_objParamFile.ChannelDesc;
			DecodeChannelName (a_objDataFile.ChannelNumber, ref a_objChannelData.Type, ref a_objChannelData.ChannelNum, ref a_objChannelData.RdgsType, ref a_objChannelData.Units);
			a_objChannelData.Units = DecodeDataUnits (a_objChannelData.Units, a_objParamFile.MeasUnits);
			a_objChannelData.MeasInterval = TimeSpan.FromSeconds(a_objParamFile.MeasInterval);
		}

		/// <summary>
		/// Decodes the channel code and accepts it only if its readings type is in
		/// m_enuPermittedTypes.
		/// </summary>
		private bool PermittedType(string a_strChanName)
		{
			LoggingFunctionType enuType = (LoggingFunctionType) LoggingFunctionEnum.Unknown;
			ReadingsType enuReadingsType = (ReadingsType) ReadingsTypeEnum.Unknown;
			DataUnitsType enuDataUnitsType = (DataUnitsType) DataUnitsEnum.Unknown;
			int intChanNum = 0;

			DecodeChannelName (a_strChanName, ref enuType, ref intChanNum, ref enuReadingsType, ref enuDataUnitsType);

			ReadingsTypeEnum enuRdgsEnum = (ReadingsTypeEnum) enuReadingsType;
			for (int i=0; i<m_enuPermittedTypes.Count; i++)
			{
				if (enuRdgsEnum == (ReadingsTypeEnum) m_enuPermittedTypes[i])
					return true;
			}

			return false;
		}

		/// <summary>
		/// Handles two code layouts. A 4-character code is a type letter, a port digit and a
		/// two-digit subtype; for example, "D207" gives channel 2, Average, Flow, litres per
		/// second. Any other code is a letter, a two-digit subtype, a port and a subport, with the
		/// channel always 1; for example, "P0011" gives Pressure, metres, Average. Codes shorter
		/// than 5 characters other than 4 make Substring throw, and a non-digit port makes Convert
		/// throw.
		/// </summary>
		private void DecodeChannelName(string a_strChanName, ref LoggingFunctionType a_enuMeasType, ref int a_intChanNum, ref ReadingsType a_enuReadingsType, ref DataUnitsType a_enuUnitsType)
		{
			if (a_strChanName.Length == 4)
			{
				string strType = a_strChanName.Substring(0, 1);
				string strLoggerPort = a_strChanName.Substring(1, 1);
				string strSubType = a_strChanName.Substring(2, 2);
				a_intChanNum = System.Convert.ToInt32 (strLoggerPort);

				switch (strSubType)
				{
					// In the 4-character form, outputs are not reset first, so a non-"D"
					// cumulative code or an unlisted subtype leaves the caller's values in place.
					case "06":
					case "01":
						a_enuReadingsType = (ReadingsType) ReadingsTypeEnum.Cumulative;
						if (strType == "D")
						{
							a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Volume;
							a_enuUnitsType = (DataUnitsType) DataUnitsEnum.CubicMetres;
						}
						break;

					case "07":
					case "02":
					case "03":
					case "08":
					case "11":
					case "12":
						a_enuReadingsType = (ReadingsType) ReadingsTypeEnum.Average;
						if (strType == "D")
						{
							a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Flow;
							a_enuUnitsType = (DataUnitsType) DataUnitsEnum.LitresPerSecond;
						}
						else
						{
							a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Pressure;
							a_enuUnitsType = (DataUnitsType) DataUnitsEnum.Metres;
						}
						break;

					case "04":
					case "09":
					case "13":
						a_enuReadingsType = (ReadingsType) ReadingsTypeEnum.Minimum;
						if (strType == "D")
						{
							a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Flow;
							a_enuUnitsType = (DataUnitsType) DataUnitsEnum.LitresPerSecond;
						}
						else
						{
							a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Pressure;
							a_enuUnitsType = (DataUnitsType) DataUnitsEnum.Metres;
						}
						break;

					case "05":
					case "10":
					case "14":
						a_enuReadingsType = (ReadingsType) ReadingsTypeEnum.Maximum;
						if (strType == "D")
						{
							a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Flow;
							a_enuUnitsType = (DataUnitsType) DataUnitsEnum.LitresPerSecond;
						}
						else
						{
							a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Pressure;
							a_enuUnitsType = (DataUnitsType) DataUnitsEnum.Metres;
						}
						break;
				}
			}
			else
			{
				a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Unknown;
				a_enuUnitsType = (DataUnitsType) DataUnitsEnum.Unknown;
				a_enuReadingsType = (ReadingsType) ReadingsTypeEnum.Unknown;

				string strType = a_strChanName.Substring (0, 1);
				string strSubType = a_strChanName.Substring (1, 2);
				string strLoggerPort = a_strChanName.Substring (3, 1);
				string strSubPort = a_strChanName.Substring (4, 1);

				a_intChanNum = 1;

				switch (strSubType)
				{
					case "02":
						a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Volume;
						a_enuUnitsType = (DataUnitsType) DataUnitsEnum.CubicMetres;
						break;

					case "01":
						a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Flow;
						a_enuUnitsType = (DataUnitsType) DataUnitsEnum.LitresPerSecond;
						break;

					case "00":
						a_enuMeasType = (LoggingFunctionType) LoggingFunctionEnum.Pressure;
						a_enuUnitsType = (DataUnitsType) DataUnitsEnum.Metres;
						break;
				}

				// An unlisted subport leaves the readings type Unknown, which PermittedType
				// rejects.
				switch (strSubPort)
				{
					case "1":
					case "2":
						a_enuReadingsType = (ReadingsType) ReadingsTypeEnum.Average;
						break;

					case "3":
						a_enuReadingsType = (ReadingsType) ReadingsTypeEnum.Maximum;
						break;

					case "4":
						a_enuReadingsType = (ReadingsType) ReadingsTypeEnum.Minimum;
						break;
				}
			}
		}

		/// <summary>
		/// Lowercases the text and maps known spellings, so "Litres/Sec" becomes LitresPerSecond.
		/// Unrecognized text returns the passed units unchanged.
		/// </summary>
		private DataUnitsType DecodeDataUnits(DataUnitsType a_enuUnitsType, string a_strUnits)
		{

			switch (a_strUnits.ToLower())
			{

				case "l/s":
				case "litres/sec":
					a_enuUnitsType = (DataUnitsType) DataUnitsEnum.LitresPerSecond;
					break;

				case "m":
				case "metres":
					a_enuUnitsType = (DataUnitsType) DataUnitsEnum.Metres;
					break;

				case "l":
				case "litres":
					a_enuUnitsType = (DataUnitsType) DataUnitsEnum.Litres;
					break;

				case "cu.m":
				case "cubic metres":
				case "m^3":
					a_enuUnitsType = (DataUnitsType) DataUnitsEnum.CubicMetres;
					break;

			}
			return a_enuUnitsType;
		}

		/// <summary>
		/// The dialog result is not checked; the list is rebuilt from whatever path the dialog
		/// holds after it closes.
		/// </summary>
		private void btnSelectFolder_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog objFolderDialog = new FolderBrowserDialog ();
			objFolderDialog.RootFolder = System.Environment.SpecialFolder.Desktop;
			objFolderDialog.SelectedPath = m_strFolder;
			objFolderDialog.Description = resourceManager.GetString("srSelect");
			objFolderDialog.ShowDialog ();
			m_strFolder = objFolderDialog.SelectedPath;
			txtImportFolder.Text = m_strFolder;
			btnImport.Enabled = PopulateSiteList();
		}
	
		/// <summary>
		/// Passes the site list itself, Selected flags included, so ImportData's changes to Min and
		/// Max remain on these entries. The finally block re-enables Import even when ImportData
		/// throws.
		/// </summary>
		private void btnImport_Click(object sender, System.EventArgs e)
		{
			DBaseSiteImport objSiteImport = new DBaseSiteImport (m_strFolder, dtpStart.Value, dtpEnd.Value, m_arlSiteList);
			btnImport.Enabled = false;
			try
			{
				ImportData (objSiteImport);
			}
			finally
			{
				btnImport.Enabled = true;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close ();
		}

		/// <summary>
		/// The selection must be marked first, because UpdateTimes reads the Selected flags.
		/// </summary>
		private void lstSites_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateSitesSelected ();
			UpdateTimes ();
		}

		/// <summary>
		/// The close is not cancelled; a loop running inside DoEvents sees the flag at its next
		/// UpdateProgress call and stops.
		/// </summary>
		private void DBaseImportForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_bolAborted = true;
		}
	}
}
