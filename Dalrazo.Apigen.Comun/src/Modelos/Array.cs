/*
 * Represents an array type built around an element type. Its names come from the element's
 * property names with "[]" appended, using the shared configuration. The read-only and write-only
 * views each return a new instance rather than changing this one. An array has no properties of
 * its own.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.OpenApi.Models;

namespace Dalrazo.Apigen.Comun.Modelos
{
    [DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
    public class Array : IClaseGenerica
    {
        private readonly Configuracion configuracion;
        private readonly ITipo elemento;
        private readonly string? formato;
        private readonly string? tipoConversorJson;
        private readonly bool nullable;

        /// <summary>
        /// An array always reports an empty property list, because its members belong to the
        /// element type.
        /// </summary>
        public Propiedad[] Propiedades { get; } = new Propiedad[0];

        public Array(Configuracion p_configuracion, ITipo p_elemento, bool p_nullable, string? formato, string? tipoConversorJson = null)
        {
            configuracion = p_configuracion;
            elemento = p_elemento;
            this.formato = formato;
            this.tipoConversorJson = tipoConversorJson;
            // When nullable reference types are disabled in the configuration, every array counts
            // as nullable regardless of the flag.
            nullable = p_nullable || !p_configuracion.NullableEnabled;
        }

        public ITipo Elemento => elemento;
        /// <summary>
        /// String concatenation means this is never null. If the element's name comes back null,
        /// the result is just "[]". For an element named Pedido, the result is "Pedido[]".
        /// </summary>
        public string? Nombre => UtilidadesDeTipo.NombreDePropiedad(elemento, configuracion) + "[]";

        /// <summary>
        /// The same rule applies here, using the element's qualified name instead.
        /// </summary>
        public string? NombreCualificado => UtilidadesDeTipo.NombreCualificadoDePropiedad(elemento, configuracion) + "[]";

        public ITipo? DerivaDe { get; set; }

        public string? Descripcion => null;
        public bool Nullable => nullable;

        private string GetDebuggerDisplay()
        {
            return Nombre ?? "";
        }

        /// <summary>
        /// Both views keep this array's nullability, format and converter, and project only the
        /// element type.
        /// </summary>
        public ITipo SoloLectura()
        {
            return new Array(configuracion, elemento.SoloLectura(), nullable, formato, tipoConversorJson);
        }

        public ITipo SoloEscritura()
        {
            return new Array(configuracion, elemento.SoloEscritura(), nullable, formato, tipoConversorJson);
        }

        public string? Formato => formato;

        public string? TipoConversorJson => tipoConversorJson;
    }
}
