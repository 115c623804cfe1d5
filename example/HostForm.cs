// Stands in for the host program, which can't be had: a main window that loads the DBaseImport
// plug-in, puts its menu item in the menu bar and its form's panels in the status bar, and writes
// the logged data the plug-in saves to standard output in place of the host's database.
using System;
using System.Windows.Forms;

using DalleRex.CommonData;
using DalleRex.DBaseImport;
using DalleRex.PlugIn;

namespace DalleRex.Example
{
	public class HostForm : Form, IHostBI
	{
		private IPlugBI m_objPlugIn = new DBaseImportInterface();
		private StatusBar m_objStatusBar = new StatusBar();

		[STAThread]
		public static void Main()
		{
			Application.Run(new HostForm());
		}

		public HostForm()
		{
			Text = "Host";
			Width = 600;
			m_objStatusBar.ShowPanels = true;
			Controls.Add(m_objStatusBar);
			Menu = new MainMenu();

			m_objPlugIn.Host = this;
			m_objPlugIn.Init();
			foreach (PWMenuItem objItem in m_objPlugIn.MenuItems)
				Menu.MenuItems.Add(objItem.ParentMenu).MenuItems.Add(objItem);
			Closed += delegate { m_objPlugIn.Term(); };
		}

		void IHostBI.CreatePlugInForm(IPlugBI a_objPlugIn, int a_intFormID, object a_objData, PlugInFormFlags a_enuFlags)
		{
			Form objForm = (Form) a_objPlugIn.CreateForm(a_intFormID, a_objData);
			PWStatusBarPanel[] aobjPanels = ((IPlugInForm) objForm).StatusBarPanels;
			m_objStatusBar.Panels.AddRange(aobjPanels);
			objForm.Closed += delegate
			{
				foreach (PWStatusBarPanel objPanel in aobjPanels)
					m_objStatusBar.Panels.Remove(objPanel);
			};
			objForm.Show(this);
		}

		void IHostBI.Execute(PlugCmd a_objCommand)
		{
			if (a_objCommand.Target != "DataBase" || a_objCommand.Command != "saveloggeddata")
				return;

			LoggingFunction objFunction = (LoggingFunction) a_objCommand.Data;
			Console.WriteLine("{0} | {1} | {2} | {3} | {4} | every {5}", objFunction.SiteName, objFunction.Name,
				objFunction.Type, objFunction.ReadingsType, objFunction.DataUnits, objFunction.DataInterval);
			foreach (LoggedDataBlock objBlock in objFunction.DataBlocks)
				Console.WriteLine("  from {0:yyyy-MM-dd HH:mm:ss}: {1}", objBlock.Start,
					String.Join(" ", Array.ConvertAll(objBlock.Readings.ToArray(), Convert.ToString)));
		}
	}
}
