// Stand-in for the three servers BelmeDex talks to, answering from a data folder at each request:
// the open API (POST /router/rest, the "method" header picks the call), the update host
// (GET /data/printclient/printUpdateList.xml built from data/printclient/files, and the files) and
// the push server (WebSocket /ws?appId=…, POST /push/{appId} relays the body to that client).
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.Extensions.FileProviders;

string dataDir = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data"));
string filesDir = Path.Combine(dataDir, "printclient", "files");
var clients = new ConcurrentDictionary<string, WebSocket>();

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls("http://127.0.0.1:18090");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.UseWebSockets();
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(filesDir),
    RequestPath = "/data/printclient/files",
    ServeUnknownFileTypes = true
});

app.MapPost("/router/rest", async (HttpRequest request) =>
{
    string method = request.Headers["method"].ToString();
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    JsonNode? data;
    switch (method)
    {
        case "printclient.version.get":
            data = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "version.json")));
            break;
        case "printclient.template.list":
            string noType = (body.Length > 0 ? JsonNode.Parse(body)?["noType"]?.GetValue<string>() : null) ?? "";
            var templates = new JsonArray();
            foreach (string file in Directory.GetFiles(Path.Combine(dataDir, "templates"), "*.json").Order())
            {
                JsonNode? template = JsonNode.Parse(File.ReadAllText(file));
                if (noType == "" || template?["noType"]?.GetValue<string>() == noType)
                {
                    templates.Add(template);
                }
            }
            data = templates;
            break;
        default:
            return Results.Json(new JsonObject { ["code"] = 1, ["msg"] = "unknown method: " + method });
    }
    return Results.Json(new JsonObject { ["code"] = 0, ["data"] = data });
});

app.MapGet("/data/printclient/printUpdateList.xml", (HttpRequest request) =>
{
    string baseUrl = $"{request.Scheme}://{request.Host}/data/printclient/files/";
    var list = new XElement("updateFiles");
    foreach (string file in Directory.GetFiles(filesDir, "*", SearchOption.AllDirectories).Order())
    {
        string relative = Path.GetRelativePath(filesDir, file).Replace(Path.DirectorySeparatorChar, '/');
        list.Add(new XElement("file",
            new XAttribute("name", Path.GetFileName(file)),
            new XAttribute("size", new FileInfo(file).Length),
            new XAttribute("path", Path.GetDirectoryName(relative)!.Replace(Path.DirectorySeparatorChar, '/')),
            new XAttribute("md5", Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file)))),
            new XAttribute("url", baseUrl + Uri.EscapeDataString(relative).Replace("%2F", "/")),
            new XAttribute("needRestart", "false")));
    }
    return Results.Text(new XDocument(list).ToString(), "application/xml");
});

app.Map("/ws", async (HttpContext context) =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        return Results.BadRequest();
    }
    string appId = context.Request.Query["appId"].ToString();
    using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
    clients[appId] = socket;
    Console.WriteLine("connected: " + appId);
    var buffer = new byte[4096];
    try
    {
        while (socket.State == WebSocketState.Open)
        {
            WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
        }
    }
    catch (WebSocketException)
    {
    }
    clients.TryRemove(new KeyValuePair<string, WebSocket>(appId, socket));
    Console.WriteLine("disconnected: " + appId);
    return Results.Empty;
});

app.MapPost("/push/{appId}", async (string appId, HttpRequest request) =>
{
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    if (!clients.TryGetValue(appId, out WebSocket? socket) || socket.State != WebSocketState.Open)
    {
        return Results.NotFound();
    }
    await socket.SendAsync(Encoding.UTF8.GetBytes(body), WebSocketMessageType.Text, true, CancellationToken.None);
    return Results.Ok();
});

app.Run();
