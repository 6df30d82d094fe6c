/*
 * Holds the type declarations being built, keyed by type name, which generators fill and file
 * writers read. Both getters create an entry on first request, so generators can run in any order
 * without pre-registering types.
 */
using System.Collections.Generic;

namespace ElsaZo
{
    public class ContainerGroup
    {
        private readonly Dictionary<string, IStructContainer> _containers = new Dictionary<string, IStructContainer>();

        public ContainerGroup()
        {
        }

        /// <summary>
        /// Exposes the dictionary itself, so callers can add entries directly, as the root
        /// registration does.
        /// </summary>
        public Dictionary<string, IStructContainer> Containers => _containers;

        public ClassContainer GetContainer(string rootName)
        {
            IStructContainer container;

            if (!Containers.TryGetValue(rootName, out container))
            {
                Containers[rootName] = container = new ClassContainer(rootName, false, null);
            }
            
            // If the name already holds an enum container, this cast throws InvalidCastException.
            return (ClassContainer) container;
        }

        public EnumContainer GetEnum(string rootName)
        {
            IStructContainer container;

            if (!Containers.TryGetValue(rootName, out container))
            {
                Containers[rootName] = container = new EnumContainer(rootName);
            }
            
            // Likewise throws if the name already holds a class container.
            return (EnumContainer) container;
        }
    }
}
