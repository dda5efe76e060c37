/*
 * Runs the MVC installer step after ResetWindows with only the MVC 2 assembly laid, and checks
 * that it returns true, finds MVC 2, leaves MVC 3 absent and logs that the MVC 3 installer path
 * was not found.
 */
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.InstallFeedbackServerKit.Tests
{
	public class MvcInstallerControllerTests
	{
		[Fact]
		public void RunLogsMissingInstallersAndGoesOnAndSkipsAnInstalledMvc()
		{
			TestHost.ResetWindows();
			TestHost.InstallMvc(2);
			ExecContext context = new ExecContext();

			bool result = new MvcInstallerController(context).Run();

			Assert.True(result);
			Assert.True(MvcInstallerController.IsMvc2Installed());
			Assert.False(MvcInstallerController.IsMvc3Installed());
			Assert.Contains("MVC 2 found", context.Messages);
			Assert.Contains(context.Messages, m => m.StartsWith("MVC 3 installer path not found: ") && m.EndsWith("aspnetmvc3.msi"));
		}
	}
}
