/*
 * Sends an HTTP GET or POST on a background task through asyncManager. It reads the whole response
 * body and queues the callback with the status code and body text on the main thread. For POST,
 * bodyDic is sent as a JSON body. The Request overloads retry once after a ServerTimeout. One
 * passes the code through and the other reduces it to a success flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using GalraLin.Internal;
using GalraLin.SDK;

namespace GalraLin.Common
{
	internal sealed class NZWWW
	{
		public enum NZHttpMethod
		{
			Get,
			Post
		}

		public static void	_Request(string url, NZHttpMethod method, Dictionary<string, string> headerDic, Dictionary<string, object> bodyDic, Action<int, string> callback)
		{
			NZDebug.Verbose("NZWWW::Request - " + url);

			NZCore.instance.asyncManager.RunAsync(() =>
			{
				try
				{
					WebRequest conn = WebRequest.Create(url);
					// A null Proxy skips proxy lookup. The 2000 ms Timeout covers both
					// GetRequestStream and GetResponse.
					conn.Proxy = null;
					conn.Timeout = 2000;

					if (headerDic != null)
					{
						foreach (var header in headerDic)
						{
							// Content-Type is a restricted header that the Headers collection
							// rejects, so it goes through the property. For POST it is overwritten
							// with application/json below.
							if (header.Key == "Content-Type") conn.ContentType = header.Value;
							else  conn.Headers[header.Key] = header.Value;
						}
					}

					if (method == NZHttpMethod.Get) conn.Method = "GET"; 
					else if (method == NZHttpMethod.Post)
					{
						conn.Method = "POST";
						// A null bodyDic is sent as the text "null". If serializing fails and
						// returns null, GetBytes throws and the outer catch reports Failure.
						var json = NZJson.ObjectToJson(bodyDic);
						var buffer = Encoding.UTF8.GetBytes(json);
						conn.ContentType = "application/json";
						conn.ContentLength = buffer.Length;

						NZDebug.Verbose(json);

						using (var os = conn.GetRequestStream())
						{
							os.Write(buffer, 0, buffer.Length);
						}
					}

					using (var response = (HttpWebResponse)conn.GetResponse())
					{
						try
						{
							// When ContentLength is -1 (unknown), allocating that size throws and
							// the 6 KB buffer stays. The unknown-length branch below then replaces
							// it with the full copied stream.
							byte[] buffer = new byte[6 * 1024];
							try
							{
								buffer = new byte[response.ContentLength];	
							}
							catch (Exception){}
							
							using (var stream = response.GetResponseStream())
							{
								int length = (int)response.ContentLength;
								if (length < 0)
								{
									using (var memory = new MemoryStream())
									{
										stream.CopyTo(memory);
										buffer = memory.ToArray();
									}
								}
								else
								{
									int total = 0;
									while (total < length)
									{
										int read = stream.Read(buffer, total, length - total);
										// If the stream ends before length bytes arrive, the loop
										// stops. The unread tail of the buffer stays zero and
										// decodes as NUL characters.
										if (read <= 0) break;
										total += read;
									}
								}

								// Callbacks always run on the main thread, through the async
								// manager. The status is read now, before the response is closed.
								int statusCode = (int)response.StatusCode;
								NZCore.instance.asyncManager.QueueOnMainThread(() =>
								{
									callback(statusCode, Encoding.UTF8.GetString(buffer));
								});
							}
						}
						finally
						{
							if (response != null) response.Close();
						}
					}
				}
				catch (Exception e)
				{
					NZDebug.Exception(e);
					// NZResult's codes stand for an unknown error, a timeout and a connect failure.
					// A real HTTP error response gives its own status code.
					int errCode = NZResult.NZResultCode.Failure;
					if (e is WebException)
					{
						var webException = e as WebException;
						// GetResponse throws WebException for HTTP error statuses, so a 404
						// reaches the callback as 404 with e.Message instead of the response body.
						if (webException.Response is HttpWebResponse) errCode = (int)((HttpWebResponse)webException.Response).StatusCode;
						else if (webException.Status == WebExceptionStatus.Timeout) errCode = NZResult.NZResultCode.ServerTimeout;
						else if (webException.Status == WebExceptionStatus.ConnectFailure) errCode = NZResult.NZResultCode.NetworkFailure;
						// An error response is closed once its status is read.
						if (webException.Response != null) webException.Response.Close();
					}
					NZCore.instance.asyncManager.QueueOnMainThread(() =>
					{
						callback(errCode, e.Message);
					});
				}
			});
		}

		public static void	Request(string url, NZHttpMethod method, Dictionary<string, string> headerDic, Dictionary<string, object> bodyDic, Action<bool, string> callback)
		{
			// Retries exactly once after a ServerTimeout. The second result is final even if it
			// times out again. The flag is true only when the code equals NZResultCode.Success.
			_Request(url, method, headerDic, bodyDic, (int code, string body) =>
			{
				if (code == NZResult.NZResultCode.ServerTimeout)
				{
					NZWWW._Request(url, method, headerDic, bodyDic, (int code2, string body2) => {
						callback(code2 == NZResult.NZResultCode.Success, body2);
					});
				}
				else
					callback(code == NZResult.NZResultCode.Success, body);
			});
		}

		/// <summary>
		/// Uses the same single retry after a ServerTimeout, but passes the raw code through
		/// unchanged.
		/// </summary>
		public static void	Request(string url, NZHttpMethod method, Dictionary<string, string> headerDic, Dictionary<string, object> bodyDic, Action<int, string> callback)
		{
			_Request(url, method, headerDic, bodyDic, (int code, string body) =>
			{
				if (code == NZResult.NZResultCode.ServerTimeout)
				{
					NZWWW._Request(url, method, headerDic, bodyDic, (int code2, string body2) => {
						callback(code2, body2);
					});
				}
				else
					callback(code, body);
			});
		}
	}
}
