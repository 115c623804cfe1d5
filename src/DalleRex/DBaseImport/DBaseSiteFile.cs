using System;

namespace DalleRex.DBaseImport
{
	/// <summary>
	/// The site list, _sitecfg.dbf: a site name and the logger ID its files are named by.
	/// </summary>
	public class DBaseSiteFile : DBaseFile
	{
		public DBaseSiteFile(string a_strFolder)
			: base(a_strFolder)
		{
		}

		public bool Open()
		{
			return OpenFile("_sitecfg.dbf", "SITENAME", "LOGGERID");
		}

		public string SiteName
		{
			get { return FieldText("SITENAME"); }
		}

		public string LoggerID
		{
			get { return FieldText("LOGGERID"); }
		}
	}
}
