/*
 * These tests check rules that the job tests do not reach: keys and relations on more than one
 * column, relation edits refused because of types or rows, a child table created before its
 * parent, and schema edits on a table that already has records. Each test builds its schema
 * through the same Ui helper, and some save and reopen it to check what comes back from the file.
 */
using System.Data;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	/// <summary>Rules the jobs rest on, where a case takes a path the job tests do not.</summary>
	public class RuleTests
	{
		/// <summary>
		/// Tipo 3 and 4 are Intero and Stringa; K1 and K2 together form A's key.
		/// </summary>
		[Fact]
		public void TwoColumnKeysAndRelations_SurviveSaveAndReopen()
		{
			string file = Ui.TempFile();
			using (Ui ui = new Ui()) {
				ui.Nuovo();
				ui.NewTable("A");
				ui.Column("K1", 3, true);
				ui.Column("K2", 4, true);
				ui.NewTable("B");
				ui.Column("Z", 3, true);
				ui.Column("X", 3);
				ui.Column("Y", 4);
				// Columns pair up in tick order: K1 with X, K2 with Y.
				ui.NewRelation("AB", "A", new[] { "K1", "K2" }, "B", new[] { "X", "Y" });
				ui.NewRelation("AZ", "A", new[] { "K1" }, "B", new[] { "Z" });
				ui.SaveAs(file);
				ui.Click(ui.Menu("miFile"), "Chiudi");
				ui.Open(file);
				// Constraints are back on after opening, so every relation loaded above was
				// checked against the rows.
				Assert.True(ui.Ds.EnforceConstraints);
				DataTable a = ui.Ds.Tables["A"], b = ui.Ds.Tables["B"];
				Assert.Equal(new[] { a.Columns["K1"], a.Columns["K2"] }, a.PrimaryKey);
				Assert.Equal(new[] { b.Columns["Z"] }, b.PrimaryKey);
				Assert.Equal(new[] { a.Columns["K1"], a.Columns["K2"] }, ui.Ds.Relations["AB"].ParentColumns);
				Assert.Equal(new[] { b.Columns["X"], b.Columns["Y"] }, ui.Ds.Relations["AB"].ChildColumns);
				Assert.Equal(new[] { a.Columns["K1"] }, ui.Ds.Relations["AZ"].ParentColumns);
				Assert.Equal(new[] { b.Columns["Z"] }, ui.Ds.Relations["AZ"].ChildColumns);
			}
		}

		/// <summary>
		/// Ticking Nota, a char column, as the child of the int Id is refused with an error box,
		/// and the original relation still points at Cliente.
		/// </summary>
		[Fact]
		public void RelazioneRefused_ShowsErrorAndKeepsRelation()
		{
			using (Ui ui = new Ui()) {
				ui.Sample();
				ui.Click(ui.Menu("miSchema"), "Relazioni", "ClientiOrdini", "Modifica...");
				ui.Tick("panRelazioneTab2", "Nota");
				ui.Answer(() => ui.Get<Button>("btnRelazioneOk").PerformClick(), DialogResult.OK);
				Assert.NotEmpty(ui.Seen[0]);
				Assert.Single(ui.Ds.Relations);
				Assert.Equal("Cliente", ui.Ds.Relations["ClientiOrdini"].ChildColumns[0].ColumnName);
			}
		}

		/// <summary>
		/// Ordini is created before Clienti, so the child table comes first in the file.
		/// </summary>
		[Fact]
		public void ChildTableMadeFirst_ReopensWithAllRows()
		{
			string file = Ui.TempFile();
			using (Ui ui = new Ui()) {
				ui.Nuovo();
				ui.NewTable("Ordini");
				ui.Column("Num", 3, true, true);
				ui.Column("Cliente", 3);
				ui.NewTable("Clienti");
				ui.Column("Id", 3, true, true);
				ui.Column("Nome", 4);
				ui.NewRelation("ClientiOrdini", "Clienti", new[] { "Id" }, "Ordini", new[] { "Cliente" });
				ui.Dati("Clienti");
				ui.NewRecord();
				ui.Type(0, 1, "Rossi");
				ui.NewRecord();
				ui.Type(1, 1, "Bianchi");
				ui.Dati("Ordini");
				ui.NewRecord();
				// Order 0 points to client 1 and order 1 to client 0, so both parents must be
				// present when the relation is checked after reopening.
				ui.Type(0, 1, "1");
				ui.NewRecord();
				ui.Type(1, 1, "0");
				ui.SaveAs(file);
				ui.Click(ui.Menu("miFile"), "Chiudi");
				ui.Open(file);
				DataTable c = ui.Ds.Tables["Clienti"], o = ui.Ds.Tables["Ordini"];
				Assert.Equal(new object[] { 0, "Rossi" }, c.Rows[0].ItemArray);
				Assert.Equal(new object[] { 1, "Bianchi" }, c.Rows[1].ItemArray);
				Assert.Equal(new object[] { 0, 1 }, o.Rows[0].ItemArray);
				Assert.Equal(new object[] { 1, 0 }, o.Rows[1].ItemArray);
				Assert.True(ui.Ds.EnforceConstraints);
				Assert.Equal(new[] { o.Columns["Cliente"] }, ui.Ds.Relations["ClientiOrdini"].ChildColumns);
			}
		}

		[Fact]
		public void RelazioneRefusedByRows_LeavesNoneBehind()
		{
			using (Ui ui = new Ui()) {
				ui.Sample();
				ui.Dati("Clienti");
				ui.NewRecord();
				ui.NewRecord();
				ui.Dati("Ordini");
				// Three orders get Num 0, 1 and 2, all with Cliente 0, while only clients 0 and 1
				// exist.
				for (int i = 0; i < 3; i++) {
					ui.NewRecord();
					ui.Type(i, 1, "0");
				}
				ui.Click(ui.Menu("miSchema"), "Relazioni", "ClientiOrdini", "Modifica...");
				// Using Num as the child column would need a client Id 2, so the edit is refused
				// and the old relation stays.
				ui.Tick("panRelazioneTab2", "Num");
				ui.Answer(() => ui.Get<Button>("btnRelazioneOk").PerformClick(), DialogResult.OK);
				Assert.Single(ui.Ds.Relations);
				Assert.Equal("Cliente", ui.Ds.Relations["ClientiOrdini"].ChildColumns[0].ColumnName);
				// Num 0 matches Cliente 0 in every row, so R2 is accepted with no box; Seen keeps
				// only the earlier one.
				ui.Answer(() => ui.NewRelation("R2", "Ordini", new[] { "Num" }, "Ordini", new[] { "Cliente" }));
				Assert.Single(ui.Seen);
				// R2 comes right after ClientiOrdini, so the refused edit left no extra relation
				// behind.
				Assert.Equal(new[] { "ClientiOrdini", "R2" }, new[] { ui.Ds.Relations[0].RelationName, ui.Ds.Relations[1].RelationName });
			}
		}

		[Fact]
		public void TabellaModifica_WorksOnTableWithRecords()
		{
			using (Ui ui = new Ui()) {
				ui.Nuovo();
				ui.NewTable("Clienti");
				ui.Column("Id", 3, true, true);
				ui.Column("Nome", 4);
				ui.Column("Eta", 3);
				ui.Dati("Clienti");
				ui.NewRecord();
				ui.Type(0, 2, "30");
				ui.NewRecord();
				ui.Type(1, 2, "40");
				ui.Click(ui.Menu("miSchema"), "Tabelle", "Clienti", "Modifica...");
				// Renaming Eta to Anni with rows present keeps their values, 30 and 40.
				ui.Pick("Eta");
				ui.Edit("Anni", 3);
				ui.Pick("Id");
				// Clearing the key on Id while records exist leaves the table with no primary key.
				ui.Edit("Id", 3, false, true);
				DataTable t = ui.Ds.Tables["Clienti"];
				Assert.Equal(new object[] { 30, 40 }, new[] { t.Rows[0]["Anni"], t.Rows[1]["Anni"] });
				Assert.Empty(t.PrimaryKey);
			}
		}
	}
}
