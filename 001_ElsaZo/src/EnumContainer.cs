/*
 * Wraps a CodeDom enum declaration. Each AddField call appends one member, so members keep the
 * order of the calls.
 */
using System.CodeDom;

namespace ElsaZo
{
    public class EnumContainer : IStructContainer
    {
        private readonly CodeTypeDeclaration _declaration;

        public EnumContainer(string name)
        {
            _declaration = new CodeTypeDeclaration
            {
                Name = name,
                IsClass = false,
                IsEnum = true,
            };
        }

        public CodeTypeDeclaration Declaration => _declaration;

        public void AddField(string fieldName)
        {
            // CodeDom writes members of an enum declaration by name only, so the type stays null.
            // Members take C# default values counting from zero in order.
            var field = new CodeMemberField
            {
                Attributes = MemberAttributes.Private | MemberAttributes.Final,
                Type = null,
                Name = fieldName
            };
            Declaration.Members.Add(field);
        }

    }
}
