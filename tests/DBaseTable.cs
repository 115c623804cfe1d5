/*
 * Writes the layout DBaseFile reads: a 32-byte header, a 32-byte descriptor per field, a 0x0D end
 * mark, then fixed-length records of a flag byte and padded values, and a closing 0x1A.
 */
using System;
using System.IO;
using System.Text;

namespace DalleRex.DBaseImport.Tests
{
	/// <summary>
	/// Writes a dBase III table for a test. A field is "NAME C 8" (name, type, length); a record
	/// whose first value is "*" is written as deleted.
	/// </summary>
	static class DBaseTable
	{
		public static void Write(string a_strPath, string[] a_astrFields, params object[][] a_aobjRecords)
		{
			// One byte for the deletion flag plus each field's length: "SITENAME C 20" and
			// "LOGGERID C 8" give 29.
			int intRecordLength = 1;
			foreach (string strField in a_astrFields)
				intRecordLength += Int32.Parse(strField.Split(' ')[2]);

			using (BinaryWriter objWriter = new BinaryWriter(File.Create(a_strPath)))
			{
				objWriter.Write(new byte[] {0x03, 126, 12, 13});
				objWriter.Write(a_aobjRecords.Length);
				// Header length is 32 plus 32 per field plus the 0x0D byte, e.g. 97 for two
				// fields; DBaseFile finds the first record at that offset.
				objWriter.Write((ushort) (32 + 32 * a_astrFields.Length + 1));
				objWriter.Write((ushort) intRecordLength);
				objWriter.Write(new byte[20]);
				foreach (string strField in a_astrFields)
				{
					string[] astrField = strField.Split(' ');
					objWriter.Write(Encoding.ASCII.GetBytes(astrField[0].PadRight(11, '\0')));
					objWriter.Write((byte) astrField[1][0]);
					objWriter.Write(new byte[4]);
					// The length lands at byte 16 of the descriptor (11 name, 1 type, 4 zero),
					// where DBaseFile reads it; the 14 bytes after fill the descriptor to 32.
					objWriter.Write(new byte[] {Byte.Parse(astrField[2]), 0});
					objWriter.Write(new byte[14]);
				}
				objWriter.Write((byte) 0x0D);

				foreach (object[] aobjRecord in a_aobjRecords)
				{
					bool bolDeleted = "*".Equals(aobjRecord[0]);
					objWriter.Write((byte) (bolDeleted ? '*' : ' '));
					for (int i = 0; i < a_astrFields.Length; i++)
					{
						string[] astrField = a_astrFields[i].Split(' ');
						string strValue = Convert.ToString(aobjRecord[i + (bolDeleted ? 1 : 0)], System.Globalization.CultureInfo.InvariantCulture);
						int intLength = Int32.Parse(astrField[2]);
						// Numbers are right-aligned and text left-aligned to the field width; an
						// empty value becomes all spaces.
						objWriter.Write(Encoding.ASCII.GetBytes(astrField[1] == "N" ? strValue.PadLeft(intLength) : strValue.PadRight(intLength)));
					}
				}
				objWriter.Write((byte) 0x1A);
			}
		}
	}
}
