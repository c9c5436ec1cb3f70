// Stand-in for the Rex web API: a small working replacement (ASP.NET Core minimal API, loopback)
// that serves the endpoints the viewer calls from the JSON and model files in its data folder.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull);
var app = builder.Build();

var store = new Store(Path.Combine(AppContext.BaseDirectory, "data"));
var tokens = new Tokens(RandomNumberGenerator.GetBytes(32), 3600);

static IResult Error(int status, string error, string description) =>
    Results.Json(new { error, error_description = description }, statusCode: status);
static object Link(string href) => new { href };
static string Root(HttpRequest r) => $"{r.Scheme}://{r.Host}";
static string Api(HttpRequest r) => Root(r) + "/rex-gateway/api/v2";
static User Me(HttpContext c) => (User)c.Items["user"];

// OAuth token endpoint: a Basic client header (any client), a form body, three grant types.
app.MapPost("/oauth/token", async (HttpRequest req) =>
{
    var clientId = Tokens.BasicClientId(req.Headers.Authorization.ToString());
    if (clientId == null) return Error(401, "unauthorized", "Full authentication is required to access this resource");
    if (!req.HasFormContentType) return Error(400, "invalid_request", "Form body required");
    var form = await req.ReadFormAsync();
    string grant = form["grant_type"];
    User user;
    switch (grant)
    {
        case "password":
            user = store.Users.FirstOrDefault(u => u.Password != null && u.Username == form["username"] && u.Password == form["password"]);
            if (user == null) return Error(400, "invalid_grant", "Bad credentials");
            break;
        case "client_credentials":
            user = User.Guest;
            break;
        case "refresh_token":
            user = store.FindUser((string)tokens.Validate(form["refresh_token"], refresh: true)?["user_id"]);
            if (user == null) return Error(400, "invalid_grant", "Invalid refresh token");
            break;
        default:
            return Error(400, "unsupported_grant_type", "Unsupported grant type: " + grant);
    }
    return Results.Json(tokens.Issue(user, clientId));
});

// Every API call needs a valid, unexpired bearer access token.
var api = app.MapGroup("/rex-gateway/api/v2").AddEndpointFilter(async (ctx, next) =>
{
    var header = ctx.HttpContext.Request.Headers.Authorization.ToString();
    var claims = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? tokens.Validate(header[7..].Trim(), refresh: false) : null;
    var user = store.FindUser((string)claims?["user_id"]);
    if (user == null) return Error(401, "invalid_token", "Missing, invalid or expired access token");
    ctx.HttpContext.Items["user"] = user;
    return await next(ctx);
});

api.MapGet("/users/current", (HttpContext c) =>
{
    var u = Me(c);
    return Results.Json(new
    {
        userId = u.Id, u.Username, u.FirstName, u.LastName, u.Email, u.Company, u.Phone,
        roles = new[] { "ROLE_USER" },
        _links = new { self = Link(Api(c.Request) + "/users/current") }
    });
});

api.MapGet("/projects/search/findAllFiltered", (HttpContext c, string user, int? size, bool? isOwnedBy,
    bool? isReadSharedTo, bool? isWriteSharedTo, string sort) =>
{
    var me = Me(c);
    if (user != null && user != me.Id) return Error(403, "access_denied", "Only the current user's projects can be searched");
    var sortParts = (sort ?? "name,asc").Split(',');
    Func<Project, IComparable> key = sortParts[0] switch
    {
        "name" => p => p.Name.ToLowerInvariant(),
        "lastUpdated" => p => DateTimeOffset.Parse(p.LastUpdated),
        "dateCreated" => p => DateTimeOffset.Parse(p.DateCreated),
        _ => null
    };
    if (key == null) return Error(400, "invalid_request", "Unknown sort field: " + sortParts[0]);
    var found = store.Projects.Where(p =>
        (isOwnedBy == true && p.Owner == me.Username) ||
        (isReadSharedTo == true && (p.ReadShared ?? []).Contains(me.Username)) ||
        (isWriteSharedTo == true && (p.WriteShared ?? []).Contains(me.Username)));
    found = sortParts.Length > 1 && sortParts[1] == "desc"
        ? found.OrderByDescending(key).ThenBy(p => p.Id) : found.OrderBy(key).ThenBy(p => p.Id);
    var all = found.ToList();
    var pageSize = size is > 0 ? size.Value : 20;
    return Results.Json(new
    {
        _embedded = new { projects = all.Take(pageSize).Select(p => ProjectJson(p, c.Request, false)) },
        _links = new { self = Link(Root(c.Request) + c.Request.Path + c.Request.QueryString) },
        page = new { size = pageSize, totalElements = all.Count, totalPages = (all.Count + pageSize - 1) / pageSize, number = 0 }
    });
});

