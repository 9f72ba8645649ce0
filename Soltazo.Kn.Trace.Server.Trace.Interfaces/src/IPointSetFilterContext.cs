namespace Soltazo.Kn.Trace.Server.Trace.Interfaces
{
  /// <summary>
  /// Brinda información para la aplicación del filtro Filter
  /// </summary>
  /// <seealso cref="IPointSetFilter"/>
  public interface IPointSetFilterContext
  {
    /// <summary>
    /// Puntos originales previos a la aplicación del filtro
    /// </summary>
    /// <remarks>
    /// Cada filtro puede modificar el conjunto de puntos por lo que cada filtro
    /// en lugar de aplicar los cambios a este conjunto genera un conjunto nuevo. Ver
    /// el ejemplo en <see cref="IPointSetFilter.Filter"/>.
    /// </remarks>
    TracePoint[] OriginalPoints { get; }

    /// <summary>
    /// The bitmap data given to point filters; the bitmap filter comments describe each byte as
    /// holding eight pixels, one per bit, with no padding.
    /// </summary>
    byte[][] BitData { get; }
  }
}
