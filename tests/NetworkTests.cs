using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElsaZo;
using ElsaZo.Stubs;
using Newtonsoft.Json.Linq;
using Xunit;
using static ElsaZo.NetworkProtocol;

public class NetworkTests : IDisposable
{
    public class User
    {
        public string id;
        public string name;
        public int level;
    }

    /// <summary>
    /// Nullable, so a field missing from the diff stays null, as test R6 checks for name.
    /// </summary>
    public class Diff
    {
        public int? level;
        public string name;
    }

    public class Proxy
    {
        public User user;
    }

    public class Item
    {
        public string title;
        public int price;
    }

    public class Content
    {
        public List<Item> items;
    }

    public class LevelRequest : GameCommonRequest
    {
        public readonly int level;

        public LevelRequest(int level) : base("/game/user/level") { this.level = level; }
    }

    readonly GameServer server = new GameServer(GameServer.FreePort());
    /// <summary>
    /// Records each call instead of patching, so tests can check what was passed and how often.
    /// </summary>
    readonly List<(Diff Diff, Proxy Proxy)> patches = new List<(Diff, Proxy)>();
    readonly NetworkFacade<Proxy, User, Diff, Content> facade;
    readonly NetworkService service;

    public NetworkTests()
    {
        server.Start();
        facade = new NetworkFacade<Proxy, User, Diff, Content>(server.Address, 5, user => new Proxy { user = user }, (diff, proxy) => patches.Add((diff, proxy)));
        service = new NetworkService(new NetworkClient(new ContentParser(), server.Address, 5));
    }

    public void Dispose()
    {
        facade.Dispose();
        server.Dispose();
    }

    [Fact]
    public void R4_R5_FacadeGuardsBeforeLoginAndContent()
    {
        // Before login and before content has loaded, the getters throw a plain Exception with
        // these messages.
        Assert.Equal("User is not ready!", Assert.Throws<Exception>(() => facade.UserProxy).Message);
        Assert.Equal("Game content is not ready!", Assert.Throws<Exception>(() => facade.GameContent).Message);
    }

    [Fact]
    public async Task R3_SendRequestJoinsServerAndTransportErrors()
    {
        var refused = await service.SendRequest<LoginResponse>(new LoginRequest("admin", "wrong"), null);
        // A server-side error arrives as the error text followed by a line break.
        Assert.Equal((false, "wrong username or password" + Environment.NewLine), (refused.isSucess, refused.error));

        var unauthorized = await service.SendRequest<GetContentResponse>(new GetContentRequest(), "unknown");
        Assert.False(unauthorized.isSucess);
        Assert.Equal(new[] { "HTTP/1.1 401 Unauthorized", "invalid token" }, unauthorized.error.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        Assert.Null(unauthorized.response);

        // With the listener stopped, the request fails at the transport, which still yields a
        // non-empty error.
        server.Stop();
        var unreachable = await service.SendRequest<LoginResponse>(new LoginRequest("admin", "admin"), null);
        Assert.False(unreachable.isSucess);
        Assert.NotEmpty(unreachable.error);
    }

    [Fact]
    public async Task R4_LoginBuildsTheProxyFromTheReturnedUser()
    {
        // An empty device id is refused by the server, and no proxy is set.
        var refused = await facade.Login("");
        Assert.Equal((false, "no device id" + Environment.NewLine), refused);
        Assert.Throws<Exception>(() => facade.UserProxy);

        var login = await facade.Login(NetworkTools.DeviceId);
        // A successful login gives an empty error string, while a successful LoadContent gives
        // null (see R5).
        Assert.Equal((true, ""), login);
        Assert.Equal("player", facade.UserProxy.user.name);
        Assert.Equal(1, facade.UserProxy.user.level);
        Assert.NotEmpty(facade.UserProxy.user.id);
    }

    [Fact]
    public async Task R5_LoadContentParsesTheContentArray()
    {
        // Without a login there is no game token, so the server refuses the content request.
        Assert.False((await facade.LoadContent()).Result);
        await facade.Login(NetworkTools.DeviceId);
        Assert.Equal((true, null), await facade.LoadContent());
        Assert.Equal(new[] { "Sword", "Shield" }, facade.GameContent.items.ConvertAll(item => item.title));
    }

    [Fact]
    public async Task R6_RequestHandsTheDiffAndProxyToThePatchFactoryFirst()
    {
        await facade.Login(NetworkTools.DeviceId);
        // Data is the request body echoed by the server. The diff holds only level, because name
        // did not change.
        var response = await facade.Request<JObject>(new LevelRequest(4));
        Assert.True(response.Result);
        Assert.Equal(4, response.Data.Value<int>("level"));
        var patch = Assert.Single(patches);
        Assert.Equal(4, patch.Diff.level);
        Assert.Null(patch.Diff.name);
        Assert.Same(facade.UserProxy, patch.Proxy);

        // A failed request never reaches the patch callback, so the count stays at one.
        server.Stop();
        Assert.False((await facade.Request<JObject>(new LevelRequest(5))).Result);
        Assert.Single(patches);
    }

    [Fact]
    public async Task R7_MessagesArriveAgainAfterAReconnectAndStopOnDispose()
    {
        var messages = new System.Collections.Concurrent.BlockingCollection<string>();
        facade.MessageReceived += messages.Add;
        await facade.Login(NetworkTools.DeviceId);
        Assert.Contains(@"""diff"":{""level"":", await RequestUntilMessage(messages));

        // Stop aborts the open streams; messages arriving after Start show that the facade reads
        // the stream again.
        server.Stop();
        server.Start();
        Assert.NotNull(await RequestUntilMessage(messages));

        facade.Dispose();
        await facade.Request<JObject>(new LevelRequest(100));
        // After Dispose, no message may arrive within 1.5 seconds, even though the request itself
        // is still sent.
        Assert.False(messages.TryTake(out _, 1500));
    }

    // The stream opens in the background, so requests are sent until one's message arrives.
    async Task<string> RequestUntilMessage(System.Collections.Concurrent.BlockingCollection<string> messages)
    {
        string message = null;
        // Levels start at 2 and rise, so each request changes the level from the initial 1 and its
        // diff is never empty. At most 48 requests are tried, each followed by a wait of 200 ms,
        // and null is returned if none brings a message.
        for (var level = 2; message == null && level < 50; level++)
        {
            await facade.Request<JObject>(new LevelRequest(level));
            messages.TryTake(out message, 200);
        }
        return message;
    }

    [Fact]
    public async Task R9_AccountLoginSchemaAndUserRemoval()
    {
        var token = (await service.SendRequest<LoginResponse>(new LoginRequest("admin", "admin"), null)).response.token;
        Assert.NotEmpty(token);

        var schema = await service.SendRequest<GetSchemaResponse>(new GetSchemaRequest(), token);
        Assert.True(schema.isSucess);
        Assert.Equal("Items", schema.response.templates[0].Value<string>("name"));
        Assert.NotNull(schema.response.userTemplate["branches"]);

        await facade.Login("device-1");
        var removed = await service.SendRequest<RemoveUserResponse>(new RemoveUserRequest("device-1"), token);
        Assert.Equal(facade.UserProxy.user.id, removed.response.userId);
        // The first removal deleted the device's user, so the second one finds no such device.
        var again = await service.SendRequest<RemoveUserResponse>(new RemoveUserRequest("device-1"), token);
        Assert.Equal((false, "unknown device" + Environment.NewLine), (again.isSucess, again.error));
    }
}
