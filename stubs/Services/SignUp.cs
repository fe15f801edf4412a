// Stands in for the community mailing-list sign-up service that CommunityRegistration posts to
// (http://community.example/subscribe/post): an HTTP server that takes the url-encoded form, keeps each
// subscriber (EMAIL, FNAME) and answers 200, or 400 when the form has no EMAIL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Services
{
	public class SignUp
	{
		readonly TcpListener listener;
		public readonly List<KeyValuePair<string, string>> Subscribers = new List<KeyValuePair<string, string>>();

		public SignUp(int port) { listener = TcpListener.Create(port); }

		public void Start() { Lobby.Accept(listener, Serve); }

		void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					StreamReader reader = new StreamReader(stream, Encoding.ASCII);
					string[] request = reader.ReadLine().Split(' ');
					int length = 0;
					string header;
					while (!string.IsNullOrEmpty(header = reader.ReadLine()))
						if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
							length = int.Parse(header.Substring(15).Trim());
					// Content-Length counts bytes, and the ASCII reader yields one char per byte,
					// so reading that many chars takes exactly the body; with no Content-Length
					// header the body is empty and the form has no entries.
					char[] body = new char[length];
					for (int read = 0; read < length; )
						read += reader.Read(body, read, length - read);
					Dictionary<string, string> form = new Dictionary<string, string>();
					foreach (string pair in new string(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
					{
						string[] kv = pair.Split('=', 2);
						form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
					}
					string status = "404 Not Found";
					if (request[0] == "POST" && request[1].StartsWith("/subscribe/post"))
					{
						string email, name;
						if (form.TryGetValue("EMAIL", out email) && email.Length > 0)
						{
							form.TryGetValue("FNAME", out name);
							lock (Subscribers) Subscribers.Add(new KeyValuePair<string, string>(email, name));
							Console.WriteLine("Sign-up: subscribed " + email);
							status = "200 OK";
						}
						else
							status = "400 Bad Request";
					}
					byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
					stream.Write(reply, 0, reply.Length);
				}
				catch (Exception e) { Console.WriteLine("Sign-up: bad request: " + e.Message); }
			}
		}
	}
}
