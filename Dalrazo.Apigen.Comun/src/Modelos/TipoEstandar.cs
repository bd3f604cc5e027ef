/*
 * Represents a built-in C# type by name, with nullability, an OpenAPI format and an optional JSON
 * converter name. Number and Integer turn OpenAPI number and integer formats into C# type names.
 * Void is a shared instance whose format is empty. Equality and hashing look only at the name, so
 * nullable and non-nullable variants of "int" compare equal.
 */
using System.Diagnostics;

namespace Dalrazo.Apigen.Comun.Modelos
{
    [DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
    public class TipoEstandar : ITipo, IEquatable<TipoEstandar>
    {
        private readonly string nombre;
        public static readonly ITipo Void = new TipoEstandar("void", false, "");
        private string GetDebuggerDisplay()
        {
            return Nombre + " [Tipo estándar]";
        }

        private readonly bool nullable;
        private readonly string formato;
        private readonly string tipoConversorJson;

        /// <summary>
        /// The stored format is always the one passed in, even when the name defaults: null or ""
        /// become "decimal" with format null or "". Any other format, such as "int32", throws
        /// NotSupportedException.
        /// </summary>
        public static ITipo Number(string p_formato, bool p_nullable)
        {
            return p_formato switch
            {
                "double" => new TipoEstandar(p_formato, p_nullable, p_formato),
                "float" => new TipoEstandar(p_formato, p_nullable, p_formato),
                "decimal" or "" or null => new TipoEstandar("decimal", p_nullable, p_formato),
                _ => throw new NotSupportedException()
            };
        }

        /// <summary>
        /// Accepts only "int32" ("int") and "int64" ("long"). A null format throws
        /// NotSupportedException, unlike Number, which maps it to decimal.
        /// </summary>
        public static ITipo Integer(string p_formato, bool p_nullable)
        {
            return p_formato switch
            {
                "int32" => new TipoEstandar("int", p_nullable, p_formato),
                "int64" => new TipoEstandar("long", p_nullable, p_formato),
                _ => throw new NotSupportedException(),
            };
        }

        public TipoEstandar(string p_nombre, bool p_nullable, string p_formato)
        {
            nombre = p_nombre;
            formato = p_formato;
            nullable = p_nullable;
        }

        /// <summary>
        /// Only this overload sets tipoConversorJson; the other constructor leaves it null.
        /// </summary>
        public TipoEstandar(string p_nombre, bool p_nullable, string p_formato, string p_tipoConversorJson) : this(p_nombre, p_nullable, p_formato)
        {
            tipoConversorJson = p_tipoConversorJson;
        }

        public string Nombre
        {
            get { return nombre; }
        }

        public bool Nullable => nullable;

        public string NombreCualificado
        {
            get { return nombre; }
        }

        public string TipoConversorJson => tipoConversorJson;

        /// <summary>
        /// Compares names only, ignoring nullability, format and converter. A null argument
        /// compares this name against null.
        /// </summary>
        public bool Equals(TipoEstandar? p_otro)
        {
            return nombre == p_otro?.nombre;
        }

        public override bool Equals(object? p_objeto)
        {
            return Equals(p_objeto as TipoEstandar);
        }

        /// <summary>
        /// Hashes the name alone to stay consistent with Equals; a null name throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return nombre.GetHashCode();
        }

        /// <summary>
        /// Returns the same instance, because standard types carry no separate read-only or
        /// write-only form.
        /// </summary>
        public ITipo SoloLectura()
        {
            return this;
        }

        public ITipo SoloEscritura()
        {
            return this;
        }

        public string Formato => formato;
    }

}
