/*
 * Tests the profile, licensing, trial, auto-update, error-report and settings code against the
 * real file system and a local HTTP server. Tests that write user files first send the Mono
 * settings folders to a fresh folder through SettingsFolder.Use. Network tests run inside a
 * LocalServer, which points the profile's root URL variable at itself while it lives and answers
 * through a function the test supplies, so a test can change the reply between calls.
 * CheckForUpdates turns the update manager's callback into a blocking call that returns the count
 * the callback reported.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Caliburn.PresentationFramework.Filters;
using ICSharpCode.SharpZipLib.Zip;
using NAppUpdate.Framework;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Infrastructure.AutoUpdate;
using SolsaVels.Profiler.Client.Model;
using SolsaVels.Profiler.Client.Services;
using SolsaVels.Profiler.Client;
using Xunit;

namespace SolsaVels.Profiler.Tests
{
	public class ProfileAndLicensingTests
	{
		[Fact]
		public void Profile_translates_its_tokens_and_matches_only_its_own_licences()
		{
			var profile = Profile.Current;
			// Each [[...]] token is replaced by the profile's word for it, with "sessions" and
			// "session" coming back capitalised; the text around the tokens is kept.
			Assert.Equal("Sql Profiler: Sessions and one Session",
				profile.Translate("[[profile]] Profiler: [[sessions]] and one [[session]]"));
			Assert.Equal("no tokens here", profile.Translate("no tokens here"));

			// Only the current profile's own name matches; null, the empty string and any other
			// name are refused.
			Assert.True(profile.IsMatch(Profile.CurrentProfile));
			Assert.False(profile.IsMatch(null));
			Assert.False(profile.IsMatch(""));
			Assert.False(profile.IsMatch("Other"));
			Assert.True(Directory.Exists(Profile.SettingsDirectory));
		}

		[Fact]
		public void Each_connection_definition_builds_its_connection_and_has_a_plan_service()
		{
			foreach (var definition in Profile.Current.GetAvailableConnectionTypes())
			{
				// Each definition must have a plan service named by swapping
				// "ConnectionDefinition" for "ShowPlanService" in its type name, e.g.
				// NpgsqlConnectionDefinition gives NpgsqlShowPlanService in the QueryPlan
				// namespace.
				var serviceName = definition.GetType().Name.Replace("ConnectionDefinition", "ShowPlanService");
				Assert.NotNull(typeof(ApplicationModel).Assembly.GetType("SolsaVels.Profiler.Client.Services.QueryPlan." + serviceName));

				// No Oracle provider runs on net48 here, so only its name is checked.
				if (definition.DisplayName == "Oracle")
					continue;
				// The test checks only the build result and the connection's type and never opens
				// the connection, so no server has to listen at this address.
				var result = ConnectionBuilder.BuildConnectionFromInfo(new ConnectionInfo
				{
					ConnectionString = "Server=127.0.0.1",
					ConnectionTypeName = definition.ClassName,
					FullPathToAssembly = QueryPlanTests.ProviderAssembly(definition)
				});
				Assert.True(result.WasSuccessful, definition.ClassName + ": " + result.Error);
				Assert.IsAssignableFrom<IDbConnection>(result.Connection);
			}
		}

		[Fact]
		public void A_licence_file_of_any_content_is_refused()
		{
			// Under Mono the user's settings folder, where license.xml is looked for, follows XDG_CONFIG_HOME.
			SettingsFolder.Use("XDG_CONFIG_HOME", folder =>
			{
				// The agreement is shown at the start until it is accepted once.
				Assert.False(new LicenseAgreementPresenter(new FakeDialog()).HasAgreementBeenAccepted());
				// A fresh presenter reports acceptance afterwards, so the acceptance is read back
				// from the redirected folder and not kept in the instance.
				new LicenseAgreementPresenter(new FakeDialog()).AcceptAgreement();
				Assert.True(new LicenseAgreementPresenter(new FakeDialog()).HasAgreementBeenAccepted());

				// With no licence file in the folder, the licence is not confirmed.
				Assert.False(new LicensingModel().ConfirmLicense(false));

				// A well-formed licence for the current profile with a random id is written where
				// the model looks for it; the model still does not confirm it, stays in trial and
				// names no licensee.
				File.WriteAllText(LicensingDescription.LocalLicenseFile, "<license id='" + Guid.NewGuid() +
					"' expiration='2999-01-01T00:00:00' type='Standard' prof='" + Profile.CurrentProfile + "'><name>Anyone</name></license>");
				var licensing = new LicensingModel();
				Assert.False(licensing.ConfirmLicense(false));
				licensing.UpdateLicenseInfo();
				Assert.True(licensing.IsTrial);
				Assert.Null(licensing.LicensedTo);
			});
		}

		[Fact]
		public void Trial_registration_on_a_new_machine_writes_its_ticket_and_starts_no_trial_without_its_signature()
		{
			// Under Mono the local application data folder follows XDG_DATA_HOME.
			SettingsFolder.Use("XDG_DATA_HOME", folder =>
			{
				// The signature goes to a Windows alternate data stream, which Mono cannot open.
				Assert.IsNotType<DirectoryNotFoundException>(Record.Exception(() => InitialTrialService.StartTrial("Anyone", "anyone@example.com", "None")));
				// The ticket is written under the local data folder, in a subfolder named after
				// the profile's display name.
				Assert.True(File.Exists(Path.Combine(folder, Profile.CurrentProfileDisplayName, "TrialTicket")));
				// Without the signature, initial trial mode does not start.
				Assert.False(InitialTrialService.IsInInitialTrialMode());
			});
		}

		[Fact]
		public void Update_check_reads_the_feed_and_finds_only_a_newer_build()
		{
			var current = int.Parse(ApplicationModel.GetCurrentBuild());
			// The server's function captures this variable, so each assignment below changes the
			// next reply the server sends.
			var feed = "";
			using (new LocalServer(request => Encoding.UTF8.GetBytes(feed)))
			{
				// Configure runs after LocalServer has set the profile's root URL variable, so the
				// update feed it sets up points at the local server.
				new ProfilerAutoUpdate(null).Configure();

				// A feed one build ahead gives one update; with a current build of 120 the feed
				// names build 121 and LatestVersionNumber becomes 121.
				feed = "Latest: " + Profile.CurrentProfile + ".Profiler-Build-" + (current + 1);
				Assert.Equal(1, CheckForUpdates());
				Assert.Equal(current + 1, ((AutoUpdateFeedReader)UpdateManager.Instance.UpdateFeedReader).LatestVersionNumber);

				// A feed naming the current build gives no update.
				feed = "Latest: " + Profile.CurrentProfile + ".Profiler-Build-" + current;
				Assert.Equal(0, CheckForUpdates());
			}
		}

		private static int CheckForUpdates()
		{
			var done = new ManualResetEvent(false);
			// Starts at -2, a value neither expected count (0 or 1) takes.
			var updates = -2;
			UpdateManager.Instance.CheckForUpdateAsync(count =>
			{
				updates = count;
				done.Set();
			});
			// The callback runs on another thread, and the 30-second limit makes a hung request
			// fail the test instead of blocking it.
			Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
			return updates;
		}

		[Fact]
		public void Update_download_extracts_every_file_of_the_package()
		{
			// Random content with a fixed seed is repeatable and is compared byte for byte after
			// extraction.
			var big = new byte[300000];
			new Random(7).NextBytes(big);
			var small = Encoding.UTF8.GetBytes("extra");
			var zip = new MemoryStream();
			using (var output = new ZipOutputStream(zip))
			{
				// A directory entry followed by a file inside it checks that nested paths are
				// created during extraction.
				output.PutNextEntry(new ZipEntry("plugins/"));
				output.PutNextEntry(new ZipEntry("plugins/Extra.dll"));
				output.Write(small, 0, small.Length);
				output.PutNextEntry(new ZipEntry("Big.dll"));
				output.Write(big, 0, big.Length);
				// The config file is packed too, but the assertions below expect it not to be
				// extracted.
				output.PutNextEntry(new ZipEntry("App.exe.config"));
				output.Write(small, 0, small.Length);
			}
			var package = zip.ToArray();
			var current = int.Parse(ApplicationModel.GetCurrentBuild());
			var updateFolder = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid());
			// Addresses ending in /download get the zip; any other request gets a feed naming the
			// next build.
			using (new LocalServer(request => request.Url.AbsolutePath.EndsWith("/download")
				? package
				: Encoding.UTF8.GetBytes(Profile.CurrentProfile + ".Profiler-Build-" + (current + 1))))
			{
				new ProfilerAutoUpdate(null).Configure();
				// A fresh folder per run lets the extracted files be checked and then removed.
				UpdateManager.Instance.TempFolder = updateFolder;
				Assert.Equal(1, CheckForUpdates());

				var done = new ManualResetEvent(false);
				var prepared = false;
				UpdateManager.Instance.PrepareUpdatesAsync(success =>
				{
					prepared = success;
					done.Set();
				});
				Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
				// The manager's latest error becomes the failure message when preparation fails.
				Assert.True(prepared, Convert.ToString(UpdateManager.Instance.LatestError));
			}
			// The files are checked after the server is disposed, and the folder is deleted even
			// when a check fails.
			try
			{
				Assert.Equal(big, File.ReadAllBytes(Path.Combine(updateFolder, "Big.dll")));
				Assert.Equal(small, File.ReadAllBytes(Path.Combine(updateFolder, "plugins", "Extra.dll")));
				Assert.False(File.Exists(Path.Combine(updateFolder, "App.exe.config")));
			}
			finally
			{
				Directory.Delete(updateFolder, true);
			}
		}

		[Fact]
		public void Error_report_is_posted_to_the_error_url_and_returns_the_reply()
		{
			var received = new List<string>();
			using (new LocalServer(request =>
			{
				// Records method, path and body of each request so the assertions can inspect what
				// was posted.
				received.Add(request.HttpMethod + " " + request.Url.AbsolutePath + " " + new StreamReader(request.InputStream).ReadToEnd());
				return Encoding.UTF8.GetBytes("report-17");
			}))
			{
				var userId = Guid.NewGuid();
				// ReportError returns the server's reply body as the report id.
				var id = new ErrorReporter().ReportError(userId, new InvalidOperationException("it broke"));

				Assert.Equal("report-17", id);
				var request = Assert.Single(received);
				// ErrorUrl is read while the server runs, so its path lies under the local
				// server's root.
				Assert.StartsWith("POST " + new Uri(Profile.Current.ErrorUrl).AbsolutePath + " ", request);
				// The trailing "&" shows UserId is a form field followed by further fields.
				Assert.Contains("UserId=" + userId + "&", request);
				Assert.Contains(WebUtility.UrlEncode("it broke"), request);
			}
		}

		/// <summary>
		/// ShowDialog returns whatever Result holds, null unless set; no view is ever shown.
		/// </summary>
		private sealed class FakeDialog : IDialogWindow
		{
			public bool? Result;
			public object DataContext { get; set; }
			public string Title { get; set; }
			public bool? ShowDialog() { return Result; }
			public void Close(bool dialogResult) { }
			public void Dispose() { }
		}

		[Fact]
		public void Settings_dialog_saves_only_a_confirmed_edit_and_the_next_start_reads_it()
		{
			// Under Mono the user's settings folder follows XDG_CONFIG_HOME, so the test keeps its file apart.
			SettingsFolder.Use("XDG_CONFIG_HOME", folder =>
			{
				var settings = new UserSettings();
				settings.Configuration.EnsureIsValid();
				// A false result acts as a cancelled dialog: none of the edits below may reach the
				// settings object or the disk.
				var cancelled = new SettingsPresenter(new FakeDialog { Result = false }, settings);
				cancelled.AutoUpdate = true;
				cancelled.AddNamespace("Cancelled.Namespace");
				cancelled.MaxNumberOfJoinsPerStatement = 99;
				cancelled.ShowDialog();
				Assert.False(settings.AutoUpdate);
				Assert.DoesNotContain("Cancelled.Namespace", settings.Configuration.InfrastructureNamespaces);
				Assert.NotEqual(99, settings.Configuration.MaxNumberOfJoinsPerStatement);
				// Passes when the folder is missing or holds no files at all, in any subfolder.
				Assert.False(Directory.Exists(folder) && Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Any());

				var confirmed = new SettingsPresenter(new FakeDialog { Result = true }, settings);
				confirmed.AutoUpdate = true;
				confirmed.AddNamespace("Confirmed.Namespace");
				confirmed.MaxNumberOfJoinsPerStatement = 99;
				confirmed.ShowDialog();

				// ReadBack loads the settings from the redirected folder as the next start would.
				var nextStart = SettingsFolder.ReadBack();
				Assert.True(nextStart.AutoUpdate);
				Assert.Contains("Confirmed.Namespace", nextStart.Configuration.InfrastructureNamespaces);
				Assert.Equal(99, nextStart.Configuration.MaxNumberOfJoinsPerStatement);
			});
		}

		[Fact]
		public void Settings_dialog_refuses_an_empty_or_repeated_namespace()
		{
			var settings = new UserSettings();
			settings.Configuration.EnsureIsValid();
			var presenter = new SettingsPresenter(new FakeDialog(), settings);
			// The Preview attribute on AddNamespace names its guard method, so the guard is found
			// by reflection instead of by a fixed name.
			var guard = typeof(SettingsPresenter).GetMethod("AddNamespace").GetCustomAttribute<PreviewAttribute>().MethodName;
			Func<string, bool> canAdd = ns => (bool)typeof(SettingsPresenter).GetMethod(guard).Invoke(presenter, new object[] { ns });

			// Null and empty names are refused, a new one is allowed, and once added the same name
			// is refused.
			Assert.False(canAdd(null));
			Assert.False(canAdd(""));
			Assert.True(canAdd("My.Data"));
			presenter.AddNamespace("My.Data");
			Assert.False(canAdd("My.Data"));
		}

		/// <summary>
		/// An HTTP server on 127.0.0.1 that answers every request through the given function. While
		/// it runs, the profile's web addresses point at it.
		/// </summary>
		private sealed class LocalServer : IDisposable
		{
			private readonly HttpListener listener = new HttpListener();
			private readonly Func<HttpListenerRequest, byte[]> respond;

			/// <summary>
			/// Binding a TcpListener to port 0 gets a free port from the system; the probe is
			/// stopped so HttpListener can take that port.
			/// </summary>
			public LocalServer(Func<HttpListenerRequest, byte[]> respond)
			{
				this.respond = respond;
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				var root = "http://127.0.0.1:" + port + "/";
				listener.Prefixes.Add(root);
				listener.Start();
				// Only one BeginGetContext is pending at a time; OnRequest queues the next one.
				listener.BeginGetContext(OnRequest, null);
				// The profile's web addresses are built from this root with "sql" appended.
				Environment.SetEnvironmentVariable(Profile.RootUrlVariable, root + "sql");
			}

			/// <summary>
			/// Answers on a pool thread, with no thread of its own left waiting (Mono's test host
			/// crashes when it has to abort one as it unloads).
			/// </summary>
			private void OnRequest(IAsyncResult result)
			{
				HttpListenerContext context;
				try
				{
					// The next request is queued before this one is answered, so a second request
					// is not missed; once Close has run, EndGetContext throws and the callback
					// returns without queuing another.
					context = listener.EndGetContext(result);
					listener.BeginGetContext(OnRequest, null);
				}
				catch (Exception)
				{
					return;
				}
				// The test's function runs on the pool thread and its bytes become the whole
				// response body.
				var body = respond(context.Request);
				// A kept-alive connection left open crashes the test host as well.
				context.Response.KeepAlive = false;
				// The length is set before the body is written.
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}

			public void Dispose()
			{
				// The variable is cleared before the listener closes, so later code builds its
				// addresses from the profile's own root again.
				Environment.SetEnvironmentVariable(Profile.RootUrlVariable, null);
				listener.Close();
			}
		}
	}
}
