/*
 * Represents a built-in type known only by name, such as object or Exception, with a format, an
 * optional JSON converter and nullability forced on when the configuration disables nullable.
 * Equality and hashing use the name alone, and the read and write views return the same instance.
 */
using System;
using System.Diagnostics;

namespace Dalrazo.Apigen.Comun.Modelos
{
    [DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
    public class ClaseEstandar : ITipo
    {
        private readonly string? tipoConversorJson;

        /// <summary>
        /// Factories for the two standard names. Objeto is the base given to classes built without
        /// an explicit one.
        /// </summary>
        public static ClaseEstandar Objeto(Configuracion p_configuracion, bool p_nullable, string? p_formato, string? tipoConversorJson = null) => new ClaseEstandar(p_configuracion, "object", p_nullable, p_formato, tipoConversorJson);

        public static ClaseEstandar Excepcion(Configuracion p_configuracion, bool p_nullable, string? p_formato, string? tipoConversorJson = null) => new ClaseEstandar(p_configuracion, "Exception", p_nullable, p_formato, tipoConversorJson);

        private readonly string nombre;
        private readonly bool nullable;
        private readonly string? formato;

        public ClaseEstandar(Configuracion p_configuracion, string p_nombre, bool p_nullable, string? formato, string? tipoConversorJson = null)
        {
            nombre = p_nombre;
            this.formato = formato;
            this.tipoConversorJson = tipoConversorJson;
            nullable = p_nullable || !p_configuracion.NullableEnabled;
        }

        public string Nombre => nombre;
        public bool Nullable => nullable;
        public string NombreCualificado => nombre;
        public string? TipoConversorJson => tipoConversorJson;

        /// <summary>
        /// Two instances with the same name are equal even if their nullability or format differ.
        /// </summary>
        public bool Equals(ClaseEstandar? p_otro)
        {
            return nombre == p_otro?.nombre;
        }

        public override bool Equals(object? p_objeto)
        {
            return Equals(p_objeto as ClaseEstandar);
        }

        public override int GetHashCode()
        {
            return nombre.GetHashCode();
        }

        private string GetDebuggerDisplay()
        {
            return Nombre + " [Clase estándar]";
        }

        /// <summary>
        /// There are no properties to filter, so both views are the instance itself.
        /// </summary>
        public ITipo SoloLectura()
        {
            return this;
        }

        public ITipo SoloEscritura()
        {
            return this;
        }

        public string? Formato => formato;
    }
}
