// Stand-in of the game's map, update and news servers (not the real ones): serves and stores what the game's online code asks for, from a data folder, over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace StandInServer
{
	/// <summary>
	/// The data folder:
	///   maps/*.cw3        the maps served; a map put there by hand is listed from the next map list on
	///   index.xml         the server's record of each map (id in upload order, GUID = MD5 of the file,
	///                     title, author, e-mail, description, upload time, downloads, rating, topic)
	///   thumbnails/GUID   each map's preview image (uploads keep theirs; other maps get a plain one)
	///   scores/GUID.txt   scores of a map, one per line: user TAB group TAB score TAB ticks
	///   news.txt          the news line
	///   refused.txt       MD5 hashes of game keys whose map list and uploads are refused
	///   ratings.txt, reports.txt   what was received, one record per line
	/// Answers: "0" for success, "2 message" to refuse, as the game expects.
	/// </summary>
	public class MapServer
	{
		/// <summary>
		/// Absolute path, resolved once in the constructor against the working directory; every
		/// file access below combines it with a fixed subfolder or file name.
		/// </summary>
		private readonly string dataDir;
		private readonly HttpListener listener = new HttpListener();
		private Thread thread;
		/// <summary>
		/// Handle takes this lock around each Answer call, so requests run on pool threads but read
		/// and rewrite index.xml, the score files and the log files one at a time.
		/// </summary>
		private readonly object sync = new object();

		/// <summary>
		/// Sent back by currentversion.php after "VER="; as a public field it can be changed while
		/// the server runs.
		/// </summary>
		public string Version = "2.12";
		public int Port { get; private set; }

		/// <summary>
		/// Creates the three subfolders, which does nothing for folders that already exist, but
		/// binds no port; nothing is served until Start.
		/// </summary>
		public MapServer(string dataDir, int port)
		{
			this.dataDir = Path.GetFullPath(dataDir);
			Port = port;
			Directory.CreateDirectory(Path.Combine(this.dataDir, "maps"));
			Directory.CreateDirectory(Path.Combine(this.dataDir, "thumbnails"));
			Directory.CreateDirectory(Path.Combine(this.dataDir, "scores"));
		}

		public string Url
		{
			get { return "http://127.0.0.1:" + Port; }
		}

		/// <summary>
		/// The listener is started before the thread exists, so a request sent right after Start
		/// returns waits in the listener's queue until Run picks it up.
		/// </summary>
		public void Start()
		{
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Stopping the listener makes the blocked GetContext in Run throw, which ends that thread;
		/// exceptions from stopping or closing are swallowed.
		/// </summary>
		public void Stop()
		{
			try
			{
				listener.Stop();
				listener.Close();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// A port nothing listens on right now.
		/// </summary>
		public static int FreePort()
		{
			// Port 0 lets the operating system pick an unused loopback port, which is read back
			// and released; it is only known to be free at the moment of the call.
			System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		private void Run()
		{
			// Requests are accepted one at a time here and handed to the thread pool, so a slow
			// request does not hold up accepting the next; the first exception from GetContext, as
			// after Stop, ends the loop.
			while (true)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				// ctx is declared inside the loop, so each queued item captures its own context
				// rather than one variable shared by all iterations.
				ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
			}
		}

		/// <summary>
		/// A null from Answer means an unknown page and gives 404 with an empty body; any exception
		/// gives 500 with "2 Server error.", still in the refusal format of the other answers.
		/// </summary>
		private void Handle(HttpListenerContext ctx)
		{
			byte[] answer;
			string contentType = "text/plain";
			try
			{
				byte[] body;
				using (MemoryStream ms = new MemoryStream())
				{
					ctx.Request.InputStream.CopyTo(ms);
					body = ms.ToArray();
				}
				// AbsolutePath leaves out the query string, so handlers only see parameters sent
				// in the request body.
				string path = ctx.Request.Url.AbsolutePath;
				lock (sync)
				{
					answer = Answer(path, body, ref contentType);
				}
				if (answer == null)
				{
					ctx.Response.StatusCode = 404;
					answer = new byte[0];
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				ctx.Response.StatusCode = 500;
				answer = Encoding.ASCII.GetBytes("2 Server error.");
			}
			// Writing has its own try, so a client that has gone away loses only its answer;
			// contentType is text/plain unless Answer changed it through the ref argument.
			try
			{
				ctx.Response.ContentType = contentType;
				ctx.Response.ContentLength64 = answer.Length;
				ctx.Response.OutputStream.Write(answer, 0, answer.Length);
				ctx.Response.OutputStream.Close();
			}
			catch (Exception)
			{
			}
		}

		private byte[] Answer(string path, byte[] body, ref string contentType)
		{
			// Only the text after the last slash picks the handler: "/a/b/news.php" and
			// "/news.php" both give "news.php".
			string page = path.Substring(path.LastIndexOf('/') + 1);
			Dictionary<string, string> form;
			switch (page)
			{
				// The query field chooses the answer: the map list is gzip-compressed, thumbnails
				// and maps are raw bytes, scores are UTF-8 text; a missing or unknown query gets a
				// "2" refusal with status 200.
				case "queryMaps.php":
					form = ParseForm(body);
					string query = Get(form, "query");
					if (query == "maplist")
					{
						contentType = "application/x-gzip";
						return MapList(Get(form, "hash"));
					}
					if (query == "thumbnail")
					{
						contentType = "application/octet-stream";
						return Thumbnail(Get(form, "guid"));
					}
					if (query == "map")
					{
						contentType = "application/octet-stream";
						return MapFile(Get(form, "guid"));
					}
					if (query == "scores")
					{
						return Encoding.UTF8.GetBytes(Scores(Get(form, "guid")));
					}
					return Encoding.ASCII.GetBytes("2 Unknown query.");
				case "submitRating.php":
					form = ParseForm(body);
					// Each rating is appended as the time in sortable "s" format, a tab, then
					// ratingdata as received.
					AppendLine("ratings.txt", DateTime.UtcNow.ToString("s") + "\t" + Get(form, "ratingdata"));
					return Encoding.ASCII.GetBytes("0");
				case "reportMap.php":
					form = ParseForm(body);
					// Only reason goes through OneLine, so tabs and line breaks in it cannot split
					// the one-line, tab-separated record.
					AppendLine("reports.txt", DateTime.UtcNow.ToString("s") + "\t" + Get(form, "guid") + "\t" + Get(form, "key") + "\t" + Get(form, "user") + "\t" + Get(form, "group") + "\t" + OneLine(Get(form, "reason")));
					return Encoding.ASCII.GetBytes("0");
				case "uploadmap.php":
					return Encoding.UTF8.GetBytes(Upload(body));
				case "currentversion.php":
					return Encoding.ASCII.GetBytes("VER=" + Version);
				case "news.php":
					// A missing news.txt gives an empty body with status 200, not 404.
					string news = Path.Combine(dataDir, "news.txt");
					return File.Exists(news) ? File.ReadAllBytes(news) : new byte[0];
			}
			return null;
		}

		// ----- the map list -----

		private class MapRecord
		{
			/// <summary>
			/// The fields match the map element of index.xml one to one; the defaults matter only
			/// for records made by Index or Upload, since ReadIndex sets every field. rating and
			/// topic are kept as text and passed on unchanged.
			/// </summary>
			public int id;
			public string file;
			public string guid;
			public long ts;
			public string title = string.Empty;
			public string author = string.Empty;
			public string email = string.Empty;
			public string desc = string.Empty;
			public int width;
			public int height;
			public int downloads;
			public string rating = "0";
			public int numRatings;
			public string topic = "0";
		}

		private List<MapRecord> ReadIndex()
		{
			// A missing index.xml gives an empty list; a record whose numeric element is missing
			// gives "" to int.Parse, which throws, and Handle turns that into a 500.
			List<MapRecord> list = new List<MapRecord>();
			string file = Path.Combine(dataDir, "index.xml");
			if (!File.Exists(file))
			{
				return list;
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlNode n in doc.SelectNodes("/index/map"))
			{
				MapRecord r = new MapRecord();
				r.id = int.Parse(Text(n, "id"), CultureInfo.InvariantCulture);
				r.file = Text(n, "file");
				r.guid = Text(n, "guid");
				r.ts = long.Parse(Text(n, "ts"), CultureInfo.InvariantCulture);
				r.title = Text(n, "title");
				r.author = Text(n, "author");
				r.email = Text(n, "email");
				r.desc = Text(n, "desc");
				r.width = int.Parse(Text(n, "width"), CultureInfo.InvariantCulture);
				r.height = int.Parse(Text(n, "height"), CultureInfo.InvariantCulture);
				r.downloads = int.Parse(Text(n, "downloads"), CultureInfo.InvariantCulture);
				r.rating = Text(n, "rating");
				r.numRatings = int.Parse(Text(n, "numRatings"), CultureInfo.InvariantCulture);
				r.topic = Text(n, "topic");
				list.Add(r);
			}
			return list;
		}

		private void WriteIndex(List<MapRecord> list)
		{
			// The whole file is rewritten from the list each time, in list order: existing records
			// first, then those added by Index or Upload.
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("index");
			doc.AppendChild(root);
			foreach (MapRecord r in list)
			{
				XmlElement m = doc.CreateElement("map");
				root.AppendChild(m);
				Add(m, "id", r.id.ToString(CultureInfo.InvariantCulture));
				Add(m, "file", r.file);
				Add(m, "guid", r.guid);
				Add(m, "ts", r.ts.ToString(CultureInfo.InvariantCulture));
				Add(m, "title", r.title);
				Add(m, "author", r.author);
				Add(m, "email", r.email);
				Add(m, "desc", r.desc);
				Add(m, "width", r.width.ToString(CultureInfo.InvariantCulture));
				Add(m, "height", r.height.ToString(CultureInfo.InvariantCulture));
				Add(m, "downloads", r.downloads.ToString(CultureInfo.InvariantCulture));
				Add(m, "rating", r.rating);
				Add(m, "numRatings", r.numRatings.ToString(CultureInfo.InvariantCulture));
				Add(m, "topic", r.topic);
			}
			doc.Save(Path.Combine(dataDir, "index.xml"));
		}

		/// <summary>
		/// The index with every map of maps/ in it: a file not yet recorded gets the next id (files
		/// by modification time, then name), its GUID and size; a record whose file is gone is
		/// dropped; a map without a thumbnail gets a plain one.
		/// </summary>
		private List<MapRecord> Index()
		{
			List<MapRecord> list = ReadIndex();
			// Records whose file has gone from maps/ are dropped, and that counts as a change so
			// the index is saved without them.
			bool changed = list.RemoveAll(r => !File.Exists(Path.Combine(dataDir, "maps", r.file))) > 0;
			HashSet<string> known = new HashSet<string>();
			// One above the highest id rather than the count, so ids 1, 2 and 5 give 6 next; an
			// empty index starts at 1.
			int nextId = 1;
			foreach (MapRecord r in list)
			{
				known.Add(r.file);
				nextId = Math.Max(nextId, r.id + 1);
			}
			List<FileInfo> files = new List<FileInfo>();
			foreach (string f in Directory.GetFiles(Path.Combine(dataDir, "maps"), "*.cw3"))
			{
				if (!known.Contains(Path.GetFileName(f)))
				{
					files.Add(new FileInfo(f));
				}
			}
			// Older files get lower ids; files with equal modification times go by ordinal name,
			// so "a.cw3" comes before "b.cw3" whatever order the folder listing gives.
			files.Sort((a, b) => a.LastWriteTimeUtc != b.LastWriteTimeUtc ? a.LastWriteTimeUtc.CompareTo(b.LastWriteTimeUtc) : string.CompareOrdinal(a.Name, b.Name));
			foreach (FileInfo fi in files)
			{
				byte[] data = File.ReadAllBytes(fi.FullName);
				int w, h;
				// A file that fails MapSize is not recorded, so it is read and reported again on
				// each later Index call.
				if (!MapSize(data, out w, out h))
				{
					Console.Error.WriteLine("Not a map, left out: " + fi.Name);
					continue;
				}
				MapRecord r = new MapRecord();
				r.id = nextId++;
				r.file = fi.Name;
				// The GUID is the lowercase hex MD5 of the file's bytes; the title is the file
				// name without extension, and author, e-mail and description stay empty.
				r.guid = Md5(data);
				r.ts = ToUnix(fi.LastWriteTimeUtc);
				r.title = Path.GetFileNameWithoutExtension(fi.Name);
				r.width = w;
				r.height = h;
				list.Add(r);
				changed = true;
			}
			// This runs over every record, not only new ones, so any missing thumbnail is
			// recreated with the plain image.
			foreach (MapRecord r in list)
			{
				string tn = Path.Combine(dataDir, "thumbnails", r.guid);
				if (!File.Exists(tn))
				{
					File.WriteAllBytes(tn, PlainThumbnail());
				}
			}
			// Writing thumbnails alone does not rewrite the index; only added or dropped records
			// do.
			if (changed)
			{
				WriteIndex(list);
			}
			return list;
		}

		private byte[] MapList(string keyHash)
		{
			string text;
			// A refused key still gets a gzip body, holding the "2" text in place of XML, because
			// Answer has already set the gzip content type; a null hash is never refused.
			if (IsRefused(keyHash))
			{
				text = "2 This game key is not allowed to use Colonial Space.";
			}
			else
			{
				List<MapRecord> list = Index();
				// newest first
				list.Sort((a, b) => b.id.CompareTo(a.id));
				StringBuilder sb = new StringBuilder();
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.OmitXmlDeclaration = true;
				using (XmlWriter xw = XmlWriter.Create(sb, settings))
				{
					xw.WriteStartElement("maps");
					foreach (MapRecord r in list)
					{
						string tn = Path.Combine(dataDir, "thumbnails", r.guid);
						int[] times = ScoreTimes(r.guid);
						xw.WriteStartElement("m");
						xw.WriteElementString("i", r.id.ToString(CultureInfo.InvariantCulture));
						xw.WriteElementString("t", r.ts.ToString(CultureInfo.InvariantCulture));
						xw.WriteElementString("g", r.guid);
						xw.WriteElementString("a", r.author);
						xw.WriteElementString("l", r.title);
						xw.WriteElementString("w", r.width.ToString(CultureInfo.InvariantCulture));
						xw.WriteElementString("h", r.height.ToString(CultureInfo.InvariantCulture));
						xw.WriteElementString("e", r.desc);
						xw.WriteElementString("o", r.downloads.ToString(CultureInfo.InvariantCulture));
						// s is the number of valid score lines and d the median of their ticks
						// (fourth column): ticks 300, 100 and 200 give s=3 and d=200; no scores
						// give 0 and 0.
						xw.WriteElementString("s", times.Length.ToString(CultureInfo.InvariantCulture));
						xw.WriteElementString("d", Median(times).ToString(CultureInfo.InvariantCulture));
						xw.WriteElementString("r", r.rating);
						xw.WriteElementString("n", r.numRatings.ToString(CultureInfo.InvariantCulture));
						xw.WriteElementString("p", r.topic);
						// The thumbnail's size in bytes, 0 when its file is missing.
						xw.WriteElementString("u", (File.Exists(tn) ? new FileInfo(tn).Length : 0).ToString(CultureInfo.InvariantCulture));
						xw.WriteEndElement();
					}
					xw.WriteEndElement();
				}
				text = sb.ToString();
			}
			return Gzip(Encoding.UTF8.GetBytes(text));
		}

		private MapRecord Find(string guid)
		{
			// Goes through Index, so a lookup may also record new files or write thumbnails; a
			// null or unknown guid gives null.
			foreach (MapRecord r in Index())
			{
				if (r.guid == guid)
				{
					return r;
				}
			}
			return null;
		}

		private byte[] Thumbnail(string guid)
		{
			MapRecord r = Find(guid);
			if (r == null)
			{
				// An unknown guid gives an empty body with status 200, not a 404.
				return new byte[0];
			}
			string tn = Path.Combine(dataDir, "thumbnails", r.guid);
			return File.Exists(tn) ? File.ReadAllBytes(tn) : new byte[0];
		}

		private byte[] MapFile(string guid)
		{
			List<MapRecord> list = Index();
			foreach (MapRecord r in list)
			{
				if (r.guid == guid)
				{
					// The same list that Index returned is saved, so the raised count is written
					// along with anything Index has just added.
					r.downloads++;
					WriteIndex(list);
					return File.ReadAllBytes(Path.Combine(dataDir, "maps", r.file));
				}
			}
			return new byte[0];
		}

		private int[] ScoreTimes(string guid)
		{
			List<int> times = new List<int>();
			foreach (string[] s in ScoreLines(guid))
			{
				// ScoreLines keeps only lines whose fourth field parses, so this Parse does not
				// throw.
				times.Add(int.Parse(s[3], CultureInfo.InvariantCulture));
			}
			return times.ToArray();
		}

		private List<string[]> ScoreLines(string guid)
		{
			List<string[]> lines = new List<string[]>();
			string file = Path.Combine(dataDir, "scores", guid + ".txt");
			// The character check keeps the name inside scores/: a guid with a slash, for example,
			// is answered as having no scores.
			if (guid == null || guid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(file))
			{
				return lines;
			}
			foreach (string line in File.ReadAllLines(file))
			{
				string[] parts = line.Split('\t');
				int n;
				// Lines with fewer than four fields or a non-integer score or tick count are
				// skipped; extra fields are kept but Scores does not send them.
				if (parts.Length >= 4 && int.TryParse(parts[2], out n) && int.TryParse(parts[3], out n))
				{
					lines.Add(parts);
				}
			}
			return lines;
		}

		/// <summary>
		/// Best score first; equal scores by the shorter time.
		/// </summary>
		private string Scores(string guid)
		{
			List<string[]> lines = ScoreLines(guid);
			// Score descending, then ticks ascending: (50, 900), (80, 300), (80, 200) come out as
			// (80, 200), (80, 300), (50, 900).
			lines.Sort((a, b) =>
			{
				int c = int.Parse(b[2], CultureInfo.InvariantCulture).CompareTo(int.Parse(a[2], CultureInfo.InvariantCulture));
				return c != 0 ? c : int.Parse(a[3], CultureInfo.InvariantCulture).CompareTo(int.Parse(b[3], CultureInfo.InvariantCulture));
			});
			StringBuilder sb = new StringBuilder();
			foreach (string[] s in lines)
			{
				sb.Append(s[0]).Append('\t').Append(s[1]).Append('\t').Append(s[2]).Append('\t').Append(s[3]).Append('\n');
			}
			// Lines end in "\n" only; a map without scores gives an empty string.
			return sb.ToString();
		}

		private static int Median(int[] values)
		{
			if (values.Length == 0)
			{
				return 0;
			}
			// Sorting a copy leaves the caller's array unchanged; with an even count the two
			// middle values are averaged by integer division, so 3 and 4 give 3.
			int[] v = (int[])values.Clone();
			Array.Sort(v);
			return v.Length % 2 == 1 ? v[v.Length / 2] : (v[v.Length / 2 - 1] + v[v.Length / 2]) / 2;
		}

		// ----- uploads -----

		/// <summary>
		/// Body: metadata length (4 bytes, little-endian), metadata (UTF-8 lines: key MD5, map MD5,
		/// name, author, e-mail, width, height, Base64 description), preview length, preview, map.
		/// </summary>
		private string Upload(byte[] body)
		{
			// Eight bytes are the least that can hold both length fields around empty metadata.
			if (body.Length < 8)
			{
				return "2 Upload incomplete.";
			}
			int metaLength = BitConverter.ToInt32(body, 0);
			// The preview length field must also fit: metaLength 10 needs at least 18 bytes.
			if (metaLength < 0 || 4 + metaLength + 4 > body.Length)
			{
				return "2 Upload incomplete.";
			}
			string[] meta = Encoding.UTF8.GetString(body, 4, metaLength).Split('\n');
			int previewLength = BitConverter.ToInt32(body, 4 + metaLength);
			// With metaLength 100 and previewLength 2000 the map starts at byte 2108 and runs to
			// the end of the body; an empty map is then refused by MapSize.
			int mapStart = 4 + metaLength + 4 + previewLength;
			// Fewer than eight metadata lines is incomplete; lines after the eighth are ignored.
			if (meta.Length < 8 || previewLength < 0 || mapStart > body.Length)
			{
				return "2 Upload incomplete.";
			}
			byte[] preview = new byte[previewLength];
			Array.Copy(body, 4 + metaLength + 4, preview, 0, previewLength);
			byte[] map = new byte[body.Length - mapStart];
			Array.Copy(body, mapStart, map, 0, map.Length);

			// The key is checked only after the layout, so a malformed body is answered as
			// incomplete even for a refused key.
			if (IsRefused(meta[0]))
			{
				return "2 This game key is not allowed to upload maps.";
			}
			string guid = Md5(map);
			// Md5 gives lowercase hex, so the sent hash is trimmed and lowercased first; one in
			// uppercase or ending in "\r" still matches.
			if (guid != meta[1].Trim().ToLowerInvariant())
			{
				return "2 The map arrived damaged. Please try again.";
			}
			int w, h;
			if (!MapSize(map, out w, out h))
			{
				return "2 The file is not a map.";
			}
			List<MapRecord> list = Index();
			int nextId = 1;
			foreach (MapRecord r in list)
			{
				// Matching by GUID refuses any map with the same bytes, including one placed in
				// maps/ by hand, and names its id.
				if (r.guid == guid)
				{
					return "2 This map has already been uploaded (map #" + r.id + ").";
				}
				nextId = Math.Max(nextId, r.id + 1);
			}
			string desc;
			try
			{
				// Only the description is Base64; decoded, it may hold line breaks that the
				// newline-split metadata could not carry directly. Invalid Base64 counts as an
				// incomplete upload.
				desc = Encoding.UTF8.GetString(Convert.FromBase64String(meta[7]));
			}
			catch (FormatException)
			{
				return "2 Upload incomplete.";
			}
			MapRecord rec = new MapRecord();
			rec.id = nextId;
			// The stored file is named after its id, for example "7.cw3", not after the sent name.
			rec.file = nextId + ".cw3";
			rec.guid = guid;
			rec.ts = ToUnix(DateTime.UtcNow);
			rec.title = meta[2];
			rec.author = meta[3];
			rec.email = meta[4];
			rec.desc = desc;
			rec.width = w;
			rec.height = h;
			File.WriteAllBytes(Path.Combine(dataDir, "maps", rec.file), map);
			// An empty preview is replaced by the plain image, so every uploaded map has a
			// thumbnail file.
			File.WriteAllBytes(Path.Combine(dataDir, "thumbnails", guid), preview.Length > 0 ? preview : PlainThumbnail());
			list.Add(rec);
			WriteIndex(list);
			return "0";
		}

		// ----- helpers -----

		private bool IsRefused(string keyHash)
		{
			// The file is read on each call, so edits take effect without a restart; a null hash
			// or a missing file refuses nothing.
			string file = Path.Combine(dataDir, "refused.txt");
			if (keyHash == null || !File.Exists(file))
			{
				return false;
			}
			foreach (string line in File.ReadAllLines(file))
			{
				// Blank lines are skipped; the match ignores case and surrounding whitespace.
				if (line.Trim().Length > 0 && string.Equals(line.Trim(), keyHash.Trim(), StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Width and height of a .cw3 map: LZMA-packed XML with /Game/Info/Width and Height.
		/// </summary>
		private static bool MapSize(byte[] data, out int w, out int h)
		{
			// Any failure, such as short data, a bad LZMA stream, malformed XML or a missing Width
			// or Height node, lands in the catch and gives false with w and h both 0.
			w = h = 0;
			try
			{
				byte[] xml = Unpack(data);
				XmlDocument doc = new XmlDocument();
				// With no resolver, external entities and DTDs named in the map's XML are not
				// fetched.
				doc.XmlResolver = null;
				doc.Load(new MemoryStream(xml));
				w = int.Parse(doc.SelectSingleNode("/Game/Info/Width").InnerText, CultureInfo.InvariantCulture);
				h = int.Parse(doc.SelectSingleNode("/Game/Info/Height").InnerText, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// A .cw3 file: 5 LZMA property bytes, the unpacked length (8 bytes, little-endian), the stream.
		/// </summary>
		private static byte[] Unpack(byte[] data)
		{
			// The header takes 13 bytes; shorter data throws here or in ToInt64, which MapSize
			// catches.
			byte[] properties = new byte[5];
			Array.Copy(data, properties, 5);
			long length = BitConverter.ToInt64(data, 5);
			// The stated length must lie between 0 and 1 << 28 (268,435,456) bytes, or the file is
			// treated as not a map.
			if (length < 0 || length > 1 << 28)
			{
				throw new InvalidDataException("not a map");
			}
			byte[] output = new byte[length];
			MemoryStream input = new MemoryStream(data, 13, data.Length - 13);
			using (SharpCompress.Compressors.LZMA.LzmaStream lzma = new SharpCompress.Compressors.LZMA.LzmaStream(properties, input, data.Length - 13, length))
			{
				int done = 0;
				// Read may return fewer bytes than asked, so it loops until the output is full; a
				// read of zero before that throws.
				while (done < output.Length)
				{
					int n = lzma.Read(output, done, output.Length - done);
					if (n <= 0)
					{
						throw new InvalidDataException("map data ends early");
					}
					done += n;
				}
			}
			return output;
		}

		private static byte[] PlainThumbnail()
		{
			const int size = 64;
			// A 64×64 RGB image with every byte the same value, hence one uniform colour, encoded
			// as PNG.
			byte[] rgb = new byte[size * size * 3];
			for (int i = 0; i < rgb.Length; i++)
			{
				rgb[i] = 0x40;
			}
			using (MemoryStream ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(rgb, size, size, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms);
				return ms.ToArray();
			}
		}

		private static string Md5(byte[] data)
		{
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				StringBuilder sb = new StringBuilder();
				foreach (byte b in md5.ComputeHash(data))
				{
					// Two lowercase hex digits per byte, 32 characters in all: the form compared
					// in Upload and used as the thumbnail file name.
					sb.Append(b.ToString("x2"));
				}
				return sb.ToString();
			}
		}

		private static byte[] Gzip(byte[] data)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				// The GZipStream is disposed before ToArray, so its last block and trailer are
				// already in the buffer.
				using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
				{
					gz.Write(data, 0, data.Length);
				}
				return ms.ToArray();
			}
		}

		private static long ToUnix(DateTime utc)
		{
			// Whole seconds since 1970 UTC, fractions dropped; both callers pass UTC values.
			return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		private static Dictionary<string, string> ParseForm(byte[] body)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			// "query=map&guid=ab" gives query → "map" and guid → "ab"; a key without "=" gets an
			// empty value, and a repeated key keeps its last value.
			foreach (string pair in Encoding.ASCII.GetString(body).Split('&'))
			{
				if (pair.Length == 0)
				{
					continue;
				}
				int eq = pair.IndexOf('=');
				string key = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				form[Unescape(key)] = Unescape(value);
			}
			return form;
		}

		private static string Unescape(string s)
		{
			// '+' becomes a space before unescaping, so a plus sent as %2B still comes out as "+".
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		private static string Get(Dictionary<string, string> form, string key)
		{
			string v;
			// A missing key gives null, which callers pass on; IsRefused, for example, treats it
			// as not refused.
			return form.TryGetValue(key, out v) ? v : null;
		}

		private static string Text(XmlNode n, string name)
		{
			XmlNode c = n.SelectSingleNode(name);
			// A missing child element gives an empty string, not null.
			return c != null ? c.InnerText : string.Empty;
		}

		private static void Add(XmlElement parent, string name, string value)
		{
			XmlElement e = parent.OwnerDocument.CreateElement(name);
			// A null value is stored as an empty element.
			e.InnerText = value ?? string.Empty;
			parent.AppendChild(e);
		}

		private static string OneLine(string s)
		{
			// "bad\r\nmap" becomes "bad  map", with two spaces.
			return s == null ? string.Empty : s.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
		}

		private void AppendLine(string file, string line)
		{
			// The file is created if missing, and lines always end in "\n" whatever the platform.
			File.AppendAllText(Path.Combine(dataDir, file), line + "\n");
		}
	}
}
