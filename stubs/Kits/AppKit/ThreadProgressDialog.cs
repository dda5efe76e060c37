// Stand-in for the maker's TELTATRO.AppKit (ThreadProgressDialog): only the members this project calls.
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// Runs BackgroundJob on a thread behind a modal progress window: OK when the job ended,
	/// Cancel when the user cancelled.
	/// </summary>
	public class ThreadProgressDialog : Dialog
	{
		Thread mThread;

		public event EventHandler BackgroundJob;

		public ThreadProgressDialog()
		{
			InitializeComponent();
			AssureLocalizedStrings();
		}

		public bool AbortBackgroundThreadOnCancel
		{
			get;
			set;
		}

		public void AssureLocalizedStrings()
		{
			Text = "Please wait";
			mLabel.Text = "Working, please wait...";
			mCancel.Text = "Cancel";
		}

		protected override void OnDialogVisible(EventArgs e)
		{
			base.OnDialogVisible(e);
			mThread = new Thread(RunBackgroundJob);
			mThread.IsBackground = true;
			mThread.Start();
		}

		protected override void OnCancelDialog(CancelEventArgs e)
		{
			base.OnCancelDialog(e);
			if (AbortBackgroundThreadOnCancel && mThread != null && mThread.IsAlive)
			{
				mThread.Abort();
			}
		}

		void RunBackgroundJob()
		{
			try
			{
				if (BackgroundJob != null)
				{
					BackgroundJob(this, EventArgs.Empty);
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
				return;
			}
			try
			{
				BeginInvoke(new MethodInvoker(OnBackgroundJobDone));
			}
			catch (InvalidOperationException)
			{
				// the window is gone: the user cancelled
			}
		}

		void OnBackgroundJobDone()
		{
			if (Visible && DialogResult == DialogResult.None)
			{
				CloseDialog(DialogResult.OK);
			}
		}

		#region Component Designer generated code

		Label mLabel;
		ProgressBar mProgress;
		Button mCancel;

		void InitializeComponent()
		{
			this.mLabel = new System.Windows.Forms.Label();
			this.mProgress = new System.Windows.Forms.ProgressBar();
			this.mCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// mLabel
			// 
			this.mLabel.Location = new System.Drawing.Point(12, 12);
			this.mLabel.Name = "mLabel";
			this.mLabel.Size = new System.Drawing.Size(336, 18);
			// 
			// mProgress
			// 
			this.mProgress.Location = new System.Drawing.Point(12, 36);
			this.mProgress.MarqueeAnimationSpeed = 30;
			this.mProgress.Name = "mProgress";
			this.mProgress.Size = new System.Drawing.Size(336, 20);
			this.mProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			// 
			// mCancel
			// 
			this.mCancel.Location = new System.Drawing.Point(268, 66);
			this.mCancel.Name = "mCancel";
			this.mCancel.Size = new System.Drawing.Size(80, 24);
			// 
			// ThreadProgressDialog
			// 
			this.ClientSize = new System.Drawing.Size(360, 100);
			this.ControlBox = false;
			this.Controls.Add(this.mCancel);
			this.Controls.Add(this.mProgress);
			this.Controls.Add(this.mLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ThreadProgressDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
