/*
 * Settings are held as plain mutable properties with no behaviour. Configuracion carries on/off
 * flags, two default type names and one location per output. Each location is either a Fichero,
 * which has only a path, or a FicheroCodigo, which has a namespace, a path and a file name.
 * ConAbstraccion and ConfiguracionRepositoriosBlazor each group several FicheroCodigo locations
 * under one property.
 */
namespace Dalrazo.Apigen.Comun
{
    public class Configuracion
    {
        /// <summary>
        /// Framework is the only property given a default; every flag starts false and every string
        /// or location starts null until a caller sets it.
        /// </summary>
        public Framework Framework { get; set; } = Framework.Net7;
        public bool ReferenciasObsoletas { get; set; }
        public bool GenerarSinonimos { get; set; }
        public bool Asincrono { get; set; }
        public bool DateOnly { get; set; }

        public bool ValidarNullables { get; set; }
        public bool NullableEnabled { get; set; }
        public string EnteroPredeterminado { get; set; }
        public string NumeroPredeterminado { get; set; }
        public Fichero Descripcion { get; set; }
        public FicheroCodigo Modelos { get; set; }
        public ConfiguracionDeControladores Controladores { get; set; }
        public FicheroCodigo Peticiones { get; set; }
        public FicheroCodigo Respuestas { get; set; }
        public ConAbstraccion CasosDeUso { get; set; }
        public FicheroCodigo Mapeos { get; set; }
        public ConfiguracionRepositoriosBlazor RepositoriosBlazor { get; set; }
    }
    public class ConAbstraccion
    {
        public FicheroCodigo Interfaz { get; set; }
        public FicheroCodigo Implementacion { get; set; }
    }
    public class Fichero
    {
        public string Ruta { get; set; }
    }
    /// <summary>
    /// Inherits namespace, path and file name from FicheroCodigo and adds a second path.
    /// </summary>
    public class ConfiguracionDeControladores : FicheroCodigo
    {
        public string RutaImplementacionesDeAcciones { get; set; }
    }
    public class FicheroCodigo
    {
        public string EspacioDeNombres { get; set; }
        public string Ruta { get; set; }

        public string NombreDeFichero { get; set; }
    }
    public class ConfiguracionRepositoriosBlazor
    {
        public FicheroCodigo Interfaz { get; set; }
        public FicheroCodigo ImplementacionServer { get; set; }
        public FicheroCodigo ImplementacionWasm { get; set; }
    }
}
