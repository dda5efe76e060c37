/*
 * Wizard page for choosing the IIS web site and a server URL under it. OnDialogInit fills the site
 * list and preselects the site stored in the registry, or else the first site. It then calls
 * OnSelectedIndexChanged directly so the URL list is built for that first choice. Each later site
 * change rebuilds the URL list from that site's bindings. On moving forward, OnValidateInput
 * checks that the site still exists and writes WebSite and WebSiteUrl into the root dialog's
 * AcceptPropertyBag, which the preview page reads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.ActiveDirectoryKit;
using TELTATRO.CoreKit;
using TELTATRO.SqlKit;
using TELTATRO.CustomInstallerKit;

namespace TELTATRO.InstallFeedbackServerKit
{
	public class FeedbackServerSetupIisDialog : TELTATRO.AppKit.Dialog
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ComboBox mWebSite;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox mWebSiteUrl;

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

		#region "InitializeComponent"

		private void InitializeComponent()
		{
            this.mWebSite = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.mWebSiteUrl = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // mWebSite
            // 
            this.mWebSite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.mWebSite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mWebSite.FormattingEnabled = true;
            this.mWebSite.Location = new System.Drawing.Point(15, 42);
            this.mWebSite.Margin = new System.Windows.Forms.Padding(3, 3, 3, 12);
            this.mWebSite.Name = "mWebSite";
            this.mWebSite.Size = new System.Drawing.Size(496, 21);
            this.mWebSite.TabIndex = 9;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(398, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Please select the website that you would like the Pulse services to be installed" +
                " into:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 84);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(83, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Pulse Server Url";
            // 
            // mWebSiteUrl
            // 
            this.mWebSiteUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.mWebSiteUrl.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mWebSiteUrl.FormattingEnabled = true;
            this.mWebSiteUrl.Location = new System.Drawing.Point(15, 100);
            this.mWebSiteUrl.Margin = new System.Windows.Forms.Padding(3, 3, 3, 12);
            this.mWebSiteUrl.Name = "mWebSiteUrl";
            this.mWebSiteUrl.Size = new System.Drawing.Size(496, 21);
            this.mWebSiteUrl.TabIndex = 11;
            // 
            // FeedbackServerSetupIisDialog
            // 
            this.ClientSize = new System.Drawing.Size(523, 160);
            this.Controls.Add(this.mWebSiteUrl);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.mWebSite);
            this.Controls.Add(this.label1);
            this.MinimumSize = new System.Drawing.Size(539, 168);
            this.Name = "FeedbackServerSetupIisDialog";
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion "InitializeComponent"

		public FeedbackServerSetupIisDialog()
			: base()
		{
			InitializeComponent();
			base.HelpSystemCSHID = "TorbeTra_Pulse_Configuration_Wizard";
		}

		/// <summary>
		/// In preview mode the wizard header and buttons are left alone. Otherwise the page sets
		/// its subheading and routes Next to the page named Sql.
		/// </summary>
		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);

			if (base.PreviewMode == true) return;

			base.WizardDialog.WizardSubheading = "Select Web Site";
			base.WizardDialog.SetNextPage("Sql");
			base.WizardDialog.MakeCancelButtonCancelButton();
		}

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);

		    var webSites = IisHelpers.GetWebSites();
            base.AddList(mWebSite, webSites, true);

            // Load the current selected website from the registry
            var selectedWebSiteName = Registry.TorbeTraSharedLocalMachine.GetString("PulseServerWebSite", null);
            if (selectedWebSiteName != null)
            {
                base.SetControl(mWebSite, selectedWebSiteName);
            }
            // Else just select the first website it it exists
            else if (mWebSite.Items.Count > 0)
            {
                mWebSite.SelectedIndex = 0;
            }

            // Called directly so the URL list matches whatever site is selected at start,
            // including the site restored from the registry.
            OnSelectedIndexChanged(mWebSite);
		}

		protected override void OnValidateInput(CancelEventArgs e)
		{
			// Going back skips every check, so the user can leave this page with incomplete input.
			if (base.WizardDialog.IsGoingBack == true)
			{
				base.OnValidateInput(e);
				return;
			}

			if (base.ValidateNonEmpty(mWebSite, "Web Site") == false)
			{
				e.Cancel = true;
				return;
			}
            var webSiteName = mWebSite.Text.Trim();
            // A site name that no longer exists is passed to UA and shown as a validation error on
            // the site list instead of being saved.
            if (IisHelpers.DoesWebSiteExist(webSiteName) == false)
            {
                UA.Format("Web site does not exist: {0}", webSiteName);
                UA.ReportException();

                base.ShowValidationError( mWebSite);
                e.Cancel = true;
                return;
            }

            // The URL stays empty when nothing is selected, for example when the chosen site
            // yields no bindings.
            var webSiteUrl = string.Empty;
            if (mWebSiteUrl.SelectedIndex > -1)
            {
                webSiteUrl = mWebSiteUrl.Text.Trim();
            }

            RootDialog.AcceptPropertyBag["WebSite"] = webSiteName;
            RootDialog.AcceptPropertyBag["WebSiteUrl"] = webSiteUrl;
		    SaveToPropertyBag(RootDialog.AcceptPropertyBag);

			base.OnValidateInput(e);
		}

        /// <summary>
        /// Only a change of site matters here. The URL list is cleared and rebuilt by combining
        /// each binding's text with a fixed folder name through Url. Each NormalizedFolderPath is
        /// used as both the shown text and the value, and the first URL is then selected.
        /// </summary>
        protected override void OnSelectedIndexChanged(Control c)
        {
            base.OnSelectedIndexChanged(c);

            if (c == this.mWebSite)
            {
                var webSiteName = mWebSite.Text.Trim();
                var bindings = IisHelpers.GetWebSiteBindings(webSiteName);
                mWebSiteUrl.Items.Clear();
                foreach (var binding in bindings)
                {
                    var url = new Url(binding.ToString(), "Pulse");
                    AddList(mWebSiteUrl, url.NormalizedFolderPath, url.NormalizedFolderPath);
                }

                if (mWebSiteUrl.Items.Count > 0)
                {
                    mWebSiteUrl.SelectedIndex = 0;
                }
            }
        }
	}
}
