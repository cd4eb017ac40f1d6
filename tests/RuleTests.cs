using System.Data;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	/// <summary>Rules the jobs rest on, where a case takes a path the job tests do not.</summary>
	public class RuleTests
	{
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
				ui.NewRelation("AB", "A", new[] { "K1", "K2" }, "B", new[] { "X", "Y" });
				ui.NewRelation("AZ", "A", new[] { "K1" }, "B", new[] { "Z" });
				ui.SaveAs(file);
				ui.Click(ui.Menu("miFile"), "Chiudi");
				ui.Open(file);
				DataTable a = ui.Ds.Tables["A"], b = ui.Ds.Tables["B"];
				Assert.Equal(new[] { a.Columns["K1"], a.Columns["K2"] }, a.PrimaryKey);
				Assert.Equal(new[] { b.Columns["Z"] }, b.PrimaryKey);
				Assert.Equal(new[] { a.Columns["K1"], a.Columns["K2"] }, ui.Ds.Relations["AB"].ParentColumns);
				Assert.Equal(new[] { b.Columns["X"], b.Columns["Y"] }, ui.Ds.Relations["AB"].ChildColumns);
				Assert.Equal(new[] { a.Columns["K1"] }, ui.Ds.Relations["AZ"].ParentColumns);
				Assert.Equal(new[] { b.Columns["Z"] }, ui.Ds.Relations["AZ"].ChildColumns);
			}
		}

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
	}
}
