// Example: starts the server stand-in, generates code from its schema, then plays one session
// through NetworkFacade.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ElsaZo;
using ElsaZo.Stubs;
using Newtonsoft.Json.Linq;

// The first command-line argument names the folder for the generated code; otherwise a folder in
// the temp path is used. The generator writes that folder anew, as the generator tests show by a
// stale subfolder that disappears.
var output = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ElsaZo.Example");
var succeeded = true;
// Prints one step and folds its result into the exit code. It returns the result so that a step
// can guard the ones that depend on it. Errors are trimmed because the service's errors end with a
// line break.
bool Step(string name, bool result, string error, string detail)
{
    Console.WriteLine(result ? $"{name}: ok {detail}" : $"{name}: failed: {error?.Trim()}");
    succeeded &= result;
    return result;
}

using var server = new GameServer(GameServer.FreePort());
server.Start();
Console.WriteLine($"server stand-in: {server.Address}");

// Generator: the schema comes from the server behind an account login.
var service = new NetworkService(new NetworkClient(new ContentParser(), server.Address, 10));
// Login sends no token. The account token it returns is needed for the schema and for removing the
// user at the end. If login fails, the token is null and the schema request is refused.
var account = await service.SendRequest<NetworkProtocol.LoginResponse>(new NetworkProtocol.LoginRequest("admin", "admin"), null);
Step("account login", account.isSucess, account.error, "");
var schema = await service.SendRequest<NetworkProtocol.GetSchemaResponse>(new NetworkProtocol.GetSchemaRequest(), account.response?.token);
if (Step("schema", schema.isSucess, schema.error, $"{schema.response?.templates.Count} templates"))
{
    try
    {
        // The arguments name the root namespace, the content wrapper and the user, diff and proxy
        // classes. A schema the generator cannot handle throws, and the catch below reports that
        // as a failed step.
        new ContentGenerator(schema.response.templates, schema.response.userTemplate, output, "Game", "GameContent", "User", "UserDiff", "UserProxy").Generate();
        Step("generate", true, null, output);
        foreach (var file in Directory.GetFiles(output, "*.cs", SearchOption.AllDirectories))
        {
            Console.WriteLine($"  {Path.GetRelativePath(output, file)}");
        }
    }
    catch (Exception e)
    {
        Step("generate", false, e.Message, "");
    }
}

// Runtime: login, content, one request whose diff reaches the proxy, and the event stream.
var message = new TaskCompletionSource<string>();
// The proxy factory wraps the user returned by login. The patch callback applies each request's
// diff to that proxy, which raises Changed.
using (var facade = new NetworkFacade<UserProxy, User, UserDiff, Content>(server.Address, 10, user => new UserProxy(user), (diff, proxy) => proxy.Apply(diff)))
{
    facade.MessageReceived += text => message.TrySetResult(text);
    var deviceId = NetworkTools.DeviceId;
    var login = await facade.Login(deviceId);
    if (Step("game login", login.Result, login.Error, $"device {deviceId}"))
    {
        // Subscribed only after login, because the proxy getter throws until a login has
        // succeeded.
        facade.UserProxy.Changed += () => Console.WriteLine($"  proxy changed: {facade.UserProxy}");
        Console.WriteLine($"  {facade.UserProxy}");
        var content = await facade.LoadContent();
        if (Step("content", content.Result, content.Error, ""))
        {
            facade.GameContent.items.ForEach(item => Console.WriteLine($"  item {item.title}: {item.price}"));
            facade.GameContent.quests.ForEach(quest => Console.WriteLine($"  quest {quest.title}: bonus {string.Join(", ", quest.bonus)}"));
        }
        var request = await facade.Request<JObject>(new LevelUpRequest(2, Mood.happy));
        Step("request", request.Result, request.Error, request.Data?.ToString(Newtonsoft.Json.Formatting.None));
        // Waits at most five seconds. The stream opens in the background, so if it is not open
        // when the server handles the request, no message is sent and this step fails.
        var arrived = await Task.WhenAny(message.Task, Task.Delay(5000)) == message.Task;
        Step("event stream", arrived, "no message arrived", arrived ? message.Task.Result : "");
    }
}

// Removal uses the account token, not the game token, and runs even when the steps above failed.
var removed = await service.SendRequest<NetworkProtocol.RemoveUserResponse>(new NetworkProtocol.RemoveUserRequest(NetworkTools.DeviceId), account.response?.token);
Step("remove user", removed.isSucess, removed.error, removed.response?.userId);
return succeeded ? 0 : 1;

enum Mood { calm, happy }

class User
{
    public string id;
    public string name;
    public int level;
    public long gold;
    public Mood mood;
}

/// <summary>
/// Nullable fields let a diff leave a field out. Apply keeps the user's value for those, so a diff
/// carrying only level 2 changes the level alone.
/// </summary>
class UserDiff
{
    public string name;
    public int? level;
    public long? gold;
    public Mood? mood;
}

class UserProxy
{
    readonly User user;

    public UserProxy(User user) { this.user = user; }

    public event Action Changed;

    public void Apply(UserDiff diff)
    {
        user.name = diff.name ?? user.name;
        user.level = diff.level ?? user.level;
        user.gold = diff.gold ?? user.gold;
        user.mood = diff.mood ?? user.mood;
        // Raised on every Apply, even when the diff changed nothing.
        Changed?.Invoke();
    }

    public override string ToString() => $"user {user.id}: {user.name}, level {user.level}, gold {user.gold}, {user.mood}";
}

class Item
{
    public string title;
    public int price;
}

class Quest
{
    public string title;
    public Dictionary<string, int> bonus;
}

class Content
{
    public List<Item> items;
    public List<Quest> quests;
}

class LevelUpRequest : NetworkProtocol.GameCommonRequest
{
    public readonly int level;
    public readonly Mood mood;

    public LevelUpRequest(int level, Mood mood) : base("/game/user/level_up") { this.level = level; this.mood = mood; }
}
