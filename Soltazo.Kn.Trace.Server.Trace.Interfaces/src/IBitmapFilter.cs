namespace Soltazo.Kn.Trace.Server.Trace.Interfaces
{
  /// <summary>
  /// Representa un filtro que a partir de un bitmap genera un nuevo bitmap
  /// </summary>
  /// <remarks>
  /// Un IBitmapFilter pueden devolver el mismo arreglo que se pasa como parámetro
  /// siempre que no afecte a su funcionamiento. En ese caso debe indicarlo en su documentación
  /// </remarks>
  public interface IBitmapFilter : IConfigurable
  {
    /// <summary>
    /// Toma un bitmap y genera un nuevo bitmap. El bitmap de entrada puede ser modificado.
    /// </summary>
    /// <remarks>
    /// Cada byte del bitmap es el conjunto de 8 bits donde cada bit representa un pixel.
    /// El padding es None.
    /// </remarks>
    /// <param name="bitmap">El bitmap representado como bits y en el que el padding es 0 (None)</param>
    /// <returns>Las filtraciones correspondientes al bitmap. 
    /// Los valores en cada posición se corresponden con el valor en cada posición
    /// del bitmap pero aplicado el filtro</returns>
    /// <remarks>
    /// El array <c>bitmap</c> puede ser modificado y el array retornado puede ser
    /// el mismo pasado como parámetro.
    /// </remarks>
    byte[][] Filter(byte[][] bitmap);
  }
}
