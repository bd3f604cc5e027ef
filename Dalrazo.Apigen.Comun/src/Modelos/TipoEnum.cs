/*
 * Describes an enum type built from an OpenAPI schema. The constructor pairs each raw value with a
 * custom name once and keeps the pairs. The description is read from the schema on every access.
 * NombreCualificado prefixes an optional containing class. SoloLectura and SoloEscritura both
 * return this same instance.
 */
using System;
using Microsoft.OpenApi.Models;

namespace Dalrazo.Apigen.Comun.Modelos
{
    public class TipoEnum(
        string p_nombre,
        string p_nombreClaseContenedora,
        string[] p_valores,
        string[] p_valoresPersonalizados,
        OpenApiSchema p_esquema,
        string p_formato,
        bool p_nullable,
        string tipoConversorJson = null)
        : ITipo
    {
        private readonly string nombre = p_nombre;
        private readonly string formato = p_formato;
        private readonly bool nullable = p_nullable;
        private readonly string nombreClaseContenedora = p_nombreClaseContenedora;
        /// <summary>
        /// Pairs each value with the custom name at the same index, falling back to the index as
        /// text when the custom array is shorter. For example, values [a, b, c] with custom [X]
        /// give (a, X), (b, "1"), (c, "2"). A null p_valores throws here, and so does a null custom
        /// array whenever there is at least one value.
        /// </summary>
        private readonly (string nombreOriginal, string nombrePersonalizado)[] valores = ((Func<(string, string)[]>)(() =>
        {
            var resultado = new List<(string nombreOriginal, string nombrePersonalizado)>();

            for (int i = 0; i < p_valores.Length; i++)
            {
                resultado.Add((p_valores[i],
                    i < p_valoresPersonalizados.Length ? p_valoresPersonalizados[i] : i.ToString()));
            }
            return resultado.ToArray();
        }))();
        private readonly OpenApiSchema esquema = p_esquema;
        private readonly string tipoConversorJson = tipoConversorJson;

        public string Nombre
        {
            get { return nombre; }
        }

        public bool Nullable => nullable;

        public string NombreCualificado
        {
            get
            {
                // A null or empty container gives the bare name; otherwise container "Outer" and
                // name "Color" give "Outer.Color".
                if (!string.IsNullOrEmpty(nombreClaseContenedora))
                {
                    return nombreClaseContenedora + "." + nombre;
                }
                return nombre;
            }
        }

        public (string nombreOriginal, string nombrePersonalizado)[] Valores
        {
            get { return valores; }
        }

        public string Descripcion
        {
            // A null schema passed to the constructor makes this getter throw.
            get { return esquema.Description; }
        }

        public string Formato { get => formato; }

        public string TipoConversorJson => tipoConversorJson;

        public ITipo SoloLectura()
        {
            return this;
        }

        public ITipo SoloEscritura()
        {
            return this;
        }
    }

}
