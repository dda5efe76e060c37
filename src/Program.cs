/*
 * Entry point of the configuration wizard. It stops unless the installed-components check returns
 * OK. When the web site recorded in the registry still exists and its configuration file is on
 * disk, that configuration is handed to the wizard before it runs.
 */
using System;
using System.Windows.Forms;
using TELTATRO.ActiveDirectoryKit;
using TELTATRO.CoreKit;
using TELTATRO.LiveHelpServerKit;

namespace TELTATRO.InstallFeedbackServerKit
{
	static class Program
	{
		/// <summary>
		/// Windows Forms needs a single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main()
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			TELTATRO.AppKit.Application.Shared = new TELTATRO.AppKit.Application();

			if (CheckInstalledComponentsDialog.Run() != DialogResult.OK)
			{
				return;
			}

			using (FeedbackServerSetupWizardDialog wizard = new FeedbackServerSetupWizardDialog())
			{
				// hand on the configuration saved by an earlier run for the web site it went to
				string webSite = Registry.TorbeTraSharedLocalMachine.GetString("PulseServerWebSite", null);
				// The site or its file may have been removed since the earlier run. In either case
				// the wizard starts without a configuration.
				if (webSite != null && IisHelpers.DoesWebSiteExist(webSite))
				{
					FeedbackServerWebSiteConfiguration configuration = new FeedbackServerWebSiteConfiguration(webSite, "/");
					if (configuration.FilePath.DoesFileExist())
					{
						wizard.FeedbackServerWebSiteConfiguration = configuration;
					}
				}

				wizard.Run(null);
			}
		}
	}
}
