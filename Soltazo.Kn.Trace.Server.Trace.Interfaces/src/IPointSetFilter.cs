using System.Collections.Generic;

namespace Soltazo.Kn.Trace.Server.Trace.Interfaces
{
  /// <summary>
  /// Este filtro aplica cambios a un conjunto de puntos dados
  /// </summary>
  public interface IPointSetFilter : IConfigurable
  {
    /// <summary>
    /// Este filtro es aplicado sobre un conjunto de puntos obteniendo un nuevo
    /// conjunto de puntos
    /// </summary>
    /// <param name="points">Los puntos a filtrar</param>
    /// <param name="context">El contexto de filtrado</param>
    /// <returns>Los puntos resultantes de aplicar el filtro</returns>
    /// <example>
    /// public TracePoint[] Filter(TracePoint[] points, IPointSetFilterContext context)
    /// {
    ///   // filter out points that are colinear
    ///   List<TracePoint> filtered = new List<TracePoint>();
    ///   TracePoint point1 = points[0];
    ///   filtered.Add(point1);
    ///   TracePoint point2 = points[1];
    ///   
    ///   for (int i = 2; i < points.Length; i++)
    ///   {
    ///     TracePoint point3 = points[i];
    ///     if (!Colinear(point1, point2, point3))
    ///     {
    ///       filtered.Add(point2);
    ///     }
    ///	    point1 = point2;
    ///	    point2 = point3;
    ///   }
    ///   return filtered.ToArray();
    /// }
    /// </example>
    TracePoint[] Filter(TracePoint[] points, IPointSetFilterContext context);
  }
}
