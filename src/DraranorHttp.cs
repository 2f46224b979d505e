/*
 * Wraps HttpWebRequest so that results are delivered on Unity's main thread. Request builds the
 * request, adds user-agent and language headers, then either writes the body through
 * RequestStreamCallback or goes straight to ResponseCallback. These callbacks may run on other
 * threads; they fill response, text or bytes and errorMessage, then signal completeEvent. A
 * coroutine polls that event each frame, aborts the request once timeout seconds pass, then calls
 * onResponse and closes the response.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Globalization;
using MiniJSON;
using UnityEngine;

public class DraranorHttp {
	/// <summary>
	/// In seconds, compared against unscaled time in WaitForCompletion.
	/// </summary>
	const int DEFAULT_TIMEOUT = 20;

	private static string userAgent_;

	private HttpWebRequest request;
	private byte[] data;

	/// <summary>
	/// Set on success and, for protocol errors such as a 404, from the exception's response; it is
	/// closed right after onResponse returns, so read it inside the callback.
	/// </summary>
	public HttpWebResponse response;
	/// <summary>
	/// Left at the enum default unless a WebException was caught.
	/// </summary>
	public WebExceptionStatus webException;
	public string errorMessage;
	public byte[] bytes;
	public string text;
	public int timeout = DEFAULT_TIMEOUT;

	private EventWaitHandle completeEvent;
	public Action<DraranorHttp> onResponse;

	static string GenerateUserAgentString() {
		string appName = Application.productName.Replace(" ", "");
		string platformName = Application.platform == RuntimePlatform.IPhonePlayer ? "iOS" : Application.platform.ToString();
		// For product name "My Game" on iPhone this yields MyGame/<version> (iOS); other platforms
		// use the enum name.
		return string.Format("{0}/{1} ({2})", appName, Application.version, platformName);
	}

	private static string userAgent {
		get {
			if (string.IsNullOrEmpty(userAgent_)) {
				userAgent_ = GenerateUserAgentString();
			}
			return userAgent_;
		}
	}

	public static string DateString(DateTime dateTime) {
		// if dateTime is local timezone, convert to utc with formatting else standard tostring
		return dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime().ToString("r") : dateTime.ToString("r");
	}

	public static bool TryParseDate(string dateString, out DateTime result) {
		var culture = CultureInfo.InvariantCulture;
		// Parses the RFC 1123 form that DateString writes; AssumeUniversal plus AdjustToUniversal
		// returns a UTC-kind result.
		return DateTime.TryParseExact(dateString, "r", culture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out result);
	}

	private static void AttachHeaders(HttpWebRequest request) {
		request.UserAgent = userAgent;
		request.Headers.Add("Accept-Language", Translation.Language);
	}

	public static DraranorHttp Request(string method, string uri, string content, string contentType = null) {
		// The string is encoded as UTF-8 and the content type defaults to text/plain.
		return Request(method, uri, Encoding.UTF8.GetBytes(content), contentType != null ? contentType : "text/plain");
	}

	public static DraranorHttp Request(string method, string uri, byte[] content = null, string contentType = null) {
		HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
		request.Method = method;
		return Request(request, content, contentType);
	}

	public static DraranorHttp Request(string method, string uri, Dictionary<string, string> headers) {
		HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
		request.Method = method;
		foreach (KeyValuePair<string, string> header in headers) {
			request.Headers.Add(header.Key, header.Value);
		}
		return Request(request, null, null);
	}

	/// <summary>
	/// Accepts either a URL string (GET, or POST when content is given) or a dictionary with "uri"
	/// plus optional headers, referer, range, rangeEnd, contentType, body, method and timeout. Any
	/// other type leaves request null and throws.
	/// </summary>
	public static DraranorHttp Request(object json, byte[] content = null, string contentType = null) {
		HttpWebRequest request = null;
		int timeout = DEFAULT_TIMEOUT;

		if (json.GetType() == typeof(string)) {
			request = WebRequest.Create(json as string) as HttpWebRequest;
			request.Method = content == null ? "GET" : "POST";
		} else if (json.GetType() == typeof(Dictionary<string, object>)) {
			Dictionary<string, object> jsonDictionary = json as Dictionary<string, object>;

			request = WebRequest.Create(jsonDictionary["uri"] as string) as HttpWebRequest;

			object obj;
			if (jsonDictionary.TryGetValue("headers", out obj)) {
				foreach (KeyValuePair<string, object> headerPair in obj as Dictionary<string, object>) {
					// Values are converted with ToString, so numeric header values from parsed
					// JSON also work.
					request.Headers.Add(headerPair.Key, headerPair.Value.ToString());
				}
			}

			if (jsonDictionary.TryGetValue("referer", out obj)) {
				request.Referer = obj as string;
			}

			if (jsonDictionary.TryGetValue("range", out obj)) {
				// Range values may be any boxed number; they are converted to int.
				int start = Convert.ToInt32(obj);
				if (jsonDictionary.TryGetValue("rangeEnd", out obj)) {
					request.AddRange(start, Convert.ToInt32(obj));
				} else {
					request.AddRange(start);
				}
			}

			if (jsonDictionary.TryGetValue("contentType", out obj)) {
				contentType = obj as string;
			}

			// A string body is sent as is and any other object is serialized to JSON; an explicit
			// contentType key wins over either default.
			if (jsonDictionary.TryGetValue("body", out obj)) {
				if (obj.GetType() == typeof(string)) {
					content = Encoding.UTF8.GetBytes(obj as string);
					if (string.IsNullOrEmpty(contentType)) {
						contentType = "text/plain";
					}
				} else {
					content = Encoding.UTF8.GetBytes(Json.Serialize(obj));
					if (string.IsNullOrEmpty(contentType)) {
						contentType = "application/json";
					}
				}
			}

			if (jsonDictionary.TryGetValue("method", out obj)) {
				request.Method = obj as string;
				// An explicit GET drops any body, while other explicit methods keep it; without a
				// method key, the presence of content chooses POST.
				if (request.Method == "GET") {
					content = null;
				}
			} else {
				request.Method = content == null ? "GET" : "POST";
			}

			if (jsonDictionary.TryGetValue("timeout", out obj)) {
				timeout = Convert.ToInt32(obj);
			}
		}

		if (request == null) {
			throw new InvalidOperationException();
		}

		DraranorHttp draranorHttp = Request(request, content, contentType);
		// Set after the I/O has started, but the coroutine reads timeout on every frame, so the
		// value still applies.
		draranorHttp.timeout = timeout;

		return draranorHttp;
	}

	public static DraranorHttp Request(HttpWebRequest request, byte[] data = null, string contentType = null) {
		DraranorHttpCert.Init();
		AttachHeaders(request);

		DraranorHttp draranorHttp = new DraranorHttp();

		draranorHttp.request = request;
		// A manual-reset event stays signaled once set, so polling sees completion whenever it
		// happened.
		draranorHttp.completeEvent = new ManualResetEvent(false);

		if (data != null) {
			draranorHttp.data = data;
			request.ContentLength = data.Length;
			request.ContentType = contentType != null ? contentType : "application/binary";
			// With a body, the response is requested only after RequestStreamCallback has written
			// it.
			request.BeginGetRequestStream(new AsyncCallback(RequestStreamCallback), draranorHttp);
		} else {
			request.BeginGetResponse(new AsyncCallback(ResponseCallback), draranorHttp);
		}

		// Waiting runs as a coroutine so onResponse is invoked on the main thread.
		Global.instance.StartCoroutine(draranorHttp.WaitForCompletion());
		return draranorHttp;
	}

	IEnumerator WaitForCompletion() {
		float startTime = Time.unscaledTime;

		while (!completeEvent.WaitOne(0)) {
			if ((Time.unscaledTime - startTime) > timeout) {
				// Abort makes the pending callback fail, which records the error and sets the
				// event; until then Abort is repeated every frame.
				request.Abort();
			}
			yield return null;
		}

		completeEvent.Close();

		completeEvent = null;

		if (onResponse != null) {
			// Exceptions from onResponse are swallowed so the response below is still closed.
			try {
				onResponse(this);
			} catch (Exception) {
			}
		}

		if (response != null) {
			response.Close();
		}
	}

	static void RequestStreamCallback(IAsyncResult asyncResult) {
		DraranorHttp draranorHttp = asyncResult.AsyncState as DraranorHttp;
		try {
			using (Stream stream = draranorHttp.request.EndGetRequestStream(asyncResult)) {
				stream.Write(draranorHttp.data, 0, draranorHttp.data.Length);
				stream.Close();
				draranorHttp.data = null;
			}
			draranorHttp.request.BeginGetResponse(new System.AsyncCallback(ResponseCallback), draranorHttp);
		} catch (Exception ex) {
			draranorHttp.errorMessage = ex.Message;
			draranorHttp.completeEvent.Set();
		}
	}

	static void ResponseCallback(IAsyncResult asyncResult) {
		DraranorHttp draranorHttp = asyncResult.AsyncState as DraranorHttp;
		HttpWebResponse httpWebResponse = null;
		try {
			httpWebResponse = draranorHttp.request.EndGetResponse(asyncResult) as HttpWebResponse;
			draranorHttp.response = httpWebResponse;
		} catch (WebException ex) {
			draranorHttp.errorMessage = ex.Message;
			draranorHttp.webException = ex.Status;
			// Protocol errors keep the response for status checks, but httpWebResponse stays null,
			// so the body is not read.
			if (ex.Status == WebExceptionStatus.ProtocolError) {
				draranorHttp.response = ex.Response as HttpWebResponse;
			}
		} catch (Exception ex) {
			draranorHttp.errorMessage = ex.Message;
		}

		if (httpWebResponse != null) {
			Stream stream = null;
			try {
				stream = httpWebResponse.GetResponseStream();
				// "text/html; charset=utf-8" passes the prefix test, but "application/json;
				// charset=utf-8" fails the exact match and goes to the byte path; text is always
				// decoded as UTF-8.
				if (httpWebResponse.ContentType.StartsWith("text/") || httpWebResponse.ContentType == "application/json") {
					using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8)) {
						draranorHttp.text = streamReader.ReadToEnd();
					}
				} else if (httpWebResponse.ContentLength > 0) {
					// Reads exactly ContentLength bytes, looping because Read may return fewer,
					// and a zero read before the buffer is full counts as a truncated body; a
					// length of 0 or -1 leaves bytes null.
					byte[] buffer = new byte[httpWebResponse.ContentLength];
					int length = 0;
					while (length < buffer.Length) {
						int len = stream.Read(buffer, length, buffer.Length - length);
						if (len == 0) {
							throw new Exception("stream too short");
						}
						length += len;
					}
					draranorHttp.bytes = buffer;
				}
			} catch (Exception ex) {
				draranorHttp.errorMessage = ex.Message;
			} finally {
				if (stream != null) {
					stream.Dispose();
				}
			}
		}

		// Signaled on every path through this callback, errors included, so the coroutine always
		// finishes.
		draranorHttp.completeEvent.Set();
	}
}
