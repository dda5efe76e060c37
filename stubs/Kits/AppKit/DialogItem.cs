// Stand-in for the maker's TELTATRO.AppKit (DialogItem, DialogItemList, DialogPropertyPath, UA, Application):
// only the members this project calls.
using System.Collections.Generic;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// A list entry: the value the dialog works with and the text it shows.
	/// </summary>
	public class DialogItem
	{
		public DialogItem(object value, string text)
		{
			Value = value;
			Text = text;
		}

		public object Value
		{
			get;
			private set;
		}

		public string Text
		{
			get;
			private set;
		}

		public override string ToString()
		{
			return Text;
		}
	}

	public class DialogItemList : List<DialogItem>
	{
		public void Add(object value, string text)
		{
			Add(new DialogItem(value, text));
		}
	}

	public static class DialogPropertyPath
	{
		public const char Delimiter = '/';
	}

	/// <summary>
	/// User alerts: message boxes.
	/// </summary>
	public static class UA
	{
		static string msMessage = string.Empty;

		public static void Format(string format, params object[] args)
		{
			msMessage = string.Format(format, args);
		}

		public static void ReportException()
		{
			ReportException(msMessage);
		}

		public static void ReportException(string message)
		{
			MessageBox.Show(message, "TorbeTra Pulse", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public static void ConfirmOK(string message)
		{
			MessageBox.Show(message, "TorbeTra Pulse", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}

	public class Application
	{
		public static Application Shared
		{
			get;
			set;
		}
	}
}
