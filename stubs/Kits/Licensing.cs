// Stands in for the maker's LicensingKit and ConsoleLicensingKit libraries and their licence server, which always refuses.
using System;
using System.Threading.Tasks;
using TELTATRO.CoreKit;

namespace TELTATRO.LicensingKit
{
	public interface ILicenseApplication
	{
		void ShutdownLicenseController();
	}

	public static class PluginLicenseController
	{
		public static void ReleaseHeldSessions()
		{
		}
	}
}

namespace TELTATRO.ConsoleLicensingKit
{
	/// <summary>
	/// The licence server here refuses every request: no key, file, argument, setting or date
	/// passes <see cref="CheckLicense"/>, and activation and deactivation fail.
	/// </summary>
	public class ConsoleLicensingWrapper
	{
		public const int LicenseRefusedCode = 2008;
		private const string RefusedMessage = "The licence server refused the request for {0}.";

		private readonly string mProductTitle;
		private readonly RaiseCodedExceptionHandler mHandler;

		public ConsoleLicensingWrapper(ExecContext logContext, Brand productBrand, string regRoot, string product, string company, string productTitle,
			DateTime applicationReleaseDate, string keyVersion, int trialVersion, int trialLength,
			EventHandler sessionTimeoutHandler, RaiseCodedExceptionHandler handler, Url publicKey = null, Url dataFilePath = null)
		{
			mProductTitle = productTitle;
			mHandler = handler;
		}

		public virtual void CheckLicense()
		{
			mHandler(RefusedMessage, LicenseRefusedCode, mProductTitle);
		}

		public Task<int> ActivateConnector(string connectorName)
		{
			return Refuse();
		}

		public Task<int> DeactivateConnector(string connectorName)
		{
			return Refuse();
		}

		public Task<int> ActivateAll()
		{
			return Refuse();
		}

		public Task<int> DeactivateAll()
		{
			return Refuse();
		}

		public void ShutdownLicenseController()
		{
		}

		private Task<int> Refuse()
		{
			Console.Error.WriteLine(RefusedMessage, mProductTitle);
			return Task.FromResult(LicenseRefusedCode);
		}
	}
}
