// Stand-in for the host program's utility library (Valmebex.Utilities), which can't be had here:
// only the member DBaseImport uses.
using System;
using System.Text;

namespace Valmebex.Utilities
{
	public class StringUtilities
	{
		private const string c_strIllegal = "\\/:*?\"<>|'";

		/// <summary>drops the characters a name may not hold in the host: control characters and \ / : * ? " &lt; &gt; | '</summary>
		public static string RemoveIllegalCharacterrs(string a_strName)
		{
			StringBuilder objName = new StringBuilder();
			foreach (char chr in a_strName)
			{
				if (!Char.IsControl(chr) && c_strIllegal.IndexOf(chr) < 0)
					objName.Append(chr);
			}
			return objName.ToString();
		}
	}
}
