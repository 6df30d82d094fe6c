/*
 * Generates a C# source file with one class that holds a DiffWrapper list field for each storage
 * type name it is given. Generate builds the declaration from the stored names and then writes it
 * to path/className.cs in the given namespace.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.IO;

namespace ElsaZo
{
    /// <summary>
    /// Builds a class holding one list of diff wrappers per non-shared storage type.
    /// </summary>
    public class WrapperGenerator
    {
        /// <summary>
        /// The caller's list is kept by reference, so changes made to it before Generate runs show
        /// up in the output.
        /// </summary>
        private List<string> globals;
        public WrapperGenerator(List<string> storages)
        {
            globals = storages;
        }
        public void Generate(string path, string space, string className)
        {
            var fileName = className + ".cs";
            var fullPath = Path.Combine(path, fileName);
            var wrapper = GenerateStruct(className, space);
            ContentTools.GenerateFiles(fullPath, space, wrapper);
        }

        private CodeTypeDeclaration GenerateStruct(string className,string space)
        {
            var container = new ClassContainer(className);
            foreach (var global in globals)
            {
                // Each storage name is qualified with the same namespace the file is written into.
                var fullTypeName = ContentTools.TypeToFullType(space, global, global);
                // The field type is List<ElsaZo.Shared.DiffWrapper<T>>, where T is that storage's
                // full type name.
                var type = new CodeTypeReference(typeof(List<>).FullName, new CodeTypeReference("ElsaZo.Shared.DiffWrapper", new CodeTypeReference(fullTypeName)));
                // The field takes the storage type's name, so a duplicate name in the list yields
                // duplicate fields.
                container.AddField(global, type, true, false);
            }
            return container.Declaration;
        }
    }
}
