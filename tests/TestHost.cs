using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;

namespace TELTATRO.InstallFeedbackServerKit.Tests
{
	/// <summary>
	/// A fresh Windows stand-in for each test, and a hand for the modal windows that a job opens.
	/// </summary>
	static class TestHost
	{
		/// <summary>
		/// Points this process at a new copy of the Windows folder stand-in, empties the registry keys the jobs use,
		/// and removes the web.config files an earlier install wrote into the Pulse folder beside the program.
		/// </summary>
		public static string ResetWindows()
		{
			// This folder is deleted first so that files from an earlier test's install cannot
			// satisfy this test's checks.
			string payload = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pulse");
			if (Directory.Exists(payload))
			{
				Directory.Delete(payload, true);
			}
			// Each call gets its own folder, so a copy from an earlier test is never reused.
			string root = Path.Combine(Path.GetTempPath(), "pulse-test-" + Guid.NewGuid().ToString("N"));
			CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Windows"), Path.Combine(root, "Windows"));
			// IisConfigPath and InstallMvc read these variables, so they follow the new copy.
			Environment.SetEnvironmentVariable("SystemRoot", Path.Combine(root, "Windows"));
			Environment.SetEnvironmentVariable("SystemDrive", root);
			Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(root, "Program Files"));
			Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(root, "Program Files (x86)"));
			// With false, a key that is already missing is not an error.
			Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TorbeTra", false);
			Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services", false);
			return root;
		}

		/// <summary>
		/// The SQL Server stand-in's administrator login, as README gives it.
		/// </summary>
		public const string SqlServer = "localhost", SqlUser = "sa", SqlPassword = "Pulse-Sql1";

		public static List<object[]> Sql(string database, string sql)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = SqlServer;
			builder.UserID = SqlUser;
			builder.Password = SqlPassword;
			// Pooling is off so that no pooled connection keeps a database in use after this call
			// returns.
			builder.Pooling = false;
			if (database != null)
			{
				builder.InitialCatalog = database;
			}
			List<object[]> rows = new List<object[]>();
			using (SqlConnection connection = new SqlConnection(builder.ToString()))
			{
				connection.Open();
				using (SqlDataReader reader = new SqlCommand(sql, connection).ExecuteReader())
				{
					while (reader.Read())
					{
						// GetValues fills as many columns as the array holds; sized to FieldCount,
						// it takes the whole row. NULL columns come back as DBNull.Value.
						object[] row = new object[reader.FieldCount];
						reader.GetValues(row);
						rows.Add(row);
					}
				}
			}
			return rows;
		}

		public static string IisConfigPath
		{
			get { return Path.Combine(Environment.GetEnvironmentVariable("SystemRoot"), "system32", "inetsrv", "config", "applicationHost.config"); }
		}

		/// <summary>
		/// Lays the assembly that tells ASP.NET MVC of that version is installed.
		/// </summary>
		public static void InstallMvc(int version)
		{
			// On a 64-bit machine the MVC folder is placed under ProgramFiles(x86).
			string programFiles = Environment.GetEnvironmentVariable(TELTATRO.CoreKit.GlobalVariables.Is64BitMachine ? "ProgramFiles(x86)" : "ProgramFiles");
			string folder = Path.Combine(programFiles, "Microsoft ASP.NET", "ASP.NET MVC " + version, "Assemblies");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "System.Web.Mvc.dll"), string.Empty);
		}

		public static void ChangeIisConfig(Action<XElement> change)
		{
			XDocument config = XDocument.Load(IisConfigPath);
			change(config.Root);
			config.Save(IisConfigPath);
		}

		/// <summary>
		/// Runs open, which shows a modal window, and calls answer once for each modal window that opens meanwhile,
		/// from the message loop. A failed answer closes the window and fails the test.
		/// </summary>
		public static void Modal(Action open, Action<Form> answer)
		{
			HashSet<Form> answered = new HashSet<Form>();
			Exception failure = null;
			Stopwatch clock = Stopwatch.StartNew();
			// A Windows Forms timer ticks from the message loop, which keeps running inside each
			// modal window's own loop.
			using (Timer timer = new Timer())
			{
				timer.Interval = 50;
				timer.Tick += delegate
				{
					foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
					{
						// After 90 seconds every open form is closed so that the modal call in
						// open returns; the timeout is then rethrown.
						if (clock.Elapsed > TimeSpan.FromSeconds(90))
						{
							failure = failure ?? new TimeoutException("A window stayed open: " + form.Text);
							form.Close();
						}
						else if (form.Modal && form.Visible && answered.Add(form))
						{
							// BeginInvoke lets the tick return before answer runs, so answer may
							// open further modal windows.
							form.BeginInvoke(new MethodInvoker(delegate
							{
								try
								{
									answer(form);
								}
								catch (Exception ex)
								{
									// Only the first failure is kept.
									failure = failure ?? ex;
									form.Close();
								}
							}));
						}
					}
				};
				timer.Start();
				open();
			}
			if (failure != null)
			{
				// This rethrows with the original stack trace.
				ExceptionDispatchInfo.Capture(failure).Throw();
			}
		}

		/// <summary>
		/// The text of a message box, or null for any other window.
		/// </summary>
		public static string MessageText(Form form)
		{
			// The message box form keeps its text in a private field of this name; other forms
			// lack the field, so the result is null.
			FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return text == null ? null : (string)text.GetValue(form);
		}

		/// <summary>
		/// Answers each message box by closing it, and keeps its text in messages; lets progress windows run;
		/// hands other windows to answer.
		/// </summary>
		public static Action<Form> Answer(List<string> messages, Action<Form> answer)
		{
			return delegate(Form form)
			{
				string message = MessageText(form);
				// Progress windows get no answer and are not closed here.
				if (form is TELTATRO.AppKit.ThreadProgressDialog)
				{
					return;
				}
				if (message == null)
				{
					answer(form);
					return;
				}
				messages.Add(message);
				form.Close();
			};
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			// Single throws unless exactly one control of that name exists anywhere below parent,
			// so a name reused across pages fails the test.
			return (T)parent.Controls.Find(name, true).Single();
		}

		public static void Click(Control parent, string name)
		{
			Control c = parent.Controls.Find(name, true).Single();
			if (c is RadioButton)
			{
				((RadioButton)c).PerformClick();
			}
			else
			{
				((Button)c).PerformClick();
			}
		}

		static void CopyFolder(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source))
			{
				// The target folder is new, so Copy without overwrite never meets an existing
				// file.
				File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
			}
			foreach (string folder in Directory.GetDirectories(source))
			{
				CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
			}
		}
	}
}
