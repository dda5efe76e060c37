/*
 * Installs or removes the RabbitMQ Windows service by running the bundled service batch script
 * under the startup folder, logging each step to the ExecContext. Install runs the script's
 * "install" verb and then "start", and uninstall runs "stop" and then "remove". Install reports
 * success without running anything when a service named "RabbitMQ" already exists. A missing
 * script makes either action return false. Exceptions thrown while uninstalling are logged and
 * turned into false.
 */
using System;
using TELTATRO.CoreKit;

namespace TELTATRO.InstallFeedbackServerKit
{
	public class RabbitMQInstallerController : Controller
	{
		Url mRabbitMQServicePath;
		public Url RabbitMQServicePath
		{
			get
			{
				// The script path is built on first use and cached for later calls.
				if (mRabbitMQServicePath == null)
				{
					mRabbitMQServicePath = new Url(Url.StartupPath, "Tools\\RabbitMQ\\rabbitmq_server-3.0.1\\sbin\\rabbitmq-service.bat");
				}
				return mRabbitMQServicePath;
			}
		}


		public RabbitMQInstallerController()
			: base()
		{
		}

		public RabbitMQInstallerController(ExecContext context)
			: base(context)
		{
		}

		public bool Run()
		{
			return InstallRabbitMQ();
		}

		public bool Uninstall()
		{
			return TryUninstallRabbitMQ();
		}

		bool InstallRabbitMQ()
		{
			// A service that already exists counts as success, so running the wizard again does
			// not reinstall it.
			if (IsRabbitInstalled(ExecContext))
			{
				ExecContext.LogStandard("RabbitMQ service found");
				return true;
			}

			bool success = false;
			if (RabbitMQServicePath.DoesFileExist())
			{
				ExecContext.LogStandard("Installing RabbitMQ");
				success = ProcessHelper.RunProcess(ExecContext, RabbitMQServicePath, false, "install");
				ExecContext.LogStandard(string.Format("RabbitMQ install status: {0}", success));

				// The service is started only if installation succeeded, so the method's result is
				// the start result.
				if (success)
				{
					success = ProcessHelper.RunProcess(ExecContext, RabbitMQServicePath, false, "start");
					ExecContext.LogStandard(string.Format("RabbitMQ service start status: {0}", success));
				}
			}
			else
			{
				ExecContext.LogStandard(string.Format("RabbitMQ path not found: {0}", RabbitMQServicePath.ToFileSystemPath()));
			}

			return success;
		}

		bool TryUninstallRabbitMQ()
		{
			try
			{
				return UninstallRabbitMQ();
			}
			catch (Exception ex)
			{
				ExecContext.LogException("Error uninstalling RabbitMQ: \n\n {0}", ex.ToString());
			}

			return false;
		}

		bool UninstallRabbitMQ()
		{
			bool success = false;
			if (RabbitMQServicePath.DoesFileExist())
			{
				ExecContext.LogStandard("Uninstalling RabbitMQ");
				// The stop result is only logged, and "remove" runs whether or not the stop
				// worked. Only the remove result decides the return value.
				bool stopped = ProcessHelper.RunProcess(ExecContext, RabbitMQServicePath, false, "stop");
				ExecContext.LogStandard(string.Format("RabbitMQ service stop status: {0}", stopped));

				success = ProcessHelper.RunProcess(ExecContext, RabbitMQServicePath, false, "remove");
				ExecContext.LogStandard(string.Format("RabbitMQ uninstall status: {0}", success));
			}
			else
			{
				ExecContext.LogStandard(string.Format("RabbitMQ path not found: {0}", RabbitMQServicePath.ToFileSystemPath()));
			}

			return success;
		}

		public static bool IsRabbitInstalled(ExecContext context)
		{
			try
			{
				// A failed lookup is logged and treated as "not installed", which makes
				// InstallRabbitMQ go on to run the script.
				return WindowsServiceHelpers.DoesServiceExist("RabbitMQ");
			}
			catch (Exception ex)
			{
				context.LogException("Error looking for the RabbitMQ service: {0}", ex.Message);
			}
			return false;
		}

	}
}
