/*
 * Selects how IntersectColumns picks shared columns: by string type, or LINQ Intersect.
 */
namespace OBDAVIO.Data.Enum
{
    public enum DataColumnsIntersectionType
    {
        AvoidStringTypes,
        PreferStringTypes,
        LinqIntersectMethod
    }
}
