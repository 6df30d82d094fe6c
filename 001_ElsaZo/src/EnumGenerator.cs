/*
 * Adds a field and property of an enum type to a parent class. When told to, it also creates the
 * enum type from the variant list. The enum's type name comes from the schema type argument, not
 * the field name.
 */
using System.Collections.Generic;
using System.CodeDom;

namespace ElsaZo
{
    public class EnumGenerator : IStructGenerator
    {
    private readonly ContainerGroup _containers;
    private readonly List<string> _variants;
    private readonly string _rootName;
    private readonly string _fieldName;
    private readonly string _fieldType;
    private readonly bool _generateType;
    private readonly bool _hasSet;

    public EnumGenerator(string rootName, string fieldName, string fieldType, List<string> variants, ContainerGroup containers, bool generateType, bool hasSet)
    {
        _rootName = rootName;
        _fieldName = fieldName;
        _fieldType = fieldType;
        _variants = variants;
        _containers = containers;
        _generateType = generateType;
        _hasSet = hasSet;
    }

    public void Generate()
    {
        var container = _containers.GetContainer(_rootName);
        // Example: "color" gives enum type "Color".
        var enumName = ContentTools.FieldNameToEnumName(_fieldType);
        var newFName = ContentTools.FieldNameToEnumTypeField(_fieldName);
        // False when another field already queued this enum. Since GetEnum returns the same
        // container, generating again would append the variants a second time.
        if (_generateType)
        {
            _generateEnum(enumName);
        }
        _generateField(container, enumName, newFName);
    }

    private void _generateEnum(string enumName)
    {
        // Throws if a class container already holds this name.
        var enumContainer = _containers.GetEnum(enumName);

        foreach (var variant in _variants)
        {
            enumContainer.AddField(variant);
        }
    }

    private void _generateField(ClassContainer holder, string enumName, string fieldName)
    {
        var fieldTypeReference = new CodeTypeReference(enumName);

        var propName = ContentTools.FieldNameToPropertyName(fieldName);
        holder.AddField(fieldName, fieldTypeReference, true, true);
        holder.AddProperty(fieldName, propName, fieldTypeReference,_hasSet);

    }
    }
}
