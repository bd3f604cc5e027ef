/*
 * Models a polymorphic class: base properties, an optional discriminator property name and
 * subclasses built from OpenAPI schemas. The public constructors turn each subclass schema into an
 * IClase whose base is this instance, while a private constructor accepts subclasses that are
 * already built. SoloLectura and SoloEscritura filter the base properties and convert every
 * subclass the same way. They then relink each new subclass to the new copy through the settable
 * DerivaDe.
 */
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.OpenApi.Models;

namespace Dalrazo.Apigen.Comun.Modelos
{
    [DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
    public class ClasePolimorfa : IClase
    {
        private readonly Configuracion configuracion;
        private readonly string? nombre;
        private readonly Propiedad[] propiedadesBase;
        /// <summary>
        /// Settable through DerivaDe, the same way this class relinks its own subclasses to a new
        /// base.
        /// </summary>
        private ITipo? derivaDe;
        private readonly string? formato;
        private readonly OpenApiSchema esquema;
        private readonly string? discriminador;
        private readonly string? nombreClaseContenedora;
        private readonly bool nullable;
        private readonly IClase[] subclases;
        private readonly string? tipoConversorJson;

        /// <summary>
        /// Without an explicit base, the standard object type is used, as in Clase.
        /// </summary>
        public ClasePolimorfa(Configuracion p_configuracion, string? p_nombre, Propiedad[] p_propiedadesBase, bool p_nullable, string? p_formato, OpenApiSchema p_esquema, OpenApiSchema[] p_subclases, string? p_discriminador = null) : this(p_configuracion, p_nombre, null, p_propiedadesBase, p_nullable, ClaseEstandar.Objeto(p_configuracion, p_nullable, p_formato), p_formato, p_esquema, p_subclases, p_discriminador)
        {
        }

        public ClasePolimorfa(Configuracion p_configuracion, string? p_nombre, Propiedad[] p_propiedadesBase, bool p_nullable, ITipo? p_derivaDe, string? p_formato, OpenApiSchema p_esquema, OpenApiSchema[] p_subclases, string? p_discriminador = null) : this(p_configuracion, p_nombre, null, p_propiedadesBase, p_nullable, p_derivaDe, p_formato, p_esquema, p_subclases, p_discriminador)
        {
        }

        public ClasePolimorfa(Configuracion p_configuracion, string? p_nombre, string? p_nombreClaseContenedora, Propiedad[] p_propiedadesBase, bool p_nullable, string? p_formato, OpenApiSchema p_esquema, OpenApiSchema[] p_subclases, string? p_discriminador = null) : this(p_configuracion, p_nombre, p_nombreClaseContenedora, p_propiedadesBase, p_nullable, ClaseEstandar.Objeto(p_configuracion, p_nullable, p_formato), p_formato, p_esquema, p_subclases, p_discriminador)
        {
        }

        /// <summary>
        /// Subclass i is created from the i-th schema, passing Sub0, Sub1, ... by position, this
        /// instance as base, and the same container and format. This happens before the fields
        /// below are assigned. Each result is cast to IClase, so a schema that produces another
        /// kind of type throws InvalidCastException.
        /// </summary>
        public ClasePolimorfa(Configuracion p_configuracion, string? p_nombre, string? p_nombreClaseContenedora, Propiedad[] p_propiedadesBase, bool p_nullable, ITipo? p_derivaDe, string? p_formato, OpenApiSchema p_esquema, OpenApiSchema[] p_subclases, string? p_discriminador = null, string? tipoConversorJson = null)
        {
            configuracion = p_configuracion;
            subclases =
                p_subclases
                    .Select((c, i) => Tipo.CreaTipo(configuracion, c, p_nombre, $"Sub{i}", this, p_nombreClaseContenedora, p_formato, false))
                    .Cast<IClase>()
                    .ToArray();
            nombre = p_nombre;
            nombreClaseContenedora = p_nombreClaseContenedora;
            propiedadesBase = p_propiedadesBase;
            derivaDe = p_derivaDe;
            formato = p_formato;
            esquema = p_esquema;
            discriminador = p_discriminador;
            this.tipoConversorJson = tipoConversorJson;
            // As in the other types, nullable is forced on when the configuration disables
            // nullable.
            nullable = p_nullable || !p_configuracion.NullableEnabled;
        }

        /// <summary>
        /// Only the read and write copies call this constructor. It stores the given subclasses and
        /// nullable as they are, without re-applying the configuration, because the source's
        /// nullable value is already resolved.
        /// </summary>
        private ClasePolimorfa(Configuracion p_configuracion, string? p_nombre, string? p_nombreClaseContenedora, Propiedad[] p_propiedadesBase, bool p_nullable, ITipo? p_derivaDe, string? p_formato, OpenApiSchema p_esquema, IClase[] p_subclases, string? p_discriminador = null, string? tipoConversorJson = null)
        {
            configuracion = p_configuracion;
            subclases = p_subclases;
            nombre = p_nombre;
            nombreClaseContenedora = p_nombreClaseContenedora;
            propiedadesBase = p_propiedadesBase;
            derivaDe = p_derivaDe;
            formato = p_formato;
            esquema = p_esquema;
            discriminador = p_discriminador;
            this.tipoConversorJson = tipoConversorJson;
            nullable = p_nullable;
        }

        public string Nombre => nombre ?? "";
        /// <summary>
        /// Finds the base property whose Nombre equals the discriminator name converted by
        /// NombreDePropiedad. Returns null when no base property matches.
        /// </summary>
        public Propiedad? Discriminador => Propiedades.FirstOrDefault(p => p.Nombre == UtilidadesDeCadena.NombreDePropiedad(discriminador!));
        public string? NombreCualificado => !string.IsNullOrEmpty(nombreClaseContenedora) ? nombreClaseContenedora + "." + nombre : nombre ?? "";

        public Propiedad[] Propiedades => propiedadesBase;
        public ITipo? DerivaDe { get => derivaDe; set => derivaDe = value; }
        public string? Formato => formato;
        public bool Nullable => nullable;
        public string? Descripcion => esquema.Description;
        public IClase[] Subclases => subclases;

        public string? TipoConversorJson => tipoConversorJson;

        private string GetDebuggerDisplay()
        {
            return Nombre + " [Clase (ClasePolimorfa)]";
        }

        /// <summary>
        /// Example: a base with property a flagged only SoloLectura and property b flagged with
        /// both keeps a and b here, but only b in SoloEscritura. Each subclass goes through its own
        /// SoloLectura.
        /// </summary>
        public ITipo SoloLectura()
        {
            var propiedadesBase = this.propiedadesBase
                .Where(p_propiedad => (p_propiedad.Ambito & Ambito.SoloLectura) == Ambito.SoloLectura)
                .Select(p_propiedad => new Propiedad(p_propiedad.NombreSinFormato, p_propiedad.Tipo.SoloLectura(), p_propiedad.EsObligatoria, p_propiedad.Esquema, configuracion))
                .ToArray();
            var subclases = this.subclases.Select(s => s.SoloLectura()).Cast<IClase>().ToArray();
            // The copy keeps name, container, base, format, schema, discriminator and converter.
            // Its Discriminador lookup returns null if the filter removed that property.
            var resultado = new ClasePolimorfa(configuracion, nombre, nombreClaseContenedora, propiedadesBase, nullable, derivaDe, formato, esquema, subclases, discriminador, tipoConversorJson);
            // The converted subclasses may still point at the previous base, so each is relinked
            // to the new copy. This step must follow construction, since the copy has to exist
            // first.
            foreach (var sub in subclases) sub.DerivaDe = resultado;
            return resultado;
        }

        public ITipo SoloEscritura()
        {
            var propiedadesBase = this.propiedadesBase
                .Where(p_propiedad => (p_propiedad.Ambito & Ambito.SoloEscritura) == Ambito.SoloEscritura)
                .Select(p_propiedad => new Propiedad(p_propiedad.NombreSinFormato, p_propiedad.Tipo.SoloEscritura(), p_propiedad.EsObligatoria, p_propiedad.Esquema, configuracion))
                .ToArray();
            var subclases = this.subclases.Select(s => s.SoloEscritura()).Cast<IClase>().ToArray();
            var resultado = new ClasePolimorfa(configuracion, nombre, nombreClaseContenedora, propiedadesBase, nullable, derivaDe, formato, esquema, subclases, discriminador, tipoConversorJson);
            // Same relinking as in SoloLectura, applied to the writable copy.
            foreach (var sub in subclases) sub.DerivaDe = resultado;
            return resultado;
        }
    }
}
