using System;
using System.Collections.Generic;

namespace Soltazo.Kn.Trace.Server.Trace.Interfaces
{
  /// <summary>
  /// Indica que el filtro es configurable mediante valores de configuración
  /// </summary>
  public interface IConfigurable
  {
    /// <summary>
    /// Inicializa el ConfigurableFilter con configuración obtenida desde un archivo de configuración
    /// </summary>
    /// <param name="confValues">Valores de configuración</param>
    /// <exception cref="InvalidOperationException">Se produce un error
    /// al intentar inicializar el filtro al no ser válida la configuración o no poderse cargar los
    /// valores necesarios <seealso cref="System.ComponentModel.ISupportInitialize"/></exception>
    void Init(IDictionary<string, string> confValues);
  }
}
