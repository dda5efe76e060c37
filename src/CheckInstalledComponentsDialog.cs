/*
 * Shows a dialog that reports whether the required IIS pieces are present and keeps the user on it
 * until they are. The static Run first decides whether the dialog is needed at all. If it is,
 * OnDialogInit and each accept attempt call CheckInstalled, which queries IisHelpers, paints each
 * status label through ShowInstalled and returns whether every check passed. A false result
 * cancels acceptance, so the OK button, captioned as a retry, refreshes the statuses until both
 * checks pass or the user cancels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;

using TELTATRO.CoreKit;
using TELTATRO.ActiveDirectoryKit;
using TELTATRO.AppKit;

namespace TELTATRO.InstallFeedbackServerKit
{
	public class CheckInstalledComponentsDialog : TELTATRO.AppKit.Dialog
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button mOK;
		private System.Windows.Forms.Button mCancel;
		private System.Windows.Forms.Label mIisInstalled;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button mAllowAspNet;

		public CheckInstalledComponentsDialog()
			: base()
		{
			InitializeComponent();
			base.HelpSystemCSHID = "Required_Windows_Components_Dialog";
		}

		/// <summary>
		/// Enables the ASP.NET web service extension and reruns CheckInstalled so the labels
		/// reflect the change. It returns true without passing this click on to the base handler.
		/// </summary>
		protected override bool OnControlClicked(Control c)
		{
			if (c == mAllowAspNet)
			{
				IisHelpers.EnableWebServiceExtension(IisHelpers.WebServiceExtension.ASPNET);
				CheckInstalled();
				return true;
			}

			return base.OnControlClicked(c);
		}

		/// <summary>
		/// Runs the base validation first, then cancels acceptance whenever any required component
		/// is still missing, which keeps the dialog open.
		/// </summary>
		protected override void OnValidateInput(CancelEventArgs e)
		{
			base.OnValidateInput(e);

			if (CheckInstalled() == false)
			{
				e.Cancel = true;
				return;
			}
		}

		/// <summary>
		/// On Vista or later the compatibility row is made visible. CheckInstalled then fills both
		/// status labels before the dialog is shown.
		/// </summary>
		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);

			// Vista and up
			if (GlobalVariables.IsWindowsVistaOrUp)
			{
				label4.Text = "IIS 6 Metabase Compatibility:";
				label4.Visible = true;
				label5.Visible = true;
			}

			CheckInstalled();
		}

		protected override void OnDialogVisible(EventArgs e)
		{
			base.OnDialogVisible(e);
		}

		protected override void OnUpdateUI(Control c)
		{
			base.OnUpdateUI(c);
		}

		//------ Public Functions ------
		static public DialogResult Run()
		{
			// If it is older than IIS 7 than
			if (IisHelpers.IsIISInstalled() == false || IisHelpers.TryGetIISVersion().Major < 7
                // if its vista or more than we are checking to see if the IIS 6 compat pack is installed
                || (GlobalVariables.IsWindowsVistaOrUp && IisHelpers.IsIIS6CompatibilityInstalled() == false))
			{
				// Reached when IIS is missing, is older than version 7, or on Vista or later lacks
				// IIS 6 compatibility; otherwise the dialog never opens. The using block disposes
				// the dialog once the modal run returns.
				DialogResult result;
				using(CheckInstalledComponentsDialog d = new CheckInstalledComponentsDialog())
				{
					result = d.Run(null);
				}
				return result;
			}

			// In this case we haven't failed, so return ok
			return DialogResult.OK;
		}

		/// <summary>
		/// Keeps one flag that either failing check clears. IIS passes only when it is installed
		/// with a major version of 7 or more. Otherwise a major version of 0 reads "Not installed",
		/// and version 6, for example, shows "IIS 6 Installed" in red. The compatibility check runs
		/// whatever the OS version.
		/// </summary>
		private bool CheckInstalled()
		{
			bool allInstalled = true;

			// Check for IIS
			bool isIisInstalled = IisHelpers.IsIISInstalled();
			Version iisVersion = IisHelpers.TryGetIISVersion();
            if (isIisInstalled == true && iisVersion.Major >= 7)
			{
				ShowInstalled(mIisInstalled, true, "Installed");
			}
			else
			{
				if (isIisInstalled == false || iisVersion.Major == 0)
				{
					ShowInstalled(mIisInstalled, false, "Not installed");
				}
				else
				{
					ShowInstalled(mIisInstalled, false, string.Format("IIS {0} Installed", iisVersion.Major));
				}
				allInstalled = false;
			}

			if (IisHelpers.IsIIS6CompatibilityInstalled() == true)
			{
				ShowInstalled(label5, true, "Installed");
			}
			else
			{
				ShowInstalled(label5, false, "Not installed");
				allInstalled = false;
			}
			return allInstalled;
		}

		/// <summary>
		/// Both branches set the text and a bold font built from the control's current font; only
		/// the colour differs, green when installed and red otherwise.
		/// </summary>
		private void ShowInstalled(Control c, bool isInstalled, string message)
		{
			if (isInstalled == true)
			{
				c.Text = message;
				c.ForeColor = Color.Green;
				c.Font = new Font(c.Font, FontStyle.Bold);
			}
			else
			{
				c.Text = message;
				c.ForeColor = Color.Red;
				c.Font = new Font(c.Font, FontStyle.Bold);
			}
		}

		#region "InitializeComponent"

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			label1 = new System.Windows.Forms.Label();
			label2 = new System.Windows.Forms.Label();
			mOK = new System.Windows.Forms.Button();
			mCancel = new System.Windows.Forms.Button();
			mIisInstalled = new System.Windows.Forms.Label();
			label4 = new System.Windows.Forms.Label();
			label5 = new System.Windows.Forms.Label();
			mAllowAspNet = new System.Windows.Forms.Button();
			SuspendLayout();
			// 
			// label1
			// 
			label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			label1.Location = new System.Drawing.Point(12, 9);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(375, 56);
			label1.TabIndex = 0;
			label1.Text = "The following Windows components are required to be installed on the computer bef" +
	"ore installing Pulse. For detailed steps on how to install them, press F1.";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(12, 83);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(154, 13);
			label2.TabIndex = 1;
			label2.Text = "Internet Information Services 7:";
			// 
			// mOK
			// 
			mOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			mOK.Location = new System.Drawing.Point(107, 175);
			mOK.Name = "mOK";
			mOK.Size = new System.Drawing.Size(137, 23);
			mOK.TabIndex = 100;
			mOK.Text = "Try again";
			mOK.UseVisualStyleBackColor = true;
			// 
			// mCancel
			// 
			mCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			mCancel.Location = new System.Drawing.Point(250, 175);
			mCancel.Name = "mCancel";
			mCancel.Size = new System.Drawing.Size(137, 23);
			mCancel.TabIndex = 101;
			mCancel.Text = "Cancel";
			mCancel.UseVisualStyleBackColor = true;
			// 
			// mIisInstalled
			// 
			mIisInstalled.AutoSize = true;
			mIisInstalled.Location = new System.Drawing.Point(185, 83);
			mIisInstalled.Name = "mIisInstalled";
			mIisInstalled.Size = new System.Drawing.Size(0, 13);
			mIisInstalled.TabIndex = 2;
			// 
			// label4
			// 
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(12, 122);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(143, 13);
			label4.TabIndex = 6;
			label4.Text = "IIS 6 Metabase Compatibility:";
			label4.Visible = false;
			// 
			// label5
			// 
			label5.AutoSize = true;
			label5.Location = new System.Drawing.Point(185, 122);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(0, 13);
			label5.TabIndex = 7;
			label5.Visible = false;
			// 
			// mAllowAspNet
			// 
			mAllowAspNet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			mAllowAspNet.Location = new System.Drawing.Point(312, 117);
			mAllowAspNet.Name = "mAllowAspNet";
			mAllowAspNet.Size = new System.Drawing.Size(75, 23);
			mAllowAspNet.TabIndex = 8;
			mAllowAspNet.Text = "Allow";
			mAllowAspNet.UseVisualStyleBackColor = true;
			mAllowAspNet.Visible = false;
			// 
			// CheckInstalledComponentsDialog
			// 
			ClientSize = new System.Drawing.Size(399, 210);
			Controls.Add(mAllowAspNet);
			Controls.Add(label5);
			Controls.Add(label4);
			Controls.Add(mIisInstalled);
			Controls.Add(mCancel);
			Controls.Add(mOK);
			Controls.Add(label2);
			Controls.Add(label1);
			MinimizeBox = false;
			MinimumSize = new System.Drawing.Size(415, 244);
			Name = "CheckInstalledComponentsDialog";
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			Text = "Required Windows Components";
			ResumeLayout(false);
			PerformLayout();

		}

		#endregion "InitializeComponent"
	}
}
