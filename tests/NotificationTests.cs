/*
 * These tests run the program with notification options and check what it reports. In the first
 * test, a local HTTP listener on a background thread collects each POSTed JSON event while the
 * build runs on the test thread. The test stops the listener before it reads the list, and both
 * threads lock the list because the receiver adds to it. The other tests check three things: a
 * build that notifies an address nobody listens on still succeeds, a cloud build writes
 * project-relative paths, and the central-instance flag publishes through a connector passed as
 * base64.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.ConsoleCatapultCompilerKit.Tests
{
	public class NotificationTests
	{
		[Fact]
		public void ACallerIsToldOfEachStepOfTheBuild()
		{
			using (var sample = new Sample())
			using (var listener = new HttpListener())
			{
				string address = "http://127.0.0.1:" + Sample.FreePort() + "/";
				var events = new List<JObject>();
				listener.Prefixes.Add(address);
				listener.Start();
				var receiver = new Thread(() =>
				{
					while (listener.IsListening)
					{
						try
						{
							// GetContext blocks until a request arrives; stopping the listener
							// makes it throw HttpListenerException, which is swallowed so that
							// IsListening ends the loop.
							HttpListenerContext context = listener.GetContext();

							if (context.Request.HttpMethod == "POST")
							{
								lock (events)
								{
									events.Add(JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()));
								}
							}

							// Every request gets a response, including non-POST ones, so the
							// sender is never left waiting.
							context.Response.Close();
						}
						catch (HttpListenerException)
						{
						}
					}
				}) { IsBackground = true };
				receiver.Start();

				// Two targets are built; the expected steps show the second one's publish failing
				// while the run still exits with 0.
				var result = sample.Run("-project", sample.Project, "-batch", "All", "-publishTarget", "-remoteAddress", address, "-buildId", "7");
				listener.Stop();

				Assert.Equal(0, result.Code);
				lock (events)
				{
					// Progress events and compile-status log events vary in number, so only the
					// build's lifecycle steps are compared in order.
					var steps = events.Select(e => (string)e["Event"]).Where(e => !e.Contains("Progress") && e != "LogCompileStatus").ToList();
					Assert.Equal(new[] { "BatchBuildStart", "TargetStart", "BuildStart", "BuildComplete", "PublishStart", "PublishComplete", "TargetComplete",
						"TargetStart", "BuildStart", "BuildComplete", "PublishStart", "PublishFailed", "TargetComplete", "BatchBuildComplete" }, steps);
					// Every event, filtered or not, must carry the id given with -buildId.
					Assert.All(events, e => Assert.Equal(7, (int)e["BuildInfo"]["Id"]));
					Assert.Contains(events, e => (string)e["Event"] == "TargetStart" && ((string)e["BuildInfo"]["Target"]).EndsWith("Web.fltar"));
					Assert.Contains(events, e => (string)e["Event"] == "LogCompileStatus" && ((string)e["Values"]["message"]).StartsWith("Generated"));
				}
			}
		}

		[Fact]
		public void ABuildSucceedsWithNobodyListening()
		{
			using (var sample = new Sample())
			{
				var result = sample.Run("-project", sample.Project, "-target", "Web", "-remoteAddress", "http://127.0.0.1:" + Sample.FreePort() + "/");

				Assert.Equal(0, result.Code);
				Assert.True(File.Exists(sample["Output/Web/Default.htm"]));
			}
		}

		[Fact]
		public void ACloudBuildShowsPathsRelativeToTheProject()
		{
			using (var sample = new Sample())
			{
				var result = sample.Run("-project", sample.Project, "-target", "Web", "-remoteServerType", "cloud", "-log");
				// A cloud build points the application's paths at the program's location for the rest of the process.
				Url.ApplicationTempPath = null;
				string log = File.ReadAllText(sample["Project/Reports/Web.fltar.mclog"]);

				Assert.Equal(0, result.Code);
				Assert.Contains("Generated Output/Web/Topics/Topic.htm", result.Out);
				Assert.Contains("Saving log to \"Project/Reports/Web.fltar.mclog\"", result.Out);
				Assert.Contains("Generated Output/Web/Default.htm", log);
				// The sample's absolute folder appearing in neither the console output nor the log
				// shows that every path was written relative to the project.
				Assert.DoesNotContain(sample.Folder, result.Out + log);
			}
		}

		[Fact]
		public void TheCentralInstancePublishesWithTheGivenConnector()
		{
			using (var sample = new Sample())
			{
				// The connector settings are a JSON string nested inside the connector JSON,
				// pointing its File directory into the sample folder.
				string settings = "{\"Properties\":{\"Directory\":\"" + sample["Connector"] + "\"},\"Secrets\":{}}";
				string connector = new JObject { ["Url"] = "localhost", ["ConnectionType"] = "File", ["Settings"] = settings }.ToString();
				GlobalVariables.IsTorbeTraCentralInstance = true;

				try
				{
					var result = sample.Run("-project", sample.Project, "-target", "Print", "-publishTarget", "-centralConnector", Convert.ToBase64String(Encoding.UTF8.GetBytes(connector)));

					Assert.Equal(0, result.Code);
					Assert.True(File.Exists(sample["Connector/Topics/Topic.htm"]));
				}
				finally
				{
					// The flag is static, so it is reset even when an assertion fails, keeping
					// later tests on the normal path.
					GlobalVariables.IsTorbeTraCentralInstance = false;
				}
			}
		}
	}
}
