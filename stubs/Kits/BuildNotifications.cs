// Stands in for the build notification service's client: each notification is one JSON HTTP POST to the address.
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;

namespace Service.BuildNotifications.Client
{
	public interface IBuildNotificationClient : IDisposable
	{
		Task<bool> TryOpenAsync();
		Task<bool> PingAsync();
		Task CloseAsync();
		Task BuildStartAsync(IBuildInfo info);
		Task BuildCompleteAsync(IBuildInfo info, string outputPath, int warnings, int errors, int ignoredWarnings);
		Task BuildFailedAsync(IBuildInfo info, string outputPath, int warnings, int errors, int ignoredWarnings);
		Task PublishStartAsync(IBuildInfo info);
		Task PublishCompleteAsync(IBuildInfo info);
		Task PublishFailedAsync(IBuildInfo info);
		Task BatchBuildStartAsync(IBuildInfo info);
		Task BatchBuildCompleteAsync(IBuildInfo info);
		Task TargetStartAsync(IBuildInfo info);
		Task TargetCompleteAsync(IBuildInfo info);
		Task IncProgressAsync(IBuildInfo info, int d);
		Task IncProgress2Async(IBuildInfo info, int d);
		Task SetProgressAsync(IBuildInfo info, int value, int max);
		Task SetProgress2Async(IBuildInfo info, int value, int max);
		Task LogAsync(IBuildInfo info, LogEntry entry, LogMessageType type);
		Task LogCompileStatusAsync(IBuildInfo info, string message, LogMessageType type);
	}

	/// <summary>
	/// Posts <c>{"Event": name, "BuildInfo": {…}, "Values": {…}}</c> to the address; the event is
	/// the notifier's name without "Async".
	/// </summary>
	public class BuildNotificationWcfClient : IBuildNotificationClient
	{
		private readonly string mAddress;
		private readonly HttpClient mClient = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };

		public BuildNotificationWcfClient(string address)
		{
			mAddress = address;
		}

		public Task<bool> TryOpenAsync()
		{
			return PingAsync();
		}

		/// <summary>
		/// Whether anything answers at the address; never throws.
		/// </summary>
		public async Task<bool> PingAsync()
		{
			try
			{
				using (await mClient.GetAsync(mAddress))
				{
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public Task CloseAsync()
		{
			return Task.CompletedTask;
		}

		public void Dispose()
		{
			mClient.Dispose();
		}

		#region /// Notifiers ///

		public Task BuildStartAsync(IBuildInfo info) => PostAsync(info, null);
		public Task BuildCompleteAsync(IBuildInfo info, string outputPath, int warnings, int errors, int ignoredWarnings) => PostAsync(info, new { outputPath, warnings, errors, ignoredWarnings });
		public Task BuildFailedAsync(IBuildInfo info, string outputPath, int warnings, int errors, int ignoredWarnings) => PostAsync(info, new { outputPath, warnings, errors, ignoredWarnings });
		public Task PublishStartAsync(IBuildInfo info) => PostAsync(info, null);
		public Task PublishCompleteAsync(IBuildInfo info) => PostAsync(info, null);
		public Task PublishFailedAsync(IBuildInfo info) => PostAsync(info, null);
		public Task BatchBuildStartAsync(IBuildInfo info) => PostAsync(info, null);
		public Task BatchBuildCompleteAsync(IBuildInfo info) => PostAsync(info, null);
		public Task TargetStartAsync(IBuildInfo info) => PostAsync(info, null);
		public Task TargetCompleteAsync(IBuildInfo info) => PostAsync(info, null);
		public Task IncProgressAsync(IBuildInfo info, int d) => PostAsync(info, new { d });
		public Task IncProgress2Async(IBuildInfo info, int d) => PostAsync(info, new { d });
		public Task SetProgressAsync(IBuildInfo info, int value, int max) => PostAsync(info, new { value, max });
		public Task SetProgress2Async(IBuildInfo info, int value, int max) => PostAsync(info, new { value, max });
		public Task LogAsync(IBuildInfo info, LogEntry entry, LogMessageType type) => PostAsync(info, new { entry, type });
		public Task LogCompileStatusAsync(IBuildInfo info, string message, LogMessageType type) => PostAsync(info, new { message, type });

		#endregion

		private async Task PostAsync(IBuildInfo info, object values, [CallerMemberName] string notifier = null)
		{
			string json = JsonConvert.SerializeObject(new { Event = notifier.Replace("Async", ""), BuildInfo = info, Values = values });

			using (var response = await mClient.PostAsync(mAddress, new StringContent(json, Encoding.UTF8, "application/json")))
			{
				response.EnsureSuccessStatusCode();
			}
		}
	}
}
