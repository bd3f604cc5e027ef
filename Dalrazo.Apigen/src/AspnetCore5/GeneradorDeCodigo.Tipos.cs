/*
 * Writes enum models, request bodies and response types, each into its own file through
 * EscribeTipos. EscribeTipos gathers the classes and enums reachable from the roots and writes the
 * top-level ones. Each class then writes, after its properties, the gathered types whose qualified
 * name has it as container, nesting them recursively. The tiposEscritos set is shared by every
 * call and keyed by namespace and qualified name. It keeps a type from being written twice in the
 * same namespace, across files as well as within one.
 */
using System.CodeDom.Compiler;
using Dalrazo.Apigen.Comun;
using Dalrazo.Apigen.Comun.Modelos;

namespace Dalrazo.Apigen.AspnetCore5
{
    /// <summary>
    /// Enum models, request bodies and responses, and the writing of the types they hold.
    /// </summary>
    public partial class GeneradorDeCodigo
    {
        private void GeneraModelos(Api p_api)
        {
            foreach (var v_modelo in p_api.TiposEnum)
                EscribeFichero(configuracion.Modelos, null, v_modelo.Accion, v_modelo.Nombre + ".cs", v_modelo.EspacioDeNombres, [],
                    p_escritor => EscribeTipos(p_escritor, v_modelo.EspacioDeNombres, [v_modelo.Tipo]));
        }

        private void GeneraPeticiones(Api p_api)
        {
            foreach (var v_cuerpo in p_api.Cuerpos)
                EscribeFichero(configuracion.Peticiones, null, v_cuerpo.Accion, v_cuerpo.Nombre + ".cs", v_cuerpo.Accion.EspacioDeNombres, [],
                    p_escritor => EscribeTipos(p_escritor, v_cuerpo.Accion.EspacioDeNombres, v_cuerpo.TiposDelCuerpo));
        }

        private void GeneraRespuestas(Api p_api)
        {
            foreach (var v_respuesta in p_api.RespuestasDeAccion)
                EscribeFichero(configuracion.Respuestas, null, v_respuesta.Accion, v_respuesta.Nombre + ".cs", v_respuesta.EspacioDeNombres, [],
                    p_escritor => EscribeTipos(p_escritor, v_respuesta.EspacioDeNombres, v_respuesta.RespuestasDeFormato.Select(p => p.Tipo)));
        }

        /// <summary>
        /// The container is the qualified name up to the last dot, so "A.B.C" gives "A.B"; a name
        /// without a dot gives "".
        /// </summary>
        private static string Contenedor(ITipo p_tipo)
        {
            var v_indice = p_tipo.NombreCualificado.LastIndexOf('.');
            return v_indice < 0 ? "" : p_tipo.NombreCualificado[..v_indice];
        }

        /// <summary>
        /// The classes and enums reached from the given types, once each.
        /// </summary>
        private static ITipo[] TiposAEscribir(IEnumerable<ITipo> p_raices) =>
            p_raices.SelectMany(Tipo.ExtraeTipos).Where(p => p is Clase or ClasePolimorfa or TipoEnum).DistinctBy(p => p.NombreCualificado).ToArray();

        /// <summary>
        /// Writes the classes and enums reached from the given types that the namespace does not
        /// have yet, each inside the type its qualified name names as container. Those whose
        /// container is p_contenedorRaiz, or no type written here, go at this level. Returns whether
        /// any was written.
        /// </summary>
        private bool EscribeTipos(IndentedTextWriter p_escritor, string p_espacioDeNombres, IEnumerable<ITipo> p_raices, string p_contenedorRaiz = "")
        {
            var v_tipos = TiposAEscribir(p_raices);
            var v_nombres = v_tipos.Select(p => p.NombreCualificado).ToHashSet();
            var v_escritos = 0;
            // A type is written here when its container is the root, or when the container is not
            // among the types gathered. For example, with "R" and "R.Item", R.Item is skipped here
            // and nested by R's EscribeClase.
            foreach (var v_tipo in v_tipos.Where(p => Contenedor(p) == p_contenedorRaiz || !v_nombres.Contains(Contenedor(p))))
            {
                // Counts only the types actually written, so a type skipped as a duplicate adds no
                // blank line.
                if (v_escritos > 0)
                    p_escritor.WriteLineNoTabs("");
                v_escritos += EscribeTipo(p_escritor, p_espacioDeNombres, v_tipo, v_tipos);
            }
            return v_escritos > 0;
        }

