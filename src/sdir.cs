using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

namespace RalsaLio
{
	/// <summary>
	/// Simple Directory dialog based on TreeView class
	/// Yes I know there is : FolderBrowser class but FolderBrowser
	/// is useless without FileDialog :)
	/// </summary>
	public class sdir : System.Windows.Forms.Form
	{
		 private System.Windows.Forms.TreeView treeView1;
		 private string path;
		 private System.Windows.Forms.ImageList folderIcons;
		 private System.Drawing.Icon closed_folder;
		 private System.Drawing.Icon open_folder;
		 public string Path{get{return path;}}

		public sdir()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				folderIcons.Dispose();
				// The icons are made in OnLoad, so they are missing if the dialog was never shown.
				if(closed_folder != null)
					closed_folder.Dispose();
				if(open_folder != null)
					open_folder.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.treeView1 = new System.Windows.Forms.TreeView();
			folderIcons = new System.Windows.Forms.ImageList();
			this.treeView1.ImageIndex = -1;
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(240, 296);
			this.folderIcons.ImageSize = new Size(16,16);
			this.ClientSize = new System.Drawing.Size(240, 298);
			this.Controls.Add(this.treeView1);
			this.Text = "sdir";
			this.Closing += new CancelEventHandler(this.OnClosing);
			this.Load += new EventHandler(this.OnLoad);

		}
		#endregion
		/// <summary>
		/// Builds the result from the selected node up to the root, e.g. Fonts under Windows gives
		/// \Windows\Fonts; no selection gives an empty string.
		/// </summary>
		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			TreeNode tn = treeView1.SelectedNode;
			if(tn != null)
			{
			   path = tn.Text;
			   while(tn.Parent != null){
				  tn = tn.Parent;
				  path = tn.Text + "\\" + path;
			   }//inner while
			   path = "\\" + path;
			}//if
			else
			   path = "";
		}//Onclosing
		private void OnLoad(object sender, System.EventArgs e)
		{

         Assembly a = Assembly.GetExecutingAssembly();
         Stream s = a.GetManifestResourceStream("RalsaLio.closed_folder.ico");
			closed_folder = new Icon(s);
			s.Close();

			// Add order fixes the indexes: 0 is the closed folder and 1 the open one.
			folderIcons.Images.Add(closed_folder);
         s = a.GetManifestResourceStream("RalsaLio.open_folder.ico");
			open_folder = new Icon(s);
			s.Close();

			folderIcons.Images.Add(open_folder);

			treeView1.ImageList = folderIcons;
			string[] lw = System.IO.Directory.GetDirectories("\\");
			foreach(string st in lw){
			   TreeNode t = new TreeNode();
			   // Entries come back as full paths such as \Windows (\/etc under Mono); the file name
			   // part is the bare name.
			   t.Text = System.IO.Path.GetFileName(st);
			   t.ImageIndex = 0;
			   t.SelectedImageIndex = 1;
			   treeView1.Nodes.Add(t);
			}//foreach
			treeView1.AfterSelect += 
				new TreeViewEventHandler(this.treeView1_AfterSelect);
		}//onload
		
			private void treeView1_AfterSelect(object sender, 
				System.Windows.Forms.TreeViewEventArgs e)
		{
			//Build path for current path
			TreeNode t = e.Node;
			string cpath = t.Text;
					
			while(t.Parent != null){
				t = t.Parent;
				cpath = t.Text + "\\" + cpath;
			}
			// Children are cleared and reread on every selection, so selecting a node again never
			// doubles its entries.
			e.Node.Nodes.Clear();
			
			cpath = "\\" + cpath;

			// A folder that may not be read shows no children.
			string[] dirs;
			try
			{
				dirs=System.IO.Directory.GetDirectories(cpath);
			}
			catch (UnauthorizedAccessException)
			{
				dirs = new string[0];
			}
			foreach (string dname in dirs){
				t = new TreeNode();
				// As in OnLoad, the file name part of the full path is the bare name.
				t.Text = System.IO.Path.GetFileName(dname);
				t.ImageIndex = 0;
				t.SelectedImageIndex = 1;
				e.Node.Nodes.Add(t);
			}
			e.Node.Expand();
		}
	}//sdir
}//namespace
