/*
 * Builds CodeDOM class and enum declarations for generated data types, using containers fetched by
 * name from a shared ContainerGroup. BranchGenerator gives a root class a field and property of a
 * wrapper type, and fills an enum with one member per variant key. It then gives the wrapper an
 * enum-typed field, an object data field, one typed getter per variant, a method declared to
 * return System.Type, and a one-parameter method. ArrayGenerator gives a root class a field and
 * read-only property whose type is a generic built from a looked-up name, with the field type as
 * its argument. ClassContainer wraps a CodeTypeDeclaration and supplies the field, property and
 * method helpers both generators call.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ElsaZo
{
  public class BranchGenerator : IStructGenerator
  {
    private string _rootName;
    private string _fieldName;
    /// <summary>
    /// Maps each variant key, which becomes an enum member name, to the name of that variant's data
    /// type. The enum and every per-variant method body loop over this same dictionary.
    /// </summary>
    private Dictionary<string, string> _variants;
    private readonly ContainerGroup _containers;
    /// <summary>
    /// Decides only whether the root class's property gets a setter; the wrapper's own enum
    /// property never gets one.
    /// </summary>
    private readonly bool _hasSet;

    public BranchGenerator(string rootName, string fieldName, Dictionary<string, string> variants, ContainerGroup containers, bool hasSet)
    {
        _rootName = rootName;
        _fieldName = fieldName;
        _variants = variants;
        _containers = containers;
        _hasSet = hasSet;
    }

    public void Generate()
    {
        // All four names come from _fieldName through ContentTools, so the wrapper, enum and field
        // names stay consistent for one field name.
        var branchWrapperName = ContentTools.FieldNameToBranchWrapperName(_fieldName);
        ClassContainer branchContainer;
        var branchEnumTypeName = ContentTools.FieldNameToEnumName(_fieldName);
        var branchEnumTypeField = ContentTools.FieldNameToBranchEnumTypeField(_fieldName);
        var branchEnumDataField = ContentTools.FieldNameToEnumDataField(_fieldName);

        var structClass = _containers.GetContainer(_rootName);
        branchContainer = _containers.GetContainer(branchWrapperName);
        // The base type name is looked up at run time, and one base type is added to the wrapper
        // on each Generate call.
        branchContainer.Declaration.BaseTypes.Add(new CodeTypeReference(ResourceStringLookup.GetString(1854050452)));

        AppendBranchPropertyToStructField(structClass, branchWrapperName);
        AppendBranchTypeEnumList(branchEnumTypeName);
        AppendEnumField(branchContainer, branchEnumTypeName, branchEnumTypeField);
        AppendDataField(branchContainer, branchEnumDataField);
        AppendDataFields(branchContainer, branchEnumDataField);
        AppendSetBranchFunction(branchContainer, branchEnumTypeName, branchEnumTypeField);
        AppendDataProperties(branchContainer, branchEnumDataField);
    }

    private void AppendBranchPropertyToStructField(ClassContainer structClass, string branchTypeName)
    {
        var branchType = new CodeTypeReference(branchTypeName);
        string propertyName = ContentTools.FieldNameToPropertyName(_fieldName);
        // The root class stores the wrapper in a field named _fieldName; its property reads it and
        // writes it only when _hasSet is true.
        structClass.AddField(_fieldName, branchType);
        structClass.AddProperty(_fieldName, propertyName, branchType, _hasSet);
    }

    private void AppendDataFields(ClassContainer branchContainer, string dataMember)
    {
        // One public method is added per variant, named from its data type, so two variants
        // sharing a data type yield two methods with the same name.
        foreach (var vari in _variants)
        {
            string dataType = vari.Value;
            var variantTypeFuncName = ContentTools.VariantTypeNameToVariantGetMethod(dataType);

            // The body is one snippet at indent 3 that joins the data field name and the variant's
            // data type between looked-up fragments; the method's return type is that data type.
            var methodBuilder = new ContentBuilder()
                .SetIndent(3)
                .Append(ResourceStringLookup.GetString(1854050471) + dataMember + ResourceStringLookup.GetString(1854050513) + dataType + ResourceStringLookup.GetString(1854050510));

            branchContainer.AddMethod(variantTypeFuncName, methodBuilder.ToString(), dataType);
        }
    }

    private void AppendDataField(ClassContainer branchContainer, string dataMember)
    {
        // The data field is typed object so that a value of any variant's type fits in the single
        // field the typed getters read.
        var dataFieldType = new CodeTypeReference(typeof(object));
        branchContainer.AddField(dataMember, dataFieldType);
    }

    private void AppendBranchTypeEnumList(string branchEnumType)
    {
        EnumContainer enumContainer = _containers.GetEnum(branchEnumType);
        foreach (var vari in _variants)
        {
            // Each variant key becomes one enum member, so the enum has exactly as many members as
            // _variants has entries.
            enumContainer.AddField(vari.Key);
        }
    }

    private void AppendSetBranchFunction(ClassContainer branchContainer, string enumType, string enumTypeField)
    {
        ContentBuilder builder = new ContentBuilder();
        // The body is built as lines: two header lines at indent 3, the first naming the enum type
        // field, then per-variant lines at indent 4, then a closing part back at indent 3.
        builder.SetIndent(3)
            .AppendLine(ResourceStringLookup.GetString(1854050502) + enumTypeField + ResourceStringLookup.GetString(1854050551))
            .AppendLine(ResourceStringLookup.GetString(1854050543))
            .SetIndent(4);
        foreach (var vari in _variants)
        {
            // Each line joins the enum type name, the variant key and the variant's data type; for
            // a key A mapped to Foo, the line holds the enum name, A and Foo in that order.
            builder.AppendLine(ResourceStringLookup.GetString(1854050535) + enumType + ResourceStringLookup.GetString(1854050323) + vari.Key + ResourceStringLookup.GetString(1854050315) + vari.Value + ResourceStringLookup.GetString(1854050364));
        }
        builder.SetIndent(3).AppendLine(ResourceStringLookup.GetString(1854050347)).AppendLine(string.Empty).Append(ResourceStringLookup.GetString(1854050339) + enumTypeField + ResourceStringLookup.GetString(1854050411));
        // typeof(Type).FullName gives "System.Type", so the generated method is declared to return
        // a Type.
        branchContainer.AddMethod(ResourceStringLookup.GetString(1854050407), builder.ToString(), typeof(Type).FullName);
    }

    private void AppendDataProperties(ClassContainer branchContainer, string dataMember)
    {
        var methodBuilder = new ContentBuilder()
                .SetIndent(3).Append(ResourceStringLookup.GetString(1854050699) + dataMember + ResourceStringLookup.GetString(1854050695) + dataMember + ResourceStringLookup.GetString(1854050510));

        // The parameter is typed object and shares its name with the data field that the body text
        // names twice.
        var parameter = new CodeParameterDeclarationExpression(new CodeTypeReference(typeof(object)), dataMember);
        branchContainer.AddMethodWithParameter(ResourceStringLookup.GetString(1854050749), methodBuilder.ToString(), parameter);
    }

    private void AppendEnumField(ClassContainer branchContainer, string enumType, string enumTypeField)
    {
        var enumTypeFieldCodeType = new CodeTypeReference(enumType);
        branchContainer.AddField(enumTypeField, enumTypeFieldCodeType);
        string enumTypePropertyName = ContentTools.FieldNameToPropertyName(enumTypeField);
        // hasSet is left at its default of false, so the enum-type property is read-only.
        branchContainer.AddProperty(enumTypeField, enumTypePropertyName, enumTypeFieldCodeType);
    }
  }

  public class ClassContainer : IStructContainer
  {
    private readonly CodeTypeDeclaration _container;
    /// <summary>
    /// A null or empty parent adds no base type; otherwise the name is added as given.
    /// </summary>
    public ClassContainer(string name, bool partial = false, string parent = null)
    {
        _container = new CodeTypeDeclaration
        {
          Name = name,
          IsPartial = partial,
          IsClass = true,
          IsEnum = false,
        };

        if(!string.IsNullOrEmpty(parent))
          Declaration.BaseTypes.Add(parent);

        // Every class gets DataContract, so only members marked DataMember, which AddField adds by
        // default, take part in data contract serialization.
        Declaration.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.DataContractAttribute))));
    }

    public CodeTypeDeclaration Declaration
    {
        get
        {
            return _container;
        }
    }

    public void AddField(string fieldName, CodeTypeReference fieldTypeReference, bool serializable = true, bool isPrivate = true)
    {
        var field = new CodeMemberField()
        {
            Attributes = (isPrivate ? MemberAttributes.Private : MemberAttributes.Public) | MemberAttributes.Final,
            Type = fieldTypeReference,
            Name = fieldName
        };
        if (serializable)
        {
          field.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.DataMemberAttribute))));
        }
        Declaration.Members.Add(field);
    }

    public void AddMethod(string methodName, string methodBody, string returnType)
    {
      // The body goes in as one raw snippet statement, so its text and ContentBuilder indentation
      // are emitted unchanged; the return type is resolved from its name string.
      var getMethod = new CodeMemberMethod()
      {
        Attributes = MemberAttributes.Public | MemberAttributes.Final,
        Name = methodName,
        ReturnType = new CodeTypeReference(returnType)
      };
      getMethod.Statements.Add(new CodeSnippetStatement(methodBody));
      Declaration.Members.Add(getMethod);
    }

    public void AddMethodWithParameter(string methodName, string methodBody, CodeParameterDeclarationExpression parameter)
    {
      // No ReturnType is set, so the method keeps CodeMemberMethod's default of void.
      var getMethod = new CodeMemberMethod()
      {
        Attributes = MemberAttributes.Public | MemberAttributes.Final,
        Name = methodName,
      };
      getMethod.Parameters.Add(parameter);
      getMethod.Statements.Add(new CodeSnippetStatement(methodBody));
      Declaration.Members.Add(getMethod);
    }

    public void AddProperty(string fieldName, string getterName, CodeTypeReference fieldTypeReference, bool hasSet = false)
    {
        var getProp = new CodeMemberProperty()
        {
            Type = fieldTypeReference,
            HasGet = true,
            HasSet = hasSet,
            Attributes = MemberAttributes.Public | MemberAttributes.Final,
            // Name of our property
            Name = getterName
        };
        // The field name is emitted as a bare identifier, so inside the class it resolves to the
        // field with that name.
        getProp.GetStatements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression(fieldName)));
        if (hasSet)
          getProp.SetStatements.Add(new CodeAssignStatement(new CodeArgumentReferenceExpression(fieldName), new CodePropertySetValueReferenceExpression()));
        
        Declaration.Members.Add(getProp);
    }
  }

  public class ArrayGenerator : IStructGenerator
  {
    private string _rootName;
    private string _fieldName;
    private CodeTypeReference _fieldType;

    private readonly ContainerGroup _containers;
    public ArrayGenerator(string rootName, string fieldName, CodeTypeReference fieldType, ContainerGroup containers)
    {
        _rootName = rootName;
        _fieldName = fieldName;
        _fieldType = fieldType;
        _containers = containers;
    }

    public void Generate()
    {
      var container = _containers.GetContainer(_rootName);
      // This overload builds a generic type reference: the looked-up name is the generic type, and
      // _fieldType is its single type argument.
      var fieldTypeReference = new CodeTypeReference(ResourceStringLookup.GetString(1854050463), _fieldType);
      var propName = ContentTools.FieldNameToPropertyName(_fieldName);
      container.AddField(_fieldName, fieldTypeReference);
      // The property is read-only, because AddProperty is called without hasSet.
      container.AddProperty(_fieldName, propName, fieldTypeReference);
    }
  }
}
