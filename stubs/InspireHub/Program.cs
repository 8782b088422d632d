// Stand-in for the INSPIRE hub, a FIWARE-style NGSI v2 context broker, which is not to be had:
// entities kept in memory with normalized attributes ({"type", "value", "metadata"}), the
// NGSI v2 calls the Inspire Client makes (GET an entity's attributes, PATCH attributes), a bearer
// token check (the "Token" setting), and a WebSocket (/ws) on which every change of an entity is
// pushed as {"subscriptionId", "data": [{id, type, each attribute as its plain value}]}.
// Start: dotnet InspireHub.dll --urls http://127.0.0.1:PORT
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();
string token = app.Configuration["Token"];
var entities = new Dictionary<string, JsonObject>();
var sockets = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();

app.UseWebSockets();

app.Use(async (context, next) =>
{
    if (context.Request.Path.StartsWithSegments("/v2") &&
        context.Request.Headers.Authorization.ToString() != "Bearer " + token)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

app.MapGet("/v2/entities/{id}", (string id, string attrs) =>
{
    lock (entities)
    {
        if (!entities.TryGetValue(id, out JsonObject entity))
            return Results.NotFound(new { error = "NotFound", description = "The requested entity has not been found." });
        var wanted = attrs?.Split(',', StringSplitOptions.RemoveEmptyEntries);
        var result = new JsonObject { ["id"] = id, ["type"] = entity["type"]?.DeepClone() };
        foreach (var (name, value) in entity)
            if (name != "type" && (wanted == null || wanted.Contains(name)))
                result[name] = value?.DeepClone();
        return Results.Content(result.ToJsonString(), "application/json");
    }
});

app.MapMethods("/v2/entities/{id}/attrs", new[] { "PATCH" }, async (string id, HttpRequest request) =>
{
    JsonObject body;
    try
    {
        body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject;
    }
    catch (System.Text.Json.JsonException)
    {
        body = null;
    }
    if (body == null)
        return Results.BadRequest(new { error = "ParseError", description = "Errors found in incoming JSON buffer" });

    JsonObject pushed;
    lock (entities)
    {
        // A PATCH for an id that is not stored creates the entity here, taking its type from the
        // third colon-separated part of the id or else "Thing"; an NGSI v2 broker answers 404
        // NotFound for attributes of an entity it does not hold.
        if (!entities.TryGetValue(id, out JsonObject entity))
        {
            var parts = id.Split(':');
            entities[id] = entity = new JsonObject { ["type"] = parts.Length > 2 ? parts[2] : "Thing" };
        }
        foreach (var (name, value) in body)
        {
            var attribute = value is JsonObject given && given.ContainsKey("value") ? (JsonObject)given.DeepClone() : new JsonObject { ["value"] = value?.DeepClone() };
            attribute["type"] ??= TypeOf(attribute["value"]);
            attribute["metadata"] ??= new JsonObject();
            entity[name] = attribute;
        }
        pushed = new JsonObject { ["id"] = id, ["type"] = entity["type"]?.DeepClone() };
        foreach (var (name, value) in entity)
            if (name != "type")
                pushed[name] = value?["value"]?.DeepClone();
    }
    // Every change goes to every open socket under one fixed subscriptionId, with no subscription
    // created first; an NGSI v2 broker sends notifications only for the subscriptions it holds.
    var message = new JsonObject { ["subscriptionId"] = "inspire-hub", ["data"] = new JsonArray(pushed) };
    await Push(message.ToJsonString());
    return Results.NoContent();
});

app.Map("/ws", async context =>
{
    if (!context.WebSockets.IsWebSocketRequest)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        return;
    }
    using var socket = await context.WebSockets.AcceptWebSocketAsync();
    sockets[socket] = new SemaphoreSlim(1);
    var buffer = new byte[1024];
    try
    {
        while (socket.State == WebSocketState.Open)
        {
            var result = await socket.ReceiveAsync(buffer, context.RequestAborted);
            if (result.MessageType == WebSocketMessageType.Close)
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closed", CancellationToken.None);
        }
    }
    catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
    {
    }
    sockets.TryRemove(socket, out _);
});

app.Run();

string TypeOf(JsonNode value)
{
    return value switch
    {
        JsonObject => "StructuredValue",
        JsonArray => "StructuredValue",
        JsonValue v when v.TryGetValue(out bool _) => "Boolean",
        JsonValue v when v.TryGetValue(out double _) => "Number",
        null => "None",
        _ => "Text"
    };
}

async Task Push(string message)
{
    var bytes = Encoding.UTF8.GetBytes(message);
    foreach (var (socket, gate) in sockets)
    {
        await gate.WaitAsync();
        try
        {
            await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
        {
            sockets.TryRemove(socket, out _);
        }
        finally
        {
            gate.Release();
        }
    }
}
