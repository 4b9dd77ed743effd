/*
 * Builds a fixed-size about dialog entirely in code: a logo from an embedded resource, a read-only
 * license text box, a title label, an underlined label used as a link, and an Ok button that
 * closes the form. Mouse presses on the form, and presses on the link label shifted into form
 * coordinates, both go to LinkClick. LinkClick tests the point against the label's bounds and, on
 * a hit, starts the browser through the native CreateProcess from coredll, which fills a
 * ProcessInfo.
 */
using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;

namespace RalsaLio
{
	/// <summary>
	/// About window.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
 
		 private System.Windows.Forms.PictureBox pic;
	   private System.Windows.Forms.Button ok;
	   private System.Windows.Forms.Label linkLabel;
	   private System.Windows.Forms.TextBox license;
	   private System.Windows.Forms.Label NameLabel;

		public About()
		{
			// If the resource name does not match an embedded file, GetManifestResourceStream
			// returns null and the Bitmap cannot be made, so the dialog fails to build.
			Assembly a = Assembly.GetExecutingAssembly();
			Stream s = a.GetManifestResourceStream("RalsaLio.logo.gif");
			Bitmap bmp = new Bitmap(s);

			 this.pic = new PictureBox();
			 this.pic.Image = bmp;
			 this.pic.Location = new Point(20, 185);
			 this.pic.Size = new Size(200, 25);
			 this.Controls.Add(this.pic);

			 this.ok = new System.Windows.Forms.Button();
			 this.ok.Font = new Font("Arial", 8, FontStyle.Bold);
			 this.ok.Text = "Ok";
			 this.ok.Location = new Point(100, 250);
			 this.ok.Size = new Size(40, 20);
			 this.Controls.Add(this.ok);
			 this.ok.Click += new EventHandler(ExitClick);

			 this.linkLabel = new Label();
			 this.linkLabel.Location = new Point(0, 225);
			 this.linkLabel.Size = new Size(240, 30);
			 this.linkLabel.Font = new Font("Arial", 9, FontStyle.Bold | FontStyle.Underline);
			 this.linkLabel.Text = "http://www.sample-software.example";
			 this.linkLabel.ForeColor = Color.DarkBlue;
			 this.linkLabel.TextAlign = ContentAlignment.TopCenter;
			 this.Controls.Add(this.linkLabel);

			 this.FormBorderStyle = FormBorderStyle.FixedDialog;

			 // The link is a plain Label, so clicks are taken on the form and tested against the
			 // label's bounds in LinkClick. Where the Label takes its own clicks, they are passed on
			 // in the form's coordinates.
			 this.MouseDown += new MouseEventHandler(LinkClick);
			 // Example: a press at (10, 5) inside the label reaches LinkClick as (10, 230),
			 // because the label sits at Left 0 and Top 225; that point falls inside its 240 by 30
			 // bounds.
			 this.linkLabel.MouseDown += delegate(object o, MouseEventArgs m) {
				LinkClick(o, new MouseEventArgs(m.Button, m.Clicks, m.X + linkLabel.Left, m.Y + linkLabel.Top, m.Delta)); };

			 this.license = new TextBox();
			 this.license.Multiline = true;
			 this.license.ReadOnly = true;
			 this.license.ScrollBars = ScrollBars.Vertical;
			 this.license.AcceptsReturn = true;
			 this.license.Font = new Font("Arial", 8, FontStyle.Regular);
			 this.license.Location = new Point(20, 35);
			 this.license.Size = new Size(200, 140);
			 this.BackColor = Color.LightSteelBlue;
			 this.license.Text = "   License Agreement " 
				  + "\r\n   This application is freeware and is provided " 
				  + "on as-is basis without warranty of any kind. "  
				  + "\r\n   This software is for personal use only. " 
				  + "If you'd like to use this software with any other purposes " 
				  + "then contact Sample Software to negotiate an agreement " 
				  + "and take permission. " 
				  + "\r\n   If you use this software you agree to these terms."
				  + "\r\n    Under this license you may: "
				  + "\r\n1. Use this program on one or more devices. "
				  + "\r\n2. Make copies of the program for use, "
				  + "backup or distributing purposes."
				  + "\r\n   Under this license you MAY NOT: "
				  + "\r\n1. Distribute this program or any parts of it "
				  + "for commercial purpose without permission."
				  + "\r\n2. Modify, reverse assemble, reverse compile or "
				  + "otherwise translate the program.\r\n";
			 this.Controls.Add(this.license);

			 this.NameLabel = new Label();
			 this.NameLabel.Font = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
			 this.NameLabel.ForeColor = Color.DarkBlue;
			 this.NameLabel.Location = new Point(8, 4);
			 this.NameLabel.Size = new Size(224, 20);
			 this.NameLabel.Text = "RalsaLio v.1.2";
			 this.NameLabel.TextAlign = ContentAlignment.TopCenter;
			 this.Controls.Add(this.NameLabel);
		}// constructor

		 #region P/Invoke for CreateProcess
		  /// <summary>
		  /// The native call comes from coredll, the Windows CE system library; ProcessInfo is
		  /// passed as a class so the call can fill its fields.
		  /// </summary>
		  [DllImport("coredll", EntryPoint = "CreateProcess")]
		  private static extern int CreateProcess(string pName, string cmdLine,
				IntPtr processAttr, IntPtr threadAttr, int boolInheritHandles,
				int dwCreationFlags, IntPtr lpEnvironment, IntPtr lpCurrentDir,
				byte[] si, ProcessInfo pi);
		  #endregion
		   
		  #region Link Click
		  private void LinkClick(object sender, MouseEventArgs e)
		  {
			 // The bounds test is strict on every side, so a point exactly on an edge misses. For
			 // this label at Left 0, X = 0 is not a hit.
			 if(e.X > this.linkLabel.Location.X){
				if(e.X < (this.linkLabel.Location.X + this.linkLabel.Size.Width)){
				   if(e.Y > this.linkLabel.Location.Y){
					  if(e.Y < (this.linkLabel.Location.Y + this.linkLabel.Size.Height)){
						 ProcessInfo p = new ProcessInfo();
						 byte[] c = new byte[128];
						  
						 // The browser is started at its fixed device path, with the address as
						 // the command line and no attributes, flags, environment or working
						 // directory.
						 CreateProcess("\\Windows\\iexplore.exe", "http://www.sample-software.example/mobile",
							IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, c, p);
					  }//if
				   }//if
				}//if
			 }//if
		  }//LinkClick
		  #endregion

		  private void ExitClick(Object Sender, EventArgs e)
		  {
			 this.Close();
		  }//exitClick

		  #region ProcessInfo Class
		  /// <summary>
		  /// Holds the process infromation
		  /// </summary>
		  [StructLayout(LayoutKind.Sequential)]
		  public class ProcessInfo
		  {
			 /// <summary>
			 /// The four fields follow the native structure's order: process handle, thread handle,
			 /// process id, thread id. Sequential layout keeps that order when the call marshals
			 /// them.
			 /// </summary>
			 private int hProcess;
			 private int hThread;
			 private int processID;
			 private int threadID;
			 public ProcessInfo()
			 {}
		  }
		  #endregion
	}
}
