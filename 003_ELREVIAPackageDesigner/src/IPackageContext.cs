/*
 * Hands out item ids, lets the next id be set, and exposes the working directory.
 */
namespace ELREVIA.PackageDesigner
{
    public interface IPackageContext
    {
        int NewId();
        string WorkingDirectory { get; }
        void SetNextId(int id);
    }
}