        private int EscribeTipo(IndentedTextWriter p_escritor, string p_espacioDeNombres, ITipo p_tipo, ITipo[] p_tipos)
        {
            // HashSet.Add returns false for a namespace-and-name pair already written, and 0 tells
            // the caller that nothing was written.
            if (!tiposEscritos.Add(p_espacioDeNombres + ":" + p_tipo.NombreCualificado)) return 0;
            if (p_tipo is TipoEnum v_enum)
                EscribeEnum(p_escritor, v_enum);
            else
                EscribeClase(p_escritor, p_espacioDeNombres, (IClase)p_tipo, p_tipos);
            return 1;
        }

        /// <summary>
        /// Writes, each after a blank line, the types whose container is p_contenedor.
        /// </summary>
        private void EscribeTiposAnidados(IndentedTextWriter p_escritor, string p_espacioDeNombres, string p_contenedor, ITipo[] p_tipos)
        {
            foreach (var v_anidado in p_tipos.Where(p => Contenedor(p) == p_contenedor))
            {
                p_escritor.WriteLineNoTabs("");
                EscribeTipo(p_escritor, p_espacioDeNombres, v_anidado, p_tipos);
            }
        }

        private static void EscribeEnum(IndentedTextWriter p_escritor, TipoEnum p_enum)
        {
            EscribeDocumentacion(p_escritor, "summary", p_enum.Descripcion);
            // The converter serializes members by their EnumMember values.
            p_escritor.WriteLine("[JsonConverter(typeof(JsonStringEnumMemberConverter))]");
            p_escritor.WriteLine($"public enum {p_enum.Nombre}");
            AbreBloque(p_escritor);
            foreach (var (v_original, v_personalizado) in p_enum.Valores)
            {
                p_escritor.WriteLine($"[EnumMember(Value = \"{v_original}\")]");
                // The original value is kept as the JSON value, and the identifier comes from
                // ValorDeEnumerado, with an explicit numeric value.
                p_escritor.WriteLine($"{v_original.ValorDeEnumerado()} = {v_personalizado},");
            }
            CierraBloque(p_escritor);
        }

        private void EscribeClase(IndentedTextWriter p_escritor, string p_espacioDeNombres, IClase p_clase, ITipo[] p_tipos)
        {
            EscribeDocumentacion(p_escritor, "summary", p_clase.Descripcion);
            if (p_clase is ClasePolimorfa v_polimorfa)
                foreach (var v_subclase in v_polimorfa.Subclases)
                    p_escritor.WriteLine($"[JsonDerivedType(typeof({v_subclase.NombreCualificado}))]");
            // No base is written when there is none or when it is object.
            var v_base = p_clase.DerivaDe is null or ClaseEstandar { Nombre: "object" } ? "" : " : " + p_clase.DerivaDe.NombreCualificado;
            p_escritor.WriteLine($"public class {p_clase.Nombre}{v_base}");
            AbreBloque(p_escritor);
            foreach (var v_propiedad in p_clase.Propiedades)
            {
                // Compared by reference with the first property, so blank lines fall only between
                // properties.
                if (v_propiedad != p_clase.Propiedades[0])
                    p_escritor.WriteLineNoTabs("");
                EscribeDocumentacion(p_escritor, "summary", v_propiedad.Descripcion);
                EscribeDocumentacion(p_escritor, "example", v_propiedad.Ejemplo);
                foreach (var v_atributo in v_propiedad.Atributos())
                    p_escritor.WriteLine($"[{v_atributo}]");
                // The JSON name is the unformatted name, while the C# property uses Nombre.
                p_escritor.WriteLine($"[JsonPropertyName(\"{v_propiedad.NombreSinFormato}\")]");
                if (!string.IsNullOrEmpty(v_propiedad.Tipo.TipoConversorJson))
                    p_escritor.WriteLine($"[JsonConverter(typeof({v_propiedad.Tipo.TipoConversorJson}))]");
                // A default value is emitted as a property initializer.
                var v_valor = v_propiedad.TieneValorPorDefecto ? $" = {v_propiedad.ValorPorDefecto};" : "";
                p_escritor.WriteLine($"public {v_propiedad.Tipo.NombreCualificadoDePropiedad(configuracion)} {v_propiedad.Nombre} {{ get; set; }}{v_valor}");
            }
            // Nested types come after the properties, inside the class body.
            EscribeTiposAnidados(p_escritor, p_espacioDeNombres, p_clase.NombreCualificado, p_tipos);
            CierraBloque(p_escritor);
        }
    }
}
