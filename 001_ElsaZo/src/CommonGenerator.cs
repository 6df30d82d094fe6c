/*
 * Walks a JSON schema declaration from its "root" entry and turns it into CodeDom type
 * declarations, one source file per type. Generate registers the root class under the storage
 * name. _ApplyFields and _ApplyField then recurse through custom, array, map and branch types,
 * queuing one IStructGenerator per field instead of emitting members at once. Only after the walk
 * does _ApplyGenerators run that queue, and each generator adds members to the containers in the
 * shared ContainerGroup. _CreateFiles then writes every container, so the walk, the generators and
 * the file writing must run in that order. _cachedTypes is shared by the whole recursion, so a
 * nested schema type is walked once and an enum type is created once.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElsaZo
{
    public class CommonGenerator
    {
    /// <summary>
    /// Schema object whose keys are type names ("root" and each nested type); values are field
    /// objects, enum variant arrays or branch variant objects.
    /// </summary>
    private readonly JObject _declaration;
    private readonly string _storageName;
    private readonly string _storagePath;
    private readonly string _storageSpace;
    private readonly string _globalSpace;
    /// <summary>
    /// When true, only fields found at depth 0 are given a setter; deeper fields never are.
    /// </summary>
    private readonly bool _firstLevelSetter;
    /// <summary>
    /// When true, no id field is added to the root class.
    /// </summary>
    private readonly bool _shared;

    /// <summary>
    /// Names of schema types already walked and of enum types already queued for creation; checked
    /// before walking or creating them again.
    /// </summary>
    private readonly List<string> _cachedTypes = new List<string>();
    /// <summary>
    /// Run in insertion order, which is depth-first field order. Members therefore appear in that
    /// order within each container.
    /// </summary>
    private readonly List<IStructGenerator> _generators = new List<IStructGenerator>();
    /// <summary>
    /// Keyed by type name; each entry becomes one generated file.
    /// </summary>
    private readonly ContainerGroup _containers = new ContainerGroup();

    public CommonGenerator(JObject declaration, string storageName, string storagePath, string storageSpace, string globalSpace
        , bool isShared, bool firstLevelSetter)
    {
        _declaration = declaration;
        _storageName = storageName;
        _storagePath = storagePath;
        _storageSpace = storageSpace;
        _globalSpace = globalSpace;
        _shared = isShared;
        _firstLevelSetter = firstLevelSetter;

    }

    public void Generate()
    {
        // The root fields land in a class named after the storage, not "root". Dictionary.Add
        // throws if the key already exists, so Generate can run only once per instance.
        _containers.Containers.Add(_storageName, new ClassContainer(_storageName, false, null));
        _ApplyFields(_storageName, "root", 0);

        if (!_shared)
        {
            // Queued after every field generator, so the id member follows the schema fields in
            // the root class.
            _generators.Add(new IdGenerator(_storageName, _containers));
        }

        // Must run before _CreateFiles, because the files are written from the declarations these
        // generators fill.
        _ApplyGenerators();
        
        _CreateFiles(_storagePath, _storageSpace);
    }


    /// <summary>
    /// depth is the nesting depth; 0 means a field of the root object, which is the only
    /// level that can get a setter.
    /// </summary>
    private void _ApplyFields(string parentName, string objName, int depth)
    {
        // Also stops infinite recursion when a type refers back to itself, directly or through
        // other types.
        if (_cachedTypes.Contains(objName))
        {
            return;
        }
        // Cached before its fields are walked, so a type that refers back to itself is walked once.
        _cachedTypes.Add(objName);
        // A name absent from the declaration, or not mapped to an object, gives null here, and the
        // foreach below then throws.
        var obj = _declaration.GetValue(objName) as JObject;

        foreach (KeyValuePair<string, JToken> field in obj)
        {
            // Each field value must be a string such as "int" or "custom<Item>".
            var fieldType = field.Value.Value<string>();
            _ApplyField(parentName, field.Key, fieldType, depth);
        }
    }

    private void _ApplyGenerators()
    {
        foreach (var generator in _generators)
        {
            generator.Generate();
        }
    }

    private void _ApplyField(string parentName,string fieldName, string fieldType, int depth)
    {
        // Example: "array<custom<Item>>" gives schema type Array and type args "custom<Item>",
        // taken from the first '<' to the last '>'.
        var schemaType = ContentTools.GetSchemaType(fieldType);
        string typeField = ContentTools.GetTypeArgs(fieldType);
        // Setter only when the flag is on and the field belongs directly to the root object.
        var hasSet = _firstLevelSetter && depth == 0;

        switch (schemaType)
        {
            // An unknown prefix also lands here. For example, "list<int>" is Primitive with
            // typeField "int".
            case ContentTools.FieldType.Primitive:
                {
                    var primitiveField = new PrimitiveGenerator(parentName, fieldName, typeField, _containers, hasSet);
                    _generators.Add(primitiveField);
                }
                break;
            case ContentTools.FieldType.Link:
            {
                // Any type argument is dropped; "link" maps to string in GetTypeReference.
                var primitiveField = new PrimitiveGenerator(parentName, fieldName, "link", _containers, hasSet);
                _generators.Add(primitiveField);
            }
            break;
            case ContentTools.FieldType.Enumeration:
                {
                    // The variants come from the declaration entry named by the enum's type
                    // argument, e.g. "enum<color>" reads the array under "color".
                    var variants = _FillVariants(typeField);

                    // Only the first field referencing an enum creates its type; later fields only
                    // add a field of that type.
                    var enumTypeCreatable = !_cachedTypes.Contains(typeField);
                    var enumField = new EnumGenerator(parentName, fieldName, typeField, variants, _containers, enumTypeCreatable, hasSet);
                    _generators.Add(enumField);
                    _cachedTypes.Add(typeField);
                }
                break;
            case ContentTools.FieldType.Shared:
                {
                    // Example: global space "Game" and "shared<Item>" give
                    // "Game.ItemStorage.Item". The shared type's fields are not walked here.
                    var sharedField = new CustomGenerator(parentName, fieldName,
                        ContentTools.TypeToFullType(_globalSpace, typeField, typeField), _containers, hasSet);
                    _generators.Add(sharedField);
                }
                break;
            case ContentTools.FieldType.Custom:
                {
                    var customField = new CustomGenerator(parentName, fieldName, typeField, _containers, hasSet);
                    _generators.Add(customField);
                    // The nested type's fields go into a container named after the type itself, at
                    // depth+1, so they never get setters.
                    _ApplyFields(typeField, typeField, depth+1);
                    _cachedTypes.Add(typeField);
                }
                break;
            case ContentTools.FieldType.Array:
                {
                    // Example: "array<custom<Item>>" gives element schema Custom and element type
                    // "Item". "array<int>" gives Primitive and "int".
                    var valueSchemaType = ContentTools.GetSchemaType(typeField);
                    var valueFieldType = ContentTools.GetTypeArgs(typeField);

                    switch (valueSchemaType)
                    {
                        case ContentTools.FieldType.Custom:
                            // Only custom elements need their type walked; primitive elements map
                            // directly in GetTypeReference.
                            _ApplyFields(valueFieldType, valueFieldType, depth+1);
                            break;
                        case ContentTools.FieldType.Primitive:
                            break;
                        case ContentTools.FieldType.Enumeration:
                        case ContentTools.FieldType.Array:
                        case ContentTools.FieldType.Branch:
                        case ContentTools.FieldType.Map:
                        case ContentTools.FieldType.Shared:
                        case ContentTools.FieldType.Link:
                            throw new Exception($"unexpected value type of array - {valueSchemaType}");
                    }

                    // A custom element resolves to its bare name "Item", and a primitive one to
                    // its CLR type. Array fields never get a setter flag.
                    var fieldTypeReference = ContentTools.GetTypeReference(valueFieldType);
                    var arrayField = new ArrayGenerator(parentName, fieldName, fieldTypeReference, _containers);
                    _generators.Add(arrayField);
                }
                break;
            case ContentTools.FieldType.Map:
                {
                    // Split cuts at every comma. "map<string,custom<Item>>" gives type args
                    // "string,custom<Item>", so the key is "string" and the value is
                    // "custom<Item>". With no comma, mapPair[1] throws IndexOutOfRangeException.
                    var mapPair = typeField.Split(',');
                    var mapKeyFieldType = mapPair[0];
                    var mapValueFieldType = mapPair[1];

                    var keySchemaType = ContentTools.GetSchemaType(mapKeyFieldType);
                    var keyFieldType = ContentTools.GetTypeArgs(mapKeyFieldType);

                    var valueSchemaType = ContentTools.GetSchemaType(mapValueFieldType);
                    var valueFieldType = ContentTools.GetTypeArgs(mapValueFieldType);

                    // Only primitive keys are accepted; every other kind throws before any
                    // generator is queued.
                    switch (keySchemaType)
                    {
                        case ContentTools.FieldType.Primitive:
                            break;
                        case ContentTools.FieldType.Link:
                        case ContentTools.FieldType.Enumeration:
                        case ContentTools.FieldType.Array:
                        case ContentTools.FieldType.Branch:
                        case ContentTools.FieldType.Map:
                        case ContentTools.FieldType.Shared:
                        case ContentTools.FieldType.Custom:
                        default:
                            throw new Exception($"unexpected key type of map - {keySchemaType}");
                    }

                    switch (valueSchemaType)
                    {
                        case ContentTools.FieldType.Custom:
                            _ApplyFields(valueFieldType, valueFieldType, depth+1);
                            break;
                        case ContentTools.FieldType.Primitive:
                            break;
                        case ContentTools.FieldType.Enumeration:
                        case ContentTools.FieldType.Array:
                        case ContentTools.FieldType.Branch:
                        case ContentTools.FieldType.Map:
                        case ContentTools.FieldType.Shared:
                        case ContentTools.FieldType.Link:
                            throw new Exception($"unexpected value type of array - {valueSchemaType}");
                    }

                    // Receives bare type names, e.g. "string" and "Item", which MapGenerator
                    // resolves through GetTypeReference.
                    var mapField = new MapGenerator(parentName, fieldName,keyFieldType, valueFieldType, _containers);
                    _generators.Add(mapField);
                }
                break;
            case ContentTools.FieldType.Branch:
                {
                    // Variant name mapped to type name, e.g. {"sword":"custom<Sword>"} gives
                    // "sword" mapped to "Sword".
                    var types = _FillBranchTypes(typeField);
                    var branchField = new BranchGenerator(parentName, fieldName, types, _containers, hasSet);
                    _generators.Add(branchField);
                    foreach (var branchType in types)
                    {
                        // The value is already a bare name, so GetTypeArgs returns it unchanged.
                        // Each variant type is then walked as a nested class.
                        var custom = ContentTools.GetTypeArgs(branchType.Value);
                        _ApplyFields(custom, custom, depth+1);
                    } 

                }
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Writes every container, including enum containers, as "&lt;name&gt;.cs" in one folder, all
    /// under the same namespace.
    /// </summary>
    private void _CreateFiles(string modulePath, string fileSpace)
    {
        foreach (var container in _containers.Containers)
        {
            var moduleName = container.Key + ".cs";
            var fullName = System.IO.Path.Combine(modulePath, moduleName);
            var decl = container.Value.Declaration;
            ContentTools.GenerateFiles(fullName, fileSpace, decl);
        }
    }

    private List<string> _FillVariants(string key)
    {
        var result = new List<string>();
        // The entry must be a JSON array of strings. Its order becomes the enum member order.
        var keyNode = _declaration.GetValue(key) as JArray;
        foreach (var node in keyNode)
        {
            result.Add(node.Value<string>());
        }

        return result;
    }

    private Dictionary<string, string> _FillBranchTypes(string branchDeclarationKey)
    {
        var result = new Dictionary<string, string>();
        // The entry must be a JSON object whose values are type strings; only their type arguments
        // are kept.
        var typesNode = _declaration.GetValue(branchDeclarationKey) as JObject;

        foreach (var node in typesNode)
        {
            var variKey = node.Key;
            var variType = ContentTools.GetTypeArgs(node.Value.Value<string>());
            result.Add(variKey, variType);
        }

        return result;
    }
    }
}
