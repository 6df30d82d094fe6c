/*
 * Tests ContentGenerator by generating code into a temporary folder from three templates and
 * checking the written source text for fragments. The templates are a shared one, one that uses
 * every field kind, and a user template. Each test instance gets its own folder, and Dispose
 * deletes it, so tests never see each other's output. G7 instead passes templates the generator
 * must refuse and checks how its error message starts.
 */
using System;
using System.IO;
using ElsaZo;
using Newtonsoft.Json.Linq;
using Xunit;

public class GeneratorTests : IDisposable
{
    /// <summary>
    /// Items is shared: its class gets no Id, it stays out of the content wrapper, and Shop refers
    /// to it by its full storage type.
    /// </summary>
    const string Items = @"{""name"": ""Items"", ""shared"": true, ""schema"": {""root"": {""title"": ""string""}}}";
    /// <summary>
    /// Node refers to itself, color becomes an enum, and the link to Items becomes a plain string
    /// field.
    /// </summary>
    const string Shop = @"{""name"": ""Shop"", ""schema"": {
        ""root"": {""name"": ""string"", ""color"": ""enum<color>"", ""node"": ""custom<Node>"", ""best"": ""shared<Items>"",
                   ""prices"": ""map<string,custom<Node>>"", ""next"": ""link<Items>""},
        ""color"": [""red"", ""green""],
        ""Node"": {""count"": ""int"", ""next"": ""custom<Node>""}}}";
    /// <summary>
    /// Only the branch fields get change events and Apply code in the proxy. Name is not a branch
    /// field, so it gets no NameChanged event.
    /// </summary>
    const string User = @"{""schema"": {
        ""root"": {""level"": ""int"", ""name"": ""string"", ""mood"": ""enum<mood>"", ""stats"": ""custom<Stats>""},
        ""mood"": [""calm"", ""happy""],
        ""Stats"": {""wins"": ""int""}},
        ""branches"": {""fields"": {""level"": ""int"", ""mood"": ""enum<mood>"", ""bag"": ""map<string,int>"", ""log"": ""array<int>""}}}";

    /// <summary>
    /// xUnit creates a new instance for each test, so every test writes to its own folder.
    /// </summary>
    readonly string path = Path.Combine(Path.GetTempPath(), "ElsaZo.Tests." + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
    }

    /// <summary>
    /// With no templates given, Items and Shop are generated; G7 passes only its own template.
    /// </summary>
    void Generate(string user = User, params string[] templates)
    {
        var parsed = Array.ConvertAll(templates.Length == 0 ? new[] { Items, Shop } : templates, JObject.Parse);
        new ContentGenerator(parsed, JObject.Parse(user), path, "Space", "Content", "User", "UserDiff", "UserProxy").Generate();
    }

    string Read(string file) => File.ReadAllText(Path.Combine(path, file));

    [Fact]
    public void G1_StorageClassesEnumsCustomSharedMapsAndId()
    {
        Generate();
        var shop = Read("Shop/Shop.cs");
        Assert.Contains("namespace Space.ShopStorage", shop);
        Assert.Contains("public class Shop", shop);
        // Carriage returns are removed so that the newline check holds when the output uses CRLF.
        Assert.Contains("[System.Runtime.Serialization.DataMemberAttribute()]\n        private string name;", shop.Replace("\r", ""));
        Assert.Contains("public string Name", shop);
        // With no "set" anywhere in the file, every storage property of a non-user template is
        // read-only.
        Assert.DoesNotContain("set", shop);
        Assert.Contains("private Color color;", shop);
        Assert.Contains("private Node node;", shop);
        Assert.Contains("private Space.ItemsStorage.Items best;", shop);
        Assert.Contains("private System.Collections.Generic.Dictionary<string, Node> prices;", shop);
        Assert.Contains("private string next;", shop);
        Assert.Contains("public string Id", shop);
        var color = Read("Shop/Color.cs");
        Assert.Contains("public enum Color", color);
        Assert.Contains("red,", color);
        var node = Read("Shop/Node.cs");
        // Two pieces after the split means exactly one occurrence, so the self-referencing field
        // appears once.
        Assert.Equal(2, node.Split("private Node next;").Length);
        Assert.DoesNotContain("Id", Read("Items/Items.cs"));
    }

    [Fact]
    public void G2_WrapperListsEachNonSharedStorage()
    {
        Generate();
        var content = Read("Content.cs");
        // The wrapper sits in the root namespace itself, not in a Storage namespace.
        Assert.Contains("namespace Space\n", content.Replace("\r", ""));
        Assert.Contains("public System.Collections.Generic.List<ElsaZo.Shared.DiffWrapper<Space.ShopStorage.Shop>> Shop;", content);
        Assert.DoesNotContain("ItemsStorage", content);
    }

    [Fact]
    public void G3_UserClassHasSettersAtRootAndId()
    {
        Generate();
        var user = Read("User/User.cs");
        Assert.Contains("namespace Space.UserStorage", user);
        Assert.Contains("public int Level", user);
        Assert.Contains("level = value;", user);
        Assert.Contains("public string Id", user);
        // Setters exist only at the user's root; the nested Stats class has none.
        Assert.DoesNotContain("wins = value;", Read("User/Stats.cs"));
    }

    [Fact]
    public void G4_UserDiffHasNullableRootFieldsOnly()
    {
        Generate();
        var diff = Read("User/UserDiff.cs");
        // Value types become Nullable while string and custom types stay as they are. Only root
        // fields appear, so the nested wins and the Id are absent.
        Assert.Contains("private System.Nullable<int> level;", diff);
        Assert.Contains("private string name;", diff);
        Assert.Contains("private System.Nullable<Mood> mood;", diff);
        Assert.Contains("private Stats stats;", diff);
        Assert.DoesNotContain("wins", diff);
        Assert.DoesNotContain("Id", diff);
    }

    [Fact]
    public void G5_UserProxyReadsTheUserRaisesChangesAndApplies()
    {
        Generate();
        var proxy = Read("User/UserProxy.cs");
        Assert.Contains("public UserProxy(User user)", proxy);
        Assert.Contains("return user.Level;", proxy);
        Assert.Contains("public Mood Mood", proxy);
        Assert.Contains("public event System.Action<int> LevelChanged;", proxy);
        Assert.Contains("public event System.Action<Mood> MoodChanged;", proxy);
        Assert.Contains("public void Apply(UserDiff diff)", proxy);
        Assert.Contains("LevelChanged?.Invoke(diff.Level);", proxy);
        Assert.Contains("MoodChanged?.Invoke(diff.Mood);", proxy);
        Assert.Contains("if (diff.Level != null && ", proxy);
        Assert.Contains("diff.Bag.Apply((key, diffType, oldValue, newValue)", proxy);
        // A map update writes by key and an array update writes by index, both with the new value.
        Assert.Contains("case ElsaZo.DiffType.update:\nuser.Bag[key] = newValue;", proxy);
        Assert.Contains("diff.Log.Apply((index, diffType, oldValue, newValue)", proxy);
        Assert.Contains("case ElsaZo.DiffType.update:\nuser.Log[index] = newValue;", proxy);
        Assert.Contains("public event Action<KeyValuePair<int, int>> LogElementChanged;", proxy);
        Assert.Contains("LogElementChanged?.Invoke(new KeyValuePair<int,int>(index, newValue));", proxy);
        Assert.DoesNotContain("NameChanged", proxy);
        Assert.DoesNotContain("set", proxy);
    }

    [Fact]
    public void G6_OutputFolderIsWrittenAnew()
    {
        // A stale folder is created first to show that Generate removes what the output folder
        // held.
        Directory.CreateDirectory(Path.Combine(path, "Old"));
        File.WriteAllText(Path.Combine(path, "Old", "Stale.cs"), "");
        Generate();
        Assert.False(Directory.Exists(Path.Combine(path, "Old")));
        Assert.True(File.Exists(Path.Combine(path, "Shop", "Shop.cs")));
    }

    [Theory]
    [InlineData("array<enum<color>>", "unexpected value type of array")]
    [InlineData("map<custom<Node>,int>", "unexpected key type of map")]
    [InlineData("map<string,array<int>>", "unexpected value type of array")]
    public void G7_SchemaErrors(string fieldType, string message)
    {
        // The template also defines color and Node, so the only thing the error can come from is
        // the field's type.
        var template = $@"{{""name"": ""Bad"", ""schema"": {{""root"": {{""field"": ""{fieldType}""}}, ""color"": [""red""], ""Node"": {{}}}}}}";
        // Assert.Throws<Exception> passes only for exactly Exception, not for a derived type.
        var error = Assert.Throws<Exception>(() => Generate(User, template));
        Assert.StartsWith(message, error.Message);
    }
}
