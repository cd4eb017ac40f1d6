/*
 * Each test drives a real main window through the Ui helper the way a user would: it clicks menus,
 * fills the table and relation editors, types into the grid and answers message boxes and file
 * dialogs in order. It then reads the window's DataSet back through reflection and checks it.
 * Every test builds and disposes its own Ui, so no test relies on another's state. Most tests
 * start with Nuovo or Sample, because schema and data menus stay disabled until a database is
 * open. The last test calls DataSetFile directly, without the window.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using KBDB;
using Xunit;

namespace Tests
{
	/// <summary>One test for each job of the program, worked through the real window.</summary>
	public class JobTests
	{
		/// <summary>
		/// Before any database is open, File is the only top menu that can be used.
		/// </summary>
		[Fact]
		public void Start_OnlyFileEnabled()
		{
			using (Ui ui = new Ui()) {
				Assert.Equal("PocketDB", ui.F.Text);
				Assert.True(ui.Menu("miFile").Enabled);
				Assert.False(ui.Menu("miDati").Enabled);
				Assert.False(ui.Menu("miSchema").Enabled);
			}
		}

		[Fact]
		public void Nuovo_EnablesSchemaAndSaveAs()
		{
			using (Ui ui = new Ui()) {
				// Salva stays off because no file has been chosen yet; only Salva come... is
				// offered.
				ui.Nuovo();
				Assert.NotNull(ui.Ds);
				Assert.False(ui.Menu("miDati").Enabled);
				Assert.True(ui.Menu("miSchema").Enabled);
				Assert.True(ui.Menu("miSaveAs").Enabled);
				Assert.False(ui.Menu("miSalva").Enabled);
			}
		}

		[Fact]
		public void TabellaNuova_AddsColumns()
		{
			using (Ui ui = new Ui()) {
				ui.Nuovo();
				ui.NewTable("Clienti");
				// Picking "Nuova..." proposes the table name plus a counter: Clienti1 for the
				// first column, then Clienti2 once Id exists.
				ui.Pick("Nuova...");
				Assert.Equal("Clienti1", ui.Get<TextBox>("txtTableColonna").Text);
				// Tipo 3 is Intero; with key and auto set, this gives an int primary key that
				// autoincrements.
				ui.Edit("Id", 3, true, true);
				ui.Pick("Nuova...");
				Assert.Equal("Clienti2", ui.Get<TextBox>("txtTableColonna").Text);
				ui.Edit("Nome", 4);
				ui.Column("Vip", 0);
				ui.Pick("Nuova...");
				// OK is pressed without choosing a type, and the assertion below shows the column
				// comes out as string.
				ui.Get<TextBox>("txtTableColonna").Text = "Note";
				ui.Get<Button>("btnTableOK").PerformClick();
				// Tipo 2 is Virgola Mobile with autoincrement requested, yet the resulting double
				// column is checked to be not autoincrement.
				ui.Column("Peso", 2, false, true);
				DataTable t = ui.Ds.Tables["Clienti"];
				Assert.Equal(typeof(string), t.Columns["Note"].DataType);
				Assert.True(t.Columns["Peso"].DataType == typeof(double) && !t.Columns["Peso"].AutoIncrement);
				// The first three columns keep their creation order: Id int, Nome string (tipo 4),
				// Vip bool (tipo 0).
				Assert.Equal(new[] { typeof(int), typeof(string), typeof(bool) }, new[] { t.Columns[0].DataType, t.Columns[1].DataType, t.Columns[2].DataType });
				Assert.Equal("Id Nome Vip", t.Columns[0].ColumnName + " " + t.Columns[1].ColumnName + " " + t.Columns[2].ColumnName);
				Assert.Equal(new[] { t.Columns["Id"] }, t.PrimaryKey);
				Assert.True(t.Columns["Id"].AutoIncrement);
				// Once the table has columns, Dati is enabled and lists the table by name; Item
				// asserts that the item is there.
				Assert.True(ui.Menu("miDati").Enabled);
				ui.Item(ui.Menu("miDati"), "Clienti");
			}
		}

		[Fact]
		public void TabellaModifica_RenamesUnkeysAndDeletesColumns()
		{
			using (Ui ui = new Ui()) {
				ui.Sample();
				ui.Click(ui.Menu("miSchema"), "Tabelle", "Ordini", "Modifica...");
				// Clienti is already taken by another table, and the checks below show that table
				// keeps its 3 columns; only the final name, Vendite, is applied to Ordini.
				ui.Get<TextBox>("txtTableTabName").Text = "Clienti";
				ui.Get<TextBox>("txtTableTabName").Text = "Vendite";
				ui.Pick("Num");
				// Renaming Num to Numero while keeping the key leaves the primary key on the
				// renamed column.
				ui.Edit("Numero", 3, true, true);
				Assert.Equal(new[] { ui.Ds.Tables["Vendite"].Columns["Numero"] }, ui.Ds.Tables["Vendite"].PrimaryKey);
				ui.Pick("Nota");
				// Nota was created with tipo 1 (Carattere), so the editor shows index 1 when it is
				// picked.
				Assert.Equal(1, ui.Get<ComboBox>("cmbTableTipoColonna").SelectedIndex);
				ui.Edit("Testo", 4);
				ui.Pick("Numero");
				// The editor reloads the key flag of the picked column.
				Assert.True(ui.Get<CheckBox>("chkTableInKey").Checked);
				// Clearing the key on the only key column leaves the table with an empty primary
				// key.
				ui.Edit("Num", 3, false, true);
				ui.Pick("Testo");
				// After deleting Testo (the former Nota), Num and Cliente are the only 2 columns
				// left.
				ui.Get<Button>("btnTableDel").PerformClick();
				DataTable t = ui.Ds.Tables["Vendite"];
				Assert.False(ui.Ds.Tables.Contains("Ordini"));
				Assert.Equal(3, ui.Ds.Tables["Clienti"].Columns.Count);
				Assert.Empty(t.PrimaryKey);
				Assert.Equal(2, t.Columns.Count);
				Assert.False(t.Columns.Contains("Nota") || t.Columns.Contains("Testo"));
			}
		}

		[Fact]
		public void TabellaElimina_AsksFirst()
		{
			using (Ui ui = new Ui()) {
				ui.Nuovo();
				ui.NewTable("Prova");
				// The first answer is No, so the table stays; Seen[0] holds the text of that box.
				ui.Answer(() => ui.Click(ui.Menu("miSchema"), "Tabelle", "Prova", "Elimina"), DialogResult.No);
				Assert.Equal("Sicuro di voler eliminare la tabella Prova?", ui.Seen[0]);
				Assert.True(ui.Ds.Tables.Contains("Prova"));
				ui.Answer(() => ui.Click(ui.Menu("miSchema"), "Tabelle", "Prova", "Elimina"), DialogResult.Yes);
				Assert.False(ui.Ds.Tables.Contains("Prova"));
			}
		}

		[Fact]
		public void RelazioneNuova_JoinsCheckedColumns()
		{
			using (Ui ui = new Ui()) {
				ui.Sample();
				DataRelation r = ui.Ds.Relations["ClientiOrdini"];
				Assert.Equal(new[] { ui.Ds.Tables["Clienti"].Columns["Id"] }, r.ParentColumns);
				Assert.Equal(new[] { ui.Ds.Tables["Ordini"].Columns["Cliente"] }, r.ChildColumns);
				// Item fails the test unless the relation is listed under Relazioni.
				ui.Item(ui.Menu("miSchema"), "Relazioni", "ClientiOrdini");
				ui.Click(ui.Menu("miSchema"), "Relazioni", "Nuova...");
				// Typing a name and then clearing it disables the detail panel, so an empty name
				// cannot be confirmed.
				ui.Get<TextBox>("txtRelazioneNome").Text = "X";
				ui.Get<TextBox>("txtRelazioneNome").Text = "";
				Assert.False(ui.Get<Panel>("panRelazioneDettaglio").Enabled);
			}
		}

		[Fact]
		public void RelazioneModifica_ChangesChildColumn()
		{
			using (Ui ui = new Ui()) {
				ui.Sample();
				// A self-relation on Ordini gives a second relation, OrdiniNum, whose name the
				// next steps try to reuse.
				ui.NewRelation("OrdiniNum", "Ordini", new[] { "Num" }, "Ordini", new[] { "Cliente" });
				ui.Click(ui.Menu("miSchema"), "Relazioni", "ClientiOrdini", "Modifica...");
				// The editor opens with the existing child column ticked; Controls[1] is the
				// Cliente box.
				Assert.True(ui.Get<Panel>("panRelazioneTab2").Controls[1].Text == "Cliente" && ((CheckBox)ui.Get<Panel>("panRelazioneTab2").Controls[1]).Checked);
				ui.Tick("panRelazioneTab2", "Num");
				// OrdiniNum is typed first and then replaced by CO, and the 2 relations left show
				// OrdiniNum was not overwritten.
				ui.Get<TextBox>("txtRelazioneNome").Text = "OrdiniNum";
				ui.Get<TextBox>("txtRelazioneNome").Text = "CO";
				ui.Get<Button>("btnRelazioneOk").PerformClick();
				Assert.Equal(2, ui.Ds.Relations.Count);
				Assert.Equal("Num", ui.Ds.Relations["CO"].ChildColumns[0].ColumnName);
				Assert.Equal("Cliente", ui.Ds.Relations["OrdiniNum"].ChildColumns[0].ColumnName);
			}
		}

		[Fact]
		public void RelazioneElimina_YesRemoves()
		{
			using (Ui ui = new Ui()) {
				ui.Sample();
				ui.Answer(() => ui.Click(ui.Menu("miSchema"), "Relazioni", "ClientiOrdini", "Elimina"), DialogResult.Yes);
				Assert.Equal("Sicuro di voler eliminare la relazione ClientiOrdini?", ui.Seen[0]);
				Assert.Empty(ui.Ds.Relations);
			}
		}

		[Fact]
		public void Dati_TypedValueLandsInCell()
		{
			using (Ui ui = new Ui()) {
				ui.Sample();
				ui.Dati("Clienti");
				Assert.Same(ui.Ds.Tables["Clienti"], ui.Grid.DataSource);
				Assert.True(ui.Get<Panel>("panData").Visible);
				ui.NewRecord();
				// Id is an int column, so typing "abc" leaves the autoincremented 0 in place; Vip
				// was never typed and stays DBNull.
				ui.Type(0, 1, "Rossi");
				ui.Type(0, 0, "abc");
				Assert.Equal(new object[] { 0, "Rossi", DBNull.Value }, ui.Ds.Tables["Clienti"].Rows[0].ItemArray);
			}
		}

		[Fact]
		public void NuovoRecord_AutoincrementKeys()
		{
			using (Ui ui = new Ui()) {
				ui.Sample();
				ui.Dati("Clienti");
				ui.NewRecord();
				ui.NewRecord();
				DataTable t = ui.Ds.Tables["Clienti"];
				Assert.Equal(2, t.Rows.Count);
				// Autoincrement starts at 0 and steps by 1, and the grid moves to the new record,
				// row index 1.
				Assert.Equal(new object[] { 0, 1 }, new[] { t.Rows[0]["Id"], t.Rows[1]["Id"] });
				Assert.Equal(1, ui.Grid.CurrentRowIndex);
			}
		}

		[Fact]
		public void Elimina_AsksThenRemovesWithChildren()
		{
			using (Ui ui = new Ui()) {
				ui.Sample();
				ui.Dati("Clienti");
				ui.NewRecord();
				// The name with an apostrophe shows up in the box text unchanged.
				ui.Type(0, 1, "O'Neil");
				ui.Type(0, 2, "False");
				ui.NewRecord();
				ui.Dati("Ordini");
				ui.NewRecord();
				// The first order gets Cliente 0; the second order is left with no Cliente.
				ui.Type(0, 1, "0");
				ui.NewRecord();
				ui.Dati("Clienti");
				// The box lists each column as "name: value" and mentions linked records;
				// answering No keeps both clients.
				ui.Delete(0, DialogResult.No);
				Assert.Equal("Sicuro di voler eliminare il recordo con i seguenti valori\r\n\r\nId: 0\r\nNome: O'Neil\r\nVip: False\r\n\r\ne tutti i record collegati?", ui.Seen[0]);
				Assert.Equal(2, ui.Ds.Tables["Clienti"].Rows.Count);
				// Deleting client 0 also removes its order, so only the order with DBNull Cliente
				// is left and client Id 1 moves to row 0.
				ui.Delete(0, DialogResult.Yes);
				Assert.Equal(1, ui.Ds.Tables["Clienti"].Rows[0]["Id"]);
				Assert.Equal(DBNull.Value, ui.Ds.Tables["Ordini"].Rows[0]["Cliente"]);
				Assert.Single(ui.Ds.Tables["Ordini"].Rows);
				ui.Delete(0, DialogResult.Yes);
				Assert.Empty(ui.Ds.Tables["Clienti"].Rows);
				// A table with no key and a column name containing a space can also have its
				// record deleted.
				ui.NewTable("Note");
				ui.Column("Testo libero", 4);
				ui.Dati("Note");
				ui.NewRecord();
				ui.Type(0, 0, "a");
				ui.Delete(0, DialogResult.Yes);
				Assert.Empty(ui.Ds.Tables["Note"].Rows);
			}
		}

		[Fact]
		public void SalvaComeChiudiApri_BringsAllBack()
		{
			// A new file name made from a fresh GUID in the temp folder.
			string file = Ui.TempFile();
			using (Ui ui = new Ui()) {
				ui.Sample();
				ui.Dati("Clienti");
				ui.NewRecord();
				ui.Type(0, 1, "Rossi");
				ui.Type(0, 2, "False");
				ui.NewRecord();
				ui.Dati("Ordini");
				ui.NewRecord();
				ui.Type(0, 1, "1");
				ui.Type(0, 2, "x");
				ui.NewRecord();
				ui.SaveAs(file);
				Assert.True(ui.Menu("miSalva").Enabled);
				// Nothing changed since the save, so Chiudi closes without asking and the DataSet
				// is gone.
				ui.Click(ui.Menu("miFile"), "Chiudi");
				Assert.Null(ui.Ds);
				ui.Open(file);
				// The open dialog starts in the folder of the program's own assembly.
				Assert.Equal(Path.GetDirectoryName(typeof(PocketDB.frmMain).Assembly.Location), ui.Get<OpenFileDialog>("ofdFileDialog").InitialDirectory);
				DataSet ds = ui.Ds;
				Assert.Equal(2, ds.Tables.Count);
				DataTable c = ds.Tables["Clienti"], o = ds.Tables["Ordini"];
				Assert.Equal(new[] { typeof(int), typeof(string), typeof(bool) }, new[] { c.Columns[0].DataType, c.Columns[1].DataType, c.Columns[2].DataType });
				Assert.Equal(typeof(char), o.Columns["Nota"].DataType);
				Assert.Equal(new[] { c.Columns["Id"] }, c.PrimaryKey);
				Assert.True(c.Columns["Id"].AutoIncrement && o.Columns["Num"].AutoIncrement && !o.Columns["Cliente"].AutoIncrement);
				DataRelation r = ds.Relations["ClientiOrdini"];
				Assert.Equal(new[] { c.Columns["Id"] }, r.ParentColumns);
				Assert.Equal(new[] { o.Columns["Cliente"] }, r.ChildColumns);
				Assert.Equal(new object[] { 0, "Rossi", false }, c.Rows[0].ItemArray);
				// Client 1 was never typed; after reopening, its Nome reads "" and Vip false,
				// while the untyped char Nota of order 1 stays DBNull.
				Assert.Equal(new object[] { 1, "", false }, c.Rows[1].ItemArray);
				Assert.Equal(new object[] { 0, 1, 'x' }, o.Rows[0].ItemArray);
				Assert.Equal(new object[] { 1, 0, DBNull.Value }, o.Rows[1].ItemArray);
				ui.Dati("Ordini");
				// Order row 1 (Cliente 0) is deleted first. Deleting client Id 1 then takes order
				// row 0 (Cliente 1) with it, leaving one client and no orders in the reopened
				// tables.
				ui.Delete(1, DialogResult.Yes);
				ui.Dati("Clienti");
				ui.Delete(1, DialogResult.Yes);
				Assert.Single(c.Rows);
				Assert.Empty(o.Rows);
			}
		}

		[Fact]
		public void Salva_WritesToSameFile()
		{
			string file = Ui.TempFile();
			using (Ui ui = new Ui()) {
				ui.Sample();
				ui.SaveAs(file);
				ui.Dati("Clienti");
				ui.NewRecord();
				ui.Type(0, 1, "Verdi");
				// Salva writes to the file chosen by the earlier Salva come..., with no dialog.
				ui.Click(ui.Menu("miFile"), "Salva");
				string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
				Directory.CreateDirectory(folder);
				// The new target's folder is removed right after the save, so the next Salva
				// cannot write.
				ui.SaveAs(Path.Combine(folder, "a.pdb"));
				Directory.Delete(folder, true);
				ui.Dati("Clienti");
				ui.Type(0, 1, "Neri");
				// The failure only shows an OK box, and the state stays Modificato, so the changes
				// count as unsaved.
				ui.Answer(() => ui.Click(ui.Menu("miFile"), "Salva"), DialogResult.OK);
				Assert.StartsWith("Impossibile salvare il file.", ui.Seen[0]);
				Assert.Equal(PocketDB.frmMain.kbStatoApplicazione.Modificato, ui.F.stato);
			}
			// The first file, read on its own, still holds Verdi; the failed save did not touch
			// it.
			DataSetFile f = new DataSetFile();
			f.loadFile(file);
			Assert.Equal("Verdi", f.dsData.Tables["Clienti"].Rows[0]["Nome"]);
		}

		[Fact]
		public void Chiudi_AsksOnlyAfterChanges()
		{
			using (Ui ui = new Ui()) {
				ui.Sample();
				ui.SaveAs(Ui.TempFile());
				ui.Click(ui.Menu("miFile"), "Chiudi");
				Assert.Empty(ui.Seen);
				Assert.False(ui.Menu("miSchema").Enabled);
				// A new record after the save marks changes, so Chiudi now asks: No keeps the
				// DataSet and Yes drops it.
				ui.Sample();
				ui.SaveAs(Ui.TempFile());
				ui.Dati("Clienti");
				ui.NewRecord();
				ui.Answer(() => ui.Click(ui.Menu("miFile"), "Chiudi"), DialogResult.No);
				Assert.Equal("Siscuro di voler abbandonare le modifiche?", ui.Seen[0]);
				Assert.NotNull(ui.Ds);
				ui.Answer(() => ui.Click(ui.Menu("miFile"), "Chiudi"), DialogResult.Yes);
				Assert.Null(ui.Ds);
				Assert.True(ui.Menu("miNuovo").Enabled);
			}
		}

		[Fact]
		public void Esci_OnlyAfterChiudi()
		{
			using (Ui ui = new Ui()) {
				ui.Nuovo();
				// While a database is open, Esci only shows a box and the window stays visible.
				ui.Answer(() => ui.Click(ui.Menu("miFile"), "Esci"), DialogResult.OK);
				Assert.Equal("Prima di uscire chiudere il db.", ui.Seen[0]);
				Assert.True(ui.F.Visible);
				ui.Click(ui.Menu("miFile"), "Chiudi");
				ui.Click(ui.Menu("miFile"), "Esci");
				Assert.False(ui.F.Visible);
			}
		}

		[Fact]
		public void DataSetFile_LoadsAndSavesByName()
		{
			DataSet ds = new DataSet();
			ds.Tables.Add("T").Columns.Add("A", typeof(int));
			ds.Tables["T"].Rows.Add(7);
			string rows = Ui.TempFile(), whole = Ui.TempFile();
			DataSetFile f = new DataSetFile();
			// saveOnlyDataFile takes its path and DataSet as arguments, and saveFile() writes to
			// fileName.
			f.saveOnlyDataFile(rows, ds);
			f.fileName = whole;
			f.saveFile();
			DataSetFile g = new DataSetFile();
			g.dsData = ds;
			// Loading into a DataSet that already holds the row appends, which gives 7 twice.
			g.loadFile(rows);
			Assert.Equal(new object[] { 7, 7 }, new[] { ds.Tables["T"].Rows[0][0], ds.Tables["T"].Rows[1][0] });
			g = new DataSetFile();
			g.fileName = whole;
			g.loadFile();
			Assert.Equal(7, g.dsData.Tables["T"].Rows[0][0]);
			// saveFile() after dsData is replaced with an empty DataSet leaves the file the same
			// length, while saveFile(path, DataSet) writes a 0-length file.
			long size = new FileInfo(whole).Length;
			g.dsData = new DataSet();
			g.saveFile();
			Assert.Equal(size, new FileInfo(whole).Length);
			g.saveFile(whole, new DataSet());
			Assert.Equal(0, new FileInfo(whole).Length);
			ds.Tables["T"].Rows.Add(8);
			ds.AcceptChanges();
			// The row holding 7 is marked Deleted but not accepted, and reading the file back
			// still yields 7 and 8.
			ds.Tables["T"].Rows[0].Delete();
			g.saveFile(whole, ds);
			// loadFile succeeds while another stream holds the file open for reading with
			// FileShare.Read.
			using (new FileStream(whole, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				g = new DataSetFile();
				g.loadFile(whole);
			}
			Assert.Equal(new object[] { 7, 8 }, new[] { g.dsData.Tables["T"].Rows[0][0], g.dsData.Tables["T"].Rows[1][0] });
			// A path that runs through an existing file as if it were a folder makes saving throw
			// an IOException or a subtype.
			Assert.ThrowsAny<IOException>(() => g.saveFile(Path.Combine(whole, "x.pdb")));
		}
	}
}
