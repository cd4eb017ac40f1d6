/*
 * Writes a DataSet to a binary file as a flat run of length-prefixed string tokens, and rebuilds a
 * DataSet from such a file. Saving can write a layout section of TAB, COL, KEY, RELTM and RELTD
 * records, and always writes a data section of DT and RW records in which each cell is its column
 * name followed by its value text. Loading reads the layout into a new DataSet only when dsData is
 * null; otherwise it adds rows to the tables already there. The public methods set fileName and
 * dsData, which the private routines share. Loading discards exceptions raised while reading;
 * saving passes them on.
 */
using System;
using System.Data;
using System.IO;

namespace KBDB
{
	public class DataSetFile
	{
		#region "vars"

		/// <summary>
		/// Tables the file is read into or written from. A null value makes the next load build the
		/// layout from the file.
		/// </summary>
		private DataSet m_dsData;
		private string m_fileName;

		#endregion

		#region "properties"

		public DataSet dsData
		{
			get { return m_dsData; }
			set { m_dsData = value; }
		}

		public string fileName
		{
			get { return m_fileName; }
			set { m_fileName = value; }
		}

		#endregion

		#region "constructor"

		public DataSetFile()
		{
			fileName = "";
			dsData = null;
		}

		#endregion

		#region "methods"

		#region "READ"

		/// <summary>
		/// Reads the file named by fileName. On failure, dsData keeps whatever was built or added
		/// before the error.
		/// </summary>
		public void loadFile()
		{
			try
			{
				ReadFile();
			}
			catch (Exception)
			{				
			}
		}

		public void loadFile(string file)
		{		
			fileName = file;
			try
			{
				ReadFile();
			}
			catch (Exception)
			{				
			}
		}

		private void ReadFile()
		{
			FileStream f;
			BinaryReader r;

			bool bDataSet;
			string sRecType = "";

			f = new FileStream(fileName, FileMode.Open, FileAccess.Read);
			r = new BinaryReader(f);

			// With an existing dsData, the file is taken to hold rows only, as saveOnlyDataFile
			// writes it, and the layout reader is skipped.
			bDataSet = true;
			if (dsData == null)
			{
				dsData = new DataSet();
				bDataSet = false;
			}

			try 
			{
				if (!bDataSet)
				{
					// ReadSchema stops at the first DT tag or at the end of the stream, and hands
					// that tag back so ReadData does not read it again.
					dsData = ReadSchema(r, ref sRecType);
				}

				// Rows come in the order the tables were made, so a child row may come before its parent:
				// the relations' constraints are checked once the reading ends, also when ReadData
				// ends a file with no rows by reading past its end.
				dsData.EnforceConstraints = false;
				ReadData(r, sRecType);
			}
			finally 
			{
				r.Close();
				f.Close();
				dsData.EnforceConstraints = true;
			}
		}

		#endregion

		#region "SAVE"

		public void saveFile()
		{
			// Nothing is written when no file name is set or the set has no tables, so an existing
			// file is left unchanged.
			if (fileName != "" && dsData.Tables.Count != 0)
			{
				SalvaFile(false);
			}
		}

		public void saveFile(string file)
		{
			fileName = file;

			if (dsData.Tables.Count > 0)
			{
				SalvaFile(false);
			}
		}

		/// <summary>
		/// This overload has no table check, so a set with no tables produces an empty file that
		/// replaces any earlier one.
		/// </summary>
		public void saveFile(string file, DataSet ds)		
		{
			fileName = file;
			dsData = ds;

			SalvaFile(false);
		}

		/// <summary>
		/// Writes rows without the layout. Reading such a file needs dsData to already hold tables
		/// with the same names and columns.
		/// </summary>
		public void saveOnlyDataFile()
		{
			if (fileName != "" && dsData.Tables.Count != 0)
			{
				SalvaFile(true);
			}
		}

		public void saveOnlyDataFile(string file)
		{
			fileName = file;

			if (dsData.Tables.Count > 0)
			{
				SalvaFile(true);
			}
		}

