/*
 * Generates, for each use case, an interface and a stub implementation class. MetodosDeCasoDeUso
 * expands an interface into methods, one per parameter list and result format. The Blazor and
 * controller generators use the same expansion, so method names and the Indice pairing match
 * across all outputs. Firma builds the shared signatures, written as explicit implementations when
 * an interface name is given. The stub's methods throw NotImplementedException, and it is written
 * with p_soloSiNoExiste set.
 */
using System.CodeDom.Compiler;
using Dalrazo.Apigen.Comun;
using Dalrazo.Apigen.Comun.Modelos;

namespace Dalrazo.Apigen.AspnetCore5
{
    /// <summary>
    /// Use-case interfaces and their implementations.
    /// </summary>
    public partial class GeneradorDeCodigo
    {
        /// <summary>
        /// One method of a use case: a list of parameters of the interface with the result of one
        /// format, or void when the action has no OK response.
        /// </summary>
        private record MetodoDeCasoDeUso(string Nombre, string Formato, ITipo Resultado, ListaDeParametros Parametros, int Indice);

        /// <summary>
        /// Result formats vary inside each parameter list, so the methods for list 0 come first in
        /// format order. Indice records which list a method came from, and EscribeAccion uses it to
        /// find the matching method.
        /// </summary>
        private IEnumerable<MetodoDeCasoDeUso> MetodosDeCasoDeUso(InterfazDeCasoDeUso p_interfaz)
        {
            // An interface with no result types still gets one void method per parameter list,
            // under the JSON format key.
            var v_resultados = p_interfaz.TiposDeResultadoPorFormato.Count == 0
                ? [new KeyValuePair<string, ITipo>("application/json", TipoEstandar.Void)]
                : p_interfaz.TiposDeResultadoPorFormato.ToArray();
            foreach (var (v_parametros, v_indice) in p_interfaz.Parametros.Enumera())
                foreach (var v_resultado in v_resultados)
                    yield return new MetodoDeCasoDeUso(p_interfaz.Accion.Nombre + v_resultado.Key.MapeaFormato(), v_resultado.Key, v_resultado.Value, v_parametros, v_indice);
        }

        /// <summary>
        /// Void becomes Task or void, and any other type T becomes Task&lt;T&gt; or T, following
        /// Asincrono.
        /// </summary>
        private string TipoDeRetorno(ITipo p_resultado)
        {
            if (p_resultado.EsVoid())
                return configuracion.Asincrono ? "Task" : "void";
            var v_nombre = p_resultado.NombreCualificadoDePropiedad(configuracion);
            return configuracion.Asincrono ? $"Task<{v_nombre}>" : v_nombre;
        }

        /// <summary>
        /// The method's signature; with p_interfaz, as an explicit implementation of that interface.
        /// </summary>
        private string Firma(MetodoDeCasoDeUso p_metodo, string? p_interfaz = null) =>
            $"{TipoDeRetorno(p_metodo.Resultado)} {(p_interfaz == null ? "" : p_interfaz + ".")}{p_metodo.Nombre}({string.Join(", ", p_metodo.Parametros.Parametros.Select(p => $"{p.Tipo.NombreCualificadoDePropiedad(configuracion)} {p.Nombre.NombreDeParametro()}"))})";

        /// <summary>
        /// One param tag per parameter, named by the same NombreDeParametro form that Firma uses,
        /// so the tags match the signature.
        /// </summary>
        private static void EscribeDocumentacionDeMetodo(IndentedTextWriter p_escritor, Accion p_accion, IEnumerable<Parametro> p_parametros)
        {
            EscribeDocumentacion(p_escritor, "summary", p_accion.Descripcion);
            EscribeDocumentacion(p_escritor, "remarks", p_accion.Comentarios);
            foreach (var v_parametro in p_parametros)
                EscribeDocumentacion(p_escritor, "param", v_parametro.Descripcion, $" name=\"{v_parametro.Nombre.NombreDeParametro()}\"");
        }

        private void GeneraInterfacesDeCasosDeUso(Api p_api)
        {
            foreach (var v_casoDeUso in p_api.CasosDeUso)
            {
                var v_interfaz = v_casoDeUso.Interfaz;
                EscribeFichero(configuracion.CasosDeUso.Interfaz, null, v_casoDeUso.Accion, v_interfaz.Nombre + ".cs", v_interfaz.EspacioDeNombres, [], p_escritor =>
                {
                    EscribeDocumentacion(p_escritor, "summary", v_interfaz.Descripcion);
                    p_escritor.WriteLine($"public interface {v_interfaz.Nombre}");
                    AbreBloque(p_escritor);
                    // Collects the result and parameter types of every method so that the types
                    // they reach are written nested inside the interface. A count above zero also
                    // marks that a blank line is needed before the next method.
                    var v_tipos = new List<ITipo>();
                    foreach (var v_metodo in MetodosDeCasoDeUso(v_interfaz))
                    {
                        if (v_tipos.Count > 0)
                            p_escritor.WriteLineNoTabs("");
                        EscribeDocumentacionDeMetodo(p_escritor, v_casoDeUso.Accion, v_metodo.Parametros.Parametros);
                        p_escritor.WriteLine(Firma(v_metodo) + ";");
                        v_tipos.Add(v_metodo.Resultado);
                        v_tipos.AddRange(v_metodo.Parametros.Parametros.Select(p => p.Tipo));
                    }
                    // Writes the nested types whose qualified name has the interface name as
                    // container.
                    EscribeTiposAnidados(p_escritor, v_interfaz.EspacioDeNombres, v_interfaz.Nombre, TiposAEscribir(v_tipos));
                    CierraBloque(p_escritor);
                    return true;
                });
            }
        }

        private void GeneraImplementacionesDeCasosDeUso(Api p_api)
        {
            foreach (var v_casoDeUso in p_api.CasosDeUso)
            {
                var v_implementacion = v_casoDeUso.Implementacion;
                // The interface's namespace is imported because the class names its base without
                // qualification.
                EscribeFichero(configuracion.CasosDeUso.Implementacion, null, v_casoDeUso.Accion, v_implementacion.Nombre + ".cs", v_implementacion.EspacioDeNombres, [v_casoDeUso.Interfaz.EspacioDeNombres], p_escritor =>
                {
                    EscribeDocumentacion(p_escritor, "summary", v_implementacion.Descripcion);
                    p_escritor.WriteLine($"public class {v_implementacion.Nombre} : {v_casoDeUso.Interfaz.Nombre}");
                    AbreBloque(p_escritor);
                    foreach (var v_metodo in MetodosDeCasoDeUso(v_casoDeUso.Interfaz))
                        p_escritor.WriteLine($"{Firma(v_metodo, v_casoDeUso.Interfaz.Nombre)} => throw new NotImplementedException();");
                    CierraBloque(p_escritor);
                    return true;
                }, p_soloSiNoExiste: true);
            }
        }
    }
}
