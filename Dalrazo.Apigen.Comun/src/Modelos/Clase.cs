/*
 * Models a generated class with its properties, base type, format, schema, optional JSON converter
 * and optional containing class name. Constructors without a base default it to the standard
 * object type. Nullability is forced on when the configuration has nullable disabled. SoloLectura
 * and SoloEscritura build filtered copies that keep every other setting.
 */
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.OpenApi.Models;

namespace Dalrazo.Apigen.Comun.Modelos
{
    [DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
    public class Clase : ITipo, IClase
    {
        private readonly Configuracion configuracion;
        private readonly string? nombre;
        private readonly Propiedad[] propiedades;
        /// <summary>
        /// Not readonly: the DerivaDe setter lets other code, such as ClasePolimorfa's read and
        /// write copies, relink the base after construction.
        /// </summary>
        private ITipo? derivaDe;
        private readonly string? formato;
        private readonly bool nullable;
        private readonly OpenApiSchema? esquema;
        private readonly string? tipoConversorJson;
        private readonly string? nombreClaseContenedora;

        public Clase(string? p_nombre, Propiedad[] p_propiedades, bool p_nullable, string? p_formato, OpenApiSchema? p_esquema, Configuracion p_configuracion) : this(p_nombre, null, p_propiedades, p_nullable, ClaseEstandar.Objeto(p_configuracion, p_nullable, p_formato), p_formato, p_esquema, p_configuracion)
        {
        }

        public Clase(string? p_nombre, Propiedad[] p_propiedades, bool p_nullable, ITipo p_derivaDe, string? p_formato, OpenApiSchema? p_esquema, Configuracion p_configuracion) : this(p_nombre, null, p_propiedades, p_nullable, p_derivaDe, p_formato, p_esquema, p_configuracion)
        {
        }

        public Clase(string? p_nombre, string? p_nombreClaseContenedora, Propiedad[] p_propiedades, bool p_nullable, string? p_formato, OpenApiSchema? p_esquema, Configuracion p_configuracion) : this(p_nombre, p_nombreClaseContenedora, p_propiedades, p_nullable, ClaseEstandar.Objeto(p_configuracion, p_nullable, p_formato), p_formato, p_esquema, p_configuracion)
        {
        }

        /// <summary>
        /// Example: with NullableEnabled false, nullable becomes true whatever p_nullable says.
        /// With it true, p_nullable is kept.
        /// </summary>
        public Clase(string? p_nombre, string? p_nombreClaseContenedora, Propiedad[] p_propiedades, bool nullable, ITipo p_derivaDe, string? p_formato, OpenApiSchema? p_esquema, Configuracion p_configuracion, string? tipoConversorJson = null)
        {
            configuracion = p_configuracion;
            nombre = p_nombre;
            nombreClaseContenedora = p_nombreClaseContenedora;
            propiedades = p_propiedades;
            derivaDe = p_derivaDe;
            formato = p_formato;
            esquema = p_esquema;
            this.tipoConversorJson = tipoConversorJson;
            this.nullable = nullable || !p_configuracion.NullableEnabled;
        }

        public string Nombre => nombre ?? "";
        /// <summary>
        /// Example: container Pedido and name Linea give Pedido.Linea. Without a container name,
        /// this returns the bare name, or an empty string when the name is null.
        /// </summary>
        public string? NombreCualificado => !string.IsNullOrEmpty(nombreClaseContenedora) ? nombreClaseContenedora + "." + nombre : nombre ?? "";

        public Propiedad[] Propiedades => propiedades;
        public ITipo? DerivaDe { get => derivaDe; set => derivaDe = value; }
        public string? Formato => formato;

        public string Descripcion => esquema?.Description ?? "";

        public string? TipoConversorJson => tipoConversorJson;

        public bool Nullable => nullable;

        /// <summary>
        /// Keeps only properties whose Ambito includes the SoloLectura flag and converts their
        /// types recursively. A property carrying both flags survives both this method and
        /// SoloEscritura. Name, base, format, schema and converter carry over unchanged, and the
        /// base itself is not converted.
        /// </summary>
        public ITipo SoloLectura()
        {
            var propiedades = this.propiedades
                .Where(p_propiedad => (p_propiedad.Ambito & Ambito.SoloLectura) == Ambito.SoloLectura)
                .Select(p_propiedad => new Propiedad(p_propiedad.NombreSinFormato, p_propiedad.Tipo.SoloLectura(), p_propiedad.EsObligatoria, p_propiedad.Esquema, configuracion))
                .ToArray();
            // Passing the already resolved nullable back through the main constructor gives the
            // same value, because OR-ing it with the configuration flag again changes nothing.
            return new Clase(nombre, nombreClaseContenedora, propiedades, nullable, derivaDe!, formato, esquema, configuracion, tipoConversorJson);
        }

        /// <summary>
        /// Mirror of SoloLectura, filtering on the SoloEscritura flag instead.
        /// </summary>
        public ITipo SoloEscritura()
        {
            var propiedades = this.propiedades
                .Where(p_propiedad => (p_propiedad.Ambito & Ambito.SoloEscritura) == Ambito.SoloEscritura)
                .Select(p_propiedad => new Propiedad(p_propiedad.NombreSinFormato, p_propiedad.Tipo.SoloEscritura(), p_propiedad.EsObligatoria, p_propiedad.Esquema, configuracion))
                .ToArray();
            return new Clase(nombre, nombreClaseContenedora, propiedades, nullable, derivaDe!, formato, esquema, configuracion, tipoConversorJson);
        }

        private string GetDebuggerDisplay()
        {
            return Nombre + " [Clase]";
        }
    }
}
