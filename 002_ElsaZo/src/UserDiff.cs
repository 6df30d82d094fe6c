/*
 * Serializable diff records: an array change at an index, or a map change carrying a key-value
 * pair, each tagged add, update or remove.
 */
using System.Runtime.Serialization;

namespace ElsaZo
{
    [DataContract]
    public class UserDiffArrayElement<T>
    {
        [DataMember] public DiffType type;
        [DataMember] public int index;
        [DataMember] public T value;
    }

    [DataContract]
    public class UserDiffMapElement<T, V>
    {
        /// <summary>
        /// Nested so the pair's key and value types follow the enclosing element's T and V.
        /// </summary>
        [DataContract]
        public class UserDiffMapValue
        {
            [DataMember] public T key;
            [DataMember] public V value;
        }
        [DataMember] public DiffType type; // 添加、修改或移除
        [DataMember] public UserDiffMapValue value; // 存储键值对
    }

    public enum DiffType
    {
        add,
        update,
        remove
    }
}
