using System.CodeDom;

namespace ElsaZo
{
    /// <summary>
    /// Adds a read-only string property Id to the root class of a non-shared storage.
    /// </summary>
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
            var staticCollection = _containers.GetContainer(_rootName);

            var fieldTypeReference = new CodeTypeReference(typeof(string));
            var fName = "id";
            var propName = "Id";

            staticCollection.AddField(fName, fieldTypeReference, true, true);
            staticCollection.AddProperty(fName, propName, fieldTypeReference, false);
        }
    }
}
