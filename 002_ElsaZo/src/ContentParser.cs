/*
 * Builds typed objects from Json.NET tokens by reflection, matching JSON property names to field
 * names, public or not, across a type's whole inheritance chain. Parse hands the token to
 * ParseJToken, which routes by target type. Nullable and plain values go to ToObject, and JArray
 * or JObject targets are returned as is. Generic lists and dictionaries are filled entry by entry
 * through their Add method, and other object types are constructed and filled field by field.
 * ParseContent instead reads an array of key/data entries into the fields named by their keys, and
 * the class keeps no state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ElsaZo
{
    public class ContentParser
    {
        public ContentParser()
        {

        }

        public T Parse<T>(JToken token)
        {
            var objType = typeof(T);
            return (T)ParseJToken(objType, token);
        }

        public T ParseContent<T>(JArray content)
        {
            var objType = typeof(T);
            return (T)ParseTemplateArray(objType, content);
        }

        /// <summary>
        /// Each array element must be a JObject. Its GameDefaultPath key value, turned to a string,
        /// picks the field, and its GameDefaultPath data token is parsed as that field's type;
        /// entries whose key names no field are skipped.
        /// </summary>
        object ParseTemplateArray(Type objType, JArray jArray)
        {
            // The target type needs a parameterless constructor, since Activator.CreateInstance is
            // called with no arguments.
            var instance = Activator.CreateInstance(objType);
            var fieldList = GetFieldByKey(objType);

            foreach (var jToken in jArray)
            {
                var jTemplate = jToken as JObject;
                var key = jTemplate.GetValue(NetworkProtocol.GameDefaultPath.key);
                FieldInfo field;
                if (fieldList.TryGetValue(key.ToString(), out field))
                {
                    var childField = jTemplate.GetValue(NetworkProtocol.GameDefaultPath.data);

                    var childInstance = ParseJToken(field.FieldType, childField);
                    field.SetValue(instance, childInstance);
                }
            }
            return instance;
        }

        /// <summary>
        /// Recursive dispatcher shared by every other parse method; each nested field, list item or
        /// dictionary entry comes back through here with its own declared type.
        /// </summary>
        object ParseJToken(Type objType, JToken jToken)
        {
            // The type code only matters for the final branch: strings, numbers, bools and enums
            // (an enum reports its underlying code, such as Int32) are not TypeCode.Object, so
            // they skip reflection and end at ToObject.
            var typeCode = Type.GetTypeCode(objType);
            var nullableType = Nullable.GetUnderlyingType (objType);

            // NOTE. primitive type check
            if (nullableType != null)
            {
                return jToken.ToObject(objType);
            }
            // NOTE. JToken type
            else if (typeof(JArray) == objType)
            {
                return jToken;
            }
            else if (typeof(JObject) == objType)
            {
                return jToken;
            }
            // NOTE. IList type
            else if (typeof(IList).IsAssignableFrom(objType) && objType.IsGenericType)
            {
                return ParseIList(objType, jToken);
            }
            // NOTE. IDictionary type
            else if (typeof(IDictionary).IsAssignableFrom(objType))
            {
                return ParseIDictionary(objType, jToken);
            }
            // NOTE. object type
            else if (typeCode == TypeCode.Object)
            {
                return ParseObject(objType, jToken);
            }
            return jToken.ToObject(objType);
        }

        /// <summary>
        /// A token that is not a JObject, such as a JSON null, yields a freshly constructed
        /// instance with default field values.
        /// </summary>
        object ParseObject(Type objType, JToken jToken)
        {
            var instance = Activator.CreateInstance(objType);

            JObject jObject = jToken as JObject;
            if (jObject != null)
            {
                // NOTE. for field
                ParseObjectFromBase(instance, objType, jObject);

                // NOTE. for IDataFactory
                ParseObjectFromFactory(instance, objType, jObject);
            }
            return instance;
        }

        // NOTE. 기본 필드를 파씽한다.
        void ParseObjectFromBase(object instance, Type objType, JObject jObject)
        {
            Dictionary<string, FieldInfo> fieldList = GetFieldByKey(objType);

            foreach (var pair in jObject)
            {
                FieldInfo field;
                if (fieldList.TryGetValue(pair.Key, out field))
                {
                    var childInstance = ParseJToken(field.FieldType, pair.Value);
                    field.SetValue(instance, childInstance);
                }
            }
        }

        // NOTE. IDataFactory 객체를 파씽한다.
        void ParseObjectFromFactory(object instance, Type objType, JObject jObject)
        {
            // NOTE. 상속받은 객체
            if (typeof(IDataFactory).IsAssignableFrom(objType))
            {
                IDataFactory dataFactory = instance as IDataFactory;

                // NOTE. 브런치 타입을 파씽한다.
                Type branchType = dataFactory.GetBranchType();
                object branchObject = ParseJToken(branchType, jObject);

                // NOTE. 다시 전달 / IDataFactory 상속받은 객체만 넘겨준다.
                dataFactory.SetBranchObject(branchObject);
            }
        }

        /// <summary>
        /// The element type comes from the first generic argument. For example, List&lt;int&gt;
        /// with [1,2] calls Add(1) then Add(2); a token that is not a JArray gives an empty list.
        /// </summary>
        object ParseIList(Type objType, JToken jToken)
        {
            var instance = Activator.CreateInstance(objType);
            var childType = objType.GetGenericArguments()[0];
            var functionAdd = objType.GetMethod(ContentParser.Function.Add, new Type[] { childType });

            JArray jArray = jToken as JArray;
            if (jArray != null)
            {
                foreach (var jChild in jArray)
                {
                    var childInstance = ParseJToken(childType, jChild);
                    functionAdd.Invoke(obj: instance, parameters: new object[] { childInstance });
                }
            }
            return instance;
        }


        /// <summary>
        /// Entries are JSON objects with Key and Value properties, each parsed by its generic
        /// argument type. For example, [{"Key":"a","Value":3}] into Dictionary&lt;string,int&gt;
        /// gives {a:3}, and Dictionary.Add throws if a key repeats.
        /// </summary>
        object ParseIDictionary(Type objType, JToken jToken)
        {
            var instance = Activator.CreateInstance(objType);
            var keyType = objType.GetGenericArguments()[0];
            var valueType = objType.GetGenericArguments()[1];
            var functionAdd = objType.GetMethod(ContentParser.Function.Add, new Type[] { keyType, valueType });

            JArray jArray = jToken as JArray;
            if (jArray != null)
            {
                foreach (var jChild in jArray)
                {
                    var jObject = jChild as JObject;
                    var childKey = ParseJToken(keyType, jObject.GetValue(ContentParser.Keys.Key));
                    var childValue = ParseJToken(valueType, jObject.GetValue(ContentParser.Keys.Value));
                    functionAdd.Invoke(obj: instance, parameters: new object[] { childKey, childValue });
                }
            }
            return instance;
        }

        //===================================
        // NOTE. Setup 
        //===================================

        Dictionary<string, FieldInfo> GetFieldByKey(Type type)
        {
            // Field names must be unique across the hierarchy, as ToDictionary throws on a
            // duplicate name, for example a derived field that hides a base field.
            return ContentParser.GetAllFields(type).ToDictionary(field => field.Name);
        }

        /// <summary>
        /// DeclaredOnly keeps each level to its own fields, and the recursion then adds the base
        /// type's fields. For class B : A the result is B's fields, then A's, then object's; the
        /// walk ends when BaseType is null.
        /// </summary>
        public static IEnumerable<FieldInfo> GetAllFields(Type type)
        {
            if (type == null)
            {
                return Enumerable.Empty<FieldInfo>();
            }

            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic |
                                BindingFlags.Instance | BindingFlags.DeclaredOnly;
            return type.GetFields(flags).Where(field => !field.IsStatic).
                Concat(GetAllFields(type.BaseType));
        }

        //===================================
        // NOTE. 검색 키워드 
        //===================================
        public interface IDataFactory
        {
            Type GetBranchType();
            void SetBranchObject(object branchObject);
        }

        static class Function
        {
            public const string Add = "Add";
        }

        static class Keys
        {
            /// <summary>
            /// Property names read from each entry of a dictionary's JSON array.
            /// </summary>
            public const string Key = "Key";
            public const string Value = "Value";
        }
    }
}
