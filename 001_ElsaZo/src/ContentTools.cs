/*
 * Static helpers that turn schema type strings of the form "prefix<args>" and field names into C#
 * names, namespaces, folder paths and CodeDom type references. GenerateFiles writes one
 * declaration to a source file. Every generator in the program relies on these helpers.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CSharp;

namespace ElsaZo
{
    public class ContentTools
    {
        /// <summary>
        /// Prefixes are matched exactly and case-sensitively against the text before the first
        /// '&lt;'.
        /// </summary>
        public const string RootKey = "root";
        public const string CustomTypeKey = "custom";
        public const string BranchTypeKey = "branch";
        public const string ArrayTypeKey = "array";
        public const string EnumTypeKey = "enum";
        public const string MapTypeKey = "map";
        public const string SharedTypeKey = "shared";
        public const string LinkTypeKey = "link";

        public enum FieldType
        {
            Primitive,
            Enumeration,
            Custom,
            Array,
            Branch,
            Map,
            Shared,
            Link
        }

        /// <summary>
        /// Schema names that map to CLR value types; these are the ones eligible for Nullable
        /// wrapping. "string" is deliberately absent.
        /// </summary>
        private static readonly List<string>
            _valueTypes = new List<string>() { "int", "long", "float", "bool"};

        public static string FieldNameToPropertyName(string fieldName)
        {
            // Only the first character changes, e.g. "health" becomes "Health". An empty name
            // makes First() throw.
            return Char.ToUpper(fieldName.First()) + fieldName.Substring(1);
        }

        public static string FieldNameToEventName(string fieldName, string postfix)
        {
            // Example: ("health", "Changed") gives "HealthChanged".
            return Char.ToUpper(fieldName.First()) + fieldName.Substring(1) + postfix;
        }

        public static string FieldNameToEnumName(string fieldName)
        {
            return Char.ToUpper(fieldName.First()) + fieldName.Substring(1);
        }

        public static string FieldNameToEnumTypeField(string fieldName)
        {
            return $"{fieldName}";
        }

        public static string FieldNameToBranchEnumTypeField(string fieldName)
        {
            // The argument is ignored; the result is always the same constant.
            return "branch";
        }

        public static string FieldNameToEnumDataField(string fieldName)
        {
            return "Data";
        }

        public static string VariantTypeNameToVariantGetMethod(string variantType)
        {
            return $"Get{variantType}";
        }

        public static string FieldNameToBranchWrapperName(string fieldName)
        {
            // Example: "weapon" gives "Branch_Weapon".
            return $"Branch_{Char.ToUpper(fieldName.First()) + fieldName.Substring(1)}";
        }

        public static string StorageNameToNameSpace(string contentSpace, string storageName)
        {
            // Example: ("Game", "Inventory") gives "Game.InventoryStorage".
            return $"{contentSpace}.{storageName}Storage";
        }

        public static string StorageNameToPath(string path, string storageName)
        {
            // Joined with '/', with no check for a trailing separator on path.
            return $"{path}/{storageName}";
        }

        public static string TypeToFullType(string contentSpace, string storageName, string typeName)
        {
            return $"{StorageNameToNameSpace(contentSpace, storageName)}.{typeName}";
        }

        public static FieldType GetSchemaType(string fieldType)
        {
            // Only the text before the first '<' decides the kind. So "array<custom<Item>>" is
            // Array, while "int" and unknown prefixes such as "list<int>" are Primitive.
            var firstIndex = fieldType.IndexOf("<", StringComparison.Ordinal);
            if (firstIndex == -1)
            {
                return FieldType.Primitive;
            }

            var schemaType = fieldType.Substring(0, firstIndex);
                
            switch (schemaType)
            {
                case CustomTypeKey:
                    return FieldType.Custom;
                case BranchTypeKey:
                    return FieldType.Branch;
                case ArrayTypeKey:
                    return FieldType.Array;
                case EnumTypeKey:
                    return FieldType.Enumeration;
                case MapTypeKey:
                    return FieldType.Map;
                case SharedTypeKey:
                    return FieldType.Shared;
                case LinkTypeKey:
                    return FieldType.Link;
            }
            
            return FieldType.Primitive;
        }

        public static string GetTypeArgs(string fieldType)
        {
            // Takes everything between the first '<' and the last '>', keeping nested brackets.
            // "array<custom<Item>>" gives "custom<Item>", and "map<string,int>" gives
            // "string,int".
            var firstIndex = fieldType.IndexOf("<", StringComparison.Ordinal);
            var lastIndex = fieldType.LastIndexOf(">", StringComparison.Ordinal);

            if (firstIndex == -1 || lastIndex == -1)
            {
                // With no brackets, the input is returned as is, so calling this on a bare name is
                // harmless.
                return fieldType;
            }

            var start = firstIndex + 1;
            var length = lastIndex - start;
            // If the last '>' comes before the first '<', length is negative and Substring throws.
            return fieldType.Substring(start, length);
        }

        /// <summary>
        /// Schema names map to CLR types; string, link and variant become string, any other name is
        /// used as a type name as written.
        /// </summary>
        public static CodeTypeReference GetTypeReference(string fieldType)
        {
            CodeTypeReference typeReference;
            switch (fieldType)
            {
                case "int":
                    typeReference = new CodeTypeReference(typeof(int));
                    break;
                case "long":
                    typeReference = new CodeTypeReference(typeof(long));
                    break;
                case "float":
                    typeReference = new CodeTypeReference(typeof(float));
                    break;
                case "bool":
                    typeReference = new CodeTypeReference(typeof(bool));
                    break;
                case "string":
                    typeReference = new CodeTypeReference(typeof(string));
                    break;
                case "link":
                    typeReference = new CodeTypeReference(typeof(string));
                    break;
                case "variant":
                    typeReference = new CodeTypeReference(typeof(string));
                    break;
                default:
                    typeReference = new CodeTypeReference(fieldType);
                    break;
            }

            return typeReference;
        }

        public static CodeTypeReference WrapAsNullable(CodeTypeReference source)
        {
            // Builds a System.Nullable`1 reference with source as its type argument, e.g. int
            // becomes Nullable<int>.
            return new CodeTypeReference(typeof(Nullable<>).FullName,source);
        }

        public static bool IsValueType(string type)
        {
            // Exact, case-sensitive match against _valueTypes.
            return _valueTypes.Contains(type);
        }

        /// <summary>
        /// Writes one compile unit with one namespace and one type; every file imports System and
        /// ElsaZo.Data.
        /// </summary>
        public static void GenerateFiles(string filePath, string space, CodeTypeDeclaration declaration)
        {
            // An existing file is overwritten. Disposing the writer at the end of the using block
            // flushes it.
            using (var sourceWriter = new StreamWriter(filePath))
            {
                var provider = new CSharpCodeProvider();
                // "C" bracing puts braces on their own lines.
                var options = new CodeGeneratorOptions { BracingStyle = "C", BlankLinesBetweenMembers = true,};
                var codeNamespace = new CodeNamespace(space);
                codeNamespace.Imports.Add(new CodeNamespaceImport("System"));
                codeNamespace.Imports.Add(new CodeNamespaceImport("ElsaZo.Data"));
                codeNamespace.Types.Add(declaration);

                var unit = new CodeCompileUnit();
                unit.Namespaces.Add(codeNamespace);
                provider.GenerateCodeFromCompileUnit(unit, sourceWriter, options);
            }
        }
    }
}
