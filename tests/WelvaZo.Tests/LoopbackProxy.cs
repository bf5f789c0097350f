/*
 * Points the process-wide default proxies of HttpClient and WebRequest at a loopback listener, and
 * puts the previous proxies back on Dispose. A background task accepts one connection at a time,
 * reads a single chunk of the request, records its first line and answers with Connection: close.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace WelvaZo.Tests
{
	// A web proxy on 127.0.0.1 for HttpClient and WebRequest that notes the first line of each request and answers
	// it with mBody (403 when null), so nothing leaves the machine.
	internal sealed class LoopbackProxy : IDisposable
	{
		private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
		/// <summary>
		/// Field initialisers run before the constructor body, so these hold the proxies that were
		/// in place before the constructor replaces them.
		/// </summary>
		private readonly IWebProxy mSaved = HttpClient.DefaultProxy;
		private readonly IWebProxy mSavedWebRequest = WebRequest.DefaultWebProxy;
		public string mBody;
		public string mRequests = "";

		public LoopbackProxy()
		{
			mListener.Start();
			HttpClient.DefaultProxy = WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)mListener.LocalEndpoint).Port);
			Task.Run(() =>
			{
				try
				{
					while (true)
					{
						// The loop ends when Dispose stops the listener and the waiting accept
						// throws.
						using (TcpClient lClient = mListener.AcceptTcpClient())
						{
							NetworkStream lStream = lClient.GetStream();
							byte[] lBuf = new byte[8192];
							int lLen = lStream.Read(lBuf, 0, lBuf.Length);
							lock (this)
							{
								mRequests += System.Text.Encoding.ASCII.GetString(lBuf, 0, lLen).Split('\r')[0] + "\n";
							}
							byte[] lBody = System.Text.Encoding.UTF8.GetBytes(mBody ?? "");
							byte[] lHead = System.Text.Encoding.ASCII.GetBytes((mBody == null ? "HTTP/1.1 403 Forbidden" : "HTTP/1.1 200 OK") + "\r\nContent-Type: text/xml\r\nContent-Length: " + lBody.Length + "\r\nConnection: close\r\n\r\n");
							lStream.Write(lHead, 0, lHead.Length);
							lStream.Write(lBody, 0, lBody.Length);
						}
					}
				}
				catch (Exception)
				{
				}
			});
		}

		public void Dispose()
		{
			HttpClient.DefaultProxy = mSaved;
			WebRequest.DefaultWebProxy = mSavedWebRequest;
			mListener.Stop();
		}
	}
}
