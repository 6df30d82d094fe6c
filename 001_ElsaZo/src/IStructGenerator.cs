/*
 * Declares a single parameterless Generate step for a code generator.
 */
namespace ElsaZo
{
    public interface IStructGenerator
    {
        void Generate();
    }
}
