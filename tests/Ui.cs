using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PocketDB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Drives a real frmMain as a user does. Answers the modal boxes and file dialogs that an action
	/// opens, in order, and keeps the text of each box it saw.
	/// </summary>
	public class Ui : IDisposable
	{
		public frmMain F = new frmMain();
		public List<string> Seen = new List<string>();
		public static string TempFile() { return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdb"); }

		public Ui() { F.Show(); Application.DoEvents(); }
		public void Dispose() { F.Dispose(); }

		public T Get<T>(string field)
		{
			return (T)typeof(frmMain).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(F);
		}
		static object Field(object o, string name)
		{
			return o.GetType().BaseType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}
		public DataSet Ds { get { return Get<DataSet>("dsData"); } }
		public MenuItem Menu(string field) { return Get<MenuItem>(field); }

		/// <summary>Follows item texts down from a menu item, as a user opens submenus.</summary>
		public MenuItem Item(MenuItem from, params string[] path)
		{
			foreach (string text in path) {
				MenuItem found = null;
				foreach (MenuItem m in from.MenuItems) if (m.Text == text) found = m;
				Assert.True(found != null, "no menu item " + text);
				from = found;
			}
			return from;
		}
		public void Click(MenuItem from, params string[] path) { Item(from, path).PerformClick(); Application.DoEvents(); }

		public void Nuovo() { Click(Menu("miFile"), "Nuovo"); }
		public void SaveAs(string file)
		{
			// The save dialog starts in the folder Mono last used, which may be gone.
			Get<SaveFileDialog>("sfdFileDialog").InitialDirectory = Path.GetDirectoryName(file);
			Answer(() => Click(Menu("miFile"), "Salva come..."), file);
		}
		public void Open(string file) { Answer(() => Click(Menu("miFile"), "Apri..."), file); }

		/// <summary>Schema > Tabelle > Nuova..., then the table name typed.</summary>
		public void NewTable(string name)
		{
			Click(Menu("miSchema"), "Tabelle", "Nuova...");
			Get<TextBox>("txtTableTabName").Text = name;
		}
		public static void Pick(ComboBox c, string item) { c.SelectedIndex = c.Items.IndexOf(item); }
		public void Pick(string column) { Pick(Get<ComboBox>("cmbTableColonna"), column); }
		/// <summary>Fills the column editor (tipo indexes Booleano, Carattere, Virgola Mobile, Intero, Stringa) and presses OK.</summary>
		public void Edit(string name, int tipo, bool key = false, bool auto = false)
		{
			Get<TextBox>("txtTableColonna").Text = name;
			Get<ComboBox>("cmbTableTipoColonna").SelectedIndex = tipo;
			Get<CheckBox>("chkTableInKey").Checked = key;
			Get<CheckBox>("chkTableAutoIncr").Checked = auto;
			Get<Button>("btnTableOK").PerformClick();
		}
		public void Column(string name, int tipo, bool key = false, bool auto = false) { Pick("Nuova..."); Edit(name, tipo, key, auto); }

		/// <summary>Ticks exactly the named columns in a relation panel.</summary>
		public void Tick(string panel, params string[] columns)
		{
			foreach (CheckBox c in Get<Panel>(panel).Controls) c.Checked = Array.IndexOf(columns, c.Text) >= 0;
		}
		public void NewRelation(string name, string parent, string[] parentColumns, string child, string[] childColumns)
		{
			Click(Menu("miSchema"), "Relazioni", "Nuova...");
			Get<TextBox>("txtRelazioneNome").Text = name;
			Pick(Get<ComboBox>("cmbRelazioneTab1"), parent);
			Pick(Get<ComboBox>("cmbRelazioneTab2"), child);
			Tick("panRelazioneTab1", parentColumns);
			Tick("panRelazioneTab2", childColumns);
			Get<Button>("btnRelazioneOk").PerformClick();
		}

		/// <summary>Clienti (Id key autoincrement, Nome, Vip), Ordini (Num key autoincrement, Cliente, Nota) and ClientiOrdini.</summary>
		public void Sample()
		{
			Nuovo();
			NewTable("Clienti");
			Column("Id", 3, true, true);
			Column("Nome", 4);
			Column("Vip", 0);
			NewTable("Ordini");
			Column("Num", 3, true, true);
			Column("Cliente", 3);
			Column("Nota", 1);
			NewRelation("ClientiOrdini", "Clienti", new[] { "Id" }, "Ordini", new[] { "Cliente" });
		}

		public DataGrid Grid { get { return Get<DataGrid>("dgData"); } }
		public void Dati(string table) { Click(Menu("miDati"), table); }
		public void NewRecord() { Menu("miDgDatiNuovo").PerformClick(); Application.DoEvents(); }
		/// <summary>Moves to a cell and types the text into the edit box.</summary>
		public void Type(int row, int column, string text)
		{
			Grid.CurrentCell = new DataGridCell(row, column);
			Get<TextBox>("txtDataEdit").Text = text;
		}
		public void Delete(int row, DialogResult answer)
		{
			Grid.CurrentCell = new DataGridCell(row, 0);
			Answer(() => Menu("miDgDatiElimina").PerformClick(), answer);
		}

		/// <summary>
		/// Runs act; each answer is a DialogResult for a message box or a path for a file dialog.
		/// A box or dialog left over when the answers run out is cancelled, so the test fails rather than hangs.
		/// </summary>
		public void Answer(Action act, params object[] answers)
		{
			Queue<object> left = new Queue<object>(answers);
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += delegate {
				foreach (Form f in Application.OpenForms) {
					if (!f.Visible || f == F) continue;
					object answer = left.Count > 0 ? left.Dequeue() : null;
					if (f.GetType().Name == "MessageBoxForm") {
						Seen.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
						f.DialogResult = answer is DialogResult ? (DialogResult)answer : DialogResult.Cancel;
						return;
					}
					FileDialog fd = Get<FileDialog>("ofdFileDialog");
					if (Field(fd, "form") != f) fd = Get<FileDialog>("sfdFileDialog");
					((ComboBox)Field(fd, "fileNameComboBox")).Text = answer as string;
					Button b = (Button)Field(fd, answer is string ? "openSaveButton" : "cancelButton");
					// Clicked after this tick, so that a box the dialog opens is answered too.
					t.Stop();
					f.BeginInvoke((Action)delegate { t.Start(); b.PerformClick(); });
					return;
				}
			};
			t.Start();
			try { act(); Application.DoEvents(); }
			finally { t.Stop(); t.Dispose(); }
			Assert.Empty(left);
		}
	}
}
