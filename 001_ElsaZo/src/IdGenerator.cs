/*
 * Adds a string "id" field and an "Id" property to the named class, passing false as the setter
 * flag.
 */
using System.CodeDom;

namespace ElsaZo
{
    public class IdGenerator : IStructGenerator
    {
        private readonly ContainerGroup _containers;
        private string _rootName;

        public IdGenerator(string rootName, ContainerGroup containers)
        {
            _rootName = rootName;
            _containers = containers;
        }

        public void Generate()
        {
            var container = _containers.GetContainer(_rootName);

            var fieldTypeReference = new CodeTypeReference(typeof(string));
            var fName = "id";
            var propName = "Id";

            // Uses the same container lookup as the field generators, so it adds to the root class
            // that they fill.
            container.AddField(fName, fieldTypeReference, true, true);
            container.AddProperty(fName, propName, fieldTypeReference, false);
        }
    }
}
