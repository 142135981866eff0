// Stand-in for Unity's WWW, WWWForm and UnityWebRequest (the engine can't be had here): real HTTP, finished before they return.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		internal static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
		public bool isDone => true;
		public string error { get; }
		public byte[] bytes { get; } = new byte[0];

		/// <summary>
		/// The request finishes inside the constructor, so isDone is always true; Unity's WWW
		/// downloads in the background.
		/// </summary>
		public WWW(string url)
		{
			try
			{
				using var r = http.GetAsync(url).GetAwaiter().GetResult();
				bytes = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
				if ((int)r.StatusCode >= 400) error = (int)r.StatusCode + " " + r.ReasonPhrase;
			}
			catch (Exception e) { error = Failure(e); }
		}

		internal static string Failure(Exception e) => e is TaskCanceledException ? "Request timeout" : e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
		public void Dispose() { }
	}

	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public string text { get; internal set; } = "";
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class UnityWebRequest : IDisposable
	{
		string url;
		WWWForm form;
		public string error { get; private set; }
		public long responseCode { get; private set; }
		public DownloadHandler downloadHandler { get; } = new DownloadHandler();

		public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest { url = uri, form = formData };

		/// <summary>
		/// The POST runs to completion before this returns; in Unity the request progresses over
		/// later frames.
		/// </summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			try
			{
				using var r = WWW.http.PostAsync(url, new FormUrlEncodedContent(form?.fields ?? new List<KeyValuePair<string, string>>())).GetAwaiter().GetResult();
				responseCode = (int)r.StatusCode;
				downloadHandler.text = r.Content.ReadAsStringAsync().GetAwaiter().GetResult();
				if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + r.ReasonPhrase;
			}
			catch (Exception e) { error = WWW.Failure(e); }
			return new UnityWebRequestAsyncOperation();
		}

		public void Dispose() { }
	}
}
