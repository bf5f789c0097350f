/*
 * Serves each request from a background thread by calling the given function, which may set the
 * status or headers on the response and returns the body. The path and query of every request are
 * recorded in Requests, and Dispose ends the serving thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace WelvaZo.Tests
{
	/// <summary>
	/// A small web server on 127.0.0.1 answering with a function of the request.
	/// </summary>
	public sealed class LoopbackServer : IDisposable
	{
		private readonly HttpListener mListener = new HttpListener();
		private readonly Func<HttpListenerRequest, HttpListenerResponse, byte[]> mAnswer;

		public LoopbackServer(Func<HttpListenerRequest, HttpListenerResponse, byte[]> aAnswer)
		{
			mAnswer = aAnswer;
			// Ports start at 18000 plus the process id modulo 1000 and step by 7, so id 4321 tries
			// 18321, then 18328. A port in use makes Start throw, and the prefixes are cleared
			// before the next port is tried.
			for (int lPort = 18000 + Environment.ProcessId % 1000; ; lPort += 7)
			{
				try
				{
					mListener.Prefixes.Clear();
					mListener.Prefixes.Add("http://127.0.0.1:" + lPort + "/");
					mListener.Start();
					Url = "http://127.0.0.1:" + lPort + "/";
					break;
				}
				catch (HttpListenerException)
				{
				}
			}
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public string Url { get; }

		/// <summary>
		/// Lock on the list itself when reading it while requests are being served.
		/// </summary>
		public List<string> Requests { get; } = new List<string>();

		private void Serve()
		{
			while (mListener.IsListening)
			{
				HttpListenerContext lContext;
				try
				{
					lContext = mListener.GetContext();
				}
				catch (Exception)
				{
					// GetContext throws once Dispose closes the listener, which ends this thread.
					return;
				}
				lock (Requests)
				{
					Requests.Add(lContext.Request.Url.PathAndQuery);
				}
				byte[] lBody = mAnswer(lContext.Request, lContext.Response);
				lContext.Response.OutputStream.Write(lBody, 0, lBody.Length);
				lContext.Response.Close();
			}
		}

		public void Dispose()
		{
			mListener.Close();
		}
	}
}
