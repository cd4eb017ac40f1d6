/*
 * Edits one in-memory DataSet (dsData) through a small Windows Forms window: File opens and saves
 * it through KBDB.DataSetFile, Dati edits the rows of a table in a DataGrid, and Schema edits
 * columns, primary keys and relations. The stato property drives the window: setting it enables or
 * disables the menu items, and the Caricato and ModificaSchema states rebuild the Dati and Schema
 * submenus from dsData through generaSottoMenu. Each menu handler calls hideAllPanel before it
 * shows its own panel, so only one of panData, panTable and panRelazione is visible at a time. The
 * table and relation editors keep the name they are bound to in the Tag of their name text box,
 * and an empty Tag means that nothing is bound yet. The TextChanged handlers use this Tag to
 * rename, bind or create a table or relation on each keystroke.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Reflection;
using System.IO;

namespace PocketDB
{
	/// <summary>
	/// The main window: File, Dati and Schema menus over one panel each for data, tables and relations.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		//	MAIN MENU
		//		FILE
		//		DATI
		//		SCHEMA
		//			NUOVO
		//			TABELLE
		//			RELAZIONI
		//
		/// <summary>
		/// Menu delle tabelle del dataset
		/// </summary>
		private System.Windows.Forms.MainMenu mnuMenu;
		/// <summary>
		/// The stato setter sets the Enabled flag of these File, Dati and Schema items for each
		/// state, and generaSottoMenu refills miDati and the Schema submenus while the program
		/// runs.
		/// </summary>
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MenuItem miNuovo;
		private System.Windows.Forms.MenuItem miApri;
		private System.Windows.Forms.MenuItem miSalva;
		private System.Windows.Forms.MenuItem miSaveAs;
		private System.Windows.Forms.MenuItem miChiudi;
		private System.Windows.Forms.MenuItem miEsci;
		private System.Windows.Forms.MenuItem miDati;
		private System.Windows.Forms.MenuItem miSchema;
		/// <summary>
		/// Both file dialogs use the same *.pdb filter, so Apri and Salva come... offer the same
		/// kind of file.
		/// </summary>
		private System.Windows.Forms.OpenFileDialog ofdFileDialog;
		private System.Windows.Forms.SaveFileDialog sfdFileDialog;
		private System.Windows.Forms.Panel panData;
		/// <summary>
		/// dgData shows the chosen table, and txtDataEdit mirrors its current cell in both
		/// directions through dgData_CurrentCellChanged and txtDataEdit_TextChanged.
		/// </summary>
		private System.Windows.Forms.DataGrid dgData;
		private System.Windows.Forms.TextBox txtDataEdit;
		private System.Windows.Forms.ContextMenu cmDgDati;
		private System.Windows.Forms.MenuItem miDgDatiNuovo;
		private System.Windows.Forms.MenuItem miDgDatiElimina;
		private System.Windows.Forms.MenuItem miSchemaTabelle;
		private System.Windows.Forms.MenuItem miSchemaTabelleNuova;
		private System.Windows.Forms.MenuItem miSchemaTabelleSeparatore;
		private System.Windows.Forms.MenuItem miSchemaRelazioni;
		private System.Windows.Forms.MenuItem miSchemaRelazioniNuova;
		private System.Windows.Forms.MenuItem miSchemaRelazioniSeparatore;
		/// <summary>
		/// This is the table editor: a name box, a combo with the table's columns plus "Nuova...",
		/// and panTableCampo holding the editors for the selected column.
		/// </summary>
		private System.Windows.Forms.Panel panTable;
		private System.Windows.Forms.Label lblTableTabName;
		private System.Windows.Forms.TextBox txtTableTabName;
		private System.Windows.Forms.ComboBox cmbTableTipoColonna;
		private System.Windows.Forms.Label lblTableTipoColonna;
		private System.Windows.Forms.ComboBox cmbTableColonna;
		private System.Windows.Forms.Label lblTableNomeColonna;
		private System.Windows.Forms.Panel panTableCampo;
		private System.Windows.Forms.Button btnTableDel;
		private System.Windows.Forms.Button btnTableOK;
		private System.Windows.Forms.CheckBox chkTableAutoIncr;
		private System.Windows.Forms.CheckBox chkTableInKey;
		private System.Windows.Forms.Label lblTableNomeColonnaEdit;
		private System.Windows.Forms.TextBox txtTableColonna;

		/// <summary>
		/// This holds the path used by Salva. While it is empty, the stato setter keeps miSalva
		/// disabled, so a new dataset must first go through Salva come....
		/// </summary>
		public string nomeFile
		{
			get { return m_NomeFile; }
			set { m_NomeFile = value; }
		}
		private string m_NomeFile = string.Empty;
		/// <summary>
		/// NonCaricato means no dataset is open. Caricato means it is unchanged since Nuovo, Apri
		/// or a save, Modificato means rows were edited, and ModificaSchema means the tables or
		/// relations changed. Chiudi asks for confirmation in any state other than Caricato, and
		/// Esci quits only in NonCaricato.
		/// </summary>
		public enum kbStatoApplicazione 
		{ 
			NonCaricato = 0,
			Caricato = 1,
			Modificato = 2,
			ModificaSchema = 3
		};
		/// <summary>
		/// An enum field starts at 0, so this reads NonCaricato at startup. The setter is not run
		/// then, and the designer code sets the matching Enabled flags on the menu items instead.
		/// </summary>
		private kbStatoApplicazione m_stato;
		public kbStatoApplicazione stato
		{
			get 
			{ 
				return m_stato; 
			}
			// m_stato is assigned only after the switch, so code run by generaSottoMenu or
			// hideAllPanel still reads the previous state. Modificato changes only the flags: it
			// keeps the open grid and the menus as they are while rows are edited.
			set 
			{
				// imposti.. per ora sempre abilitato
				this.miFile.Enabled = true;

				// comportamento del form
				switch (value)
				{
					// In the Caricato case generaSottoMenu runs before hideAllPanel, and its
					// miDati.Enabled = (count > 0) overrides the true set just above. A dataset
					// with no tables therefore leaves Dati disabled.
					case kbStatoApplicazione.Caricato:
						this.miDati.Enabled = true;
						this.miSchema.Enabled = true;
						this.miNuovo.Enabled = false;
						this.miApri.Enabled = false;
						if (this.nomeFile == string.Empty) {
							this.miSalva.Enabled = false;
						}
						else {
							this.miSalva.Enabled = true;
						}
						this.miSaveAs.Enabled = true;
						this.miChiudi.Enabled = true;    
						this.miEsci.Enabled = true;
						this.generaSottoMenu();
						this.hideAllPanel();
						break;
					case kbStatoApplicazione.NonCaricato:
						this.miDati.Enabled = false;
						this.miSchema.Enabled = false;
						this.miNuovo.Enabled = true;
						this.miApri.Enabled = true;
						this.miSalva.Enabled = false;
						this.miSaveAs.Enabled = false;
						this.miChiudi.Enabled = false;    
						this.miEsci.Enabled = true;
						this.hideAllPanel();
						break;
					case kbStatoApplicazione.Modificato:
						this.miDati.Enabled = true;
						this.miSchema.Enabled = true;
						this.miNuovo.Enabled = false;
						this.miApri.Enabled = false;
						if (this.nomeFile == string.Empty) {
							this.miSalva.Enabled = false;
						}
						else {
							this.miSalva.Enabled = true;
						}
						this.miSaveAs.Enabled = true;
						this.miChiudi.Enabled = true;    
						this.miEsci.Enabled = true;
						break;
					// ModificaSchema rebuilds the menus without hiding panels, so a table or
					// relation panel being edited stays open while its name is typed.
					case kbStatoApplicazione.ModificaSchema:
						this.miDati.Enabled = true;
						this.miSchema.Enabled = true;
						this.miNuovo.Enabled = false;
						this.miApri.Enabled = false;
						if (this.nomeFile == string.Empty) {
							this.miSalva.Enabled = false;
						}
						else {
							this.miSalva.Enabled = true;
						}
						this.miSaveAs.Enabled = true;
						this.miChiudi.Enabled = true;    
						this.miEsci.Enabled = true;
						this.generaSottoMenu();
						break;
				}
				m_stato = value;
			}
		}
		/// <summary>
		/// The order of these entries is relied on. Index 0 to 4 map to Boolean, Char, Double,
		/// Int32 and String in btnTableOK_Click and back in cmbTableColonna_SelectedIndexChanged,
		/// and the constructor fills the type combo in this order.
		/// </summary>
		public string[] kbTipiColonneAccettati = 
			{"Booleano","Carattere","Virgola Mobile","Intero","Stringa"};
		/// <summary>
		/// This is the "new" entry appended to cmbTableColonna, the argument that opens an empty
		/// editor, and the temporary name of a relation in btnRelazioneOk_Click.
		/// </summary>
		public const string cNuova = "Nuova...";
		/// <summary>
		/// This is the relation editor: a name box, then the master and child table combos, each
		/// above an auto-scrolling panel of column check boxes.
		/// </summary>
		private System.Windows.Forms.Panel panRelazione;
		private System.Windows.Forms.TextBox txtRelazioneNome;
		private System.Windows.Forms.Label lblRelazioneNome;
		private System.Windows.Forms.Panel panRelazioneDettaglio;
		private System.Windows.Forms.Button btnRelazioneOk;
		private System.Windows.Forms.ComboBox cmbRelazioneTab2;
		private System.Windows.Forms.Label lblRelazioneTab2;
		private System.Windows.Forms.ComboBox cmbRelazioneTab1;
		private System.Windows.Forms.Label lblRelazioneTab1;
		private System.Windows.Forms.Panel panRelazioneTab1;
		private System.Windows.Forms.Panel panRelazioneTab2;
		/// <summary>
		/// All panels read and write this DataSet. It is null before Nuovo or Apri and after
		/// Chiudi.
		/// </summary>
		private DataSet dsData;

		// COSTRUTTORI/DISTRUTTORI
		public frmMain ()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// All three panels fill the whole client area and overlap, so their Visible flags
			// alone decide which one the user sees. The designer sizes no longer matter.
			this.panData.Dock = DockStyle.Fill;
			this.panTable.Dock = DockStyle.Fill;
			this.panRelazione.Dock = DockStyle.Fill;
			// nascondo i pannelli
			//
			this.hideAllPanel();

			// compila i tipi delle colonne
			//
			this.cmbTableTipoColonna.Items.Clear();
			// The type combo is filled once here, and none of the clean methods clear it.
			foreach (string tipo in kbTipiColonneAccettati) {
				this.cmbTableTipoColonna.Items.Add(tipo);
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The form sets ControlBox to false and has no close box, so the only way out is
			// miEsci_Click calling Application.Exit.
			Application.Run(new frmMain());
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mnuMenu = new System.Windows.Forms.MainMenu();
			this.miFile = new System.Windows.Forms.MenuItem();
			this.miNuovo = new System.Windows.Forms.MenuItem();
			this.miApri = new System.Windows.Forms.MenuItem();
			this.miSalva = new System.Windows.Forms.MenuItem();
			this.miSaveAs = new System.Windows.Forms.MenuItem();
			this.miChiudi = new System.Windows.Forms.MenuItem();
			this.miEsci = new System.Windows.Forms.MenuItem();
			this.miDati = new System.Windows.Forms.MenuItem();
			this.miSchema = new System.Windows.Forms.MenuItem();
			this.miSchemaTabelle = new System.Windows.Forms.MenuItem();
			this.miSchemaTabelleNuova = new System.Windows.Forms.MenuItem();
			this.miSchemaTabelleSeparatore = new System.Windows.Forms.MenuItem();
			this.miSchemaRelazioni = new System.Windows.Forms.MenuItem();
			this.miSchemaRelazioniNuova = new System.Windows.Forms.MenuItem();
			this.miSchemaRelazioniSeparatore = new System.Windows.Forms.MenuItem();
			this.ofdFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.sfdFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.panData = new System.Windows.Forms.Panel();
			this.dgData = new System.Windows.Forms.DataGrid();
			this.cmDgDati = new System.Windows.Forms.ContextMenu();
			this.miDgDatiNuovo = new System.Windows.Forms.MenuItem();
			this.miDgDatiElimina = new System.Windows.Forms.MenuItem();
			this.txtDataEdit = new System.Windows.Forms.TextBox();
			this.panTable = new System.Windows.Forms.Panel();
			this.panTableCampo = new System.Windows.Forms.Panel();
			this.lblTableNomeColonnaEdit = new System.Windows.Forms.Label();
			this.txtTableColonna = new System.Windows.Forms.TextBox();
			this.btnTableDel = new System.Windows.Forms.Button();
			this.btnTableOK = new System.Windows.Forms.Button();
			this.chkTableAutoIncr = new System.Windows.Forms.CheckBox();
			this.chkTableInKey = new System.Windows.Forms.CheckBox();
			this.cmbTableTipoColonna = new System.Windows.Forms.ComboBox();
			this.lblTableTipoColonna = new System.Windows.Forms.Label();
			this.cmbTableColonna = new System.Windows.Forms.ComboBox();
			this.lblTableNomeColonna = new System.Windows.Forms.Label();
			this.lblTableTabName = new System.Windows.Forms.Label();
			this.txtTableTabName = new System.Windows.Forms.TextBox();
			this.panRelazione = new System.Windows.Forms.Panel();
			this.panRelazioneDettaglio = new System.Windows.Forms.Panel();
			this.panRelazioneTab2 = new System.Windows.Forms.Panel();
			this.panRelazioneTab1 = new System.Windows.Forms.Panel();
			this.btnRelazioneOk = new System.Windows.Forms.Button();
			this.cmbRelazioneTab2 = new System.Windows.Forms.ComboBox();
			this.lblRelazioneTab2 = new System.Windows.Forms.Label();
			this.cmbRelazioneTab1 = new System.Windows.Forms.ComboBox();
			this.lblRelazioneTab1 = new System.Windows.Forms.Label();
			this.txtRelazioneNome = new System.Windows.Forms.TextBox();
			this.lblRelazioneNome = new System.Windows.Forms.Label();
			this.panData.SuspendLayout();
			this.panTable.SuspendLayout();
			this.panTableCampo.SuspendLayout();
			this.panRelazione.SuspendLayout();
			this.panRelazioneDettaglio.SuspendLayout();
			this.SuspendLayout();
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.miFile);
			this.mnuMenu.MenuItems.Add(this.miDati);
			this.mnuMenu.MenuItems.Add(this.miSchema);
			// 
			// miFile
			// 
			this.miFile.MenuItems.Add(this.miNuovo);
			this.miFile.MenuItems.Add(this.miApri);
			this.miFile.MenuItems.Add(this.miSalva);
			this.miFile.MenuItems.Add(this.miSaveAs);
			this.miFile.MenuItems.Add(this.miChiudi);
			this.miFile.MenuItems.Add(this.miEsci);
			this.miFile.Text = "File";
			// 
			// miNuovo
			// 
			this.miNuovo.Text = "Nuovo";
			this.miNuovo.Click += new System.EventHandler(this.miNuovo_Click);
			// 
			// miApri
			// 
			this.miApri.Text = "Apri...";
			this.miApri.Click += new System.EventHandler(this.miApri_Click);
			// 
			// miSalva
			// 
			this.miSalva.Enabled = false;
			this.miSalva.Text = "Salva";
			this.miSalva.Click += new System.EventHandler(this.miSalva_Click);
			// 
			// miSaveAs
			// 
			this.miSaveAs.Enabled = false;
			this.miSaveAs.Text = "Salva come...";
			this.miSaveAs.Click += new System.EventHandler(this.miSaveAs_Click);
			// 
			// miChiudi
			// 
			this.miChiudi.Enabled = false;
			this.miChiudi.Text = "Chiudi";
			this.miChiudi.Click += new System.EventHandler(this.miChiudi_Click);
			// 
			// miEsci
			// 
			this.miEsci.Text = "Esci";
			this.miEsci.Click += new System.EventHandler(this.miEsci_Click);
			// 
			// miDati
			// 
			this.miDati.Enabled = false;
			this.miDati.Text = "Dati";
			// 
			// miSchema
			// 
			this.miSchema.Enabled = false;
			this.miSchema.MenuItems.Add(this.miSchemaTabelle);
			this.miSchema.MenuItems.Add(this.miSchemaRelazioni);
			this.miSchema.Text = "Schema";
			// 
			// miSchemaTabelle
			// 
			this.miSchemaTabelle.MenuItems.Add(this.miSchemaTabelleNuova);
			this.miSchemaTabelle.MenuItems.Add(this.miSchemaTabelleSeparatore);
			this.miSchemaTabelle.Text = "Tabelle";
			// 
			// miSchemaTabelleNuova
			// 
			this.miSchemaTabelleNuova.Text = "Nuova...";
			this.miSchemaTabelleNuova.Click += new System.EventHandler(this.miSchemaTabelleNuova_Click);
			// 
			// miSchemaTabelleSeparatore
			// 
			this.miSchemaTabelleSeparatore.Text = "-";
			// 
			// miSchemaRelazioni
			// 
			this.miSchemaRelazioni.MenuItems.Add(this.miSchemaRelazioniNuova);
			this.miSchemaRelazioni.MenuItems.Add(this.miSchemaRelazioniSeparatore);
			this.miSchemaRelazioni.Text = "Relazioni";
			// 
			// miSchemaRelazioniNuova
			// 
			this.miSchemaRelazioniNuova.Text = "Nuova...";
			this.miSchemaRelazioniNuova.Click += new System.EventHandler(this.miSchemaRelazioniNuova_Click);
			// 
			// miSchemaRelazioniSeparatore
			// 
			this.miSchemaRelazioniSeparatore.Text = "-";
			// 
			// ofdFileDialog
			// 
			this.ofdFileDialog.Filter = "PocketDB File (*.pdb)|*.pdb";
			// 
			// sfdFileDialog
			// 
			this.sfdFileDialog.Filter = "PocketDB File (*.pdb)|*.pdb";
			// 
			// panData
			// 
			this.panData.Controls.Add(this.dgData);
			this.panData.Controls.Add(this.txtDataEdit);
			this.panData.Location = new System.Drawing.Point(30, 0);
			this.panData.Name = "panData";
			this.panData.Size = new System.Drawing.Size(86, 74);
			this.panData.Visible = false;
			// 
			// dgData
			// 
			this.dgData.BackgroundColor = System.Drawing.Color.FromArgb(128, 128, 128);
			this.dgData.ContextMenu = this.cmDgDati;
			this.dgData.Location = new System.Drawing.Point(0, 0);
			this.dgData.Name = "dgData";
			this.dgData.Size = new System.Drawing.Size(240, 238);
			this.dgData.TabIndex = 1;
			this.dgData.CurrentCellChanged += new System.EventHandler(this.dgData_CurrentCellChanged);
			// 
			// cmDgDati
			// 
			this.cmDgDati.MenuItems.Add(this.miDgDatiNuovo);
			this.cmDgDati.MenuItems.Add(this.miDgDatiElimina);
			// 
			// miDgDatiNuovo
			// 
			this.miDgDatiNuovo.Text = "Nuovo Record";
			this.miDgDatiNuovo.Click += new System.EventHandler(this.miDgDatiNuovo_Click);
			// 
			// miDgDatiElimina
			// 
			this.miDgDatiElimina.Text = "Elimina";
			this.miDgDatiElimina.Click += new System.EventHandler(this.miDgDatiElimina_Click);
			// 
			// txtDataEdit
			// 
			this.txtDataEdit.Location = new System.Drawing.Point(3, 244);
			this.txtDataEdit.Name = "txtDataEdit";
			this.txtDataEdit.Size = new System.Drawing.Size(234, 21);
			this.txtDataEdit.TabIndex = 2;
			this.txtDataEdit.Text = "";
			this.txtDataEdit.TextChanged += new System.EventHandler(this.txtDataEdit_TextChanged);
			// 
			// panTable
			// 
			this.panTable.Controls.Add(this.panTableCampo);
			this.panTable.Controls.Add(this.cmbTableColonna);
			this.panTable.Controls.Add(this.lblTableNomeColonna);
			this.panTable.Controls.Add(this.lblTableTabName);
			this.panTable.Controls.Add(this.txtTableTabName);
			this.panTable.Location = new System.Drawing.Point(122, 20);
			this.panTable.Name = "panTable";
			this.panTable.Size = new System.Drawing.Size(103, 41);
			// 
			// panTableCampo
			// 
			this.panTableCampo.Controls.Add(this.lblTableNomeColonnaEdit);
			this.panTableCampo.Controls.Add(this.txtTableColonna);
			this.panTableCampo.Controls.Add(this.btnTableDel);
			this.panTableCampo.Controls.Add(this.btnTableOK);
			this.panTableCampo.Controls.Add(this.chkTableAutoIncr);
			this.panTableCampo.Controls.Add(this.chkTableInKey);
			this.panTableCampo.Controls.Add(this.cmbTableTipoColonna);
			this.panTableCampo.Controls.Add(this.lblTableTipoColonna);
			this.panTableCampo.Location = new System.Drawing.Point(0, 80);
			this.panTableCampo.Name = "panTableCampo";
			this.panTableCampo.Size = new System.Drawing.Size(240, 158);
			// 
			// lblTableNomeColonnaEdit
			// 
			this.lblTableNomeColonnaEdit.Location = new System.Drawing.Point(23, 20);
			this.lblTableNomeColonnaEdit.Name = "lblTableNomeColonnaEdit";
			this.lblTableNomeColonnaEdit.Size = new System.Drawing.Size(44, 20);
			this.lblTableNomeColonnaEdit.Text = "Nome";
			// 
			// txtTableColonna
			// 
			this.txtTableColonna.Location = new System.Drawing.Point(93, 19);
			this.txtTableColonna.Name = "txtTableColonna";
			this.txtTableColonna.Size = new System.Drawing.Size(144, 21);
			this.txtTableColonna.TabIndex = 23;
			this.txtTableColonna.Text = "";
			// 
			// btnTableDel
			// 
			this.btnTableDel.Location = new System.Drawing.Point(149, 129);
			this.btnTableDel.Name = "btnTableDel";
			this.btnTableDel.Size = new System.Drawing.Size(58, 26);
			this.btnTableDel.TabIndex = 20;
			this.btnTableDel.Text = "Cancella";
			this.btnTableDel.Click += new System.EventHandler(this.btnTableDel_Click);
			// 
			// btnTableOK
			// 
			this.btnTableOK.Location = new System.Drawing.Point(33, 129);
			this.btnTableOK.Name = "btnTableOK";
			this.btnTableOK.Size = new System.Drawing.Size(58, 26);
			this.btnTableOK.TabIndex = 19;
			this.btnTableOK.Text = "OK";
			this.btnTableOK.Click += new System.EventHandler(this.btnTableOK_Click);
			// 
			// chkTableAutoIncr
			// 
			this.chkTableAutoIncr.Location = new System.Drawing.Point(23, 100);
			this.chkTableAutoIncr.Name = "chkTableAutoIncr";
			this.chkTableAutoIncr.Size = new System.Drawing.Size(157, 20);
			this.chkTableAutoIncr.TabIndex = 18;
			this.chkTableAutoIncr.Text = "Incremento Automatico";
			// 
			// chkTableInKey
			// 
			this.chkTableInKey.Location = new System.Drawing.Point(23, 74);
			this.chkTableInKey.Name = "chkTableInKey";
			this.chkTableInKey.Size = new System.Drawing.Size(81, 20);
			this.chkTableInKey.TabIndex = 17;
			this.chkTableInKey.Text = "In chiave";
			// 
			// cmbTableTipoColonna
			// 
			this.cmbTableTipoColonna.Location = new System.Drawing.Point(93, 46);
			this.cmbTableTipoColonna.Name = "cmbTableTipoColonna";
			this.cmbTableTipoColonna.Size = new System.Drawing.Size(144, 22);
			this.cmbTableTipoColonna.TabIndex = 16;
			this.cmbTableTipoColonna.SelectedIndexChanged += new System.EventHandler(this.cmbTableTipoColonna_SelectedIndexChanged);
			// 
			// lblTableTipoColonna
			// 
			this.lblTableTipoColonna.Location = new System.Drawing.Point(23, 48);
			this.lblTableTipoColonna.Name = "lblTableTipoColonna";
			this.lblTableTipoColonna.Size = new System.Drawing.Size(45, 20);
			this.lblTableTipoColonna.Text = "Tipo";
			// 
			// cmbTableColonna
			// 
			this.cmbTableColonna.Location = new System.Drawing.Point(93, 32);
			this.cmbTableColonna.Name = "cmbTableColonna";
			this.cmbTableColonna.Size = new System.Drawing.Size(144, 22);
			this.cmbTableColonna.TabIndex = 4;
			this.cmbTableColonna.SelectedIndexChanged += new System.EventHandler(this.cmbTableColonna_SelectedIndexChanged);
			// 
			// lblTableNomeColonna
			// 
			this.lblTableNomeColonna.Location = new System.Drawing.Point(3, 35);
			this.lblTableNomeColonna.Name = "lblTableNomeColonna";
			this.lblTableNomeColonna.Size = new System.Drawing.Size(84, 20);
			this.lblTableNomeColonna.Text = "Colonna";
			// 
			// lblTableTabName
			// 
			this.lblTableTabName.Location = new System.Drawing.Point(3, 4);
			this.lblTableTabName.Name = "lblTableTabName";
			this.lblTableTabName.Size = new System.Drawing.Size(84, 20);
			this.lblTableTabName.Text = "Nome Tabella";
			// 
			// txtTableTabName
			// 
			this.txtTableTabName.Location = new System.Drawing.Point(93, 3);
			this.txtTableTabName.Name = "txtTableTabName";
			this.txtTableTabName.Size = new System.Drawing.Size(144, 21);
			this.txtTableTabName.TabIndex = 1;
			this.txtTableTabName.Text = "";
			this.txtTableTabName.TextChanged += new System.EventHandler(this.txtTableTabName_TextChanged);
			// 
			// panRelazione
			// 
			this.panRelazione.Controls.Add(this.panRelazioneDettaglio);
			this.panRelazione.Controls.Add(this.txtRelazioneNome);
			this.panRelazione.Controls.Add(this.lblRelazioneNome);
			this.panRelazione.Location = new System.Drawing.Point(127, 105);
			this.panRelazione.Name = "panRelazione";
			this.panRelazione.Size = new System.Drawing.Size(99, 118);
			// 
			// panRelazioneDettaglio
			// 
			this.panRelazioneDettaglio.Controls.Add(this.panRelazioneTab2);
			this.panRelazioneDettaglio.Controls.Add(this.panRelazioneTab1);
			this.panRelazioneDettaglio.Controls.Add(this.btnRelazioneOk);
			this.panRelazioneDettaglio.Controls.Add(this.cmbRelazioneTab2);
			this.panRelazioneDettaglio.Controls.Add(this.lblRelazioneTab2);
			this.panRelazioneDettaglio.Controls.Add(this.cmbRelazioneTab1);
			this.panRelazioneDettaglio.Controls.Add(this.lblRelazioneTab1);
			this.panRelazioneDettaglio.Location = new System.Drawing.Point(0, 47);
			this.panRelazioneDettaglio.Name = "panRelazioneDettaglio";
			this.panRelazioneDettaglio.Size = new System.Drawing.Size(240, 221);
			// 
			// panRelazioneTab2
			// 
			this.panRelazioneTab2.AutoScroll = true;
			this.panRelazioneTab2.Location = new System.Drawing.Point(122, 53);
			this.panRelazioneTab2.Name = "panRelazioneTab2";
			this.panRelazioneTab2.Size = new System.Drawing.Size(113, 120);
			// 
			// panRelazioneTab1
			// 
			this.panRelazioneTab1.AutoScroll = true;
			this.panRelazioneTab1.Location = new System.Drawing.Point(3, 53);
			this.panRelazioneTab1.Name = "panRelazioneTab1";
			this.panRelazioneTab1.Size = new System.Drawing.Size(113, 120);
			// 
			// btnRelazioneOk
			// 
			this.btnRelazioneOk.Location = new System.Drawing.Point(151, 179);
			this.btnRelazioneOk.Name = "btnRelazioneOk";
			this.btnRelazioneOk.Size = new System.Drawing.Size(58, 26);
			this.btnRelazioneOk.TabIndex = 20;
			this.btnRelazioneOk.Text = "OK";
			this.btnRelazioneOk.Click += new System.EventHandler(this.btnRelazioneOk_Click);
			// 
			// cmbRelazioneTab2
			// 
			this.cmbRelazioneTab2.Location = new System.Drawing.Point(124, 28);
			this.cmbRelazioneTab2.Name = "cmbRelazioneTab2";
			this.cmbRelazioneTab2.Size = new System.Drawing.Size(113, 22);
			this.cmbRelazioneTab2.TabIndex = 13;
			this.cmbRelazioneTab2.SelectedIndexChanged += new System.EventHandler(this.cmbRelazioneTab2_SelectedIndexChanged);
			// 
			// lblRelazioneTab2
			// 
			this.lblRelazioneTab2.Location = new System.Drawing.Point(125, 5);
			this.lblRelazioneTab2.Name = "lblRelazioneTab2";
			this.lblRelazioneTab2.Size = new System.Drawing.Size(84, 20);
			this.lblRelazioneTab2.Text = "Tabella Figlia";
			// 
			// cmbRelazioneTab1
			// 
			this.cmbRelazioneTab1.Location = new System.Drawing.Point(3, 28);
			this.cmbRelazioneTab1.Name = "cmbRelazioneTab1";
			this.cmbRelazioneTab1.Size = new System.Drawing.Size(113, 22);
			this.cmbRelazioneTab1.TabIndex = 12;
			this.cmbRelazioneTab1.SelectedIndexChanged += new System.EventHandler(this.cmbRelazioneTab1_SelectedIndexChanged);
			// 
			// lblRelazioneTab1
			// 
			this.lblRelazioneTab1.Location = new System.Drawing.Point(3, 5);
			this.lblRelazioneTab1.Name = "lblRelazioneTab1";
			this.lblRelazioneTab1.Size = new System.Drawing.Size(84, 20);
			this.lblRelazioneTab1.Text = "Tabella Master";
			// 
			// txtRelazioneNome
			// 
			this.txtRelazioneNome.Location = new System.Drawing.Point(93, 3);
			this.txtRelazioneNome.Name = "txtRelazioneNome";
			this.txtRelazioneNome.Size = new System.Drawing.Size(144, 21);
			this.txtRelazioneNome.TabIndex = 3;
			this.txtRelazioneNome.Text = "";
			this.txtRelazioneNome.TextChanged += new System.EventHandler(this.txtRelazioneNome_TextChanged);
			// 
			// lblRelazioneNome
			// 
			this.lblRelazioneNome.Location = new System.Drawing.Point(3, 4);
			this.lblRelazioneNome.Name = "lblRelazioneNome";
			this.lblRelazioneNome.Size = new System.Drawing.Size(94, 20);
			this.lblRelazioneNome.Text = "Nome Relazione";
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.ControlBox = false;
			this.Controls.Add(this.panRelazione);
			this.Controls.Add(this.panTable);
			this.Controls.Add(this.panData);
			this.Menu = this.mnuMenu;
			this.Name = "frmMain";
			this.Text = "PocketDB";
			this.panData.ResumeLayout(false);
			this.panTable.ResumeLayout(false);
			this.panTableCampo.ResumeLayout(false);
			this.panRelazione.ResumeLayout(false);
			this.panRelazioneDettaglio.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		// Metodi privati
		private void generaSottoMenu()
		{
			// sottomenu dati
			this.miDati.MenuItems.Clear();
			// The Dati submenu is rebuilt from scratch. Each item's Text is a table name, and
			// miDataTable_Click uses that Text to look the table up.
			if (dsData != null) {
				foreach (DataTable tab in dsData.Tables) {
					MenuItem nuovo = new MenuItem();
					nuovo.Text = tab.TableName;
					nuovo.Click += new EventHandler(miDataTable_Click);
					nuovo.Enabled = true;
					this.miDati.MenuItems.Add(nuovo);
				}
			}
			this.miDati.Enabled = (this.miDati.MenuItems.Count > 0);

			// sottomenu schema
			//
			// table
			//
			if (this.miSchemaTabelle.MenuItems.Count > 2) {
				// Items 0 and 1 ("Nuova..." and the separator) are fixed, and only the items from
				// index 2 on are removed. The loop runs from the end so indexes do not shift: with
				// 5 items it removes 4, 3, then 2.
				for (int i = this.miSchemaTabelle.MenuItems.Count-1 ; i > 1 ; i--) {
					this.miSchemaTabelle.MenuItems.RemoveAt(i);
				}
			}
			if (this.miSchemaRelazioni.MenuItems.Count > 2) {
				for (int i = this.miSchemaRelazioni.MenuItems.Count-1 ; i > 1 ; i--) {
					this.miSchemaRelazioni.MenuItems.RemoveAt(i);
				}
			}
			if (dsData != null) {
				// Every table and relation gets an item with "Modifica..." and "Elimina" children.
				// Their handlers read the name from the parent item's Text, so that Text must
				// equal the TableName or RelationName.
				foreach (DataTable tab in dsData.Tables) {
					// singola voce di menu con sottomenu
					MenuItem voce = new MenuItem();
					voce.Text = tab.TableName;
					voce.Enabled = true;
					// sottomenu "Modifica..."
					MenuItem submenu = new MenuItem();
					submenu.Text = "Modifica...";
					submenu.Click += new EventHandler(miSchemaTabelleEdit_Click);
					submenu.Enabled = true;
					voce.MenuItems.Add(submenu);
					// sottomenu "Elimina"
					submenu = new MenuItem();
					submenu.Text = "Elimina";
					submenu.Click += new EventHandler(miSchemaTabelleDelete_Click);
					submenu.Enabled = true;
					voce.MenuItems.Add(submenu);

					this.miSchemaTabelle.MenuItems.Add(voce);
				}
				// relazioni
				foreach (DataRelation rel in dsData.Relations) {
					// singola voce di menu con sottomenu
					MenuItem voce = new MenuItem();
					voce.Text = rel.RelationName;
					voce.Enabled = true;
					// sottomenu "Modifica..."
					MenuItem submenu = new MenuItem();
					submenu.Text = "Modifica...";
					submenu.Click += new EventHandler(miSchemaRelazioniEdit_Click);
					submenu.Enabled = true;
					voce.MenuItems.Add(submenu);
					// sottomenu "Elimina"
					submenu = new MenuItem();
					submenu.Text = "Elimina";
					submenu.Click += new EventHandler(miSchemaRelazioniDelete_Click);
					submenu.Enabled = true;
					voce.MenuItems.Add(submenu);

					this.miSchemaRelazioni.MenuItems.Add(voce);
				}


				// carica le combo per le tabelle della relazione, solo se le tabelle sono cambiate:
				// così una relazione aperta tiene le tabelle scelte e le colonne spuntate
				bool uguali = (this.cmbRelazioneTab1.Items.Count == dsData.Tables.Count);
				// The two combos are compared with the table names in order. With combo A,B and
				// tables A,C, uguali becomes false at i=1 and both combos are refilled. Refilling
				// loses the selection, which is why it is skipped when nothing changed.
				for (int i=0; uguali && i<dsData.Tables.Count; i++) {
					uguali = (this.cmbRelazioneTab1.Items[i].ToString() == dsData.Tables[i].TableName);
				}
				if (!uguali) {
					this.cmbRelazioneTab1.Items.Clear();
					this.cmbRelazioneTab2.Items.Clear();
					foreach (DataTable tab in dsData.Tables) {
						this.cmbRelazioneTab1.Items.Add(tab.TableName);
						this.cmbRelazioneTab2.Items.Add(tab.TableName);
					}
				}
			}
		}
		/// <summary>
		/// Each panel is cleared as it is hidden. The clearing fires the name boxes' TextChanged
		/// handlers with empty text, which reset both Tags to empty, and the load methods rely on
		/// that.
		/// </summary>
		private void hideAllPanel()
		{
			this.panData.Visible = false;
			this.cleanPanDati();
			this.panTable.Visible = false;
			this.cleanPanTable();
			this.panRelazione.Visible = false;
			this.cleanPanRelazione();
		}
		private void cleanPanDati()
		{
			// DataSource is cleared before the text, so the TextChanged write that follows has no
			// bound row to reach.
			this.dgData.DataSource = null;
			this.txtDataEdit.Text = string.Empty; 
		}
		private void cleanPanTable()
		{
			// The empty Tag makes the next name typed bind to an existing table or add one, rather
			// than renaming. The column combo and the field editors stay disabled until a name is
			// present.
			this.txtTableTabName.Text = txtTableColonna.Text = string.Empty;
			this.txtTableTabName.Tag = string.Empty;
			this.cmbTableColonna.Items.Clear();
			this.chkTableAutoIncr.Checked = this.chkTableInKey.Checked = false;
			this.panTableCampo.Enabled = false;
			this.cmbTableColonna.Enabled = false;
		}
		private void cleanPanRelazione()
		{
			this.txtRelazioneNome.Text = string.Empty;
			this.txtRelazioneNome.Tag = string.Empty;
			// Setting SelectedIndex to -1 fires both SelectedIndexChanged handlers, whose null
			// SelectedItem throws inside their own try blocks. The check boxes are then removed
			// directly.
			this.cmbRelazioneTab1.SelectedIndex = cmbRelazioneTab2.SelectedIndex = -1;
			this.panRelazioneTab1.Controls.Clear();
			this.panRelazioneTab2.Controls.Clear();
			this.panRelazioneDettaglio.Enabled = false;
		}

		// funzioni secondarie
		private bool comboSelectValue(ComboBox cmb, string value)
		{
			bool trovato = false;
			cmb.SelectedIndex = -1;
			for (int i=0; i<cmb.Items.Count; i++) {
				if (cmb.Items[i].ToString() == value) {
					cmb.SelectedIndex = i;
					trovato = true;
					break;
				}
			}
			return trovato;
		}

		// EVENTI DEL MENU 
		#region menu
		private void miNuovo_Click(object sender, System.EventArgs e)
		{
			// The new DataSet has no tables and no file name. Setting Caricato therefore leaves
			// Dati and Salva disabled and enables Schema and Salva come....
			dsData = new DataSet();
			this.nomeFile = string.Empty;
			this.stato = kbStatoApplicazione.Caricato;
		}

		private void miApri_Click(object sender, System.EventArgs e)
		{
			// The dialog starts in the folder that holds the running executable.
			this.ofdFileDialog.InitialDirectory =  Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			if (this.ofdFileDialog.ShowDialog() == DialogResult.OK) {
				this.nomeFile = this.ofdFileDialog.FileName;
				// KBDB.DataSetFile reads the file, and its dsData becomes the edited dataset.
				// Caricato then builds the menus from it.
				KBDB.DataSetFile data = new KBDB.DataSetFile();
				data.loadFile(this.nomeFile);
				this.dsData = data.dsData;
				data = null;
				this.stato = kbStatoApplicazione.Caricato;
			}
		}

		/// <summary>
		/// If the save throws, the message is shown and the method returns before stato is set, so
		/// the unsaved state and the Chiudi confirmation remain. On success, Caricato also rebuilds
		/// the menus and hides the panels.
		/// </summary>
		private void miSalva_Click(object sender, System.EventArgs e)
		{
			KBDB.DataSetFile data = new KBDB.DataSetFile();
			try {
				data.saveFile(this.nomeFile, dsData);
			}
			catch (Exception ex) {
				MessageBox.Show("Impossibile salvare il file.\r\n" + ex.Message);
				return;
			}
			data = null;
			this.stato = kbStatoApplicazione.Caricato;
		}
		/// <summary>
		/// nomeFile is set before miSalva_Click runs, so the save writes to the chosen path and
		/// later state changes enable Salva.
		/// </summary>
		private void miSaveAs_Click(object sender, System.EventArgs e)
		{
			if (this.sfdFileDialog.ShowDialog() == DialogResult.OK) {
				this.nomeFile = this.sfdFileDialog.FileName;
				this.miSalva_Click(sender, e);
			}
		}

		private void miChiudi_Click(object sender, System.EventArgs e)
		{
			// No question is asked in Caricato. Otherwise the default button is No (Button2), so
			// pressing Enter keeps the data.
			DialogResult dres = DialogResult.Yes;
			if (this.stato != kbStatoApplicazione.Caricato) {
				dres = MessageBox.Show("Siscuro di voler abbandonare le modifiche?", string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			}
			if (dres == DialogResult.Yes) {
				dsData = null;
				this.nomeFile = string.Empty;
				this.stato = kbStatoApplicazione.NonCaricato;
			}

		}

		/// <summary>
		/// Quitting requires the dataset to be closed first with Chiudi.
		/// </summary>
		private void miEsci_Click(object sender, System.EventArgs e)
		{
			if ((this.stato == kbStatoApplicazione.NonCaricato)) {
				Application.Exit();
			}
			else {
				MessageBox.Show("Prima di uscire chiudere il db.");
			}
		}
		#endregion

		// Dati
		private void miDataTable_Click(object sender, System.EventArgs e)
		{
			// hideAllPanel unbinds the previous table before the one named by the clicked item's
			// Text is bound.
			this.hideAllPanel();

			// estrae la tabella 
			DataTable tab = dsData.Tables[((MenuItem)sender).Text];
			this.dgData.DataSource = tab;

			// rende visibile il panDati
			this.panData.Visible = true;
		}

		private void dgData_CurrentCellChanged(object sender, System.EventArgs e)
		{
			// Assigning Text fires txtDataEdit_TextChanged, which writes the same text back into
			// this cell. The call at the end of miDgDatiElimina_Click passes null arguments, which
			// this handler never reads.
			DataGridCell cella = this.dgData.CurrentCell;
			this.txtDataEdit.Text = Convert.ToString(dgData[cella.RowNumber, cella.ColumnNumber]);
		}

		/// <summary>
		/// Each keystroke writes the whole text into the current cell. If the write throws, the
		/// exception is dropped and stato is left as it was, since the assignment comes after the
		/// write.
		/// </summary>
		private void txtDataEdit_TextChanged(object sender, System.EventArgs e)
		{
			try {
				DataGridCell cella = this.dgData.CurrentCell;
				dgData[cella.RowNumber, cella.ColumnNumber] =  txtDataEdit.Text;
				this.stato = kbStatoApplicazione.Modificato;
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// DataSource is cast to DataTable, which holds while a table chosen from Dati is bound.
		/// The empty row is appended and the grid moves to it: with 4 rows, CurrentRowIndex becomes
		/// 4.
		/// </summary>
		private void miDgDatiNuovo_Click(object sender, System.EventArgs e)
		{
			// nuova riga
			DataTable tab = (DataTable) this.dgData.DataSource;
			DataRow riga = tab.NewRow();
			tab.Rows.Add(riga);
			this.stato = kbStatoApplicazione.Modificato;
			dgData.CurrentRowIndex = tab.Rows.Count-1;
							
		}

		private void miDgDatiElimina_Click(object sender, System.EventArgs e)
		{
			// A CurrentRowIndex of -1 means no row is selected and nothing happens. Values are
			// read through the grid because riga is a position in the grid, which need not be the
			// same position in tab.Rows.
			int riga = dgData.CurrentRowIndex;
			DataTable tab = (DataTable) this.dgData.DataSource;
			if (riga > -1) {
				// Esiste una riga selezionata
				string campiTxt = string.Empty;
				string campiFilter = string.Empty;
				for (int c=0; c<tab.Columns.Count; c++) {
					campiTxt += tab.Columns[c].ColumnName +": " + Convert.ToString(dgData[riga, c]) +"\r\n";
					// A null or DBNull cell needs IS NULL, because an equality test against ''
					// would not match a null field.
					if (dgData[riga, c] == null || Convert.IsDBNull(dgData[riga, c])) {
						campiFilter += "  AND [" + tab.Columns[c].ColumnName +"] IS NULL\r\n";
					}
					else {
						campiFilter += "  AND [" + tab.Columns[c].ColumnName +"] = '" + dgData[riga, c].ToString().Replace("'", "''") +"'\r\n";
					}
				}
				// The question lists every column as "name: value" so the user sees which record
				// will go.
				campiTxt = "Sicuro di voler eliminare il recordo con i seguenti valori\r\n\r\n"+ campiTxt+ "\r\ne tutti i record collegati?";
				DialogResult dres = MessageBox.Show(campiTxt, string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
				if (dres == DialogResult.Yes) {
					// Substring(6) strips the leading "  AND " (two spaces, AND, space) of the
					// first condition. For example, with Id=3 and Nome=O'Neil the filter is "[Id] =
					// '3'\r\n  AND [Nome] = 'O''Neil'\r\n". Quotes are doubled so the value stays
					// one string literal, and brackets let a column name hold spaces. Only the first
					// matching row is removed. The grid's edit is ended first, so that a value
					// just typed is in the row that Select searches.
					this.dgData.BindingContext[tab].EndCurrentEdit();
					DataRow rowTo = tab.Select(campiFilter.Substring(6))[0];
					tab.Rows.Remove(rowTo);
					this.stato = kbStatoApplicazione.Modificato;
					// forza l'aggiornamento
					dgData_CurrentCellChanged(null, null);
				}
			}
		}
		// FINE DATI

		// SCHEMA TABELLE
		private void miSchemaTabelleNuova_Click(object sender, System.EventArgs e)
		{
			// caricaSchemaTable(cNuova) puts only "Nuova..." in the column combo. The combo stays
			// disabled until a table name is typed, and typing the name creates the table.
			this.hideAllPanel();
			this.caricaSchemaTable(cNuova);
			this.panTable.Visible = true;
		}
		private void miSchemaTabelleEdit_Click(object sender, System.EventArgs e)
		{
			this.hideAllPanel();
			// The clicked item is "Modifica...", and its parent's Text is the table name.
			MenuItem voce = (MenuItem) ((MenuItem) sender).Parent;
			this.caricaSchemaTable(voce.Text);
			this.panTable.Visible = true;
		}

		private void miSchemaTabelleDelete_Click(object sender, System.EventArgs e)
		{
			string nome = ((MenuItem) ((MenuItem) sender).Parent).Text;
			string domanda = "Sicuro di voler eliminare la tabella " + nome + "?";
			if (MessageBox.Show(domanda, string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
				// ModificaSchema rebuilds the menus without the removed table, and hideAllPanel
				// then closes any editor that may have been showing it.
				this.dsData.Tables.Remove(nome);
				this.stato = kbStatoApplicazione.ModificaSchema;
				this.hideAllPanel();
			}
		}
		private void caricaSchemaTable(string tableName)
		{
			if (tableName != cNuova) {
				// setta
				this.txtTableTabName.Tag = this.txtTableTabName.Text = tableName;
				this.cmbTableColonna.Items.Clear();
				foreach (DataColumn col in dsData.Tables[tableName].Columns) {
					this.cmbTableColonna.Items.Add(col.ColumnName);
				}
				// "Nuova..." is added after the real columns, so it is the last entry in the list.
				this.cmbTableColonna.Items.Add(cNuova);
				this.cmbTableColonna.Enabled = true;

				this.panTableCampo.Enabled = false;
				this.txtTableColonna.Text = string.Empty;
				this.cmbTableTipoColonna.SelectedIndex = -1;
				this.chkTableAutoIncr.Checked = this.chkTableInKey.Checked = false;
			}
			else {
				// For a new table only "Nuova..." is listed, and the name box stays empty from
				// hideAllPanel.
				this.cmbTableColonna.Items.Clear();
				this.cmbTableColonna.Items.Add(cNuova);
			}
		}
		private void txtTableTabName_TextChanged(object sender, System.EventArgs e)
		{
			if (this.txtTableTabName.Text.Trim() == string.Empty) {
				this.cmbTableColonna.Enabled = false;
				// imposto il tag per fare in modo che l'inserimento della tabella rinomini quella precedente.
				this.txtTableTabName.Tag = string.Empty;
			}
			else {
				this.cmbTableColonna.Enabled = true;
				// A bound table is renamed on each keystroke, so typing "Clienti" over "Client"
				// renames the table from Client to Clienti. A DuplicateNameException leaves both
				// the table name and the Tag at the last accepted name.
				if (this.txtTableTabName.Tag.ToString() != string.Empty) {
					try {
						this.txtTableTabName.Tag = dsData.Tables[this.txtTableTabName.Tag.ToString()].TableName = this.txtTableTabName.Text;
					}
					catch (DuplicateNameException) {
						// a name another table has, passed while typing: the table keeps its last name
					}
				}
				else {
					// controlla l'esistenza della tabella con quel nome
					if (dsData.Tables.Contains(this.txtTableTabName.Text)) {
						this.txtTableTabName.Tag = dsData.Tables[this.txtTableTabName.Text].TableName = this.txtTableTabName.Text;
					}
					else {
						// come se fosse cliccato su nuovo!
						this.txtTableTabName.Tag = this.txtTableTabName.Text;
						dsData.Tables.Add(this.txtTableTabName.Text);
					}
				}
				// ModificaSchema rebuilds the menus, so they show each intermediate name as it is
				// typed.
				this.stato = kbStatoApplicazione.ModificaSchema;
			}
		}

		private void cmbTableColonna_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The field editors are enabled only while an entry is selected, and the Del and OK
			// buttons sit among them.
			this.panTableCampo.Enabled = (this.cmbTableColonna.SelectedIndex != -1);
			if (this.cmbTableColonna.SelectedItem.ToString() == cNuova) {
				// A new column only gets a proposed name, the table name plus the column count
				// plus one. For table "Ordini" with 2 columns that is "Ordini3". The column itself
				// is created in btnTableOK_Click.
				this.txtTableColonna.Text = this.txtTableTabName.Text +
					(dsData.Tables[this.txtTableTabName.Text].Columns.Count +1).ToString();
				this.cmbTableTipoColonna.SelectedIndex = -1;
				this.chkTableAutoIncr.Checked = this.chkTableInKey.Checked = false;
			}
			else {
				this.txtTableColonna.Text = this.cmbTableColonna.SelectedItem.ToString();
				DataColumn col = dsData.Tables[this.txtTableTabName.Text].Columns[this.txtTableColonna.Text];
				// setta il tipo
				string tipo = col.DataType.ToString();
				// Single, Decimal and Double are all shown as Virgola Mobile, and Int16, Int32 and
				// Int64 as Intero. Any other type, such as String or DateTime, is shown as
				// Stringa.
				switch (tipo) 
				{
					case "System.Boolean":
						this.comboSelectValue(this.cmbTableTipoColonna, kbTipiColonneAccettati[0]);
						break;
					case "System.Char":
						this.comboSelectValue(this.cmbTableTipoColonna, kbTipiColonneAccettati[1]);
						break;
					case "System.Single":
					case "System.Decimal":
					case "System.Double":
						this.comboSelectValue(this.cmbTableTipoColonna, kbTipiColonneAccettati[2]);
						break;
					case "System.Int16":
					case "System.Int32":
					case "System.Int64":
						this.comboSelectValue(this.cmbTableTipoColonna, kbTipiColonneAccettati[3]);
						break;
					default:
						this.comboSelectValue(this.cmbTableTipoColonna, kbTipiColonneAccettati[4]);
						break;
				}
				this.chkTableAutoIncr.Checked = false;
				if (col.AutoIncrement) {
					this.chkTableAutoIncr.Checked = true;
				}
				this.chkTableInKey.Checked = false;
				// verifica se è in chiave
				foreach (DataColumn kcol in col.Table.PrimaryKey) {
					if (kcol == col) {
						this.chkTableInKey.Checked = true;
						break;
					}
				}
			}
		}

		private void cmbTableTipoColonna_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// i numeri sono gli unici che accettano il campo in autoincrement
			if (this.cmbTableTipoColonna.SelectedIndex != -1) {
				// Autoincrement can be checked only for Virgola Mobile and Intero.
				// btnTableOK_Click applies it for Intero alone, and with no type selected the
				// Enabled state is left as it was.
				if (this.cmbTableTipoColonna.SelectedItem.ToString() == kbTipiColonneAccettati[2] ||	// virgola mobile
					this.cmbTableTipoColonna.SelectedItem.ToString() == kbTipiColonneAccettati[3] )	// intero
				{
					this.chkTableAutoIncr.Enabled = true;
				}
				else  {
					this.chkTableAutoIncr.Enabled = false;
				}
			}
		}

		private void btnTableDel_Click(object sender, System.EventArgs e)
		{
			// elimina la colonna
			if (this.cmbTableColonna.SelectedItem.ToString() != cNuova) {
				// A column is removed only when it is not the "Nuova..." entry. Reloading the
				// panel then resets the column list and the editors either way.
				this.dsData.Tables[this.txtTableTabName.Text].Columns.Remove(
					this.cmbTableColonna.SelectedItem.ToString());
			}
			caricaSchemaTable(this.txtTableTabName.Text);
		}

		private void btnTableOK_Click(object sender, System.EventArgs e)
		{
			// confermo l'edit
			DataColumn nuovo;
			// The table is found by the text in the name box, which matches the bound table as
			// long as the last rename was accepted.
			DataTable tab = this.dsData.Tables[this.txtTableTabName.Text];
			if (this.cmbTableColonna.SelectedItem.ToString() == cNuova) {
				// Columns.Add() creates a column with a default name, which is replaced on the
				// next line with the typed one.
				nuovo = tab.Columns.Add();
			}
			else {
				// prende la colonna selezionata
				nuovo = tab.Columns[this.cmbTableColonna.SelectedItem.ToString()];
			}
			nuovo.ColumnName = this.txtTableColonna.Text;
			// With no type chosen, tipo is empty and the column keeps its type (Stringa for a new one).
			string tipo = Convert.ToString(this.cmbTableTipoColonna.SelectedItem);
			// At most one of these tests matches, since the five type names differ.
			if (tipo == kbTipiColonneAccettati[0]) {
				nuovo.DataType = Type.GetType("System.Boolean");
			}
			if (tipo == kbTipiColonneAccettati[1]) {
				nuovo.DataType = Type.GetType("System.Char");
			}
			if (tipo == kbTipiColonneAccettati[2]) {
				nuovo.DataType = Type.GetType("System.Double");
			}
			if (tipo == kbTipiColonneAccettati[3]) {
				nuovo.DataType = Type.GetType("System.Int32");
			}
			if (tipo == kbTipiColonneAccettati[4]) {
				nuovo.DataType = Type.GetType("System.String");
			}
			// For any type other than Intero, or with the box unchecked, AutoIncrement is set back
			// to false.
			nuovo.AutoIncrement = this.chkTableAutoIncr.Checked && tipo == kbTipiColonneAccettati[3];
			//
			// CHIAVI
			//
			if (this.chkTableInKey.Checked) {
				int i = 0;
				// If the column is already in the key, the loop breaks with i less than Length and
				// nothing is added.
				for (i=0; i<tab.PrimaryKey.Length; i++) {
					if (tab.PrimaryKey[i] == nuovo) {
						tab.PrimaryKey[i].ColumnName = this.txtTableColonna.Text;
						break;
					}
				}
				// When the loop runs to the end, i equals the key length and the array is rebuilt
				// one longer. Key [Id] plus column Anno becomes [Id, Anno]. Assigning PrimaryKey
				// makes the key columns non-nullable.
				if (i == tab.PrimaryKey.Length) {
					// non c'è in chiave e la aggiungo
					DataColumn[] newChiavi = new DataColumn[i+1];
					tab.PrimaryKey.CopyTo(newChiavi, 0);
					newChiavi[i] = nuovo;
					tab.PrimaryKey = newChiavi;
					newChiavi = null;
				}
			}
			else {  // non è in chiave
				bool cancellata = false;
				// A new column cannot already be in the key, so only existing columns are looked
				// for.
				if ((tab.PrimaryKey.Length > 0) & (this.cmbTableColonna.SelectedItem.ToString() != cNuova)) {
					DataColumn[] newChiavi = new DataColumn[tab.PrimaryKey.Length ];
					int indice = 0;
					foreach (DataColumn key in tab.PrimaryKey) {
						if (key == nuovo) {
							cancellata = true;
							// A column taken out of the key keeps AllowDBNull false from the key,
							// so it is set back to true here.
							key.AllowDBNull = true;
						}
						else {
							newChiavi[indice] = key;
							indice++;
						}
					}
					// PrimaryKey is reassigned only if the column was actually found in the key.
					if (cancellata) {
						tab.PrimaryKey = newChiavi;
					}
					newChiavi = null;
				}
			}
			caricaSchemaTable(this.txtTableTabName.Text);
		}
		// FINE SCHEMA TABELLE

		// SCHEMA RELAZIONI
		#region schema relazioni
		private void miSchemaRelazioniNuova_Click(object sender, System.EventArgs e)
		{
			this.hideAllPanel();
			// For a new relation caricaSchemaRelazione does nothing. The detail panel stays
			// disabled until a name is typed, and the relation itself is created only by OK.
			this.caricaSchemaRelazione(cNuova);
			this.panRelazione.Visible = true;
		}
		private void miSchemaRelazioniEdit_Click(object sender, System.EventArgs e)
		{
			this.hideAllPanel();
			MenuItem voce = (MenuItem) ((MenuItem) sender).Parent;
			this.caricaSchemaRelazione(voce.Text);
			this.panRelazione.Visible = true;
		}

		private void miSchemaRelazioniDelete_Click(object sender, System.EventArgs e)
		{
			string nome = ((MenuItem) ((MenuItem) sender).Parent).Text;
			string domanda = "Sicuro di voler eliminare la relazione " + nome + "?";
			if (MessageBox.Show(domanda, string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
				// The relation is removed by the name taken from the parent menu item.
				// ModificaSchema then drops it from the menus.
				this.dsData.Relations.Remove(nome);
				this.stato = kbStatoApplicazione.ModificaSchema;
				this.hideAllPanel();
			}
		}
		/// <summary>
		/// The name is set before the combos are selected because its TextChanged handler sets
		/// ModificaSchema, and that rebuilds (clears and refills) cmbRelazioneTab1 and
		/// cmbRelazioneTab2 when the table names have changed.
		/// </summary>
		private void caricaSchemaRelazione(string relationName)
		{
			if (relationName != cNuova) {
				DataRelation rel = this.dsData.Relations[relationName];
				// setta le combo
				this.txtRelazioneNome.Tag = this.txtRelazioneNome.Text = relationName;
				// Each selection fires the combo's SelectedIndexChanged, which fills the panel
				// with check boxes. The loops below then tick the boxes whose text matches a
				// column of the relation.
				this.comboSelectValue(this.cmbRelazioneTab1, rel.ParentTable.TableName);
				this.comboSelectValue(this.cmbRelazioneTab2, rel.ChildTable.TableName);
				// setta le colonne selezionate
				foreach (CheckBox chk in this.panRelazioneTab1.Controls) {
					foreach (DataColumn col in dsData.Relations[relationName].ParentColumns) {
						if (chk.Text == col.ColumnName) {
							chk.Checked = true;
						}
					}
				}
				foreach (CheckBox chk in panRelazioneTab2.Controls) {
					foreach (DataColumn col in dsData.Relations[relationName].ChildColumns) {
						if (chk.Text == col.ColumnName) {
							chk.Checked = true;
						}
					}
				}
				this.panRelazioneDettaglio.Enabled = true;
			}
		}
		private void fillRelazioneTabCampi(string nomeTabella, Panel pannello)
		{
			// The panel is rebuilt with one unchecked box per column, placed 30 pixels apart by
			// ordinal, so ordinal 2 sits at Top 60. An unknown or null table name throws, and both
			// callers catch it.
			pannello.Controls.Clear();
			foreach (DataColumn col in this.dsData.Tables[nomeTabella].Columns) {
				CheckBox chk = new CheckBox();
				chk.Checked = false;
				chk.Text = col.ColumnName;
				chk.Left = 0;
				chk.Top = col.Ordinal * 30;
				chk.Visible = true;
				pannello.Controls.Add(chk);
			}
		}
		private void cmbRelazioneTab1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try {
				// The catch absorbs the null SelectedItem case, which happens when the index is
				// set to -1 by cleanPanRelazione or by comboSelectValue.
				this.fillRelazioneTabCampi(this.cmbRelazioneTab1.SelectedItem.ToString(), panRelazioneTab1);
			}
			catch (Exception) {
			}
		}
		private void cmbRelazioneTab2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try {
				this.fillRelazioneTabCampi(this.cmbRelazioneTab2.SelectedItem.ToString(), panRelazioneTab2);
			}
			catch (Exception) {
			}
		}
		private void txtRelazioneNome_TextChanged(object sender, System.EventArgs e)
		{
			if (this.txtRelazioneNome.Text.Trim() == string.Empty) {
				this.panRelazioneDettaglio.Enabled = false;
				// imposto il tag per fare in modo che l'inserimento della relazione rinomini quella precedente.
				this.txtRelazioneNome.Tag = string.Empty;
			}
			else {
				this.panRelazioneDettaglio.Enabled = true;
				// Renaming works as in the table editor: a bound relation follows each keystroke,
				// and a duplicate name leaves the last accepted one.
				if (this.txtRelazioneNome.Tag.ToString() != string.Empty) {
					try {
						this.txtRelazioneNome.Tag = dsData.Relations[this.txtRelazioneNome.Tag.ToString()].RelationName = this.txtRelazioneNome.Text;
					}
					catch (DuplicateNameException) {
						// a name another relation has, passed while typing: the relation keeps its last name
					}
				}
				else {
					// controlla l'esistenza della relazione con quel nome
					if (dsData.Relations.Contains(this.txtRelazioneNome.Text)) {
						this.txtRelazioneNome.Tag = dsData.Relations[this.txtRelazioneNome.Text].RelationName = this.txtRelazioneNome.Text;
					}
				}
				this.stato = kbStatoApplicazione.ModificaSchema;
			}
		}
		//
		// BOTTONI
		//
		private void btnRelazioneOk_Click(object sender, System.EventArgs e)
		{
			// prende le colonne
			bool refresh = true;
			int nElem = 0;
			DataColumn[] colMaster = new DataColumn[0];
			DataColumn[] colChild = new DataColumn[0];
			DataColumn[] olddata;	// temporaneo
			// colonne della tabella master
			foreach (CheckBox chk in panRelazioneTab1.Controls) {
				if (chk.Checked) {
					nElem++;
					olddata = (DataColumn[])colMaster.Clone();
					colMaster = new DataColumn[nElem];
					olddata.CopyTo(colMaster, 0);
					colMaster[nElem-1] = dsData.Tables[this.cmbRelazioneTab1.SelectedItem.ToString()].Columns[chk.Text];
				}
			}
			// colonne della tabella child
			nElem = 0;
			foreach (CheckBox chk in panRelazioneTab2.Controls) {
				if (chk.Checked) {
					nElem++;
					olddata = (DataColumn[])colChild.Clone();
					colChild = new DataColumn[nElem];
					olddata.CopyTo(colChild, 0);
					colChild[nElem-1] = dsData.Tables[this.cmbRelazioneTab2.SelectedItem.ToString()].Columns[chk.Text];
				}
			}
			// The count is taken before Add so that the catch can tell whether the failed Add
			// still left the relation in the set.
			int nRelazioni = dsData.Relations.Count;
			try {
				// The relation is added under the temporary name cNuova. A rejected attempt, such
				// as unequal column counts or mismatched types, shows its message and leaves any
				// relation being edited untouched.
				dsData.Relations.Add(cNuova, colMaster, colChild);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				refresh = false;
				// Add leaves the relation in the set when its foreign key is refused by the rows.
				if (dsData.Relations.Count > nRelazioni) {
					dsData.Relations.Remove(cNuova);
				}
			}
			if (refresh) {
				// A non-empty Tag means an existing relation is being replaced. It is removed only
				// after the new one was accepted, and then the new one takes the typed name.
				// Editing R1 adds "Nuova...", removes R1, and renames "Nuova..." to R1.
				if (this.txtRelazioneNome.Tag.ToString() != string.Empty) {
					dsData.Relations.Remove(this.txtRelazioneNome.Tag.ToString());
				}
				dsData.Relations[cNuova].RelationName = this.txtRelazioneNome.Text;
				this.stato = kbStatoApplicazione.ModificaSchema;
				this.hideAllPanel();
			}
		}
		#endregion
	}
}
