// Stand-in for the game's PHP server (/gamez/<title>/<phpFolder>/*.php): an in-process HTTP server with accounts in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace GameServer {
	public class PhpGameServer {
		public const string KeyHex = "3f9a1c4e7b2d8f60a5c31e9b7d4f2a86", IvHex = "c07e4b19a2f3d5e8916b0c7a3e5f2d41";
		public const string HashSeed = "YOUR_HASH_SEED_HERE";

		public class Account {
			public string login, password, nickname, ip, countryCode;
			public int xp;
			public bool chatBanned;
			public DateTime lastLogin = DateTime.UtcNow;
		}

		public string appID = Guid.NewGuid().ToString(), region = "eu", fullGameURL, informMessage;
		public int requiredVersion;
		public HashSet<string> bannedLogins = new HashSet<string>(), bannedIPs = new HashSet<string>();
		public Dictionary<string, Account> accounts = new Dictionary<string, Account>();

		readonly string prefix;
		HttpListener listener;

		public PhpGameServer(string title, string phpFolder) { prefix = "/gamez/" + title + "/" + phpFolder + "/"; }

		public Account AddAccount(string login, string password, string nickname, int xp = 0) {
			return accounts[login] = new Account { login = login, password = password, nickname = nickname, xp = xp };
		}

		public string Start() {
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			string host = "http://127.0.0.1:" + port;
			listener = new HttpListener();
			listener.Prefixes.Add(host + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
			return host;
		}

		public void Stop() { listener?.Close(); }

		void Serve() {
			while (true) {
				HttpListenerContext c;
				try { c = listener.GetContext(); } catch { return; }
				int status = 200;
				string answer;
				try {
					string path = Uri.UnescapeDataString(c.Request.Url.AbsolutePath);
					var form = HttpUtility.ParseQueryString(new StreamReader(c.Request.InputStream).ReadToEnd());
					lock (this) answer = path.StartsWith(prefix) ? Answer(path.Substring(prefix.Length), form, c.Request.RemoteEndPoint.Address.ToString()) : null;
					if (answer == null) { status = 404; answer = "Not Found"; }
				} catch (Exception e) { status = 500; answer = e.Message; }
				byte[] body = Encoding.UTF8.GetBytes(answer);
				c.Response.StatusCode = status;
				c.Response.ContentType = "text/plain; charset=utf-8";
				c.Response.ContentLength64 = body.Length;
				c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			}
		}

		string Answer(string script, NameValueCollection f, string ip) {
			Account a;
			switch (script) {
				case "getPhotonAppIDregion.php":
					if (informMessage != null) return "inform-" + informMessage;
					return Encrypt(appID) + "~" + region + "~" + requiredVersion + (fullGameURL != null ? "~" + fullGameURL : "");
				case "playerLogin.php":
					return Login(f["formLogin"] ?? "", f["formPassword"] ?? "", f, ip);
				case "playerUpdate.php":
					if (!accounts.TryGetValue(f["login"] ?? "", out a)) return "noAccount";
					int xp = int.Parse(f["xp"]);
					if (f["hash"] != XpHash(a.xp, xp)) return "hashMismatch";
					a.xp = xp;
					return "success";
				case "getRank.php":
					if (!accounts.TryGetValue(f["loginName"] ?? "", out a)) return "0";
					return "" + (1 + accounts.Values.Count(o => o.xp > a.xp));
				case "playerSetCountryCode.php":
					if (accounts.TryGetValue(f["login"] ?? "", out a)) a.countryCode = f["countryCode"];
					return "success";
				case "log.php":
					return "success";
			}
			return null;
		}

		string Login(string login, string pass, NameValueCollection f, string ip) {
			if (informMessage != null) return "inform-" + informMessage;
			Account a;
			if (login == "Guest" && pass == "Guest" && f["requestNickname"] == "1") {
				if (bannedIPs.Contains(ip)) return "banned";
				if (accounts.TryGetValue(ip, out a)) return LoginData(a, ip);
				AddAccount(ip, ip, "Noob " + Random.Shared.Next(1000, 10000)).ip = ip;
				return "createdIPAccount";
			}
			if (login == "" || pass == "") return "missingLoginOrPass";
			if (f["guiMode"] == "newAccount") {
				string nickname = f["formNickname"] ?? "";
				if (accounts.ContainsKey(login)) return "accountAlreadyExists";
				if (accounts.Values.Any(o => o.nickname == nickname)) return "nicknameTaken";
				AddAccount(login, pass, nickname).ip = ip;
				return "createdAccount";
			}
			if (bannedLogins.Contains(login) || bannedIPs.Contains(ip)) return "banned";
			if (!accounts.TryGetValue(login, out a)) return "noAccount";
			return a.password == pass ? LoginData(a, ip) : "wrongPassword";
		}

		string LoginData(Account a, string ip) {
			int since = (int)(DateTime.UtcNow - a.lastLogin).TotalSeconds;
			a.lastLogin = DateTime.UtcNow;
			a.ip = ip;
			return JsonSerializer.Serialize(new {
				ip, a.xp, a.nickname, timeSinceLastLogin = since, a.chatBanned,
				blockedLogins = string.Join("~", bannedLogins), blockedIPs = string.Join("~", bannedIPs), useOldGameLogin = false
			});
		}

		static string Encrypt(string text) {
			using Aes aes = Aes.Create();
			aes.Key = Convert.FromHexString(KeyHex);
			return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), Convert.FromHexString(IvHex)));
		}

		// The rule of Game.savePlayerData: one seed letter per digit of curXP followed by initXP + 2 * curXP.
		public static string XpHash(int initXP, int curXP) {
			string digits = "" + curXP + (initXP + curXP * 2), hash = "";
			int val = digits[0] - '0', prev = val;
			foreach (char c in digits) {
				int cur = c - '0';
				val += cur + prev * 7 + (prev > 5 ? 1 : 0) + (cur < 5 ? 3 : 0) + cur * 13;
				val %= HashSeed.Length;
				hash += HashSeed[val];
				prev = cur;
			}
			return hash;
		}
	}
}
