/*
 * Builds a diff class for the user schema, with one field per field of the schema's "root" object.
 * The field types are adjusted for diffs. Value-type primitives and enums become Nullable. Arrays
 * and maps become UserDiffArrayElement and UserDiffMapElement references handed to ArrayGenerator.
 * Branches reference a Branch_ wrapper name. Unlike CommonGenerator, it walks only "root": nested
 * types are referenced by name and not generated here. It adds no id field and never sets the
 * setter flag. As elsewhere, generators are queued during the walk, run afterwards, and the files
 * are written last.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace ElsaZo
{
    public class UserDiffGenerator
    {
    private readonly JObject _declaration;
    private readonly string _storageName;
    private readonly string _storagePath;
    private readonly string _storageSpace;
    private readonly string _globalSpace;

    private readonly List<IStructGenerator> _generators = new List<IStructGenerator>();
    private readonly ContainerGroup _containers = new ContainerGroup();

    public UserDiffGenerator(JObject declaration, string storageName, string storagePath, string storageSpace, string globalSpace)
    {
        // Only the "schema" part of the template is kept; a missing one leaves null and
        // _ApplyFields then throws.
        _declaration = declaration.GetValue(StorageGenerator.SchemaKey) as JObject;
        _storageName = storageName;
        _storagePath = storagePath;
        _storageSpace = storageSpace;
        _globalSpace = globalSpace;
    }

    public void Generate()
    {
        // Add throws if Generate runs twice on one instance.
        _containers.Containers.Add(_storageName, new ClassContainer(_storageName, false, null));
        _ApplyFields(_storageName, "root");

        _ApplyGenerators();

        _CreateFiles(_storagePath, _storageSpace);
    }

    private void _ApplyFields(string parentName, string objName)
    {
        var obj = _declaration.GetValue(objName) as JObject;

        foreach (var field in obj)
        {
            var fieldType = field.Value.Value<string>();
            _ApplyField(parentName, field.Key, fieldType);
        }
    }

    private void _ApplyGenerators()
    {
        foreach (var generator in _generators)
        {
            generator.Generate();
        }
    }

    private void _ApplyField(string parentName, string fieldName, string fieldType)
    {
        var schemaType = ContentTools.GetSchemaType(fieldType);
        string typeField = ContentTools.GetTypeArgs(fieldType);

        switch (schemaType)
        {
            case ContentTools.FieldType.Primitive:
                {
                    // Example: "int" becomes Nullable<int>, while "string" stays a plain string.
                    var primitiveField = new PrimitiveGenerator(parentName, fieldName,typeField, _containers, false, ContentTools.IsValueType(typeField));
                    _generators.Add(primitiveField);
                }
                break;
            case ContentTools.FieldType.Link:
            {
                // Links stay plain string references without Nullable wrapping.
                var primitiveField = new PrimitiveGenerator(parentName, fieldName,"link", _containers);
                _generators.Add(primitiveField);
            }
            break;
            case ContentTools.FieldType.Enumeration:
                {
                    // Uses the same naming as EnumGenerator. "enum<color>" gives Nullable<Color>,
                    // matching the enum written by UserGenerator into the same namespace.
                    var primitiveField = new PrimitiveGenerator(parentName, fieldName, ContentTools.FieldNameToEnumName(typeField), _containers, false, true);
                    _generators.Add(primitiveField);
                }
                break;
            case ContentTools.FieldType.Shared:
                {
                    // Same fully qualified name as CommonGenerator builds for shared fields.
                    var sharedField = new CustomGenerator(parentName, fieldName,
                            ContentTools.TypeToFullType(_globalSpace, typeField, typeField), _containers);
                    _generators.Add(sharedField);
                }
                break;
            case ContentTools.FieldType.Custom:
                {
                    // Referenced by bare name. The class of that name is written into the same
                    // namespace by UserGenerator from the same schema.
                    var customField = new CustomGenerator(parentName, fieldName, typeField, _containers);
                    _generators.Add(customField);
                }
                break;
            case ContentTools.FieldType.Array:
                {
                    // Example: "array<custom<Item>>" gives type args "custom<Item>", then "Item",
                    // so the type is UserDiffArrayElement<Item>. Element kinds are not checked
                    // here.
                    var typeFieldType = ContentTools.GetTypeArgs(typeField);
                    var fieldTypeReference = new System.CodeDom.CodeTypeReference(
                        typeof(UserDiffArrayElement<>).FullName,
                        ContentTools.GetTypeReference(typeFieldType));
                    var arrayField = new ArrayGenerator(parentName ,fieldName, fieldTypeReference, _containers);
                    _generators.Add(arrayField);
                }
                break;
            case ContentTools.FieldType.Map:
                {
                    // Example: "map<string,int>" gives UserDiffMapElement<string,int>. This also
                    // needs at least one comma, or mapPair[1] throws.
                    var mapPair = typeField.Split(',');
                    var keyType = mapPair[0];
                    var valueType = mapPair[1];

                    var keyTypeField = ContentTools.GetTypeArgs(keyType);
                    var valueTypeField = ContentTools.GetTypeArgs(valueType);


                    var fieldTypeReference = new System.CodeDom.CodeTypeReference(
                        typeof(UserDiffMapElement<,>).FullName,
                            ContentTools.GetTypeReference(keyTypeField),
                            ContentTools.GetTypeReference(valueTypeField));

                    // The prebuilt element reference goes through ArrayGenerator, just as for
                    // arrays.
                    var mapField = new ArrayGenerator(parentName, fieldName, fieldTypeReference, _containers);
                    _generators.Add(mapField);

                }
                break;
            case ContentTools.FieldType.Branch:
                {
                    // Example: field "weapon" references "Branch_Weapon"; this class only uses the
                    // name and creates no such type.
                    var wrapperName = ContentTools.FieldNameToBranchWrapperName(fieldName);

                    var branchField = new CustomGenerator(parentName, fieldName, wrapperName, _containers);
                    _generators.Add(branchField);
                }
                break;
            default:
                return;
        }
    }
     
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
    }
}
