// Stand-in for the maker's TELTATRO.AppKit (WizardDialog): only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// Hosts named pages with Back, Next, Finish and Cancel. Next validates the current page and goes
	/// to the page it named with SetNextPage; Back walks the page history.
	/// </summary>
	public class WizardDialog : Dialog
	{
		readonly Dictionary<string, Dialog> mPages = new Dictionary<string, Dialog>();
		readonly Stack<string> mHistory = new Stack<string>();
		string mFirstPage;
		string mCurrentPageName;
		Dialog mCurrentPage;
		string mNextPage;
		string mFinishAction;
		bool mIsGoingBack;

		public WizardDialog()
		{
			InitializeComponent();
		}

		#region Properties

		public string WizardHeading
		{
			get { return mHeading.Text; }
			set { mHeading.Text = value; }
		}

		public string WizardSubheading
		{
			get { return mSubheading.Text; }
			set { mSubheading.Text = value; }
		}

		public string FinishAction
		{
			get { return mFinishAction; }
			set
			{
				mFinishAction = value;
				mFinish.Enabled = value != null;
			}
		}

		public bool IsGoingBack
		{
			get { return mIsGoingBack; }
		}

		public Button NextButton
		{
			get { return mNext; }
		}

		public CheckBox ShowCheckBox
		{
			get { return mShowCheckBox; }
		}

		#endregion

		#region Public Methods

		public void AddPage(Dialog page, string pageName)
		{
			page.WizardDialog = this;
			page.TopLevel = false;
			page.FormBorderStyle = FormBorderStyle.None;
			page.MinimumSize = Size.Empty;
			page.Dock = DockStyle.Fill;
			page.Visible = false;
			mPagePanel.Controls.Add(page);
			mPages.Add(pageName, page);
			if (mFirstPage == null)
			{
				mFirstPage = pageName;
			}
		}

		public void SetNextPage(string pageName)
		{
			mNextPage = pageName;
			mNext.Enabled = pageName != null;
		}

		public void SelectPage(string pageName)
		{
			Dialog page = mPages[pageName];
			if (mCurrentPage != null && mCurrentPage != page)
			{
				mCurrentPage.Visible = false;
			}
			mCurrentPageName = pageName;
			mCurrentPage = page;
			mNextPage = null;

			page.InitDialog();
			page.Visible = true;
			page.ActivateDialog();
			OnUpdateUI(null);
			page.ShowDialogVisible();
		}

		public void MakeCancelButtonCancelButton()
		{
			CancelButton = mCancel;
		}

		public void ClearPageHistory()
		{
			mHistory.Clear();
			mBack.Enabled = false;
		}

		public virtual void OnValidatePageInput(Dialog sender, CancelEventArgs e)
		{
		}

		#endregion

		#region Overrides

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);
			if (mFirstPage != null)
			{
				SelectPage(mFirstPage);
			}
		}

		protected override bool OnControlClicked(Control c)
		{
			if (c == mNext)
			{
				GoNext();
				return true;
			}
			if (c == mBack)
			{
				GoBack();
				return true;
			}
			if (c == mFinish)
			{
				CloseDialog(DialogResult.OK);
				return true;
			}
			return base.OnControlClicked(c);
		}

		protected override void OnUpdateUI(Control c)
		{
			base.OnUpdateUI(c);
			mBack.Enabled = mHistory.Count > 0;
			mNext.Enabled = mNextPage != null;
			mFinish.Enabled = mFinishAction != null;
			if (mCurrentPage != null)
			{
				mCurrentPage.UpdateUI(c);
			}
		}

		#endregion

		#region Private Methods

		void GoNext()
		{
			if (mNextPage == null)
			{
				return;
			}
			mIsGoingBack = false;
			if (ValidatePage())
			{
				mHistory.Push(mCurrentPageName);
				SelectPage(mNextPage);
			}
		}

		void GoBack()
		{
			if (mHistory.Count == 0)
			{
				return;
			}
			mIsGoingBack = true;
			try
			{
				if (ValidatePage())
				{
					SelectPage(mHistory.Pop());
				}
			}
			finally
			{
				mIsGoingBack = false;
			}
		}

		bool ValidatePage()
		{
			CancelEventArgs e = new CancelEventArgs();
			mCurrentPage.ValidateInput(e);
			if (!e.Cancel)
			{
				OnValidatePageInput(mCurrentPage, e);
			}
			return !e.Cancel;
		}

		#endregion

		#region Component Designer generated code

		Panel mHeaderPanel;
		Label mHeading;
		Label mSubheading;
		Panel mPagePanel;
		Panel mButtonPanel;
		CheckBox mShowCheckBox;
		Button mBack;
		Button mNext;
		Button mFinish;
		Button mCancel;

		void InitializeComponent()
		{
			this.mHeaderPanel = new System.Windows.Forms.Panel();
			this.mHeading = new System.Windows.Forms.Label();
			this.mSubheading = new System.Windows.Forms.Label();
			this.mPagePanel = new System.Windows.Forms.Panel();
			this.mButtonPanel = new System.Windows.Forms.Panel();
			this.mShowCheckBox = new System.Windows.Forms.CheckBox();
			this.mBack = new System.Windows.Forms.Button();
			this.mNext = new System.Windows.Forms.Button();
			this.mFinish = new System.Windows.Forms.Button();
			this.mCancel = new System.Windows.Forms.Button();
			this.mHeaderPanel.SuspendLayout();
			this.mButtonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mHeaderPanel
			// 
			this.mHeaderPanel.BackColor = System.Drawing.Color.White;
			this.mHeaderPanel.Controls.Add(this.mSubheading);
			this.mHeaderPanel.Controls.Add(this.mHeading);
			this.mHeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.mHeaderPanel.Name = "mHeaderPanel";
			this.mHeaderPanel.Size = new System.Drawing.Size(544, 58);
			// 
			// mHeading
			// 
			this.mHeading.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.mHeading.Location = new System.Drawing.Point(12, 9);
			this.mHeading.Name = "mHeading";
			this.mHeading.Size = new System.Drawing.Size(520, 20);
			// 
			// mSubheading
			// 
			this.mSubheading.Location = new System.Drawing.Point(24, 32);
			this.mSubheading.Name = "mSubheading";
			this.mSubheading.Size = new System.Drawing.Size(508, 18);
			// 
			// mPagePanel
			// 
			this.mPagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mPagePanel.Name = "mPagePanel";
			// 
			// mButtonPanel
			// 
			this.mButtonPanel.Controls.Add(this.mShowCheckBox);
			this.mButtonPanel.Controls.Add(this.mBack);
			this.mButtonPanel.Controls.Add(this.mNext);
			this.mButtonPanel.Controls.Add(this.mFinish);
			this.mButtonPanel.Controls.Add(this.mCancel);
			this.mButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.mButtonPanel.Name = "mButtonPanel";
			this.mButtonPanel.Size = new System.Drawing.Size(544, 44);
			// 
			// mShowCheckBox
			// 
			this.mShowCheckBox.AutoSize = true;
			this.mShowCheckBox.Location = new System.Drawing.Point(12, 14);
			this.mShowCheckBox.Name = "mShowCheckBox";
			this.mShowCheckBox.Text = "Show this wizard next time";
			// 
			// mBack
			// 
			this.mBack.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.mBack.Location = new System.Drawing.Point(200, 10);
			this.mBack.Name = "mBack";
			this.mBack.Size = new System.Drawing.Size(80, 24);
			this.mBack.Text = "< Back";
			// 
			// mNext
			// 
			this.mNext.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.mNext.Location = new System.Drawing.Point(284, 10);
			this.mNext.Name = "mNext";
			this.mNext.Size = new System.Drawing.Size(80, 24);
			this.mNext.Text = "Next >";
			// 
			// mFinish
			// 
			this.mFinish.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.mFinish.Enabled = false;
			this.mFinish.Location = new System.Drawing.Point(370, 10);
			this.mFinish.Name = "mFinish";
			this.mFinish.Size = new System.Drawing.Size(80, 24);
			this.mFinish.Text = "Finish";
			// 
			// mCancel
			// 
			this.mCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.mCancel.Location = new System.Drawing.Point(456, 10);
			this.mCancel.Name = "mCancel";
			this.mCancel.Size = new System.Drawing.Size(80, 24);
			this.mCancel.Text = "Cancel";
			// 
			// WizardDialog
			// 
			this.AcceptButton = this.mFinish;
			this.ClientSize = new System.Drawing.Size(544, 500);
			this.Controls.Add(this.mPagePanel);
			this.Controls.Add(this.mButtonPanel);
			this.Controls.Add(this.mHeaderPanel);
			this.MinimumSize = new System.Drawing.Size(560, 538);
			this.Name = "WizardDialog";
			this.mHeaderPanel.ResumeLayout(false);
			this.mButtonPanel.ResumeLayout(false);
			this.mButtonPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
