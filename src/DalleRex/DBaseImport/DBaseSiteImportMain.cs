/*
 * Holds the settings for importing dBase site data files and hooks the importer into a host
 * application's menu. DBaseSiteImport bundles a data path, a start and end time window and a list
 * of sites, while DBaseSiteEntry describes one site, carries its time range and record count, and
 * builds the name of its data file. DBaseImportInterface implements the plug-in contract: its menu
 * item's click asks the host to open a form, and the host calls CreateForm back with the form ID
 * to get a new DBaseImportForm. The host must be assigned before the menu item is clicked.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

using DalleRex.CommonData; 
using DalleRex.CommonLib;
using DalleRex.PlugIn;

namespace DalleRex.DBaseImport
{
	/// <summary>
	/// all data relevant for the DBase site import
	/// </summary>
	public class DBaseSiteImport
	{
		private string m_strPath;
		private DateTime m_dtStart;
		private DateTime m_dtEnd;
		private ArrayList m_arlSiteList;

		/// <summary>Path to data files.</summary>
		public string Path
		{
			get { return m_strPath; }
			set { m_strPath = value; }
		}

		/// <summary>Start date/time.</summary>
		public DateTime Start
		{
			get { return m_dtStart; }
			set { m_dtStart = value; }
		}

		/// <summary>End date/time.</summary>
		public DateTime End
		{
			get { return m_dtEnd; }
			set { m_dtEnd = value; }
		}

		/// <summary>List of sites to import.</summary>
		public ArrayList SiteList
		{
			get { return m_arlSiteList; }
			set { m_arlSiteList = value; }
		}

		/// <summary>default constructor</summary>
		public DBaseSiteImport()
		{
			m_strPath = "";
			// Start and End both begin at the moment of construction, so the window is empty until
			// a caller sets them.
			m_dtStart = m_dtEnd = DateTime.Now;
			m_arlSiteList = new ArrayList();
		}

		/// <summary>constructor</summary>
		public DBaseSiteImport(string a_strPath, DateTime a_dtStart, DateTime a_dtEnd, ArrayList a_arlSiteList)
		{
			m_strPath = a_strPath;
			m_dtStart = a_dtStart;
			m_dtEnd = a_dtEnd;
			// ArrayList is a reference type, so the caller's list is shared and later changes to
			// it are seen here.
			m_arlSiteList = a_arlSiteList;
		}
	}

	/// <summary>
	/// Each entry contains the site name.
	/// </summary>
	public class DBaseSiteEntry
	{
		private string m_strSiteName;
		private string m_strFileID;
		private bool m_bolSelected;
		private DateTime m_dtMin;
		private DateTime m_dtMax;
		private int m_intRecordCount;

		/// <summary>constructor</summary>
		public DBaseSiteEntry(string a_strSiteName, string a_strFileID)
		{
			m_strSiteName = a_strSiteName;
			m_strFileID = a_strFileID;
			m_bolSelected = false;
			// Min starts at the latest possible date and Max at the earliest, so any real date is
			// earlier than Min and later than Max.
			m_dtMin = DateTime.MaxValue;
			m_dtMax = DateTime.MinValue;
			m_intRecordCount = 0;
		}

		/// <summary> name of the site</summary>
		public string SiteName
		{
			get { return m_strSiteName; }
			set { m_strSiteName = value; }
		}

		/// <summary> file ID; to build the file name with</summary>
		public string FileID
		{
			get { return m_strFileID; }
			set { m_strFileID = value; }
		}

		/// <summary>should be imported?</summary>
		public bool Selected
		{
			get { return m_bolSelected; }
			set { m_bolSelected = value; }
		}

		/// <summary>the earliest date/time readable from the site</summary>
		public DateTime Min
		{
			get { return m_dtMin; }
			set { m_dtMin = value; }
		}

		/// <summary>the last date/time readable from the site</summary>
		public DateTime Max
		{
			get { return m_dtMax; }
			set { m_dtMax = value; }
		}
		
		/// <summary>number of records in the site file</summary>
		public int RecordCount
		{
			get { return m_intRecordCount; }
			set { m_intRecordCount = value; }
		}

		/// <summary>
		/// Being private, this keeps outside code from creating an entry without a site name and
		/// file ID.
		/// </summary>
		private DBaseSiteEntry()
		{
		}

		/// <summary>this is required, because the data file names
		/// cannot be changed in PW 3.7 DBF format is case sensitive</summary>
		public string MakeFileName(bool a_bolWisdomFile)
		{
			// For example, FileID "12" gives "P12.dbf" when the flag is true and "D12.dbf"
			// otherwise, with an uppercase prefix and a lowercase extension.
			if(a_bolWisdomFile)
			{
				return "P" + m_strFileID + ".dbf";
			}
			else
			{
				return "D" + m_strFileID + ".dbf";
			}
		}
	}

	/// <summary>
	/// plug-in interface for the DBase Import
	/// </summary>
	public class DBaseImportInterface : IPlugBI
	{
		private IHostBI m_objHost;

		private enum	FormID
		{
			DBaseImport	= 0,
		}
		/// <summary>
		/// Static, so all instances share one lookup of the localized strings used for the menu
		/// text and the error message.
		/// </summary>
		static ResourceManager resourceManager = new ResourceManager(
			"DBaseImport.Language", Assembly.GetExecutingAssembly());


		public DBaseImportInterface()
		{
		}

		#region IPlugBI Members

		string IPlugBI.PlugID
		{
			get
			{
				return "DBaseImport";
			}
		}

		string IPlugBI.Name
		{
			get
			{
				return "Importer (DBase)";
			}
		}

		string IPlugBI.Version
		{
			get
			{
				return "1.0.0.0";
			}
		}

		IHostBI IPlugBI.Host
		{
			get
			{
				return m_objHost;
			}
			set
			{
				m_objHost = value;
			}
		}

		/// <summary>
		/// No action is claimed, and Exec handles none, so the import starts only through the menu
		/// item.
		/// </summary>
		bool IPlugBI.Support(string a_strAction)
		{
			return false;
		}

		void IPlugBI.Init()
		{
		}

		void IPlugBI.Term()
		{
		}

		bool IPlugBI.Exec(PlugCmd a_objPlugCommand)
		{
			return false;
		}

		IPlugInForm	IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
			IPlugInForm	objForm = null;

			// Only ID 0 is known; any other ID leaves objForm null and the host gets null back.
			switch ((FormID)iPlugInFormID)
			{
				case FormID.DBaseImport:
					objForm = new DBaseImportForm(this);
					break;

			}
			return objForm;
		}

		void IPlugBI.ApplyProperties(object sender, DalleRex.PlugIn.PlugInPropertiesEventArgs e)
		{
		}

		PWStatusBarPanel[]	IPlugBI.StatusBarPanels
		{
			get
			{
				return null;
			}
		}

		PWToolBar[]	IPlugBI.ToolBars
		{
			get
			{
				return null;
			}
		}

		PWMenuItem[]	IPlugBI.MenuItems
		{
			get
			{
				// Each read of this property builds a new item and attaches a new click handler.
				PWMenuItem	objImportItem = new PWMenuItem(resourceManager.GetString("srImportMenu"), resourceManager.GetString("srImportExport"), this);
				objImportItem.Click += new EventHandler(mniImport_Click);
				return new PWMenuItem[]{objImportItem};
			}
		}

		PWContextMenuItem[]	IPlugBI.ContextMenuItems(string a_strLoggerName, PWObject objPWObject)
		{
			return null;
		}

		PWTabPage[]	IPlugBI.PropertyPages
		{
			get
			{
				return null;
			}
		}

		#endregion

		private void mniImport_Click(object sender, EventArgs e)
		{
			try
			{
				// A null sender skips opening the form without raising an error.
				if (sender != null)
					m_objHost.CreatePlugInForm(this, (int)DBaseImportInterface.FormID.DBaseImport,
						null, PlugInFormFlags.Default);
			}
			catch (Exception ex)
			{
				// Any failure, including a host that was never set, is rethrown as
				// ImportDBException with a localized message and the original exception as its
				// inner exception.
				throw new ImportDBException(resourceManager.GetString("srErrorInitialisingDialog"), ex);
			}
		}
	}
}
