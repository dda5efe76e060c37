using System;
using System.IO;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.InstallFeedbackServerKit.Tests
{
	public class MvcInstallerControllerTests
	{
		[Fact]
		public void RunLogsMissingInstallersAndGoesOnAndSkipsAnInstalledMvc()
		{
			string root = TestHost.ResetWindows();
			string programFiles = GlobalVariables.Is64BitMachine ? "ProgramFiles(x86)" : "ProgramFiles";
			Environment.SetEnvironmentVariable(programFiles, Path.Combine(root, "Program Files"));
			string mvc2 = Path.Combine(root, "Program Files", "Microsoft ASP.NET", "ASP.NET MVC 2", "Assemblies");
			Directory.CreateDirectory(mvc2);
			File.WriteAllText(Path.Combine(mvc2, "System.Web.Mvc.dll"), string.Empty);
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
