/*
 * Adds a Dictionary field and property to a parent class. The key and value names are resolved
 * through GetTypeReference, so ("string", "Item") gives Dictionary<string, Item>. False is always
 * passed as the setter flag.
 */
using System.CodeDom;
using System.Collections.Generic;

namespace ElsaZo
{
    public class MapGenerator : IStructGenerator
    {
    private readonly ContainerGroup _containers;
    private string _rootName;
    private string _fieldName;
    private string _keyType;
    private string _valueType;

    public MapGenerator(string rootName, string fieldName,string keyType, string valueType, ContainerGroup containers)
    {
        _rootName = rootName;
        _fieldName = fieldName;
        _keyType = keyType;
        _valueType = valueType;
        _containers = containers;
    }

    public void Generate()
    {
        var container = _containers.GetContainer(_rootName);

        // Dictionary<,>'s full name is the generic definition name, and the two references become
        // its type arguments.
        var fieldTypeReference = new CodeTypeReference(typeof(Dictionary<,>).FullName,
            ContentTools.GetTypeReference(_keyType), ContentTools.GetTypeReference(_valueType));
        var propName = ContentTools.FieldNameToPropertyName(_fieldName);
        container.AddField(_fieldName, fieldTypeReference, true, true);
        container.AddProperty(_fieldName, propName, fieldTypeReference,false);
    }
    }
}
