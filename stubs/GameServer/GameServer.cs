// Stand-in for the game's backend server: a small HTTP listener on 127.0.0.1 that keeps the users and ranked-event scores it is sent (in memory) and answers the game's BackendManager and RankedEventsAPI from them.
// Protocol: POST JSON bodies; replies {"success": value} or {"error": {"code", "name", "desc"}}; the ranked score files are plain JSON.
//   POST /user/load     {FBUserID, DefaultCoins}                         -> the stored user; an unknown id is stored as a new user ({FBUserID, Coins: DefaultCoins, NewUser: true})
//   POST /user/save     {FBUserID, Force, LastSave, Properties: [{Key, Value}], Progress?} -> the stored user after the delta: Coins adds its difference, Progress and Stars
//                       ("level,value;" lists) keep the best value per level (Force: taken as sent), any other Key replaces its value; NewUser becomes false
//   POST /user/delete   {FBUserID, DefaultCoins}                         -> the fresh user that replaces it
//   POST /user/friends  {ids: [..]}                                      -> [{FBUserID, Progress}] of the stored ones
//   POST /payments/check {ids: [..]}                                     -> [{id, status: "pending"}] (billing is never paid here)
//   POST /re/register   {user, event, league, points, maxGroupItems}     -> {group}: the user's group in that league, else the first with room, else a new one
//   POST /re/score      {user, event, league, group, score}              -> {points}: the user's new total in the group
//   GET  /re/files/<event>/<league>/<file>.json?groups=<groupsPerFile>   -> {"<group>": ["userId:points", ...]} for the groups file*groupsPerFile .. +groupsPerFile-1, best first
// It also stands in for the config and bundle server (the game's S3_PREFIX): GET /s3/<path> answers the file <path> of its folder
// (by default s3/ beside this assembly: <environment>/Config/<version>/<platform>/..., <environment>/Events/<version>/Events.json,
// <environment>/AssetBundle/<version>/...), else 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public sealed class GameServer : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly Dictionary<string, JsonObject> users = new Dictionary<string, JsonObject>();
	readonly Dictionary<string, List<Dictionary<string, long>>> leagues = new Dictionary<string, List<Dictionary<string, long>>>();
	readonly object gate = new object();
	readonly string folder;

	public GameServer(int port = 8089, string folder = null)
	{
		Port = port;
		this.folder = folder ?? Path.Combine(AppContext.BaseDirectory, "s3");
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
	}

	public int Port { get; }

	// Stored users by id, as JSON objects in the form the game reads (FrozenUser's keys).
	public IDictionary<string, string> Users
	{
		get
		{
			lock (gate)
				return users.ToDictionary(u => u.Key, u => u.Value.ToJsonString());
		}
	}

	public void Start()
	{
		listener.Start();
		Task.Run(Listen);
	}

	public void Dispose()
	{
		listener.Close();
	}

	async Task Listen()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			Answer(context);
		}
	}

	void Answer(HttpListenerContext context)
	{
		JsonNode reply;
		int status = 200;
		string path = context.Request.Url.AbsolutePath;
		string file = path.StartsWith("/s3/") ? Path.Combine(folder, Uri.UnescapeDataString(path.Substring(4))) : null;
		if (file != null && File.Exists(file))
		{
			Write(context, 200, "application/octet-stream", File.ReadAllBytes(file));
			return;
		}
		try
		{
			JsonObject body = context.Request.HasEntityBody ? JsonNode.Parse(context.Request.InputStream).AsObject() : new JsonObject();
			lock (gate)
				reply = path.StartsWith("/re/files/") ? ScoresFile(path.Substring(10), int.Parse(context.Request.QueryString["groups"] ?? "1")) : path switch
				{
					"/user/load" => Success(users.TryGetValue(Id(body), out JsonObject user) ? user : users[Id(body)] = NewUser(body)),
					"/user/save" => Success(Save(body)),
					"/user/delete" => Success(users[Id(body)] = NewUser(body)),
					"/user/friends" => Success(new JsonArray(Ids(body).Where(users.ContainsKey).Select(id => (JsonNode)new JsonObject { ["FBUserID"] = id, ["Progress"] = (string)users[id]["Progress"] ?? "" }).ToArray())),
					"/payments/check" => Success(new JsonArray(Ids(body).Select(id => (JsonNode)new JsonObject { ["id"] = id, ["status"] = "pending" }).ToArray())),
					"/re/register" => Success(new JsonObject { ["group"] = Register(body) }),
					"/re/score" => Success(new JsonObject { ["points"] = Score(body) }),
					_ => null
				};
			if (reply == null)
			{
				status = 404;
				reply = Error(404, "not_found", "No such call: " + path);
			}
		}
		catch (Exception e)
		{
			status = 400;
			reply = Error(400, "bad_request", e.Message);
		}
		Write(context, status, "application/json", Encoding.UTF8.GetBytes(reply.ToJsonString()));
	}

	static void Write(HttpListenerContext context, int status, string type, byte[] bytes)
	{
		context.Response.StatusCode = status;
		context.Response.ContentType = type;
		context.Response.ContentLength64 = bytes.Length;
		context.Response.OutputStream.Write(bytes);
		context.Response.Close();
	}

	static JsonObject Success(JsonNode value)
	{
		return new JsonObject { ["success"] = value.DeepClone() };
	}

	static JsonObject Error(int code, string name, string desc)
	{
		return new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["name"] = name, ["desc"] = desc } };
	}

	static string Id(JsonObject body)
	{
		return (string)body["FBUserID"] ?? throw new ArgumentException("FBUserID missing");
	}

	static IEnumerable<string> Ids(JsonObject body)
	{
		return body["ids"].AsArray().Select(id => (string)id).ToList();
	}

	static JsonObject NewUser(JsonObject body)
	{
		return new JsonObject { ["FBUserID"] = Id(body), ["Coins"] = (long?)body["DefaultCoins"] ?? 0, ["NewUser"] = true };
	}

	JsonObject Save(JsonObject body)
	{
		string id = Id(body);
		if (!users.TryGetValue(id, out JsonObject user))
			users[id] = user = NewUser(body);
		bool force = (bool?)body["Force"] ?? false;
		foreach (JsonNode property in body["Properties"]?.AsArray() ?? new JsonArray())
		{
			string key = (string)property["Key"];
			JsonNode value = property["Value"];
			if (key == "Coins")
				user["Coins"] = (long)user["Coins"] + (long)value;
			else if (key == "Stars")
				user["Stars"] = force ? (string)value : Best((string)user["Stars"], (string)value);
			else
				user[key] = value?.DeepClone();
		}
		if (body["Progress"] != null)
			user["Progress"] = force ? (string)body["Progress"] : Best((string)user["Progress"], (string)body["Progress"]);
		user["LastSave"] = (long?)body["LastSave"] ?? 0;
		user["NewUser"] = false;
		return user;
	}

	// Two "level,value;" lists joined, keeping the higher value of each level.
	static string Best(string stored, string sent)
	{
		Dictionary<int, int> best = new Dictionary<int, int>();
		foreach (string entry in ((stored ?? "") + ";" + sent).Split(';', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = entry.Split(',');
			int level = int.Parse(parts[0]), value = int.Parse(parts[1]);
			best[level] = best.TryGetValue(level, out int old) ? Math.Max(old, value) : value;
		}
		return string.Concat(best.Select(e => e.Key + "," + e.Value + ";"));
	}

	List<Dictionary<string, long>> Groups(JsonObject body)
	{
		string key = (string)body["event"] + "/" + (long)body["league"];
		if (!leagues.TryGetValue(key, out List<Dictionary<string, long>> groups))
			leagues[key] = groups = new List<Dictionary<string, long>>();
		return groups;
	}

	int Register(JsonObject body)
	{
		List<Dictionary<string, long>> groups = Groups(body);
		string user = (string)body["user"];
		long max = (long?)body["maxGroupItems"] ?? 0;
		int group = groups.FindIndex(g => g.ContainsKey(user));
		if (group < 0)
			group = groups.FindIndex(g => max <= 0 || g.Count < max);
		if (group < 0)
		{
			groups.Add(new Dictionary<string, long>());
			group = groups.Count - 1;
		}
		groups[group][user] = Math.Max(groups[group].GetValueOrDefault(user), (long)body["points"]);
		return group;
	}

	long Score(JsonObject body)
	{
		Dictionary<string, long> group = Groups(body)[(int)(long)body["group"]];
		string user = (string)body["user"];
		return group[user] = group.GetValueOrDefault(user) + (long)body["score"];
	}

	JsonObject ScoresFile(string name, int groupsPerFile)
	{
		string[] parts = name.Split('/');
		JsonObject file = new JsonObject();
		if (!leagues.TryGetValue(parts[0] + "/" + parts[1], out List<Dictionary<string, long>> groups))
			return file;
		int first = int.Parse(parts[2].Replace(".json", "")) * groupsPerFile;
		for (int g = first; g < Math.Min(first + groupsPerFile, groups.Count); g++)
			file[g.ToString()] = new JsonArray(groups[g].OrderByDescending(e => e.Value).Select(e => (JsonNode)(e.Key + ":" + e.Value)).ToArray());
		return file;
	}
}
