// Stand-in for Unity's WWW and WWWForm: a real HTTP request (System.Net.Http) run in the background, waited for
// as a yield instruction; the form is sent url-encoded.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Posts the form's url-encoded fields on a background task and finishes once the request
	/// completes, keeping a non-success status code and reason, or the exception's message, as
	/// error.
	/// </summary>
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient client = new HttpClient();
		volatile bool done;
		string failure;

		public WWW(string url, WWWForm form)
		{
			ByteArrayContent content = new ByteArrayContent(form.data);
			content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			Send(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
		}

		public bool isDone { get { return done; } }
		public string error { get { return done ? failure : null; } }
		public override bool keepWaiting { get { return !done; } }

		void Send(HttpRequestMessage request)
		{
			Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage response = await client.SendAsync(request))
						if (!response.IsSuccessStatusCode)
							failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				catch (Exception e)
				{
					failure = e.InnerException != null ? e.InnerException.Message : e.Message;
				}
				done = true;
			});
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public byte[] data
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> f in fields)
					sb.Append(sb.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value ?? ""));
				return Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
	}
}