api.MapGet("/projects/{id:long}", (HttpContext c, long id) =>
    Denied(Me(c), store.Project(id)) ?? Results.Json(ProjectJson(store.Project(id), c.Request, true)));

// Root reference metadata: the project's rootRexReference link.
api.MapGet("/projects/{id:long}/rootRexReference", (HttpContext c, long id) =>
{
    var p = store.Project(id);
    var root = store.References.FirstOrDefault(r => r.Project == id && r.Parent == null);
    return Denied(Me(c), p) ?? (root == null ? Error(404, "not_found", "Project has no root reference")
        : Results.Json(ReferenceMeta(root, c.Request)));
});

api.MapGet("/rexReferences/{id:long}", (HttpContext c, long id) =>
{
    var r = store.References.FirstOrDefault(r => r.Id == id);
    return Denied(Me(c), r == null ? null : store.Project(r.Project)) ?? Results.Json(ReferenceJson(r, c.Request));
});

api.MapGet("/projectFiles/{id:long}/download", (HttpContext c, long id) =>
{
    var f = store.Files.FirstOrDefault(f => f.Id == id);
    var denied = Denied(Me(c), f == null ? null : store.Project(store.Reference(f.Reference).Project));
    if (denied != null) return denied;
    var path = store.FilePath(f);
    return File.Exists(path) ? Results.File(path, "application/octet-stream")
        : Error(404, "not_found", "File content missing: " + f.Path);
});

app.Run();

IResult Denied(User u, Project p) =>
    p == null ? Error(404, "not_found", "No such resource")
    : store.CanRead(u, p) ? null : Error(403, "access_denied", "Access is denied");

Dictionary<string, object> ProjectLinks(Project p, HttpRequest req) => new()
{
    ["self"] = Link($"{Api(req)}/projects/{p.Id}"),
    ["project"] = Link($"{Api(req)}/projects/{p.Id}"),
    ["rootRexReference"] = Link($"{Api(req)}/projects/{p.Id}/rootRexReference"),
};

object ProjectJson(Project p, HttpRequest req, bool embed) => new
{
    p.DateCreated, p.CreatedBy, p.LastUpdated, p.UpdatedBy, p.Name, p.Owner, p.TagLine, p.Type, p.Description,
    _embedded = embed ? new { projectFiles = store.Files.Where(f => store.Reference(f.Reference).Project == p.Id).Select(f => FileJson(f, req)) } : null,
    _links = ProjectLinks(p, req)
};

object FileJson(FileEntry f, HttpRequest req)
{
    var info = new FileInfo(store.FilePath(f));
    return new
    {
        f.LastModified, fileSize = info.Exists ? info.Length : 0, f.Name, f.Type,
        _links = new Dictionary<string, object>
        {
            ["rexReference"] = Link($"{Api(req)}/rexReferences/{f.Reference}"),
            ["project"] = Link($"{Api(req)}/projects/{store.Reference(f.Reference).Project}"),
            ["file.download"] = Link($"{Api(req)}/projectFiles/{f.Id}/download"),
        }
    };
}

Dictionary<string, object> ReferenceLinks(Reference r, HttpRequest req)
{
    var links = new Dictionary<string, object>
    {
        ["self"] = Link($"{Api(req)}/rexReferences/{r.Id}"),
        ["rexReference"] = Link($"{Api(req)}/rexReferences/{r.Id}"),
        ["project"] = Link($"{Api(req)}/projects/{r.Project}"),
    };
    if (r.Parent != null) links["parentReference"] = Link($"{Api(req)}/rexReferences/{r.Parent}");
    return links;
}

object ReferenceMeta(Reference r, HttpRequest req) =>
    new { rootReference = r.Parent == null, r.Key, _links = ReferenceLinks(r, req) };

object ReferenceJson(Reference r, HttpRequest req)
{
    var p = store.Project(r.Project);
    return new
    {
        r.DateCreated, r.CreatedBy, r.LastUpdated, r.UpdatedBy, r.Key, r.Name, r.Type, r.Address,
        r.RelativeTransformation, r.AbsoluteTransformation, r.FileTransformation, r.Description,
        rootReference = r.Parent == null,
        _embedded = new
        {
            projectFiles = store.Files.Where(f => f.Reference == r.Id).Select(f => FileJson(f, req)),
            childReferences = store.References.Where(c => c.Parent == r.Id).Select(c => ReferenceMeta(c, req)),
            project = new { p.Owner, p.Name, _links = ProjectLinks(p, req) }
        },
        _links = ReferenceLinks(r, req)
    };
}

record User(string Id, string Username, string Password, string FirstName, string LastName, string Email, string Company, string Phone)
{
    public static readonly User Guest = new("guest", "guest", null, null, null, null, null, null);
}

