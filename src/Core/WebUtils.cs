using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace WelvaZo.Core
{
	/// <summary>
	/// URL helpers and a blocking HTTP download.
	/// </summary>
	public static class WebUtils
	{
		// Success is another name for OK
		public enum DownloadResult { OK, Success = OK, FailUnauthorized, FailRequestTimeout, FailOther }

		public enum ServiceType { UNKNOWN, HTTP, HTTPS }

		public static string GetInternetSessionAgent()
		{
			return "WelvaZo/" + typeof(WebUtils).Assembly.GetName().Version;
		}

		public static TimeSpan MillisecondToRequestTimeout(int aTimeoutMS)
		{
			return aTimeoutMS > 0 ? TimeSpan.FromMilliseconds(aTimeoutMS) : System.Threading.Timeout.InfiniteTimeSpan;
		}

		/// <summary>
		/// Downloads aURL into aFilename; the file is removed again on any failure. Credentials are
		/// sent as basic authentication when a user name is given.
		/// </summary>
		public static DownloadResult DownloadFile(string aURL, string aFilename, int aTimeoutMS, string aUserName, string aPassword)
		{
			DownloadResult lResult = DownloadResult.FailOther;
			try
			{
				using (HttpClient lClient = CreateClient(aTimeoutMS, aUserName, aPassword))
				using (HttpResponseMessage lResponse = lClient.GetAsync(aURL).GetAwaiter().GetResult())
				{
					if (lResponse.StatusCode == HttpStatusCode.Unauthorized || lResponse.StatusCode == HttpStatusCode.Forbidden)
						lResult = DownloadResult.FailUnauthorized;
					else if (lResponse.StatusCode == HttpStatusCode.RequestTimeout || lResponse.StatusCode == HttpStatusCode.GatewayTimeout)
						lResult = DownloadResult.FailRequestTimeout;
					else if (lResponse.IsSuccessStatusCode)
					{
						FileSysUtils.CreateDirectory(FileSysUtils.GetFilePath(aFilename));
						using (FileStream lStream = new FileStream(aFilename, FileMode.Create, FileAccess.Write))
							lResponse.Content.CopyToAsync(lStream).GetAwaiter().GetResult();
						lResult = DownloadResult.OK;
					}
				}
			}
			catch (TaskCanceledException)
			{
				lResult = DownloadResult.FailRequestTimeout;
			}
			catch (Exception e)
			{
				exc.LogMessage(Configuration.LogLevel.Debug, "Download failed: " + e.Message);
			}

			if (lResult != DownloadResult.OK)
				FileSysUtils.DeleteFile(aFilename);
			return lResult;
		}

		/// <summary>
		/// True when the server answers a plain request with 401 (needs a login).
		/// </summary>
		public static bool IsAuthorizationRequired(string aURL)
		{
			try
			{
				using (HttpClient lClient = CreateClient(10000, "", ""))
				using (HttpResponseMessage lResponse = lClient.GetAsync(aURL, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult())
					return lResponse.StatusCode == HttpStatusCode.Unauthorized;
			}
			catch
			{
			}
			return false;
		}

		public static bool IsURL(string aStr)
		{
			Uri lUri;
			return Uri.TryCreate(aStr, UriKind.Absolute, out lUri) && (lUri.Scheme == Uri.UriSchemeHttp || lUri.Scheme == Uri.UriSchemeHttps);
		}

		/// <summary>
		/// Splits an http(s) URL; aPath is the path with any query, e.g. "/wms?x=1". The port is the
		/// scheme default when none is given.
		/// </summary>
		public static bool ParseURL(string aURL, ref ServiceType aService, ref string aServer, ref string aPath, ref ushort aPort)
		{
			Uri lUri;
			if (String.IsNullOrEmpty(aURL) || !Uri.TryCreate(aURL.Trim(), UriKind.Absolute, out lUri) || String.IsNullOrEmpty(lUri.Host))
				return false;
			if (lUri.Scheme == Uri.UriSchemeHttp)
				aService = ServiceType.HTTP;
			else if (lUri.Scheme == Uri.UriSchemeHttps)
				aService = ServiceType.HTTPS;
			else
				return false;
			aServer = lUri.Host;
			aPort = (ushort)lUri.Port;
			aPath = lUri.PathAndQuery;
			return true;
		}

		/// <summary>
		/// Appends the pairs as a query, with '?' or '&amp;' as the URL needs. Values go in as given,
		/// so a service name such as "WMS&amp;map=x" carries its extra parameters along.
		/// </summary>
		public static string BuildURL(string aURL, AttrValueList aParams)
		{
			StringBuilder lURL = new StringBuilder(aURL);
			char lSep = aURL.IndexOf('?') >= 0 ? '&' : '?';
			if (aURL.EndsWith("?") || aURL.EndsWith("&"))
				lSep = '\0';
			foreach (AttrValue lParam in aParams)
			{
				if (lSep != '\0')
					lURL.Append(lSep);
				lURL.Append(lParam.Name).Append('=').Append(lParam.Value ?? "");
				lSep = '&';
			}
			return lURL.ToString();
		}

		/// <summary>
		/// Splits "name?a=1&amp;b=2" (or "name&amp;a=1"): aStr keeps the name, the pairs are
		/// returned.
		/// </summary>
		public static AttrValueList ParseParamValue(ref string aStr)
		{
			AttrValueList lList = new AttrValueList();
			int lPos = aStr.IndexOfAny(new char[] { '?', '&' });
			if (lPos < 0)
				return lList;
			string lParams = aStr.Substring(lPos + 1);
			aStr = aStr.Substring(0, lPos);
			foreach (string lPair in lParams.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int lEq = lPair.IndexOf('=');
				if (lEq < 0)
					lList.Add(Uri.UnescapeDataString(lPair), "", true);
				else
					lList.Add(Uri.UnescapeDataString(lPair.Substring(0, lEq)), Uri.UnescapeDataString(lPair.Substring(lEq + 1)), true);
			}
			return lList;
		}

		/// <summary>
		/// The URL without user information, for messages and file names.
		/// </summary>
		public static string ScrubURL(string aURL)
		{
			Uri lUri;
			if (!Uri.TryCreate(aURL ?? "", UriKind.Absolute, out lUri))
				return aURL ?? "";
			return lUri.GetComponents(UriComponents.HttpRequestUrl, UriFormat.UriEscaped);
		}

		private static HttpClient CreateClient(int aTimeoutMS, string aUserName, string aPassword)
		{
			HttpClient lClient = new HttpClient();
			lClient.Timeout = MillisecondToRequestTimeout(aTimeoutMS);
			lClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", GetInternetSessionAgent());
			if (!String.IsNullOrEmpty(aUserName))
				lClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
					Convert.ToBase64String(Encoding.UTF8.GetBytes(aUserName + ":" + aPassword)));
			return lClient;
		}
	}
}
