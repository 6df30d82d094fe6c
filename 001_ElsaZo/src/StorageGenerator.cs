/*
 * Reads a storage template's "shared" flag and "schema" object, then delegates all generation to a
 * CommonGenerator. No field in a storage gets a setter.
 */
using Newtonsoft.Json.Linq;

namespace ElsaZo
{
    public class StorageGenerator
    {
        public const string NameKey = "name";
        public const string SchemaKey = "schema";

        private readonly bool _shared;
        private readonly CommonGenerator _generator;

        public StorageGenerator(JObject declaration, string storageName, string storagePath, string storageSpace, string globalSpace)
        {
            // A missing "shared" key counts as false; a present value must convert to bool.
            this._shared = declaration.GetValue(ContentTools.SharedTypeKey)?.Value<bool>() ?? false;
            var schema = declaration.GetValue(SchemaKey) as JObject;

            // IsShared reads _shared, so it must be assigned first. A missing "schema" passes
            // null, and the walk then fails in CommonGenerator.
            this._generator = new CommonGenerator(schema, storageName, storagePath, storageSpace, globalSpace, IsShared, false);
        }

        public bool IsShared => _shared;

        public void Generate()
        {
            _generator.Generate();
        }
    }
}
