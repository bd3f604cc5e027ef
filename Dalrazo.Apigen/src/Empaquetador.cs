/*
 * Bundles an OpenAPI-style YAML definition spread over several files into one YAML text. It does
 * this by replacing each object whose only key is "$ref" with the dictionary it points to.
 * Empaqueta loads the root, resolves its components first and then the whole root, walking
 * dictionaries and lists through CompruebaValor. Pointers starting with '#' are followed inside
 * the components, and other pointers are loaded as files relative to the folder of the file that
 * holds them. Loaded files are cached by full path, and a marker key set on each dictionary while
 * it is being resolved lets a reference that would close a cycle stay as a reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;

namespace Dalrazo.Apigen
{
    /// <summary>
    /// Empaquetador de definiciones.
    /// </summary>
    public class Empaquetador
    {
        #region métodos estáticos públicos

        /// <summary>
        /// Empaqueta el fichero de entrada en formato YAML.
        /// </summary>
        /// <param name="p_fichero">Ruta del fichero.</param>
        public static string Empaqueta(string p_fichero)
        {
            string raizArchivosDefinicion = Path.GetDirectoryName(p_fichero);
            Dictionary<object, object> objetoRaiz = CargaYaml(p_fichero);
            // Internal pointers are walked from this dictionary, whose single key is "components",
            // so "#/components/schemas/Pet" steps through components, schemas and Pet.
            Dictionary<object, object> resultado = new Dictionary<object, object>();
            // Cache of loaded files keyed by full path; keys compare without case, so two
            // spellings that differ only in case share one entry.
            Dictionary<string, Dictionary<object, object>> referencias = new Dictionary<string, Dictionary<object, object>>(StringComparer.OrdinalIgnoreCase);
            // The root file is known from the start, so a file that refers back to it gets this
            // same dictionary instead of a fresh copy.
            referencias.Add(Path.GetFullPath(p_fichero), objetoRaiz);
            // A root without "components" gets an empty one; a "components" value that is not a
            // mapping throws InvalidCastException here.
            Dictionary<object, object> definiciones = objetoRaiz.ContainsKey("components") ? (Dictionary<object, object>)objetoRaiz["components"] : new Dictionary<object, object>();
            resultado.Add("components", definiciones);
            // Components are resolved before the rest so that paths and operations pointing into
            // them find already expanded entries. The root is marked meanwhile, as it holds them.
            objetoRaiz[Resolviendo] = Resolviendo;
            ResuelveObjeto(definiciones, raizArchivosDefinicion, resultado, referencias);
            objetoRaiz.Remove(Resolviendo);
            ResuelveObjeto(objetoRaiz, raizArchivosDefinicion, resultado, referencias);
            // When the root has components, they are the same instance that was resolved above, so
            // the expanded entries appear in the output.
            return GeneraYaml(objetoRaiz);
        }

        #endregion

        #region métodos estáticos privados

        /// <summary>
        /// Key and value set on a dictionary while its entries are being resolved; finding it means
        /// that dictionary is already on the current resolution path.
        /// </summary>
        private static readonly string Resolviendo = ":resolviendo";

        /// <summary>
        /// Replaces each value in place. A marked dictionary returns at once, which stops recursion
        /// through cyclic references, and the marker is removed at the end so a later visit walks
        /// the dictionary again.
        /// </summary>
        private static void ResuelveObjeto(Dictionary<object, object> p_objeto, string p_carpeta, Dictionary<object, object> p_definiciones, Dictionary<string, Dictionary<object, object>> p_referencias)
        {
            if (p_objeto.ContainsKey(Resolviendo)) return;
            p_objeto[Resolviendo] = Resolviendo;
            foreach (var (clave, valor) in p_objeto)
                p_objeto[clave] = CompruebaValor(valor, p_carpeta, p_definiciones, p_referencias);
            p_objeto.Remove(Resolviendo);
        }

        private static readonly string DolarRef = "$ref";

        /// <summary>
        /// Returns the value to store in place of p_valor: for a dictionary holding only a string
        /// "$ref", the dictionary it points to, and otherwise the value itself after its nested
        /// dictionaries and lists are resolved; scalars come back unchanged.
        /// </summary>
        private static object CompruebaValor(object p_valor, string p_carpeta, Dictionary<object, object> p_definiciones, Dictionary<string, Dictionary<object, object>> p_referencias)
        {
            object resultado = p_valor;
            switch (p_valor)
            {
                case Dictionary<object, object> objeto:
                    string raiz = p_carpeta;
                    // A "$ref" next to other keys is not followed, and that dictionary is walked
                    // like any other.
                    if (objeto.Count == 1 && objeto.TryGetValue(DolarRef, out object valorDeReferencia) && valorDeReferencia is string puntero)
                    {
                        (resultado, raiz) = TrataComponente(puntero, p_carpeta, p_definiciones, p_referencias);
                        // A dictionary still being resolved holds this reference: putting it here
                        // would close a cycle, so the reference is kept, an external one as a full
                        // path, since the root's pass walks it again from another folder.
                        if (((Dictionary<object, object>)resultado).ContainsKey(Resolviendo))
                        {
                            resultado = objeto;
                            if (!puntero.StartsWith('#')) objeto[DolarRef] = Path.GetFullPath(Path.Combine(p_carpeta, puntero));
                        }
                    }
                    ResuelveObjeto(objeto, raiz, p_definiciones, p_referencias);
                    break;
                case List<object> lista:
                    ResuelveLista(lista, p_carpeta, p_definiciones, p_referencias);
                    break;
                default:
                    break;
            }
            return resultado;
        }

        private static (Dictionary<object, object>, string) TrataComponente(string p_puntero, string p_carpeta, Dictionary<object, object> p_definiciones, Dictionary<string, Dictionary<object, object>> p_referencias) =>
            p_puntero.StartsWith('#') ?
                TrataComponenteInterno(p_puntero.AsSpan(1), p_carpeta, p_definiciones, p_referencias) :
                TrataComponenteExterno(p_puntero, p_carpeta, p_definiciones, p_referencias);

        private static (Dictionary<object, object>, string) TrataComponenteInterno(ReadOnlySpan<char> p_puntero, string p_carpeta, Dictionary<object, object> p_definiciones, Dictionary<string, Dictionary<object, object>> p_referencias)
        {
            Dictionary<object, object> resultado = p_definiciones;
            ReadOnlySpan<char> segmento;
            ReadOnlySpan<char> puntero = Puntero(p_puntero);
            object valor;
            // Each segment steps into a child mapping; a segment that is missing or names a
            // non-mapping leaves the current dictionary as it is, and later segments are looked up
            // from there.
            while (!puntero.IsEmpty)
            {
                (segmento, puntero) = SiguienteSegmento(puntero);
                if (resultado is not null &&
                    resultado.TryGetValue(segmento.ToString(), out valor) &&
                    valor is Dictionary<object, object> dict)
                    resultado = dict;
            }
            // The target is resolved before it is returned, so its own references are already
            // replaced, unless it is marked, in which case this call returns at once and the
            // caller sees the marker.
            ResuelveObjeto(resultado, p_carpeta, p_definiciones, p_referencias);
            return (resultado, p_carpeta);
        }

        private static (Dictionary<object, object>, string) TrataComponenteExterno(string p_puntero, string p_carpeta, Dictionary<object, object> p_definiciones, Dictionary<string, Dictionary<object, object>> p_referencias)
        {
            // Rooted pointers are used as given and relative ones are joined to the referring
            // file's folder: "../comun/error.yaml" from /api/v1 gives /api/comun/error.yaml, and
            // /api/comun becomes the folder for that file's own pointers.
            string referencia = Path.GetFullPath(Path.IsPathRooted(p_puntero) ? p_puntero : Path.Combine(p_carpeta, p_puntero));
            string subCarpeta = Path.GetDirectoryName(referencia);
            // A cached file is returned without resolving it again; it may still carry the marker
            // if it is being resolved higher up.
            if (!p_referencias.TryGetValue(referencia, out Dictionary<object, object> referenciado))
            {
                referenciado = CargaYaml(referencia);
                // The file is cached before resolving, so a cycle back to it finds this dictionary
                // marked instead of loading it again.
                p_referencias.Add(referencia, referenciado);
                ResuelveObjeto(referenciado, subCarpeta, p_definiciones, p_referencias);
            }
            return (referenciado, subCarpeta);
        }

        private static void ResuelveLista(List<object> p_lista, string p_carpeta, Dictionary<object, object> p_definiciones, Dictionary<string, Dictionary<object, object>> p_referencias)
        {
            // Items are replaced by index, so a "$ref" item in a list is inlined the same way as a
            // mapping value.
            for (int i = 0; i < p_lista.Count; i++)
                p_lista[i] = CompruebaValor(p_lista[i], p_carpeta, p_definiciones, p_referencias);
        }

        private static Dictionary<object, object> CargaYaml(string p_fichero)
        {
            string texto = File.ReadAllText(p_fichero);
            var deserializer = new Deserializer();
            // An empty file deserializes to null and is treated as an empty mapping.
            return deserializer.Deserialize<Dictionary<object, object>>(texto) ?? new Dictionary<object, object>();
        }

        private static string GeneraYaml(Dictionary<object, object> p_objeto)
        {
            // Aliases are disabled, so a dictionary referenced from several places is written in
            // full each time instead of as an anchor and alias.
            var serializer = new YamlDotNet.Serialization.SerializerBuilder().DisableAliases().Build();
            return serializer.Serialize(p_objeto);
        }

        /// <summary>
        /// Holds the two spans split off a pointer; it is a ref struct because it carries
        /// ReadOnlySpan fields, and Deconstruct lets the loop assign both parts as a tuple.
        /// </summary>
        private readonly ref struct SegmentoPuntero
        {
            public ReadOnlySpan<char> Segmento { get; init; }
            public ReadOnlySpan<char> Puntero { get; init; }
            public SegmentoPuntero(ReadOnlySpan<char> p_segmento, ReadOnlySpan<char> p_puntero)
            {
                Segmento = p_segmento;
                Puntero = p_puntero;
            }
            public void Deconstruct(out ReadOnlySpan<char> p_segmento, out ReadOnlySpan<char> p_puntero)
            {
                p_segmento = Segmento;
                p_puntero = Puntero;
            }
        }
        /// <summary>
        /// Splits at the first '/': "schemas/Pet" gives ("schemas", "Pet") and "Pet" gives ("Pet",
        /// empty), which ends the loop in TrataComponenteInterno.
        /// </summary>
        private static SegmentoPuntero SiguienteSegmento(ReadOnlySpan<char> p_puntero)
        {
            ReadOnlySpan<char> segmento;
            int idx = p_puntero.IndexOf('/');
            if (idx > -1)
            {
                segmento = p_puntero.Slice(0, idx);
                p_puntero = p_puntero.Slice(idx + 1);
            } else
            {
                segmento = p_puntero;
                p_puntero = ReadOnlySpan<char>.Empty;
            }
            return new SegmentoPuntero(segmento, p_puntero);
        }
        /// <summary>
        /// Drops one leading '/', so "/components/x" and "components/x" walk the same; an empty
        /// pointer stays empty and resolves to the definitions dictionary itself.
        /// </summary>
        internal static ReadOnlySpan<char> Puntero(ReadOnlySpan<char> p_puntero)
        {
            if (!p_puntero.IsEmpty && p_puntero[0] == '/')
                p_puntero = p_puntero.Slice(1);
            return p_puntero;
        }

        #endregion

    }

}
