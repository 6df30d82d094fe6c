/*
 * Runs CommonGenerator on the user template's schema with the id field included. Setters are
 * enabled, but only fields directly on the root object receive them.
 */
using Newtonsoft.Json.Linq;

namespace ElsaZo
{
    public class UserGenerator
    {
        private readonly CommonGenerator _generator;

        public UserGenerator(JObject declaration, string storageName, string storagePath, string storageSpace, string globalSpace)
        {
            var schema = declaration.GetValue(StorageGenerator.SchemaKey) as JObject;

            // false means not shared, so the id is added; true enables first-level setters.
            _generator = new CommonGenerator(schema, storageName, storagePath, storageSpace, globalSpace, false, true);
        }

        public void Generate()
        {
            _generator.Generate();
        }
    }
}
