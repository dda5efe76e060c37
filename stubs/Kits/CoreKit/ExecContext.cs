// Stand-in for the maker's TELTATRO.CoreKit (ExecContext, Controller): only the members this project calls.
using System;
using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// Carries the log, progress and status of a running job to whoever shows them.
	/// </summary>
	public class ExecContext
	{
		readonly List<string> mMessages = new List<string>();
		int mProgress;
		int mProgressMaximum;
		string mStatus = string.Empty;

		public event Action<string> MessageLogged;
		public event EventHandler ProgressChanged;

		public List<string> Messages
		{
			get { lock (mMessages) { return new List<string>(mMessages); } }
		}

		public int Progress
		{
			get { return mProgress; }
		}

		public int ProgressMaximum
		{
			get { return mProgressMaximum; }
		}

		public string Status
		{
			get { return mStatus; }
		}

		public Exception LastException
		{
			get;
			set;
		}

		public void LogStandard(string message)
		{
			Log(message);
		}

		public void LogException(string format, params object[] args)
		{
			Log("Error: " + (args.Length == 0 ? format : string.Format(format, args)));
		}

		public void SetProgress(int value, int maximum)
		{
			mProgressMaximum = maximum;
			mProgress = Math.Min(value, maximum);
			OnProgressChanged();
		}

		public void IncProgress(int step)
		{
			mProgress = Math.Min(mProgress + step, mProgressMaximum);
			OnProgressChanged();
		}

		public void SetStatus(string status)
		{
			mStatus = status;
			Log(status);
			OnProgressChanged();
		}

		void Log(string message)
		{
			lock (mMessages)
			{
				mMessages.Add(message);
			}
			MessageLogged?.Invoke(message);
		}

		void OnProgressChanged()
		{
			ProgressChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	public class Controller
	{
		readonly ExecContext mExecContext;

		public Controller()
			: this(new ExecContext())
		{
		}

		public Controller(ExecContext context)
		{
			mExecContext = context;
		}

		public ExecContext ExecContext
		{
			get { return mExecContext; }
		}
	}
}
