/*
 * Checks the component check dialog against the IIS configuration that each test resets and edits.
 * With the configuration as TestHost.ResetWindows leaves it, Run must return OK without showing
 * any form; with IIS removed, reported as version 6.0, or without metabase compatibility, the
 * dialog must show that status, stay open on OK, close with Cancel, and close with OK once the
 * original configuration is written back.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace TELTATRO.InstallFeedbackServerKit.Tests
{
	public class CheckInstalledComponentsDialogTests
	{
		[Fact]
		public void RunReturnsOkWithoutAWindowWhenIis7AndCompatibilityAreInstalled()
		{
			TestHost.ResetWindows();
			List<Form> opened = new List<Form>();
			DialogResult result = DialogResult.None;

			// The form handler records and closes any form, so a window that opens is counted by
			// Assert.Empty and Run can still return.
			TestHost.Modal(() => result = CheckInstalledComponentsDialog.Run(), form =>
			{
				opened.Add(form);
				form.Close();
			});

			Assert.Equal(DialogResult.OK, result);
			Assert.Empty(opened);
		}

		[Theory]
		[InlineData("remove", "mIisInstalled", "Not installed")]
		[InlineData("iis6", "mIisInstalled", "IIS 6 Installed")]
		[InlineData("nocompatibility", "label5", "Not installed")]
		public void TryAgainStaysOpenUntilEverythingIsInstalledAndCancelStops(string change, string label, string shown)
		{
			TestHost.ResetWindows();
			// The configuration text is read before the edit so the second Run can write it back
			// while its dialog is open.
			string seed = System.IO.File.ReadAllText(TestHost.IisConfigPath);
			TestHost.ChangeIisConfig(root =>
			{
				XElement features = root.Element("windowsFeatures");
				if (change == "remove")
					features.Remove();
				else if (change == "iis6")
					features.SetAttributeValue("iisVersion", "6.0");
				else
					features.SetAttributeValue("iis6MetabaseCompatibility", "false");
			});
			string status = null;
			// Starting at OK makes the None assertion prove that the OK click reset the dialog's
			// result.
			DialogResult afterTryAgain = DialogResult.OK;
			DialogResult cancelled = DialogResult.None;
			DialogResult retried = DialogResult.None;

			TestHost.Modal(() => cancelled = CheckInstalledComponentsDialog.Run(), form =>
			{
				status = TestHost.Find<Label>(form, label).Text;
				TestHost.Click(form, "mOK");
				// a refused close takes the dialog's result back to None; Mono leaves the form visible either way
				afterTryAgain = form.DialogResult;
				TestHost.Click(form, "mCancel");
			});
			TestHost.Modal(() => retried = CheckInstalledComponentsDialog.Run(), form =>
			{
				System.IO.File.WriteAllText(TestHost.IisConfigPath, seed);
				TestHost.Click(form, "mOK");
			});

			Assert.Equal(shown, status);
			Assert.Equal(DialogResult.None, afterTryAgain);
			Assert.Equal(DialogResult.Cancel, cancelled);
			Assert.Equal(DialogResult.OK, retried);
		}
	}
}
