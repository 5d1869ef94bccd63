/*
 * Extensions that return the first and last points of an IPath through its indexer and Count.
 */
namespace Wizards.Interactive
{
    public static class PathTools
    {
        public static UnityEngine.Vector3 GetStart(this IPath _path)
        {
            return _path[0];
        }

        public static UnityEngine.Vector3 GetEnd(this IPath _path)
        {
            return _path[_path.Count - 1];
        }
    }
}
