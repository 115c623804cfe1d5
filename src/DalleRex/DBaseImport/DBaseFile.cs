using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace DalleRex.DBaseImport
{
	/// <summary>
	/// Reads a dBase III table: the header, the field descriptors and, one at a time, the records
	/// that are not deleted. Character fields come trimmed of their padding.
	/// </summary>
	public abstract class DBaseFile
	{
		private string m_strFolder;
		private byte[] m_abytData;
		private Hashtable m_htbFields;
		private int m_intRecordCount;
		private int m_intRecordLength;
		private int m_intHeaderLength;
		private int m_intRecord;

		protected DBaseFile(string a_strFolder)
		{
			m_strFolder = a_strFolder;
		}

		/// <summary>
		/// Opens the table in the folder; false where it is not there. Throws DBaseFileException
		/// where it is not a dBase table or lacks one of the fields named.
		/// </summary>
		protected bool OpenFile(string a_strFileName, params string[] a_astrFields)
		{
			string strPath = Path.Combine(m_strFolder, a_strFileName);
			if (!File.Exists(strPath))
				return false;

			byte[] abytData = File.ReadAllBytes(strPath);
			if (abytData.Length < 33 || abytData[0] != 0x03)
				throw new DBaseFileException(a_strFileName + " is not a dBase table");

			m_intRecordCount = BitConverter.ToInt32(abytData, 4);
			m_intHeaderLength = BitConverter.ToUInt16(abytData, 8);
			m_intRecordLength = BitConverter.ToUInt16(abytData, 10);
			if (m_intHeaderLength > abytData.Length || (long) m_intRecordCount * m_intRecordLength > abytData.Length - m_intHeaderLength)
				throw new DBaseFileException(a_strFileName + " is not a dBase table");

			// Each field follows the one before it in the record, after the deletion flag.
			m_htbFields = new Hashtable();
			int intOffset = 1;
			for (int i = 32; i + 32 < m_intHeaderLength && abytData[i] != 0x0D; i += 32)
			{
				string strName = Encoding.ASCII.GetString(abytData, i, 11).TrimEnd('\0');
				int intLength = abytData[i + 16];
				m_htbFields[strName] = new int[] {intOffset, intLength};
				intOffset += intLength;
			}

			m_abytData = abytData;
			m_intRecord = -1;
			foreach (string strField in a_astrFields)
				Field(strField);
			return true;
		}

		/// <summary>moves to the next record that is not deleted; false at the end</summary>
		public virtual bool ReadNext()
		{
			while (++m_intRecord < m_intRecordCount)
			{
				if (m_abytData[m_intHeaderLength + m_intRecord * m_intRecordLength] != (byte) '*')
					return true;
			}
			return false;
		}

		public void Close()
		{
			m_abytData = null;
		}

		/// <summary>the field's offset in a record and its length</summary>
		private int[] Field(string a_strField)
		{
			int[] aintField = (int[]) m_htbFields[a_strField];
			if (aintField == null)
				throw new DBaseFileException("no field " + a_strField);
			return aintField;
		}

		/// <summary>the field's text in the current record, trimmed of its padding</summary>
		protected string FieldText(string a_strField)
		{
			int[] aintField = Field(a_strField);
			int intStart = m_intHeaderLength + m_intRecord * m_intRecordLength + aintField[0];
			return Encoding.ASCII.GetString(m_abytData, intStart, aintField[1]).Trim();
		}

		protected double FieldNumber(string a_strField)
		{
			return Double.Parse(FieldText(a_strField), CultureInfo.InvariantCulture);
		}

		protected DateTime FieldDate(string a_strField)
		{
			return DateTime.ParseExact(FieldText(a_strField), "yyyyMMdd", CultureInfo.InvariantCulture);
		}
	}
}