record Project(long Id, string Name, string Owner, bool Demo, string[] ReadShared, string[] WriteShared, string Type,
    string TagLine, string Description, string DateCreated, string CreatedBy, string LastUpdated, string UpdatedBy);

record Reference(long Id, long Project, long? Parent, string Key, string Name, string Type, string Description,
    string DateCreated, string CreatedBy, string LastUpdated, string UpdatedBy, JsonElement? Address,
    JsonElement? RelativeTransformation, JsonElement? AbsoluteTransformation, JsonElement? FileTransformation);

record FileEntry(long Id, long Reference, string Name, string Type, string Path, string LastModified);

/// <summary>The data folder: users, projects, references and file entries; file bytes are read on demand.</summary>
class Store
{
    private readonly string dir;
    public List<User> Users { get; }
    public List<Project> Projects { get; }
    public List<Reference> References { get; }
    public List<FileEntry> Files { get; }

    public Store(string dir)
    {
        this.dir = Path.GetFullPath(dir);
        Users = Load<User>("users.json");
        Projects = Load<Project>("projects.json");
        References = Load<Reference>("references.json");
        Files = Load<FileEntry>("files.json");
    }

    private List<T> Load<T>(string name) => JsonSerializer.Deserialize<List<T>>(
        File.ReadAllText(Path.Combine(dir, name)), new JsonSerializerOptions(JsonSerializerDefaults.Web));

    public User FindUser(string id) => id == null ? null : id == User.Guest.Id ? User.Guest : Users.FirstOrDefault(u => u.Id == id);
    public Project Project(long id) => Projects.FirstOrDefault(p => p.Id == id);
    public Reference Reference(long id) => References.First(r => r.Id == id);
    public string FilePath(FileEntry f) => Path.Combine(dir, "files", f.Path);

    public bool CanRead(User u, Project p) => p.Demo || (u != User.Guest &&
        (p.Owner == u.Username || (p.ReadShared ?? []).Contains(u.Username) || (p.WriteShared ?? []).Contains(u.Username)));
}

/// <summary>HS256-signed JWT access and refresh tokens (a refresh token carries "ati").</summary>
class Tokens(byte[] key, int lifetimeSeconds)
{
    private const int RefreshLifetimeSeconds = 30 * 24 * 3600;

    public static string BasicClientId(string header)
    {
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
        try
        {
            var plain = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim()));
            var colon = plain.IndexOf(':');
            return colon > 0 ? plain[..colon] : null;
        }
        catch (FormatException) { return null; }
    }

    public object Issue(User user, string clientId)
    {
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var jti = Guid.NewGuid().ToString();
        string[] scope = user == User.Guest ? ["read"] : ["read", "write"];
        var access = Sign(new JsonObject
        {
            ["user_id"] = user.Id, ["user_name"] = user.Username, ["scope"] = Array(scope), ["exp"] = now + lifetimeSeconds,
            ["authorities"] = Array(["ROLE_USER"]), ["jti"] = jti, ["client_id"] = clientId,
            ["complex_authorities"] = new JsonObject { ["license_items"] = new JsonArray() },
        });
        var refresh = Sign(new JsonObject
        {
            ["user_id"] = user.Id, ["user_name"] = user.Username, ["scope"] = Array(scope), ["ati"] = jti,
            ["exp"] = now + RefreshLifetimeSeconds, ["jti"] = Guid.NewGuid().ToString(), ["client_id"] = clientId,
        });
        return new Dictionary<string, object>
        {
            ["access_token"] = access, ["token_type"] = "bearer", ["refresh_token"] = refresh,
            ["expires_in"] = lifetimeSeconds, ["scope"] = string.Join(' ', scope),
            ["user_id"] = user.Id, ["user_name"] = user.Username, ["jti"] = jti,
        };
    }

    /// <summary>The claims of a well-signed, unexpired token of the asked kind; otherwise null.</summary>
    public JsonObject Validate(string token, bool refresh)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 3 }) return null;
        try
        {
            var signature = HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
            if (!CryptographicOperations.FixedTimeEquals(signature, Base64Url.DecodeFromChars(parts[2]))) return null;
            var claims = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1])) as JsonObject;
            if (claims == null || (long)claims["exp"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
            return claims.ContainsKey("ati") == refresh ? claims : null;
        }
        catch (Exception e) when (e is FormatException or JsonException or InvalidOperationException or NullReferenceException)
        {
            return null;
        }
    }

    private string Sign(JsonObject claims)
    {
        var body = Base64Url.EncodeToString("""{"alg":"HS256","typ":"JWT"}"""u8) + "." +
                   Base64Url.EncodeToString(Encoding.UTF8.GetBytes(claims.ToJsonString()));
        return body + "." + Base64Url.EncodeToString(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(body)));
    }

    private static JsonArray Array(string[] values) => new(values.Select(v => (JsonNode)v).ToArray());
}
