/*
 * Gives access to the CodeDOM type declaration that is being filled with members.
 */
using System.CodeDom;
namespace ElsaZo
{
    public interface IStructContainer
    {
        CodeTypeDeclaration Declaration { get; }
    }
}
