// Stand-in for the host program's plug-in library (DalleRex.PlugIn), which can't be had here:
// only the members DBaseImport and the example host use.
using System;
using System.Windows.Forms;

namespace DalleRex.PlugIn
{
	public interface IPlugBI
	{
		string PlugID { get; }
		string Name { get; }
		string Version { get; }
		IHostBI Host { get; set; }
		bool Support(string a_strAction);
		void Init();
		void Term();
		bool Exec(PlugCmd a_objPlugCommand);
		IPlugInForm CreateForm(int iPlugInFormID, object objData);
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWMenuItem[] MenuItems { get; }
		PWContextMenuItem[] ContextMenuItems(string a_strLoggerName, PWObject objPWObject);
		PWTabPage[] PropertyPages { get; }
	}

	public interface IPlugInForm
	{
		IPlugBI SourcePlugIn { get; }
		bool CloseAfterCreate { get; }
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWTabPage[] PropertyPages { get; }
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
	}

	public interface IHostBI
	{
		void Execute(PlugCmd a_objCommand);
		void CreatePlugInForm(IPlugBI a_objPlugIn, int a_intFormID, object a_objData, PlugInFormFlags a_enuFlags);
	}

	public enum PlugInFormFlags
	{
		Default = 0,
	}

	/// <summary>a command one plug-in sends to another through the host</summary>
	public class PlugCmd
	{
		private string m_strTarget;
		private string m_strCommand;
		private object m_objData;

		public PlugCmd(IPlugBI a_objSource, string a_strTarget, string a_strCommand, object a_objData)
		{
			m_strTarget = a_strTarget;
			m_strCommand = a_strCommand;
			m_objData = a_objData;
		}

		public string Target { get { return m_strTarget; } }
		public string Command { get { return m_strCommand; } }
		public object Data { get { return m_objData; } }
	}

	public class PlugInPropertiesEventArgs : EventArgs { }
	public class PWObject { }
	public class PWContextMenuItem : MenuItem { }
	public class PWToolBar : ToolBar { }
	public class PWTabPage : TabPage { }
	public class PWStatusBarPanel : StatusBarPanel { }

	/// <summary>a menu item that the host puts under the menu named ParentMenu</summary>
	public class PWMenuItem : MenuItem
	{
		private string m_strParentMenu;

		public PWMenuItem(string a_strText, string a_strParentMenu, IPlugBI a_objPlugIn)
			: base(a_strText)
		{
			m_strParentMenu = a_strParentMenu;
		}

		public string ParentMenu { get { return m_strParentMenu; } }
	}

	/// <summary>shows a text and the progress made in a status bar panel</summary>
	public class PWStatusBarProgressBar
	{
		public struct PWStatusBarProgressBarProperties { }

		private StatusBarPanel m_objPanel;
		private string m_strText = "";
		private int m_intMaximum;
		private int m_intValue;

		public PWStatusBarProgressBar(PWStatusBarPanel a_objPanel, ref PWStatusBarProgressBarProperties a_objProperties)
		{
			m_objPanel = a_objPanel;
		}

		public string Text { get { return m_strText; } set { m_strText = value; Show(); } }
		public int Maximum { get { return m_intMaximum; } set { m_intMaximum = value; Show(); } }
		public int Value { get { return m_intValue; } set { m_intValue = value; Show(); } }

		public void Clear()
		{
			m_strText = "";
			m_intMaximum = m_intValue = 0;
			Show();
		}

		private void Show()
		{
			// The form may step past Maximum: the panel then shows 100%. The panel is redrawn only
			// when what it shows changes.
			string strShown = m_strText;
			if (m_intMaximum > 0)
				strShown += " " + 100 * Math.Min(m_intValue, m_intMaximum) / m_intMaximum + "%";
			if (m_objPanel.Text != strShown)
				m_objPanel.Text = strShown;
		}
	}
}
