/*
 * Sends an exception report as a form-encoded POST to the profile's error URL and returns the
 * server's reply as text. The build, the assembly's file version info and the exception text go
 * into one Error value, next to the user id and machine, user, OS, processor and working-set
 * figures. Network failures surface as exceptions from GetRequestStream or GetResponse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using SolsaVels.Profiler.BackEnd.Profiles;
using SolsaVels.Profiler.Client.Model;

namespace SolsaVels.Profiler.Client.Services
{
	public class ErrorReporter
	{
	    /// <summary>
	    /// Read once when the reporter is created, so this instance doesn't see later changes to
	    /// Profile.Current.
	    /// </summary>
	    private string baseUrl = Profile.Current.ErrorUrl;

		public string ReportError(Guid userId, Exception e)
		{
            var currentProcess = Process.GetCurrentProcess();
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(typeof(ErrorReporter).Assembly.Location);
			var error = string.Format("Build: {0}{1}{2}{1}{3}", ApplicationModel.GetCurrentBuild(), Environment.NewLine, fileVersionInfo, e);
			var values = new Dictionary<string, string>
			{
                {"UserId", userId.ToString()},
                {"Error", error},
                {"MachineName", Environment.MachineName},
                {"ProcessorCount", Environment.ProcessorCount.ToString()},
                {"UserName", Environment.UserName},
                {"OperationSystem", Environment.OSVersion.ToString()},
                {"WorkingSet", currentProcess.WorkingSet64.ToString()},
			};

			var writer = new StringWriter();

			// Only values are URL-encoded; keys are written as they are, and every pair ends with
			// '&', including the last.
			foreach (var kvp in values)
			{
				writer.Write(kvp.Key);
				writer.Write("=");
				writer.Write(WebUtility.UrlEncode(kvp.Value));
				writer.Write("&");
			}

			var body = writer.GetStringBuilder().ToString();

			var request = (HttpWebRequest)WebRequest.Create(baseUrl);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
		    using (var streamWriter = new StreamWriter(request.GetRequestStream()))
		    {
		        streamWriter.Write(body);
		        streamWriter.Flush();
		    }
		    using (var response = request.GetResponse())
		    {
		        // Reads the whole response body to the end and returns it as the result.
		        return new StreamReader(response.GetResponseStream()).ReadToEnd();
		    }
		}
	}
}
