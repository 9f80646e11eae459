/*
 * Lifetime choice: one shared instance, or a new instance for each request.
 */
namespace ELREVIA.PackageDesigner
{
    internal enum ServiceScope { Singleton, Transient }
}
