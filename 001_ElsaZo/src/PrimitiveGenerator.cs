/*
 * Adds a field and property whose type comes from GetTypeReference, optionally wrapped as
 * Nullable. Names outside that method's list pass through unchanged, which lets callers use it for
 * enum type names too.
 */
using System.CodeDom;


namespace ElsaZo
{
    public class PrimitiveGenerator : IStructGenerator
    {
    private readonly ContainerGroup _containers;
    private string _rootName;
    private string _fieldName;
    private string _fieldType;
    private readonly bool _hasSet;
    private readonly bool _nullable;

    public PrimitiveGenerator(string rootName, string fieldName, string fieldType, ContainerGroup containers,bool hasSet = false, bool nullable = false)
    {
        _rootName = rootName;
        _fieldName = fieldName;
        _fieldType = fieldType;
        _containers = containers;
        _hasSet = hasSet;
        _nullable = nullable;
    }

    public void Generate()
    {
        var container = _containers.GetContainer(_rootName);

        var fieldTypeReference = ContentTools.GetTypeReference(_fieldType);
        var propName = ContentTools.FieldNameToPropertyName(_fieldName);
        // Wrapping happens after the lookup. For example, "int" with nullable on becomes
        // Nullable<int>, and "Color" becomes Nullable<Color>.
        fieldTypeReference = _nullable ? ContentTools.WrapAsNullable(fieldTypeReference) : fieldTypeReference;
        container.AddField(_fieldName, fieldTypeReference, true, true);
        container.AddProperty(_fieldName, propName, fieldTypeReference, _hasSet);

    }
    }
}
