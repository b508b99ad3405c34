/*
 * Immutable records that pair an entity's id, handle and type with its start and end points, plus
 * a list type that collects them.
 */
using System.Collections.Generic;

namespace Realtime.Common.Toolkit
{
    public class ObjectPoint
    {
        public ObjectPoint(int id, string handle, string entityType, Point3D startPoint, Point3D endPoint)
        {
            Id = id;
            Handle = handle;
            EntityType = entityType;
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public int Id { get; }
        public string Handle { get; }
        public string EntityType { get; }
        public Point3D StartPoint { get; }
        public Point3D EndPoint { get; }
    }

    /// <summary>
    /// Adds no members of its own; it is a named List of ObjectPoint.
    /// </summary>
    public class ObjectPoints : List<ObjectPoint>
    {
    }
}