		public void saveOnlyDataFile(string file, DataSet ds)		
		{
			fileName = file;
			dsData = ds;

			SalvaFile(true);
		}

		private void SalvaFile(bool onlyData)
		{
			FileStream f;
			BinaryWriter w;

			// The old file is removed first so that CreateNew can succeed and none of the old
			// content survives.
			if (File.Exists(fileName))
			{
				File.Delete(fileName);
			}

			f = new FileStream(fileName, FileMode.CreateNew);
			w = new BinaryWriter(f);

			try 
			{
				if (!onlyData)
				{
					SaveSchema(w);
				}

				SaveData(w);
			}
			finally 
			{
				w.Close();
				f.Close();
			}		
		}

		#endregion
		
		#region "READ Routine"
		
		/// <summary>
		/// Rebuilds tables, columns, primary keys and relations from the layout records. aKeys
		/// collects the pending key or parent columns, growing one slot at a time with aPKeys as a
		/// copy buffer. aPKeys later holds a relation's child columns. A pending list is applied at
		/// the next TAB or RELTM, or at the end. It becomes the current table's primary key while
		/// no relation has been read (sRelTable empty), and otherwise becomes the previous relation.
		/// </summary>
		private DataSet ReadSchema(BinaryReader r, ref string sRecType)
		{
			DataSet    dsTemp;
			DataTable  tabCur = new DataTable();
			DataColumn colCur;

			DataColumn[] aKeys = null, aPKeys = null;
			int iKeys = 0, iPKeys = 0;
			string  LastTag = "";

			string TagRead;
			string sRelTable = "", sRelation="";

			dsTemp = new DataSet();

			TagRead = r.ReadString();
			while (TagRead != "" && TagRead != "DT")
			{
				switch (TagRead)
				{							
					case "TAB":
						if (iKeys > 0)
						{
							tabCur.PrimaryKey = aKeys;
						}

						tabCur = dsTemp.Tables.Add(r.ReadString());
						iKeys = 0;
						break;

					case "COL":
						colCur = tabCur.Columns.Add();
						colCur.ColumnName = r.ReadString();
						// The type was written as its full name, such as System.Int32, which
						// Type.GetType resolves for framework types.
						colCur.DataType = Type.GetType(r.ReadString());
						colCur.AutoIncrement = r.ReadBoolean();
						break;

					case "KEY":
						// Grows aKeys by one. With two KEY records, the second copies aKeys[0]
						// into a two-slot aPKeys, makes a two-slot aKeys, copies the value back
						// and fills slot 1.
						iKeys++;
						if (iKeys == 1) 
						{
							aKeys = new DataColumn[iKeys];
						} 
						else 
						{
							aPKeys = new DataColumn[iKeys];
							for (iPKeys = 0; iPKeys < iKeys-1; iPKeys++) 
							{
								aPKeys[iPKeys] = aKeys[iPKeys];
							}

							aKeys = new DataColumn[iKeys];
							for (iPKeys = 0; iPKeys < iKeys-1; iPKeys++) 
							{
								aKeys[iPKeys] = aPKeys[iPKeys];
							}
						}
						aKeys[iKeys - 1] = tabCur.Columns[r.ReadString()];
						break;

					case "RELTM":
						// Finishes what came before this relation: the last table's primary key if
						// this is the first relation, or else the previous relation from its
						// parent and child columns.
						if (iKeys > 0)
						{
							if (sRelTable == "")
							{
								tabCur.PrimaryKey = aKeys;
							}
							else
							{
								dsTemp.Relations.Add(sRelation, aKeys, aPKeys);
							}
						}

						iKeys = 0;
						aKeys = new DataColumn[iKeys];

						LastTag = TagRead;
						// sRelTable now names the parent table, and the untagged tokens that follow
						// are its column names.
						sRelation = r.ReadString();
						sRelTable = r.ReadString();
						break;

					case "RELTD":
						// These copies leave aKeys holding the parent columns. aPKeys is then
						// sized to the parent count, so child column i lands opposite parent
						// column i.
						aPKeys = new DataColumn[iKeys];
						for (iPKeys = 0; iPKeys < iKeys; iPKeys++) 
						{
							aPKeys[iPKeys] = aKeys[iPKeys];
						}

						aKeys = new DataColumn[iKeys];
						for (iPKeys = 0; iPKeys < iKeys; iPKeys++) 
						{
							aKeys[iPKeys] = aPKeys[iPKeys];
						}

						aPKeys = new DataColumn[iKeys];
						iKeys = 0;

						LastTag = TagRead;
						sRelTable = r.ReadString();
						break;

					default:
						// Untagged tokens are relation column names, looked up in the table
						// sRelTable names. Before any relation, they are ignored.
						switch (LastTag)
						{
							case "RELTM":
								aPKeys = new DataColumn[iKeys];
								for (iPKeys = 0; iPKeys < iKeys; iPKeys++) 
								{
									aPKeys[iPKeys] = aKeys[iPKeys];
								}

								iKeys++;
								aKeys = new DataColumn[iKeys];
								for (iPKeys = 0; iPKeys < iKeys-1; iPKeys++) 
								{
									aKeys[iPKeys] = aPKeys[iPKeys];
								}
								aKeys[iKeys - 1] = dsTemp.Tables[sRelTable].Columns[TagRead];
								break;

							case "RELTD":
								// For parent columns (A,B), aPKeys has length 2. Child columns X
								// then Y fill slots 0 and 1 while iKeys counts back up to 2.
								aPKeys[iKeys] = dsTemp.Tables[sRelTable].Columns[TagRead];
								iKeys++;
								break;
						}
						break;
				}

				try
				{
					// Reading past the end of the stream throws. That becomes the empty tag, which
					// ends the loop.
					TagRead = r.ReadString();
				}
				catch
				{
					TagRead = "";
				}

			}
			if (iKeys > 0)
			{
				if (sRelTable == "")
				{
					tabCur.PrimaryKey = aKeys;
				}
				else
				{
					dsTemp.Relations.Add(sRelation, aKeys, aPKeys);
				}
			}

			// Either DT, when rows follow, or empty at the end of the file.
			sRecType = TagRead;
			return dsTemp;
		}

