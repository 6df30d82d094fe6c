/*
 * Adds a field and a property typed by a class name to its parent type's container, created by
 * name if it does not exist yet. The type name is used verbatim: shared types arrive fully
 * qualified, nested custom types arrive bare.
 */
using System.CodeDom;

namespace ElsaZo
{
    public class CustomGenerator : IStructGenerator
    {
    private readonly ContainerGroup _containers;
    private readonly string _rootName;
    private readonly string _fieldName;
    private readonly string _fieldType;
    private readonly bool _hasSet;

    public CustomGenerator(string rootName, string fieldName, string fieldType, ContainerGroup containers, bool hasSet = false)
    {
        _rootName = rootName;
        _fieldName = fieldName;
        _fieldType = fieldType;
        _containers = containers;
        _hasSet = hasSet;
    }

    public void Generate()
    {
        var container = _containers.GetContainer(_rootName);

        var fieldTypeReference = new CodeTypeReference(_fieldType);
        var propName = ContentTools.FieldNameToPropertyName(_fieldName);
        // The field and the property share the raw field name, while the property name has an
        // uppercased first letter.
        container.AddField(_fieldName, fieldTypeReference, true, true);
        container.AddProperty(_fieldName, propName, fieldTypeReference,_hasSet);
    }
    }
}
