/*
 * Generates C# source for a proxy class that wraps a user object, exposes the object's fields as
 * get-only properties, and raises events when a diff is applied. Generate adds the constructor and
 * the private user field, then walks the fields of the JSON declaration. Each field's schema type
 * decides which property, events and Apply text that field gets. Properties and events go straight
 * into the shared CodeDOM declaration as they are met, while the Apply text is built as raw C#
 * strings and placed in one Apply method. Finally the declaration is written to a .cs file named
 * after the proxy class.
 */
using Newtonsoft.Json.Linq;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ElsaZo
{
    public class UserProxyGenerator
    {
        /// <summary>
        /// WriteApplyBody reads this once, when Generate runs.
        /// </summary>
        private JObject declaration;
        /// <summary>
        /// Every member-adding method appends to this container's Declaration, and GenerateFile
        /// writes that declaration out.
        /// </summary>
        private ClassContainer proxy;
        /// <summary>
        /// Name of the generated proxy class, which is also used as its file name.
        /// </summary>
        private string selfName;
        /// <summary>
        /// Type name of the wrapped object, used for the constructor parameter and for the private
        /// user field.
        /// </summary>
        private string userName;
        /// <summary>
        /// Type name of the Apply method's diff parameter.
        /// </summary>
        private string diffName;
        /// <summary>
        /// Output folder and namespace that GenerateFile uses.
        /// </summary>
        private string storagePath;
        private string storageSpace;
        /// <summary>
        /// Namespace used to qualify shared field types.
        /// </summary>
        private string globalSpace;


        /// <summary>
        /// The proxy declaration is created once, here, so a second call to Generate on the same
        /// instance would add every member again.
        /// </summary>
        public UserProxyGenerator(JObject declaration, string selfName, string userName, string diffName, string storagePath, string storageSpace, string globalSpace)
        {
            // Only the "branches" object of the declaration is kept; WriteApplyBody reads its
            // "fields" entry, so a declaration without "branches" leaves this null.
            this.declaration = declaration.GetValue("branches") as JObject;
            this.selfName = selfName;
            this.userName = userName;
            this.diffName = diffName;
            this.storagePath = storagePath;
            this.storageSpace = storageSpace;
            this.globalSpace = globalSpace;
            proxy = new ClassContainer(selfName);
        }

        public void Generate()
        {
            // The constructor assigns this.user, which is the field that AddField adds next; both
            // sides use the name "user".
            AddConstructor();
            AddField();

            // WriteApplyBody also adds the properties and events for each field, so it must run
            // before the file is written.
            var methodContent = WriteApplyBody();
            AddApplyMethod(methodContent);

            // Writes the file as storagePath/selfName.cs under the namespace storageSpace.
            GenerateFile(storagePath, storageSpace);
        }

        /// <summary>
        /// The whole body is inserted as one verbatim snippet, so CodeDOM does not check it;
        /// mistakes in the text only show when the generated file is compiled.
        /// </summary>
        private void AddApplyMethod(string methodContent)
        {
            var method = new CodeMemberMethod();
            var parameter = new CodeParameterDeclarationExpression(diffName, "diff");
            // Final makes the emitted method non-virtual; without it CodeDOM would emit public
            // virtual.
            method.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            method.Name = "Apply";
            method.Parameters.Add(parameter);
            method.Statements.Add(new CodeSnippetStatement(methodContent));
            method.ReturnType = new CodeTypeReference(typeof(void));
            proxy.Declaration.Members.Add(method);
        }

        private void AddConstructor()
        {
            // Emits a public constructor that takes the user object and stores it in this.user.
            var constructor = new CodeConstructor();
            constructor.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            constructor.Parameters.Add(new CodeParameterDeclarationExpression(userName, "user"));
            var assignTarget = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), "user");
            constructor.Statements.Add(new CodeAssignStatement(assignTarget, new CodeArgumentReferenceExpression("user")));
            proxy.Declaration.Members.Add(constructor);
        }

        private void AddField()
        {
            var field = new CodeMemberField();
            field.Attributes = MemberAttributes.Private;
            field.Name = "user";
            field.Type = new CodeTypeReference(userName);
            proxy.Declaration.Members.Add(field);
        }

        private void AddEvent(string fieldName, CodeTypeReference argumentType)
        {
            // This is the Changed event for single-value fields, typed Action<T> where T is
            // argumentType.
            var userEvent = new CodeMemberEvent();
            userEvent.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            userEvent.Name = ContentTools.FieldNameToEventName(fieldName, "Changed");
            userEvent.Type = new CodeTypeReference(typeof(Action<>).FullName, argumentType);
            proxy.Declaration.Members.Add(userEvent);
        }

        private void AddEvent(string fieldName, string postfix)
        {
            // Emits a parameterless Action event, which collection fields use as their
            // whole-collection Changed event.
            var userEvent = new CodeMemberEvent();
            userEvent.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            userEvent.Name = ContentTools.FieldNameToEventName(fieldName, postfix);
            userEvent.Type = new CodeTypeReference(typeof(Action).FullName);
            proxy.Declaration.Members.Add(userEvent);
        }

        private void AddEvent(string fieldName, string keyTypeName, string valueTypeName)
        {
            // Collection fields get two events: Changed with no arguments, and ElementChanged
            // carrying a key/value pair.
            AddEvent(fieldName, "Changed");
            AddEvent(fieldName, keyTypeName, valueTypeName, "ElementChanged");
        }

        private void AddEvent(string fieldName, string keyTypeName, string valueTypeName, string postfix)
        {
            var userEvent = new CodeMemberEvent();
            userEvent.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            userEvent.Name = ContentTools.FieldNameToEventName(fieldName, postfix);
            // Emits Action<KeyValuePair<K, V>> using short type names, unlike the full names used
            // by the other overloads.
            userEvent.Type = new CodeTypeReference(typeof(Action<>).Name, new CodeTypeReference(typeof(KeyValuePair<,>).Name, ContentTools.GetTypeReference(keyTypeName), ContentTools.GetTypeReference(valueTypeName)));
            proxy.Declaration.Members.Add(userEvent);
        }

        private void AddChangedEvent(string fieldName, string typeName)
        {
            AddEvent(fieldName, ContentTools.GetTypeReference(typeName));
        }

        private ContentBuilder WriteApplyValueDiff(string name, bool addDot)
        {
            var sb = new ContentBuilder();
            var propertyName = ContentTools.FieldNameToPropertyName(name);
            var eventName = ContentTools.FieldNameToEventName(name, "Changed");
            // For a property P, addDot true gives the text this.P ?.Value != diff.P.Value, and
            // false gives this.P .Value. The emitted statement raises Changed with the diff's
            // value only when the diff has a value that differs from the current one; no
            // assignment is emitted.
            sb.Append($"if (diff.{propertyName} != null && this.{propertyName} {(addDot ? "?" : string.Empty)}.Value != diff.{ propertyName}.Value)\n{{\n" +
                $"{eventName}?.Invoke(diff.{ContentTools.FieldNameToPropertyName(name)});\n}}\n");
            return sb;
        }

        /// <summary>
        /// Emits a call to the diff's map Apply with a callback that mirrors each add, remove or
        /// update onto the wrapped dictionary, then raises ElementChanged per entry and Changed once
        /// at the end.
        /// </summary>
        private ContentBuilder WriteApplyMapDiff(string mapName, string keyTypeName, string valueTypeName)
        {
            var sb = new ContentBuilder();
            var propertyName = ContentTools.FieldNameToPropertyName(mapName);
            var elementEventName = ContentTools.FieldNameToEventName(mapName, "ElementChanged");
            var changedEventName = ContentTools.FieldNameToEventName(mapName, "Changed");
            // The full name qualifies the case labels in the generated switch.
            var diffType = typeof(DiffType).FullName;
            // The generated lambda changes user's dictionary only when it is not null, but it
            // raises ElementChanged in every case, passing newValue even for removals. The user
            // object's member must therefore support Add, Remove and the indexer, even though the
            // proxy exposes it as IReadOnlyDictionary.
            sb.Append($"diff.{ContentTools.FieldNameToPropertyName(mapName)}.Apply((" +
                $"key, diffType, oldValue, newValue) =>" +
                $"{{\nif (user.{propertyName} != null)\n{{" +
                $"\nswitch (diffType)\n{{" +
                $"\ncase {diffType}.add:" +
                $"\nuser.{propertyName}.Add(key, newValue);" +
                $"\nbreak;" +
                $"\ncase {diffType}.remove:" +
                $"\nuser.{propertyName}.Remove(key);" +
                $"\nbreak;" +
                $"\ncase {diffType}.update:" +
                $"\nuser.{propertyName}[key] = newValue;" +
                $"\nbreak;" +
                $"\n}}" +
                $"\n}}" +
                $"\n{elementEventName}?.Invoke(new KeyValuePair<{keyTypeName},{valueTypeName}>(key, newValue));" +
                $"\n}});" +
                $"\n{changedEventName}?.Invoke();\n");

            return sb;
        }

        private ContentBuilder WriteApplyListDiff(string listName, string valueTypeName)
        {
            var sb = new ContentBuilder();
            var propertyName = ContentTools.FieldNameToPropertyName(listName);
            var elementEventName = ContentTools.FieldNameToEventName(listName, "ElementChanged");
            var changedEventName = ContentTools.FieldNameToEventName(listName, "Changed");
            var diffType = typeof(DiffType).FullName;
            // Works like the map version but keyed by index. Add appends newValue and ignores the
            // index, remove calls RemoveAt(index), update writes at index, and ElementChanged
            // carries KeyValuePair<int, T>.
            sb.Append($"diff.{propertyName}.Apply((" +
                $"index, diffType, oldValue, newValue) =>" +
                $"{{\nif (user.{propertyName} != null)\n{{" +
                $"\nswitch (diffType)\n{{" +
                $"\ncase {diffType}.add:" +
                $"\nuser.{propertyName}.Add(newValue);" +
                $"\nbreak;" +
                $"\ncase {diffType}.remove:" +
                $"\nuser.{propertyName}.RemoveAt(index);" +
                $"\nbreak;" +
                $"\ncase {diffType}.update:" +
                $"\nuser.{propertyName}[index] = newValue;" +
                $"\nbreak;" +
                $"\n}}" +
                $"\n}}" +
                $"\n{elementEventName}?.Invoke(new KeyValuePair<int,{valueTypeName}>(index, newValue));" +
                $"\n}});" +
                $"\n{changedEventName}?.Invoke();\n");

            return sb;
        }

        private string WriteApplyBody()
        {
            // Concatenates each field's snippet in the order the "fields" object lists them, and
            // adds that field's properties and events as a side effect.
            var expressions = new List<ContentBuilder>();
            // "fields" maps each field name to a schema type string; if the entry is missing,
            // fields is null and the foreach throws.
            var fields = declaration.GetValue("fields") as JObject;
            foreach (var kvp in fields)
            {
                var schemaType = kvp.Value.Value<string>();
                var expression = WriteSingleExpression(kvp.Key, schemaType);
                // A schema type that matches no case gives null, and Append(object) adds nothing
                // for null, so that field adds no Apply text.
                expressions.Add(expression);
            }

            // Every proxy gets a get-only int property for "branch", added after the per-field
            // members and with no event or Apply text.
            AddProperty("branch", "int");

            // Each builder is appended through its ToString, which yields one flat string of
            // statements.
            return expressions.Aggregate(new StringBuilder(), (result, current) => result.Append(current)).ToString();
        }

        private void AddProperty(string fieldName, string typeName)
        {
            var valueTypeReference = ContentTools.GetTypeReference(typeName);
            AddProperty(fieldName, valueTypeReference);
        }

        private void AddProperty(string fieldName, CodeTypeReference valueTypeReference)
        {
            var propertyName = ContentTools.FieldNameToPropertyName(fieldName);
            AddUserProperty(propertyName, valueTypeReference);
        }

        private void AddUserProperty(string propertyName, CodeTypeReference valueTypeReference)
        {
            // Emits a get-only property that returns user.<name>. The dotted text is passed as an
            // argument-reference name and printed as written, so the wrapped object must have a
            // member with the same property name.
            var property = new CodeMemberProperty();
            property.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            property.Name = propertyName;
            property.HasGet = true;
            property.Type = valueTypeReference;
            property.GetStatements.Add(new CodeMethodReturnStatement(new CodeArgumentReferenceExpression($"user.{propertyName}")));
            proxy.Declaration.Members.Add(property);
        }

        private ContentBuilder WriteSingleExpression(string fieldName, string schemaType)
        {
            // Classifies the schema string, adds the matching property and event(s), and returns
            // the Apply snippet; a kind with no case leaves this null.
            ContentBuilder sb = null;

            ContentTools.FieldType type = ContentTools.GetSchemaType(schemaType);
            var typeArgs = ContentTools.GetTypeArgs(schemaType);

            switch (type)
            {
                case ContentTools.FieldType.Primitive:
                    {
                        AddChangedEvent(fieldName, typeArgs);
                        AddProperty(fieldName, typeArgs);
                        // Only Primitive fields decide the ?. form per type; other kinds fix it as
                        // true or false.
                        var addDot = ContentTools.IsValueType(typeArgs);
                        sb = WriteApplyValueDiff(fieldName, addDot);
                        break;
                    }
                case ContentTools.FieldType.Link:
                    {
                        // Links are exposed and compared as int values.
                        AddChangedEvent(fieldName, "int");
                        AddProperty(fieldName, "int");
                        sb = WriteApplyValueDiff(fieldName, false);
                        break;
                    }
                case ContentTools.FieldType.Enumeration:
                    {
                        // Enumerations use the enum name made from the type arguments, and always
                        // use the ?. comparison.
                        AddChangedEvent(fieldName, ContentTools.FieldNameToEnumName(typeArgs));
                        AddProperty(fieldName, ContentTools.FieldNameToEnumName(typeArgs));
                        sb = WriteApplyValueDiff(fieldName, true);
                        break;
                    }
                case ContentTools.FieldType.Custom:
                    {
                        AddChangedEvent(fieldName, typeArgs);
                        AddProperty(fieldName, typeArgs);
                        sb = WriteApplyValueDiff(fieldName, false);
                        break;
                    }
                case ContentTools.FieldType.Shared:
                    {
                        // Shared types are referenced by a full name built from globalSpace and
                        // the type argument.
                        var sharedTypeName = ContentTools.TypeToFullType(globalSpace, typeArgs, typeArgs);
                        AddChangedEvent(fieldName, sharedTypeName);
                        AddProperty(fieldName, sharedTypeName);
                        sb = WriteApplyValueDiff(fieldName, false);
                        break;
                    }
                case ContentTools.FieldType.Array:
                    {
                        // typeArgs is unwrapped once more to get the element type name.
                        var valueTypeName = ContentTools.GetTypeArgs(typeArgs);
                        var valueTypeReference = ContentTools.GetTypeReference(valueTypeName);
                        var listTypeReference = new CodeTypeReference(typeof(IReadOnlyList<>).FullName, valueTypeReference);
                        // The element event is keyed by the int index that Apply invokes it with.
                        AddEvent(fieldName, "int", valueTypeName);
                        AddProperty(fieldName, listTypeReference);
                        sb = WriteApplyListDiff(fieldName, valueTypeName);
                        break;
                    }
                case ContentTools.FieldType.Map:
                    {
                        // Key and value come from the first two comma-separated parts, so neither
                        // part may contain a comma of its own; each part is then unwrapped with
                        // GetTypeArgs.
                        var keyValue = typeArgs.Split(',');
                        var keyValueTypeArgs = keyValue[0];
                        var valueValueTypeArgs = keyValue[1];
                        var keyTypeName = ContentTools.GetTypeArgs(keyValueTypeArgs);
                        var valueTypeName = ContentTools.GetTypeArgs(valueValueTypeArgs);
                        var dicTypeReference = new CodeTypeReference(typeof(IReadOnlyDictionary<,>).FullName, ContentTools.GetTypeReference(keyTypeName), ContentTools.GetTypeReference(valueTypeName));
                        AddEvent(fieldName, keyTypeName, valueTypeName);
                        AddProperty(fieldName, dicTypeReference);
                        sb = WriteApplyMapDiff(fieldName, keyTypeName, valueTypeName);
                        break;
                    }
                case ContentTools.FieldType.Branch:
                    {
                        // Branch fields are typed by a wrapper name derived from the field name,
                        // not from typeArgs.
                        var branchName = ContentTools.FieldNameToBranchWrapperName(fieldName);
                        AddChangedEvent(fieldName, branchName);
                        AddProperty(fieldName, branchName);
                        sb = WriteApplyValueDiff(fieldName, false);
                        break;
                    }
            }

            return sb;
        }

        private void GenerateFile(string path, string space)
        {
            // The file name is the proxy class name plus ".cs".
            var fileName = selfName + ".cs";
            var fullPath = Path.Combine(path, fileName);
            var typeDeclaration = proxy.Declaration;
            ContentTools.GenerateFiles(fullPath, space, typeDeclaration);
        }
    }
}
