/*
 * Xunit tests set out how ContentParser fills objects from Newtonsoft JSON tokens. Parse<T> is
 * expected to set public, private and inherited protected fields by JSON name and skip unknown
 * keys. It should also build lists, dictionaries, nullable ints and enums, and give IDataFactory
 * types a second object built from the same JSON. ParseContent<T> is expected to put each array
 * entry's data into the field named by its key.
 */
using System;
using System.Collections.Generic;
using ElsaZo;
using Newtonsoft.Json.Linq;
using Xunit;

public class ParserTests
{
    public enum Mood { calm, happy }

    public class Base
    {
        /// <summary>
        /// Protected and readable only through Level, so the test can confirm that inherited
        /// non-public fields are filled.
        /// </summary>
        protected int level;
        public int Level => level;
    }

    public class Hero : Base
    {
        public string name;
        /// <summary>
        /// Private, with a read-only accessor, so the test checks that nested objects reach private
        /// fields.
        /// </summary>
        private Hero friend;
        public List<int> scores;
        public Dictionary<string, Hero> party;
        public int? bonus;
        public Mood? mood;
        public Reward reward;
        public Hero Friend => friend;
    }

    public class Coin
    {
        public int amount;
    }

    public class Reward : ContentParser.IDataFactory
    {
        public string kind;
        public object branch;

        /// <summary>
        /// The test expects the reward JSON's amount, which Reward has no field for, to end up in
        /// the Coin passed to SetBranchObject.
        /// </summary>
        public Type GetBranchType() => typeof(Coin);

        public void SetBranchObject(object branchObject) { branch = branchObject; }
    }

    public class Content
    {
        public List<Hero> heroes;
        public Coin coin;
    }

    [Fact]
    public void R1_ParsesFieldsNullablesListsDictionariesAndDataFactories()
    {
        var hero = new ContentParser().Parse<Hero>(JToken.Parse(@"{
            ""name"": ""Ann"", ""level"": 3, ""unknown"": 1,
            ""friend"": {""name"": ""Bob""},
            ""scores"": [1, 2],
            ""party"": [{""Key"": ""cat"", ""Value"": {""name"": ""Tom""}}],
            ""bonus"": 5, ""mood"": ""happy"",
            ""reward"": {""kind"": ""coin"", ""amount"": 7}}"));

        Assert.Equal("Ann", hero.name);
        Assert.Equal(3, hero.Level);
        Assert.Equal("Bob", hero.Friend.name);
        Assert.Equal(new[] { 1, 2 }, hero.scores);
        Assert.Equal("Tom", hero.party["cat"].name);
        Assert.Equal(5, hero.bonus);
        Assert.Equal(Mood.happy, hero.mood);
        Assert.Equal("coin", hero.reward.kind);
        Assert.Equal(7, Assert.IsType<Coin>(hero.reward.branch).amount);
    }

    [Fact]
    public void R1_NullablesTakeNullAndAbsentFieldsStayDefault()
    {
        // The number 1 is expected to select happy, since calm is 0 and happy is 1.
        var hero = new ContentParser().Parse<Hero>(JToken.Parse(@"{""bonus"": null, ""mood"": 1}"));
        Assert.Null(hero.bonus);
        Assert.Equal(Mood.happy, hero.mood);
        Assert.Null(hero.name);
        Assert.Null(hero.scores);
    }

    [Fact]
    public void R2_ContentArraySetsFieldByKey()
    {
        var content = new ContentParser().ParseContent<Content>(JArray.Parse(@"[
            {""key"": ""heroes"", ""data"": [{""name"": ""Ann""}]},
            {""key"": ""coin"", ""data"": {""amount"": 2}},
            {""key"": ""missing"", ""data"": 1}]"));

        Assert.Equal("Ann", Assert.Single(content.heroes).name);
        Assert.Equal(2, content.coin.amount);
    }
}