		/// <summary>
		/// Adds rows to dsData's tables. Each row is built in aoRow and added when the next RW or
		/// DT arrives, or when the stream ends.
		/// </summary>
		private void ReadData(BinaryReader r, string sRecType)
		{
			DataTable dtTemp = null;
			object[] aoRow = null;	
			int iPos = 0;

			if (sRecType == "")
			{
				// When the layout ended at the end of the stream, this read throws, leaving dsData
				// with its tables but no rows.
				sRecType = r.ReadString();
			}

			string sRead = sRecType;
			while (sRead != "")
			{
				switch (sRead)
				{
					case "DT":
						if (aoRow != null)
						{
							dtTemp.Rows.Add(aoRow);
						}

						// Rows are appended to the existing table of that name, and nothing is
						// cleared first.
						dtTemp = dsData.Tables[r.ReadString()];
						aoRow = null;				
						break;

					case "RW":
						if (aoRow != null)
						{
							dtTemp.Rows.Add(aoRow);
						}

						aoRow = new object [dtTemp.Columns.Count];
						break;

					default:
						// Cells are found by column name rather than position. Columns missing
						// from a row stay null in aoRow.
						iPos = dtTemp.Columns[sRead].Ordinal;
						aoRow[iPos] = r.ReadString();

						// Types not listed here, such as String, keep the text just read.
						switch (dtTemp.Columns[iPos].DataType.ToString())
						{
							case "System.Boolean":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "false";
								aoRow[iPos] = Convert.ToBoolean(aoRow[iPos].ToString());
								break;

							case "System.Byte":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToByte(aoRow[iPos].ToString());
								break;

							case "System.Char":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = DBNull.Value;
								else
									aoRow[iPos] = Convert.ToChar(aoRow[iPos].ToString());
								break;

							case "System.Double":
								// DBNull was saved as an empty string. Such a cell reads back as 0
								// for the numeric types, false for Boolean and an empty cell for
								// Char. Parsing uses the current culture, as ToString did when saving.
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToDouble(aoRow[iPos].ToString());
								break;

							case "System.Int16":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToInt16 (aoRow[iPos].ToString());
								break;

							case "System.Int32":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToInt32(aoRow[iPos].ToString());
								break;

							case "System.Int64":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToInt64(aoRow[iPos].ToString());
								break;

							case "System.SByte":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToSByte(aoRow[iPos].ToString());
								break;

							case "System.Single":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToSingle(aoRow[iPos].ToString());
								break;

							case "System.UInt16":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToUInt16(aoRow[iPos].ToString());
								break;

							case "System.UInt32":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToUInt32(aoRow[iPos].ToString());
								break;

							case "System.UInt64":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToUInt64(aoRow[iPos].ToString());
								break;

							case "System.Decimal":
								if (aoRow[iPos].ToString() == "")
									aoRow[iPos] = "0";
								aoRow[iPos] = Convert.ToDecimal(aoRow[iPos].ToString());
								break;
						}
						break;
				}
				
				try
				{
					sRead = r.ReadString();
				}
				catch
				{
					sRead = "";
				}					
			}

			if (aoRow != null)
			{
				dtTemp.Rows.Add(aoRow);
			}		
		}

