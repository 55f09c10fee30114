/*
 * Lets the user keep a list of SQL Server, Oracle and DB2 connections and indexed file types. They
 * are shown as a tree with four fixed folder nodes, and each child node carries an SQLDB,
 * OracleDB, DB2DB or FileItem object in its Tag. Selecting a node, or the matching radio button,
 * fills the edit fields from that Tag and shows only the fields its type needs. Each add, replace
 * or delete writes the whole tree to settings.xml beside the executable with passwords encrypted,
 * then empties the tree and rebuilds it from that file. For database entries Save and Replace stay
 * disabled until a connection test succeeds, while file types can be saved at once.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Xml.Serialization;
using System.Reflection;
using System.IO;
using IBM.Data.DB2;
using Microsoft.Win32;  // the registry namespace

namespace ElleTor
{
	/// <summary>
	/// Dialog for maintaining the saved database connections and file extensions.
	/// </summary>
	public class frmPreferences : System.Windows.Forms.Form
	{	
		#region properties
		private System.Windows.Forms.Label lbServer;
		private System.Windows.Forms.Label lbPort;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.TextBox tbPort;
		private System.Windows.Forms.TextBox tbServer;
		
		private System.Windows.Forms.TreeView treeView1;
		
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.TextBox tbDataSource;
		private System.Windows.Forms.TextBox tbPassword;
		private System.Windows.Forms.Label lbDataSource;
		private System.Windows.Forms.Label lbUserId;
		private System.Windows.Forms.TextBox tbUserId;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.Label lbPassword;
		private System.Windows.Forms.Label txtDatasource;
		private System.Windows.Forms.Label txtUserId;
		private System.Windows.Forms.Label txtPassword;
		private System.Windows.Forms.Button btnTestConnection;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton rbDB2;
		private System.Windows.Forms.RadioButton rbOracle;
		private System.Windows.Forms.RadioButton rbSQL;
		private System.Windows.Forms.RadioButton rbFile;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.ComboBox cbTNSEntries;
		private System.Windows.Forms.CheckBox cbTrustedConnection;
		private System.Windows.Forms.Button btnReplace;
		/// <summary>
		/// Holds the settings last read by GetSettings; its entries are the same objects placed in
		/// the node Tags, so their passwords end up decrypted in place.
		/// </summary>
		private SaveSettings newList;
		private System.ComponentModel.Container components = null;
		private System.Collections.Hashtable htTabs = new System.Collections.Hashtable();
				
		string strOracleHome = "";
		string strTNSNAMESORAFilePath = "";

		/// <summary>
		/// Uses the same registry store name as the tray context, so the RunOnce value written here
		/// is what the tray reads at start to choose its default menu item.
		/// </summary>
		public Utility.MyReg reg = new Utility.MyReg("OblanexDB");
		/// <summary>
		/// The order in which images are added sets the indexes Node uses: 0 is a closed folder, 1
		/// an open (selected) folder, 2 an entry.
		/// </summary>
		public ImageList myImageList = new ImageList();
		public int indexSQLList=0;
		System.Resources.ResourceManager rm = new System.Resources.ResourceManager("ElleTor.Oblanex", System.Reflection.Assembly.GetExecutingAssembly());
		/// <summary>
		/// Set true after each add, replace or delete that rewrites settings.xml.
		/// </summary>
		public bool bDatabaseSetupsIsTrue = false;
		#endregion
		#region constructor & destructor
		public frmPreferences()
		{	
			InitializeComponent();
			//no need to dispose these images..they're global and will live for the lifetime of the app
			
			myImageList.Images.Add((System.Drawing.Image)rm.GetObject("folder_icon.jpg"));
			myImageList.Images.Add((System.Drawing.Image)rm.GetObject("folder_open_icon.jpg"));
			myImageList.Images.Add((System.Drawing.Image)rm.GetObject("new.gif"));
			treeView1.ImageList = myImageList;

			// The folder nodes must exist before GetSettings runs, because it only adds children
			// under existing nodes tagged "folder".
			LoadConnectionList();//populate the tree with at least the folders needed for various settings
            // Fills the Oracle combo before any entry is selected, so a saved Oracle name can be
            // matched against the listed names.
            LoadTNSNames();//read the tnsnames.ora file and put items in a combobox for future selection
			// Needs settings.xml beside the executable; if it is missing, StreamReader throws and
			// the exception leaves the constructor.
			GetSettings(treeView1.Nodes);//load settings from the settings file
			treeView1.ExpandAll();                  
			// Written on every open, so from the next tray start the Search item, not Crawl Setup,
			// is the double-click default.
			reg["RunOnce"] = "yes";
		}
		#endregion
		#region methods

        /// <summary>
        /// this is called at the beginning of our program
        /// this is to populate the tree view for first time use
        /// </summary>
        public void LoadConnectionList()
        {
            // Each folder has its name as Text and the string "folder" as Tag, and the rest of the
            // form recognizes folders by these exact texts. Renaming one here would break AddNode,
            // SaveSettings, GetSettings and the delete checks.
            TreeNode SQLTreeNode = Node("SQL", "SQL", "folder");

            TreeNode OracleTreeNode = Node("Oracle", "Oracle", "folder");

            TreeNode DB2TreeNode = Node("DB2", "DB2", "folder");

            TreeNode ExtensionsTreeNode = Node("Extensions", "Extensions", "folder");

            //place all the nodes into the Tree View
            treeView1.Nodes.Add(SQLTreeNode);
            treeView1.Nodes.Add(OracleTreeNode);
            treeView1.Nodes.Add(DB2TreeNode);
            treeView1.Nodes.Add(ExtensionsTreeNode);
        }
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lbServer = new System.Windows.Forms.Label();
            this.lbPort = new System.Windows.Forms.Label();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.tbPort = new System.Windows.Forms.TextBox();
            this.tbServer = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.btnAdd = new System.Windows.Forms.Button();
            this.tbDataSource = new System.Windows.Forms.TextBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.lbDataSource = new System.Windows.Forms.Label();
            this.lbUserId = new System.Windows.Forms.Label();
            this.tbUserId = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.lbPassword = new System.Windows.Forms.Label();
            this.txtDatasource = new System.Windows.Forms.Label();
            this.txtUserId = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.Label();
            this.btnTestConnection = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btnReplace = new System.Windows.Forms.Button();
            this.cbTrustedConnection = new System.Windows.Forms.CheckBox();
            this.cbTNSEntries = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbDB2 = new System.Windows.Forms.RadioButton();
            this.rbOracle = new System.Windows.Forms.RadioButton();
            this.rbSQL = new System.Windows.Forms.RadioButton();
            this.rbFile = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbServer
            // 
            this.lbServer.AutoSize = true;
            this.lbServer.Location = new System.Drawing.Point(6, 63);
            this.lbServer.Name = "lbServer";
            this.lbServer.Size = new System.Drawing.Size(41, 13);
            this.lbServer.TabIndex = 25;
            this.lbServer.Text = "Server:";
            this.lbServer.Visible = false;
            // 
            // lbPort
            // 
            this.lbPort.AutoSize = true;
            this.lbPort.Location = new System.Drawing.Point(190, 64);
            this.lbPort.Name = "lbPort";
            this.lbPort.Size = new System.Drawing.Size(29, 13);
            this.lbPort.TabIndex = 24;
            this.lbPort.Text = "Port:";
            this.lbPort.Visible = false;
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.Text = "Delete";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // tbPort
            // 
            this.tbPort.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbPort.Location = new System.Drawing.Point(223, 62);
            this.tbPort.Name = "tbPort";
            this.tbPort.Size = new System.Drawing.Size(42, 20);
            this.tbPort.TabIndex = 8;
            this.tbPort.Visible = false;
            // 
            // tbServer
            // 
            this.tbServer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbServer.Location = new System.Drawing.Point(73, 63);
            this.tbServer.Name = "tbServer";
            this.tbServer.Size = new System.Drawing.Size(112, 20);
            this.tbServer.TabIndex = 7;
            this.tbServer.Visible = false;
            // 
            // treeView1
            // 
            this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeView1.ContextMenu = this.contextMenu1;
            this.treeView1.Location = new System.Drawing.Point(6, 19);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(252, 228);
            this.treeView1.TabIndex = 14;
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1});
            // 
            // btnAdd
            // 
            this.btnAdd.Enabled = false;
            this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnAdd.Location = new System.Drawing.Point(193, 151);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(72, 20);
            this.btnAdd.TabIndex = 13;
            this.btnAdd.Text = "&Save";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // tbDataSource
            // 
            this.tbDataSource.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbDataSource.Location = new System.Drawing.Point(73, 15);
            this.tbDataSource.Name = "tbDataSource";
            this.tbDataSource.Size = new System.Drawing.Size(192, 20);
            this.tbDataSource.TabIndex = 6;
            // 
            // tbPassword
            // 
            this.tbPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbPassword.Location = new System.Drawing.Point(73, 113);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(112, 20);
            this.tbPassword.TabIndex = 10;
            // 
            // lbDataSource
            // 
            this.lbDataSource.AutoSize = true;
            this.lbDataSource.Location = new System.Drawing.Point(5, 22);
            this.lbDataSource.Name = "lbDataSource";
            this.lbDataSource.Size = new System.Drawing.Size(65, 13);
            this.lbDataSource.TabIndex = 12;
            this.lbDataSource.Text = "Datasource:";
            // 
            // lbUserId
            // 
            this.lbUserId.AutoSize = true;
            this.lbUserId.Location = new System.Drawing.Point(6, 87);
            this.lbUserId.Name = "lbUserId";
            this.lbUserId.Size = new System.Drawing.Size(41, 13);
            this.lbUserId.TabIndex = 14;
            this.lbUserId.Text = "UserId:";
            // 
            // tbUserId
            // 
            this.tbUserId.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbUserId.Location = new System.Drawing.Point(73, 87);
            this.tbUserId.Name = "tbUserId";
            this.tbUserId.Size = new System.Drawing.Size(112, 20);
            this.tbUserId.TabIndex = 9;
            // 
            // btnOK
            // 
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnOK.Location = new System.Drawing.Point(489, 263);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 16;
            this.btnOK.Text = "&Done";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnDelete.Location = new System.Drawing.Point(178, 252);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(80, 23);
            this.btnDelete.TabIndex = 15;
            this.btnDelete.Text = "&Delete Node";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // lbPassword
            // 
            this.lbPassword.AutoSize = true;
            this.lbPassword.Location = new System.Drawing.Point(6, 111);
            this.lbPassword.Name = "lbPassword";
            this.lbPassword.Size = new System.Drawing.Size(56, 13);
            this.lbPassword.TabIndex = 13;
            this.lbPassword.Text = "Password:";
            // 
            // txtDatasource
            // 
            this.txtDatasource.AutoSize = true;
            this.txtDatasource.Location = new System.Drawing.Point(70, 39);
            this.txtDatasource.Name = "txtDatasource";
            this.txtDatasource.Size = new System.Drawing.Size(0, 13);
            this.txtDatasource.TabIndex = 26;
            // 
            // txtUserId
            // 
            this.txtUserId.AutoSize = true;
            this.txtUserId.Location = new System.Drawing.Point(190, 87);
            this.txtUserId.Name = "txtUserId";
            this.txtUserId.Size = new System.Drawing.Size(0, 13);
            this.txtUserId.TabIndex = 26;
            // 
            // txtPassword
            // 
            this.txtPassword.AutoSize = true;
            this.txtPassword.Location = new System.Drawing.Point(190, 111);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(0, 13);
            this.txtPassword.TabIndex = 26;
            // 
            // btnTestConnection
            // 
            this.btnTestConnection.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnTestConnection.Location = new System.Drawing.Point(9, 151);
            this.btnTestConnection.Name = "btnTestConnection";
            this.btnTestConnection.Size = new System.Drawing.Size(96, 20);
            this.btnTestConnection.TabIndex = 11;
            this.btnTestConnection.Text = "&Test Connection";
            this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Location = new System.Drawing.Point(277, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(287, 253);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnReplace);
            this.groupBox3.Controls.Add(this.cbTrustedConnection);
            this.groupBox3.Controls.Add(this.cbTNSEntries);
            this.groupBox3.Controls.Add(this.tbServer);
            this.groupBox3.Controls.Add(this.lbServer);
            this.groupBox3.Controls.Add(this.btnAdd);
            this.groupBox3.Controls.Add(this.txtDatasource);
            this.groupBox3.Controls.Add(this.tbUserId);
            this.groupBox3.Controls.Add(this.btnTestConnection);
            this.groupBox3.Controls.Add(this.lbDataSource);
            this.groupBox3.Controls.Add(this.lbPort);
            this.groupBox3.Controls.Add(this.tbPassword);
            this.groupBox3.Controls.Add(this.txtPassword);
            this.groupBox3.Controls.Add(this.lbUserId);
            this.groupBox3.Controls.Add(this.tbPort);
            this.groupBox3.Controls.Add(this.tbDataSource);
            this.groupBox3.Controls.Add(this.txtUserId);
            this.groupBox3.Controls.Add(this.lbPassword);
            this.groupBox3.Location = new System.Drawing.Point(7, 65);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(271, 181);
            this.groupBox3.TabIndex = 28;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Configuration";
            // 
            // btnReplace
            // 
            this.btnReplace.Enabled = false;
            this.btnReplace.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnReplace.Location = new System.Drawing.Point(112, 151);
            this.btnReplace.Name = "btnReplace";
            this.btnReplace.Size = new System.Drawing.Size(75, 20);
            this.btnReplace.TabIndex = 12;
            this.btnReplace.Text = "Replace";
            this.btnReplace.UseVisualStyleBackColor = true;
            this.btnReplace.Click += new System.EventHandler(this.btnReplace_Click);
            // 
            // cbTrustedConnection
            // 
            this.cbTrustedConnection.AutoSize = true;
            this.cbTrustedConnection.Location = new System.Drawing.Point(7, 65);
            this.cbTrustedConnection.Name = "cbTrustedConnection";
            this.cbTrustedConnection.Size = new System.Drawing.Size(119, 17);
            this.cbTrustedConnection.TabIndex = 49;
            this.cbTrustedConnection.Text = "Trusted Connection";
            this.cbTrustedConnection.UseVisualStyleBackColor = true;
            this.cbTrustedConnection.Visible = false;
            this.cbTrustedConnection.CheckedChanged += new System.EventHandler(this.cbTrustedConnection_CheckedChanged);
            // 
            // cbTNSEntries
            // 
            this.cbTNSEntries.FormattingEnabled = true;
            this.cbTNSEntries.Location = new System.Drawing.Point(73, 15);
            this.cbTNSEntries.Name = "cbTNSEntries";
            this.cbTNSEntries.Size = new System.Drawing.Size(192, 21);
            this.cbTNSEntries.TabIndex = 5;
            this.cbTNSEntries.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.SystemColors.Control;
            this.groupBox2.Controls.Add(this.rbDB2);
            this.groupBox2.Controls.Add(this.rbOracle);
            this.groupBox2.Controls.Add(this.rbSQL);
            this.groupBox2.Controls.Add(this.rbFile);
            this.groupBox2.Location = new System.Drawing.Point(7, 9);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(271, 50);
            this.groupBox2.TabIndex = 27;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Add New Entry";
            // 
            // rbDB2
            // 
            this.rbDB2.AutoSize = true;
            this.rbDB2.Location = new System.Drawing.Point(203, 20);
            this.rbDB2.Name = "rbDB2";
            this.rbDB2.Size = new System.Drawing.Size(46, 17);
            this.rbDB2.TabIndex = 4;
            this.rbDB2.TabStop = true;
            this.rbDB2.Text = "DB2";
            this.rbDB2.UseVisualStyleBackColor = true;
            this.rbDB2.CheckedChanged += new System.EventHandler(this.rbDB2_CheckedChanged);
            // 
            // rbOracle
            // 
            this.rbOracle.AutoSize = true;
            this.rbOracle.Location = new System.Drawing.Point(141, 19);
            this.rbOracle.Name = "rbOracle";
            this.rbOracle.Size = new System.Drawing.Size(56, 17);
            this.rbOracle.TabIndex = 3;
            this.rbOracle.TabStop = true;
            this.rbOracle.Text = "Oracle";
            this.rbOracle.UseVisualStyleBackColor = true;
            this.rbOracle.CheckedChanged += new System.EventHandler(this.rbOracle_CheckedChanged);
            // 
            // rbSQL
            // 
            this.rbSQL.AutoSize = true;
            this.rbSQL.Location = new System.Drawing.Point(54, 20);
            this.rbSQL.Name = "rbSQL";
            this.rbSQL.Size = new System.Drawing.Size(80, 17);
            this.rbSQL.TabIndex = 2;
            this.rbSQL.TabStop = true;
            this.rbSQL.Text = "SQL Server";
            this.rbSQL.UseVisualStyleBackColor = true;
            this.rbSQL.CheckedChanged += new System.EventHandler(this.rbSQL_CheckedChanged);
            // 
            // rbFile
            // 
            this.rbFile.AutoSize = true;
            this.rbFile.Location = new System.Drawing.Point(7, 20);
            this.rbFile.Name = "rbFile";
            this.rbFile.Size = new System.Drawing.Size(41, 17);
            this.rbFile.TabIndex = 1;
            this.rbFile.TabStop = true;
            this.rbFile.Text = "File";
            this.rbFile.UseVisualStyleBackColor = true;
            this.rbFile.CheckedChanged += new System.EventHandler(this.rbFile_CheckedChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.treeView1);
            this.groupBox4.Controls.Add(this.btnDelete);
            this.groupBox4.Location = new System.Drawing.Point(7, 4);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(264, 282);
            this.groupBox4.TabIndex = 28;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Current Settings";
            // 
            // frmPreferences
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(568, 291);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "frmPreferences";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Preferences";
            this.groupBox1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		
		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			if(treeView1.SelectedNode!=null)
			{
				// Folders are recognized by text alone, so an entry whose text equals a folder
				// name is refused as well.
				if(treeView1.SelectedNode.Text=="SQL" || treeView1.SelectedNode.Text=="Oracle" 
					|| treeView1.SelectedNode.Text=="DB2" || treeView1.SelectedNode.Text=="Extensions")
				{
					//delete node not allowed here (folder nodes)
				}
				else
				{
					DeleteNode();						
				}

			}
			else{
				MessageBox.Show("Select the the datasource Node you want to delete first."
					,"Error"
					,MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// With a folder selected, the new entry goes under it; with an entry selected, it goes
		/// under that entry's folder as a sibling.
		/// </summary>
		private void AddNode()
		{
            
			string strSQLTrustedConnection="";
			if(this.treeView1.SelectedNode != null)
			{				
				if(treeView1.SelectedNode.Text=="SQL")
				{
					if(cbTrustedConnection.Checked)
					{
						// The trusted flag is stored as the text "yes" or "no", which
						// treeView1_AfterSelect compares against YES in upper case.
						strSQLTrustedConnection="yes";
					}
					else
					{
						strSQLTrustedConnection="no";
					}
					SQLDB s =	new SQLDB( 
						tbDataSource.Text,tbUserId.Text,tbPassword.Text,strSQLTrustedConnection);
					// The label given here lasts only until the reload below, which names nodes
					// from the saved objects: by database for the three database types and by
					// filetype for extensions.
					this.treeView1.SelectedNode.Nodes.Add(Node(tbDataSource.Text,s));
                    
				}
				else if(treeView1.SelectedNode.Text=="Oracle")
				{
					OracleDB s =	new OracleDB( 
                        this.cbTNSEntries.Text,tbUserId.Text,tbPassword.Text);
                    this.treeView1.SelectedNode.Nodes.Add(Node(tbDataSource.Text,s));                    
				}
				else if(treeView1.SelectedNode.Text=="DB2")
				{
					DB2DB s =	new DB2DB( tbServer.Text,tbPort.Text,tbDataSource.Text,tbUserId.Text,tbPassword.Text);
					this.treeView1.SelectedNode.Nodes.Add(Node(tbDataSource.Text,s));
				}
				else if(treeView1.SelectedNode.Text=="Extensions")
				{
					//add extenstions
					FileItem o =	new FileItem(tbServer.Text,tbPort.Text);
					// For extensions, showExtensionsFields relabels tbServer and tbPort as Type
					// and Ext, so the FileItem takes its type and extension from those boxes.
					this.treeView1.SelectedNode.Nodes.Add(Node(tbDataSource.Text,o));
				}														
				else
				{
					// Reached only for entries, whose Parent is their folder node.
					if(treeView1.SelectedNode.Parent.Text=="SQL")
					{
						if(cbTrustedConnection.Checked)
						{
							strSQLTrustedConnection="yes";
						}
						else
						{
							strSQLTrustedConnection="no";
						}
						SQLDB s =	new SQLDB( 
							tbDataSource.Text,tbUserId.Text,tbPassword.Text,strSQLTrustedConnection);
						this.treeView1.SelectedNode.Parent.Nodes.Add(Node(tbDataSource.Text,s));						
					}
					else if(treeView1.SelectedNode.Parent.Text=="Oracle")
					{
						OracleDB s =	new OracleDB( 
                            this.cbTNSEntries.Text,tbUserId.Text,tbPassword.Text);
                        this.treeView1.SelectedNode.Parent.Nodes.Add(Node(tbDataSource.Text,s));						
					}
					else if(treeView1.SelectedNode.Parent.Text=="DB2")
					{
						DB2DB s =	new DB2DB(tbServer.Text,tbPort.Text,
							tbDataSource.Text,tbUserId.Text,tbPassword.Text);
						this.treeView1.SelectedNode.Parent.Nodes.Add(Node(tbDataSource.Text,s));
					}
					else if(treeView1.SelectedNode.Parent.Text=="Extensions")
					{
						//add extenstions
						FileItem o =	new FileItem(tbServer.Text,tbPort.Text);
						this.treeView1.SelectedNode.Parent.Nodes.Add(Node(tbDataSource.Text,o));
					}					
				}  
				bDatabaseSetupsIsTrue=true;//tells the app to reload Settings.xml- so it copies the most recent data	

				// Round trip: the tree is written out, emptied, rebuilt with the four folders and
				// refilled from the file, so afterwards the tree shows exactly what was saved.
				SaveSettings(this.treeView1.Nodes);
				this.treeView1.Nodes.Clear();
				this.LoadConnectionList();
				GetSettings(treeView1.Nodes);
				this.treeView1.ExpandAll();
				//to give the user a chance to test again after saving
				this.clearFields();
				//to uncheck all radio buttons after entry is saved
				this.UnCheckAll();
			}
			else
			{
				MessageBox.Show("Click the type of entry first: SQL, Oracle, or DB2\nafter entering your connection information press 'Save'"
					,"Error"
					,MessageBoxButtons.OK);
			}			
		}

		/// <summary>
		/// Overwrites the selected entry's Tag and text in place instead of adding a node.
		/// </summary>
		private void ReplaceNode()
		{
			
			string strSQLTrustedConnection="";
			// Folder nodes have no Parent, so selecting a folder only shows the message.
			if(this.treeView1.SelectedNode != null && this.treeView1.SelectedNode.Parent != null)
			{	
				if(treeView1.SelectedNode.Parent.Text=="SQL")
				{
					if(cbTrustedConnection.Checked)
					{
						strSQLTrustedConnection="yes";
					}
					else
					{
						strSQLTrustedConnection="no";
					}
					SQLDB s =	new SQLDB( 
						tbDataSource.Text,tbUserId.Text,tbPassword.Text,strSQLTrustedConnection);
					// A new Tag object is enough for the save below, since SaveSettings reads each
					// node's Tag.
					this.treeView1.SelectedNode.Tag = s;
					this.treeView1.SelectedNode.Text = tbDataSource.Text;
				}
				else if(treeView1.SelectedNode.Parent.Text=="Oracle")
				{
					OracleDB s =	new OracleDB( 
                        this.cbTNSEntries.Text,tbUserId.Text,tbPassword.Text);
                    this.treeView1.SelectedNode.Tag = s;
                    this.treeView1.SelectedNode.Text = tbDataSource.Text;                    
				}
				else if(treeView1.SelectedNode.Parent.Text=="DB2")
				{
					DB2DB s =	new DB2DB( tbServer.Text,tbPort.Text,tbDataSource.Text,tbUserId.Text,tbPassword.Text);
					this.treeView1.SelectedNode.Tag = s;
					this.treeView1.SelectedNode.Text = tbDataSource.Text;
				}
				else if(treeView1.SelectedNode.Parent.Text=="Extensions")
				{
					//add extenstions
					FileItem o =	new FileItem(tbServer.Text,tbPort.Text);
					this.treeView1.SelectedNode.Tag = o;
					this.treeView1.SelectedNode.Text = tbDataSource.Text;
				}		
				bDatabaseSetupsIsTrue=true;//tells the app to reload Settings.xml- so it copies the most recent data			

				SaveSettings(this.treeView1.Nodes);
				this.treeView1.Nodes.Clear();
				this.LoadConnectionList();
				GetSettings(treeView1.Nodes);
				this.treeView1.ExpandAll();
				//to give the user a chance to test again after saving
				this.clearFields();
				//to uncheck all radio buttons after entry is saved
				this.UnCheckAll();

			}
			else
			{
				MessageBox.Show("Click the entry on the left first: SQL, Oracle, or DB2\nafter entering your connection information press 'Save'"
					,"Error"
					,MessageBoxButtons.OK);
			}						
		}


		/// <summary>
		/// Serialize the tree order information and it's data ready to save to an XML file so it can be read back
		/// and viewed on a later search. Otherwise the order is lost. Also ew use XML instead of the registry
		/// because it may contain lots of ampersands and we cannot guarantee picking an original delimiter
		/// to use with the registry.
		/// </summary>
		private void SaveSettings(TreeNodeCollection nodes)
		{//serialization
			// Builds a fresh SaveSettings from the folders' children in tree order, so the file
			// keeps the order shown, and then overwrites settings.xml rather than appending to it.
			SaveSettings p = new SaveSettings();
			//loop through every node (top folders)
			for (int j=0;j<nodes.Count;j++)
			{             
				//child nodes of current tree view node
				if(nodes[j].Text=="SQL")
				{
					for(int i=0;i<nodes[j].Nodes.Count;i++)
					{
						// The cast relies on every child of the SQL folder carrying an SQLDB Tag,
						// which AddNode, ReplaceNode and GetSettings maintain.
						SQLDB tmp = (SQLDB)nodes[j].Nodes[i].Tag;
						//encrypt password the field only, in a copy: the node keeps it plain
						tmp = new SQLDB(tmp.database, tmp.userid, Encrypt(tmp.password), tmp.trustedconn);
						p.AddSQLDB(tmp);						
					}
				}
				else if(nodes[j].Text =="Oracle")
				{
					for(int i=0;i<nodes[j].Nodes.Count;i++)
					{
						OracleDB tmp = (OracleDB)nodes[j].Nodes[i].Tag;
						//encrypt password field only, in a copy: the node keeps it plain
						tmp = new OracleDB(tmp.database, tmp.userid, Encrypt(tmp.password));
						p.AddOracleDB(tmp);						
					}
				}
				else if(nodes[j].Text=="DB2")
				{
					for(int i=0;i<nodes[j].Nodes.Count;i++)
					{
						DB2DB tmp = (DB2DB)nodes[j].Nodes[i].Tag;
						//encrypt password field only, in a copy: the node keeps it plain
						tmp = new DB2DB(tmp.server, tmp.port, tmp.database, tmp.username, Encrypt(tmp.password));
						p.AddDB2DB(tmp);						
					}
				}
				else if(nodes[j].Text=="Extensions")
				{
					for(int i=0;i<nodes[j].Nodes.Count;i++)
					{
						// File items hold no password and are stored as the same object,
						// unchanged.
						FileItem tmp = (FileItem)nodes[j].Nodes[i].Tag;					
						p.AddFileItem(tmp);						
					}
				}
			}
			//serialize to xml
			XmlSerializer x = new XmlSerializer(typeof(SaveSettings));
			//with any luck, appdomain is the directory exe is located in...
			TextWriter writer = new StreamWriter(System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\settings.xml",false);
			// XmlSerializer writes through the typed array properties of SaveSettings, one element
			// per entry; for example, an sqldb element with database, userid, password and
			// trustedconn attributes.
			x.Serialize(writer, p);
			writer.Close();
			clearFields();

		}

		/// <summary>
		/// Reads settings.xml and appends its entries under the matching folder nodes. It never
		/// clears existing children, so callers first empty the tree and rebuild the folders, as
		/// AddNode, ReplaceNode and DeleteNode do.
		/// </summary>
		private void GetSettings(TreeNodeCollection nodes)
		{
            //deserialize
            XmlSerializer x = new XmlSerializer(typeof(SaveSettings));
            //with any luck, appdomain is the directory exe is located in...
            TextReader reader = new StreamReader(System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\settings.xml");
            newList = (SaveSettings)x.Deserialize(reader);
            reader.Close();
            //loop through every node (top folders)
            for (int j = 0; j < nodes.Count; j++)
            {
                //child nodes of current tree view node
                if (nodes[j].Tag.ToString() == "folder" && nodes[j].Text == "SQL")
                {
                    // Decryption happens in place on the deserialized object, which then becomes
                    // the node's Tag, so the tree holds plain passwords and SaveSettings encrypts
                    // copies instead.
                    foreach (SQLDB tmp in newList.SQLDBs)
                    {
                        //decrypt password the field only
                        tmp.password = Decrypt(tmp.password);
                        nodes[j].Nodes.Add(Node(tmp.database, tmp));
                    }
                }

                else if (nodes[j].Tag.ToString() == "folder" && nodes[j].Text == "DB2")
                {
                    foreach (DB2DB tmp in newList.DB2DBs)
                    {
                        //decrypt password field only
                        tmp.password = Decrypt(tmp.password);
                        nodes[j].Nodes.Add(Node(tmp.database, tmp));
                    }
                }
                else if (nodes[j].Tag.ToString() == "folder" && nodes[j].Text == "Oracle")
                {
                    foreach (OracleDB tmp in newList.OracleDBs)
                    {
                        //decrypt password field only
                        tmp.password = Decrypt(tmp.password);
                        nodes[j].Nodes.Add(Node(tmp.database, tmp));
                    }
                }
                else if (nodes[j].Tag.ToString() == "folder" && nodes[j].Text == "Extensions")
                {
                    foreach (FileItem tmp in newList.FileItems)
                    {
                        // Extension nodes are labelled by filetype, while database entries are
                        // labelled by database.
                        nodes[j].Nodes.Add(Node(tmp.filetype, tmp));
                    }
                }

            }
            clearFields();
		}
		
		private void btnAdd_Click(object sender, System.EventArgs e)
		{						
			try
			{
				// Any exception from adding, including a failed file write or encryption, ends up
				// in the message box below and leaves the form open.
				AddNode();		
			}
			catch(Exception err)
			{
				MessageBox.Show("Could not Add Entry\nHelp us improve report this bug to bugs@helpdesk.example"+err.Message);
			}

		}

		private void btnReplace_Click(object sender, System.EventArgs e)
		{
			try
			{
				ReplaceNode();		
			}
			catch(Exception err)
			{
				MessageBox.Show("Could not Replace Entry\nHelp us improve report this bug to bugs@helpdesk.example"+err.Message);
			}
		}


		#endregion 

		#region regular methods
		/// <summary>
		/// Makes every edit control visible and disables Save and Replace, so each selection starts
		/// from one known state and then hides what its type does not use. A database entry
		/// therefore needs a new successful test before it can be saved again.
		/// </summary>
		private void ResetFields()
		{
			btnTestConnection.Visible = true;
			tbDataSource.Visible = true;
			lbDataSource.Visible = true;
			tbUserId.Visible = true;
			lbUserId.Visible = true;
			tbPassword.Visible = true;
			lbPassword.Visible = true;
			lbServer.Visible = true;
			tbServer.Visible = true;
			lbPort.Visible = true;
			tbPort.Visible = true;
			txtDatasource.Visible = true;
			txtUserId.Visible = true;
			txtPassword.Visible = true;
			btnAdd.Enabled = false;
			btnReplace.Enabled = false;
			this.tbUserId.ReadOnly = false;
			this.tbPassword.ReadOnly = false;
        
		}

		/// <summary>
		/// Clears only the text boxes; the Oracle combo text and the trusted checkbox keep their
		/// values.
		/// </summary>
		private void clearFields()
		{
			tbDataSource.Text="";
			tbUserId.Text="";
			tbPassword.Text="";
			this.tbServer.Text="";
			this.tbPort.Text="";
		}
		
		private void showSQLFields()
		{
			
			this.cbTrustedConnection.Visible=true;
		}

		private void showDB2Fields()
		{
			lbServer.Text = "Server";
			lbPort.Text = "Port";
			tbServer.Visible = true;
			tbPort.Visible = true;
			lbPort.Visible = true;
			lbServer.Visible = true;
		}

		/// <summary>
		/// Reuses the DB2 server and port boxes for type and extension, and enables Save and
		/// Replace at once because file types have no connection to test.
		/// </summary>
		private void showExtensionsFields()
		{
			lbServer.Text="Type";
			lbServer.Visible=true;
			tbServer.Visible=true;
			 

			lbPort.Text="Ext";
			lbPort.Visible=true;
			tbPort.Visible=true;
			btnAdd.Enabled=true;
			btnReplace.Enabled=true;

			btnTestConnection.Visible=false;
			tbDataSource.Visible=false;
			lbDataSource.Visible=false;
			tbUserId.Visible=false;
			lbUserId.Visible=false;
			tbPassword.Visible=false;
			lbPassword.Visible=false;
			
			txtDatasource.Visible=false;
			txtUserId.Visible=false;
			txtPassword.Visible=false;
		}

		private void hideDB2Fields()
		{
			tbServer.Visible = false;
			tbPort.Visible = false;
			lbPort.Visible = false;
			lbServer.Visible = false;
		}

		private void hideSQLFields()
		{
			
			this.cbTrustedConnection.Visible=false;
		}
		private void showOracleFields()
		{
			// The combo sits at the same place as tbDataSource, so one is shown in place of the
			// other.
			this.tbDataSource.Visible = false;
			this.cbTNSEntries.Visible = true;
		}

		private void hideOracleFields()
		{
            this.tbDataSource.Visible = true;
            this.cbTNSEntries.Visible = false;
		}
		private void hideExampleFields()
		{
			txtDatasource.Visible=false;
			txtUserId.Visible=false;
			txtPassword.Visible=false;
		}
		private void showExampleFields()
		{
			txtDatasource.Visible=true;
			txtUserId.Visible=true;
			txtPassword.Visible=true;
		}
		private void hideOtherFields()
		{
			tbDataSource.Visible=false;
			lbDataSource.Visible=false;
			tbUserId.Visible=false;
			lbUserId.Visible=false;
			tbPassword.Visible=false;
			lbPassword.Visible=false;
			txtDatasource.Visible=false;
			txtUserId.Visible=false;
			txtPassword.Visible=false;
		}
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if (reg["RunOnce"] == null) 
			{
				if(reg["RunOnce"].ToString().ToUpper()!="YES")
				reg["RunOnce"] = "yes";
			}
			// Closing raises Closed, which Startup uses to drop its reference, so the next open
			// builds a fresh form.
			this.Close();
		}
		/// <summary>
		/// This function populates our main folder tree.
		/// </summary>
		private void GetFolders(string path, TreeNodeCollection nodes)
		{ 
			// get the sub-keys 
			string[] subkeyNames = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path).GetSubKeyNames(); 

            // Every registry subkey except PLUGIN, in any case, becomes a folder node.
            foreach (string subkeyName in subkeyNames)
            {
                if (subkeyName.ToUpper() != "PLUGIN") nodes.Add(Node(path, subkeyName, "folder"));
            }
             
			// get the value names 
			string[] valueNames = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path).GetValueNames(); 

			// Values become file nodes only when the path contains Extensions.
			foreach (string valueName in valueNames) 
			{ 
                if (path.IndexOf("Extensions") > -1) nodes.Add(Node(path, valueName, "file"));
            }             
            // Then recurses into each folder node with the child path built as path\name\, so the
            // walk follows the key tree depth first.
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Tag.ToString() == "folder")
                {
                    GetFolders(path + "\\" + nodes[i].Text + "\\", nodes[i].Nodes);
                }
            }
		}
		private TreeNode Node(string path, string text, string type)	
		{
			// Tags the node with the type string; folders show image 0 normally and image 1 when
			// selected, while files use image 2.
			TreeNode node = new TreeNode();
			node.Tag = type;
			node.Text = text;
			if(type =="file")
			{
				int intLastSlashIndex = path.LastIndexOf("\\\\");
				string strUserDef="";
				if(intLastSlashIndex >-1)	
				{
					//get the last part of the path
					strUserDef = path.Substring(intLastSlashIndex);
					//strip the slashes
					strUserDef = strUserDef.Replace("\\","");

				}
				node.ImageIndex = 2;
				node.SelectedImageIndex = 2;
			}
			if(type == "folder")
			{
				node.ImageIndex = 0;	
				node.SelectedImageIndex = 1;
			}
			return node;
		}
		private TreeNode Node(string text, object type)	
		{			
			// The Tag is the settings object itself, and other methods read it back by casting
			// according to the parent folder's text.
			TreeNode node = new TreeNode();			
			node.Tag = type;
			node.Text = text;
			node.ImageIndex = 2;
			node.SelectedImageIndex = 2;			
			return node;
		}
		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{			
			// Starts from the reset state, then branches on the parent's text for entries or on
			// the node's own text for folders, fills the fields from the Tag and hides what that
			// type does not use.
			this.ResetFields();
			if(e.Node.Parent != null)
			{			
				if(e.Node.Parent.Text=="SQL")
				{

					SQLDB sq = (SQLDB)e.Node.Tag;					

					showSQLFields();
					hideDB2Fields();
					hideOracleFields();
					hideExampleFields();
					tbDataSource.Text = sq.database;
					tbUserId.Text = sq.userid;
					tbPassword.Text = sq.password;
					// Any case of yes counts as trusted, and the user id and password boxes are
					// then made read-only, since a trusted connection uses Windows authentication
					// and needs neither.
					if(sq.trustedconn.ToUpper()=="YES")
					{
						this.cbTrustedConnection.Checked= true;
						this.tbUserId.ReadOnly = true;
						this.tbPassword.ReadOnly = true;
					}
					else
					{
						this.cbTrustedConnection.Checked= false;
						this.tbUserId.ReadOnly = false;
						this.tbPassword.ReadOnly = false;
					}
					this.SelectRadioType("SQL");
				}
				else if(e.Node.Parent.Text=="Oracle")
				{
                    OracleDB od = (OracleDB)e.Node.Tag;

					hideDB2Fields();
					hideSQLFields();
                    showOracleFields();
                    hideExampleFields();
                    // FindString matches the first item that starts with the saved name, ignoring
                    // case; for example, a saved "orcl" selects a listed "orcl.world". With no
                    // match, the saved name goes into the combo text so it is still shown.
                    int intIndex = this.cbTNSEntries.FindString(od.database);
                    if (intIndex < 0)
                    {
                        this.cbTNSEntries.Text = od.database;
                    }
                    else
                    {
                        this.cbTNSEntries.SelectedIndex = intIndex;
                    }
					
					tbUserId.Text = od.userid;
					tbPassword.Text = od.password;
					this.SelectRadioType("Oracle");
				}
				else if(e.Node.Parent.Text=="DB2")
				{
					DB2DB d2 = (DB2DB)e.Node.Tag;
					
					showDB2Fields();
					hideSQLFields();
					hideOracleFields();
					hideExampleFields();
					tbDataSource.Text = d2.database;
					tbUserId.Text = d2.username;
					tbPassword.Text = d2.password;
					tbServer.Text = d2.server;
					tbPort.Text = d2.port;
					this.SelectRadioType("DB2");
				}
				else if(e.Node.Parent.Text=="Extensions")
				{
					FileItem fi = (FileItem)e.Node.Tag;

					hideOracleFields();
					hideSQLFields();
					showExtensionsFields();
					hideExampleFields();

					tbServer.Text=fi.filetype;				
					tbPort.Text=fi.fileext;
					this.SelectRadioType("Extensions");
				}

				else
				{
					clearFields();
				}
			} //end
			else			
			{//user clicked on a top node
				// For a folder, the gray example labels are shown and the fields are cleared at
				// the end, ready for a new entry.
				if(e.Node.Text=="DB2")
				{
					
					showDB2Fields();
					hideOracleFields();
					hideSQLFields();
					txtDatasource.Text="eg. mydb2database";
					txtUserId.Text="eg. sa";
					txtPassword.Text="eg. password";
					showExampleFields();
					this.SelectRadioType("DB2");
				}
				else if(e.Node.Text=="Oracle")
				{
					hideDB2Fields();
					showOracleFields();
					hideSQLFields();
					txtDatasource.Text="eg. myoracle.world";
					txtUserId.Text="eg. dbo";
					txtPassword.Text="eg. password";
					showExampleFields();
					this.SelectRadioType("Oracle");
				}
				else if(e.Node.Text=="SQL")
				{
					
					showSQLFields();
					hideDB2Fields();
					hideOracleFields();
					txtDatasource.Text="eg. mysqlserver.mycompany.com";
					txtUserId.Text="eg. sa";
					txtPassword.Text="eg. password";
					showExampleFields();
					this.SelectRadioType("SQL");

				}
				else if(e.Node.Text=="Extensions")
				{
					hideOracleFields();
					showExtensionsFields();
					hideSQLFields();
					hideExampleFields();
					this.SelectRadioType("Extensions");
				}
				
				clearFields();

			}//end else
		}

		/// <summary>
		/// encrypts with the passphrase of the program's settings (appSettings "passphrase") for decryption.
		/// public so that others can use it if they know the passphrase.
		/// </summary>
		/// <param name="input">string to encype</param>
		/// <returns></returns>
		public string Encrypt( string input )
		{
			// Reads the passphrase from the appSettings of this assembly's own config file on each
			// call. Encrypt and Decrypt must see the same passphrase, or saved passwords cannot be
			// read back.
			Blowfish_NET.BlowfishSimple crypt = new Blowfish_NET.BlowfishSimple(System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(frmPreferences).Assembly.Location).AppSettings.Settings["passphrase"].Value);
			string result = crypt.Encrypt(  input );
			return result;
		}

		
		/// <summary>
		/// Decrypts with the passphrase of the program's settings. used primarily to hide passwords in the xml file.
		/// public so that others can use it if they know the passphrase. 
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		public string Decrypt( string input)
		{			
			Blowfish_NET.BlowfishSimple crypt = new Blowfish_NET.BlowfishSimple(System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(frmPreferences).Assembly.Location).AppSettings.Settings["passphrase"].Value);
			string result = crypt.Decrypt( input );
			return result;
		}

		/// <summary>
		/// deletes the node selected from the tree view and updates the settings.xml file
		/// </summary>
		private void DeleteNode()
		{
			// Checks again, so a folder node is not removed even when this method is reached
			// without btnDelete_Click.
			if(treeView1.SelectedNode.Text=="SQL" || treeView1.SelectedNode.Text=="Oracle" 
				|| treeView1.SelectedNode.Text=="DB2" || treeView1.SelectedNode.Text=="Extensions")
			{
				//delete node not allowed here (folder nodes)
			}
			else
			{												
				// The node is removed before SaveSettings runs, which serializes whatever the tree
				// still holds.
				treeView1.SelectedNode.Remove();
				bDatabaseSetupsIsTrue=true;//tells the app to reload Settings.xml- so it copies the most recent data
				SaveSettings(this.treeView1.Nodes);
				this.treeView1.Nodes.Clear();
				this.LoadConnectionList();
				GetSettings(treeView1.Nodes);
				this.treeView1.ExpandAll();
				clearFields();
			}
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			// The tree's context menu Delete goes through the same checks as the button.
			btnDelete_Click(sender, e);			
		}

		/// <summary>
		/// tests the connection to the database you wish to save, only save if connection test is ok
		/// Note: "." means local machine when testing connections
		/// </summary>
		private void btnTestConnection_Click(object sender, System.EventArgs e)
		{
			if(this.treeView1.SelectedNode == null)
			{
				MessageBox.Show("Error: Please select a radio button indicating type of entry.");
				return;
			}

			// The test type comes from the entry's folder or, for a folder, from its own text,
			// compared in upper case; Extensions have no test.
			if(this.treeView1.SelectedNode.Parent!=null)
			{
				if(this.treeView1.SelectedNode.Parent.Text.ToUpper()=="SQL")
				{
					TestSQLConnection();
				}
				else if (this.treeView1.SelectedNode.Parent.Text.ToUpper()=="ORACLE")
				{
					TestOracleConnection();
				}
				else if (this.treeView1.SelectedNode.Parent.Text.ToUpper()=="DB2")
				{
					TestDB2Connection();
				}
			}
			else
			{
				if(this.treeView1.SelectedNode.Text.ToUpper()=="SQL")
				{
					TestSQLConnection();
				}
				else if (this.treeView1.SelectedNode.Text.ToUpper()=="ORACLE")
				{
					TestOracleConnection();
				}
				else if (this.treeView1.SelectedNode.Text.ToUpper()=="DB2")
				{
					TestDB2Connection();
				}
			}			
		}

		private void TestSQLConnection()
		{
			string strDataSource = tbDataSource.Text;
			string strUserId = tbUserId.Text;
			string strPassword = tbPassword.Text;
			string strConnection;

			if(this.cbTrustedConnection.Checked== true)
			{//user used windows NT security
				// With a trusted connection only the server is used, for example
				// Server=.;Trusted_Connection = True;Database=master; otherwise user id and
				// password are added, and both forms target master.
				strConnection = "Server="+strDataSource+";Trusted_Connection = True;Database=master";
			}
			else
			{
				strConnection = "data source="+strDataSource+";user id="+ strUserId+";password="+strPassword+";Initial Catalog=master";
			}


			SqlConnection cn=new SqlConnection(strConnection);
			try
			{  				
				// A new connection starts Closed, so this always opens it; finally closes and
				// disposes it whether or not the open succeeded.
				if (cn.State.ToString().ToUpper()=="CLOSED")
					cn.Open();

				// Success enables Save and Replace, while any failure shows the provider's message
				// and disables both.
				this.btnAdd.Enabled=true;
				this.btnReplace.Enabled=true;
				MessageBox.Show("Connected successfully."); 
			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message);
				this.btnAdd.Enabled=false;
				this.btnReplace.Enabled=false;
			}
			finally
			{
				cn.Close();
				cn.Dispose();
			}
		}

		private void TestOracleConnection()
		{
			string strDataSource = this.cbTNSEntries.Text;
			string strUserId = tbUserId.Text;
			string strPassword = tbPassword.Text;

			// For example, the combo text orcl.world with user u1 gives data
			// source=orcl.world;user id=u1;password=... with no further options.
			string strConnection = "data source="+strDataSource+";user id="+ strUserId+";password="+strPassword;

			OracleConnection cn=new OracleConnection(strConnection);

			try
			{  				
				if (cn.State.ToString().ToUpper()=="CLOSED")
					cn.Open();

				this.btnAdd.Enabled=true;
				this.btnReplace.Enabled=true;
				MessageBox.Show("Connected successfully."); 
			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message);
				this.btnAdd.Enabled=false;
				this.btnReplace.Enabled=false;
			}
			finally
			{
				cn.Close();
				cn.Dispose();
			}
		}

		private void TestDB2Connection()
		{
			string strDataSource = tbDataSource.Text;
			string strUserId = tbUserId.Text;
			string strPassword = tbPassword.Text;
			string strServer = tbServer.Text;
			string strPort =tbPort.Text;
			// Host and port are joined with a colon; for example, server db2host and port 50000
			// give Server=db2host:50000;Database=...;UID=...;PWD=...
			string strConnection = "Server="+strServer+":"+ strPort+";Database="+strDataSource+";UID="+strUserId+";PWD="+strPassword;
			DB2Connection cn=new DB2Connection(strConnection);
			try
			{  				
				if (cn.State.ToString().ToUpper()=="CLOSED")
					cn.Open();

				this.btnAdd.Enabled=true;
				this.btnReplace.Enabled=true;
				MessageBox.Show("Connected successfully."); 
			}
			catch (Exception err)
			{
				MessageBox.Show(err.Message);
				this.btnAdd.Enabled=false;
				this.btnReplace.Enabled=false;
			}
			finally
			{
				cn.Close();
				cn.Dispose();
			}
		}
		
		/// <summary>
		/// Read the registry and determine where the Oracle Home folder exists.
		/// </summary>
		/// <returns></returns>
		private string GetOracleHome()
		{			
			// Reads LAST_HOME under ALL_HOMES and appends it to HOME; for example, LAST_HOME 0
			// opens SOFTWARE\ORACLE\HOME0, whose ORACLE_HOME value is stored in strOracleHome and
			// returned.
			RegistryKey machine = Registry.LocalMachine;
			RegistryKey allhomes = machine.OpenSubKey(@"SOFTWARE\ORACLE\ALL_HOMES");
			// Without the ALL_HOMES key, no home is looked up and an empty string is returned.
			if(allhomes != null)
			{
				string strnum = allhomes.GetValue("LAST_HOME").ToString();
				allhomes.Close();

				RegistryKey thishome =  Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ORACLE\HOME" + strnum);
				object oHome = thishome.GetValue("ORACLE_HOME");
				thishome.Close();
				strOracleHome = oHome.ToString();
				return strOracleHome;

			}
			else
				return "";
		}

		/// <summary>
		/// Located the TNSNAMES.ORA file under the Oracle Home Sub-directories: is it NET80 or NETWORK?
		/// </summary>
		/// <returns></returns>
		private string GetTNSNAMESORAFilePath()
		{
            // Sets the strTNSNAMESORAFilePath field as a side effect; LoadTNSNames reads that
            // field, not the return value.
            if (GetOracleHome() != "")
            {
                strTNSNAMESORAFilePath = strOracleHome + @"\NETWORK\ADMIN\TNSNAMES.ORA";
                if (System.IO.File.Exists(strTNSNAMESORAFilePath) == false)
                {
                    strTNSNAMESORAFilePath = strOracleHome + @"\NET80\ADMIN\TNSNAMES.ORA";
                    return strTNSNAMESORAFilePath;
                }
                else
                {
                    return "";
                }
            }
            else
                return "";//error from another method may have been thrown
		}

        /// <summary>
        /// Reads the TNSNAMES.ORA file and populates the combobox with any Oracle Server Entries
        /// </summary>
        public void LoadTNSNames()
        {
            GetTNSNAMESORAFilePath();
            if (this.strTNSNAMESORAFilePath != "")
            {
                try
                {
                    FileInfo finTNSNAMESORA = new FileInfo(this.strTNSNAMESORAFilePath);
                    if (finTNSNAMESORA.Exists == true)
                    {
                        if (finTNSNAMESORA.Length > 0)
                        {
                            StreamReader sr = finTNSNAMESORA.OpenText();
                            string strLine = "";
                            // Peek returns -1 at the end of the stream, which ends the loop.
                            while (sr.Peek() > 0)
                            {
                                strLine = sr.ReadLine();
                                // A line counts as an entry name when it contains .world = or .com
                                // =, in any case.
                                int i = strLine.ToUpper().IndexOf(".world =".ToUpper());
                                int i2 = strLine.ToUpper().IndexOf(".com =".ToUpper());
                                if (i >= 0 || i2 >= 0)
                                {
                                    // Drops the last two characters, the space and equals sign;
                                    // for example, "ORCL.WORLD =" gives "ORCL.WORLD". This gives
                                    // the plain name only when the line ends right at the equals
                                    // sign.
                                    this.cbTNSEntries.Items.Add(strLine.Substring(0, strLine.Length - 2));
                                }
                            }
                            sr.Close();
                        }
                    }
                }
                catch
                {
                    // A read error only shows this message; the combo keeps the entries read up to
                    // that point.
                    MessageBox.Show("There was a problem reading the TNSnames.ora file");
                }
            }
        }

		/// <summary>
		/// finds an item nested in the treeview from sName and selects it for the user
		/// </summary>
		/// <param name="sName">the node you want to highlight</param>
		private void SelectATreeNode(string sName)
		{
		    // Scans only the top-level nodes, so only folders can be selected, and if two texts
		    // are equal the last one wins. Changing SelectedNode raises AfterSelect, which refills
		    // the fields for that folder.
		    foreach (TreeNode tn in treeView1.Nodes)
		    {
		        if (tn.Text==sName)
		        {
		            treeView1.SelectedNode = tn;
		        }
		    }
		}

		/// <summary>
		/// Clearing a checked button raises its CheckedChanged, so that type's handler runs again,
		/// selecting its folder and resetting the fields.
		/// </summary>
		private void UnCheckAll()
		{
			this.rbFile.Checked=false;
			this.rbDB2.Checked=false;
			this.rbOracle.Checked=false;
			this.rbSQL.Checked=false;
		}
		private void SelectRadioType(string sName)
		{
		}
		private void rbFile_CheckedChanged(object sender, System.EventArgs e)
		{
			// Runs on both check and uncheck, since CheckedChanged fires for either change.
			SelectATreeNode("Extensions");
			this.ResetFields();
			this.hideOracleFields();			
			showExtensionsFields();
			hideExampleFields();
			this.cbTrustedConnection.Visible=false;
		}

		private void rbSQL_CheckedChanged(object sender, System.EventArgs e)
		{
			SelectATreeNode("SQL");
			this.ResetFields();
			hideDB2Fields();
			hideOracleFields();
			txtDatasource.Text="eg. mysqlserver.mycompany.com";
			txtUserId.Text="eg. sa";
			txtPassword.Text="eg. password";
			showExampleFields();
			this.cbTrustedConnection.Visible=true;
		}

		private void rbOracle_CheckedChanged(object sender, System.EventArgs e)
		{
			SelectATreeNode("Oracle");
			ResetFields();
			hideDB2Fields();
			showOracleFields();
			txtDatasource.Text="eg. myoracle.world";
			txtUserId.Text="eg. dbo";
			txtPassword.Text="eg. password";
			showExampleFields();
			this.cbTrustedConnection.Visible=false;
		}

		private void rbDB2_CheckedChanged(object sender, System.EventArgs e)
		{
			SelectATreeNode("DB2");
			ResetFields();
			showDB2Fields();
			hideOracleFields();
			txtDatasource.Text="eg. mydb2database";
			txtUserId.Text="eg. sa";
			txtPassword.Text="eg. password";
			showExampleFields();
			this.cbTrustedConnection.Visible=false;
		}

		private void cbTrustedConnection_CheckedChanged(object sender, System.EventArgs e)
		{
			// Only toggles read-only; the user id and password text stay in place and are still
			// saved with the entry.
			if(this.cbTrustedConnection.Checked)
			{
				this.tbUserId.ReadOnly = true;
				this.tbPassword.ReadOnly = true;
			}
			else
			{
				this.tbUserId.ReadOnly = false;
				this.tbPassword.ReadOnly = false;
			}
		}

		#endregion
      
	}
}