		#endregion

		#region "SAVE Routine"

		/// <summary>
		/// Column lists after KEY, RELTM and RELTD carry no count, so ReadSchema finds the end of
		/// each list at the next tag.
		/// </summary>
		private void SaveSchema(BinaryWriter w)
		{
			foreach (DataTable dtTemp in dsData.Tables)
			{
				w.Write( "TAB" );
				w.Write( dtTemp.TableName );
				
				foreach( DataColumn dcTemp in dtTemp.Columns )
				{
					w.Write( "COL" );
					w.Write( dcTemp.ColumnName );
					w.Write( dcTemp.DataType.ToString() );
					w.Write( dcTemp.AutoIncrement );
				}
				
				foreach (DataColumn dcTemp in dtTemp.PrimaryKey)
				{
					w.Write( "KEY" );
					w.Write( dcTemp.ColumnName );				
				}
			}

			foreach (DataRelation drTemp in dsData.Relations)
			{
				w.Write( "RELTM" );
				w.Write( drTemp.RelationName );
				w.Write( drTemp.ParentTable.TableName );
				foreach ( DataColumn dcTemp in drTemp.ParentColumns )
				{
					w.Write( dcTemp.ColumnName );				
				}

				w.Write( "RELTD" );
				w.Write( drTemp.ChildTable.TableName );
				foreach ( DataColumn dcTemp in drTemp.ChildColumns )
				{
					w.Write( dcTemp.ColumnName );				
				}									
			}
		
		}
		
		/// <summary>
		/// Tables with no rows are skipped, and so are rows marked deleted. Each cell is written
		/// as its column name and the ToString text of its value, so DBNull becomes an empty string.
		/// </summary>
		private void SaveData(BinaryWriter w)
		{
			foreach (DataTable dtTemp in dsData.Tables)
			{
				if ( dtTemp.Rows.Count > 0  )
				{
					w.Write( "DT" );
					w.Write( dtTemp.TableName );

					foreach ( DataRow drTemp in dtTemp.Rows)
					{
						if ( drTemp.RowState == DataRowState.Deleted )
							continue;
						w.Write( "RW" );

						foreach ( DataColumn dcTemp in dtTemp.Columns)
						{
							w.Write( dcTemp.ColumnName );
							w.Write( drTemp.ItemArray[ dcTemp.Ordinal ].ToString() );
						}
					}					
				}
			}
		}

		#endregion

		#endregion
		
	}
}
