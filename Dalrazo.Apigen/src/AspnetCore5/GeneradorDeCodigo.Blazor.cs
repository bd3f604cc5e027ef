/*
 * Generates the Blazor repository code for each use case. This is an interface that extends the
 * use-case interface with nothing added, a server class that forwards to an injected use case, and
 * a WebAssembly class that turns each call into an HTTP request. Both classes are written by
 * GeneraImplementacionesBlazor. It emits the class, a single field and the constructor, then hands
 * each method from MetodosDeCasoDeUso to a callback for its body. The WebAssembly callback builds
 * the URL, headers and body, sends the request and reads the result through LeeResultado. Espera
 * decides between await and a blocking wait, following configuracion.Asincrono.
 */
using System.CodeDom.Compiler;
using Dalrazo.Apigen.Comun;
using Dalrazo.Apigen.Comun.Modelos;

namespace Dalrazo.Apigen.AspnetCore5
{
    /// <summary>
    /// Blazor repositories: an interface per use case, and its implementations over the use case
    /// (server) and over the API (WebAssembly).
    /// </summary>
    public partial class GeneradorDeCodigo
    {
        /// <summary>
        /// Extra usings for the WebAssembly files only. HttpClient and HttpRequestMessage live in
        /// System.Net.Http, and JsonContent and ReadFromJsonAsync in System.Net.Http.Json; the
        /// use-case namespace is appended separately when each file is written.
        /// </summary>
        private static readonly string[] usingsWasm = { "System.Net.Http", "System.Net.Http.Json" };

        /// <summary>
        /// Qualified so that implementations in another namespace can name it as their base. For
        /// example, namespace "A.Blazor" and name "IFoo" give "A.Blazor.IFoo".
        /// </summary>
        private static string InterfazBlazor(InterfazDeCasoDeUso p_interfaz) => p_interfaz.EspacioDeNombresRepositorioBlazor + "." + p_interfaz.Nombre;

        private void GeneraInterfacesBlazor(Api p_api)
        {
            foreach (var v_casoDeUso in p_api.CasosDeUso)
            {
                var v_interfaz = v_casoDeUso.Interfaz;
                EscribeFichero(configuracion.RepositoriosBlazor.Interfaz, null, v_casoDeUso.Accion, v_interfaz.Nombre + ".cs", v_interfaz.EspacioDeNombresRepositorioBlazor, [], p_escritor =>
                {
                    EscribeDocumentacion(p_escritor, "summary", v_interfaz.Descripcion);
                    // The Blazor interface shares its simple name with the use-case interface, so
                    // the base is qualified with the use-case namespace; an unqualified name here
                    // would refer to the interface being declared.
                    p_escritor.WriteLine($"public interface {v_interfaz.Nombre} : {v_interfaz.EspacioDeNombres}.{v_interfaz.Nombre}");
                    // The block stays empty: every member is inherited from the use-case
                    // interface.
                    AbreBloque(p_escritor);
                    CierraBloque(p_escritor);
                    return true;
                });
            }
        }

        /// <summary>
        /// Server variant: the field is of the use-case interface type and is named "casoDeUso".
        /// Each method is an expression body that calls the same-named method with its parameters
        /// in declaration order.
        /// </summary>
        private void GeneraImplementacionesBlazorServer(Api p_api) =>
            GeneraImplementacionesBlazor(p_api, configuracion.RepositoriosBlazor.ImplementacionServer, p => p.EspacioDeNombresRepositorioBlazorWebServer, [],
                p => p.Nombre, "casoDeUso", (p_escritor, p_accion, p_metodo) =>
                    p_escritor.WriteLine($"{Firma(p_metodo, p_accion.CasoDeUso.Interfaz.Nombre)} => casoDeUso.{p_metodo.Nombre}({string.Join(", ", p_metodo.Parametros.Parametros.Select(p => p.Nombre.NombreDeParametro()))});"));

        /// <summary>
        /// WebAssembly variant: the field is an HttpClient named "cliente". EscribeMetodoWasm emits
        /// "cliente.SendAsync" literally, so this field name and that text must stay in step.
        /// </summary>
        private void GeneraImplementacionesBlazorWasm(Api p_api) =>
            GeneraImplementacionesBlazor(p_api, configuracion.RepositoriosBlazor.ImplementacionWasm, p => p.EspacioDeNombresRepositorioBlazorWebAssembly, usingsWasm,
                p => "HttpClient", "cliente", EscribeMetodoWasm);

        /// <summary>
        /// Writes per use case a class of the Blazor interface over what its constructor is given
        /// (the field p_campo, of type p_tipoCampo), with each method written by p_metodo.
        /// </summary>
        private void GeneraImplementacionesBlazor(Api p_api, FicheroCodigo p_fichero, Func<ImplementacionDeCasoDeUso, string> p_espacioDeNombres, IEnumerable<string> p_usings,
            Func<InterfazDeCasoDeUso, string> p_tipoCampo, string p_campo, Action<IndentedTextWriter, Accion, MetodoDeCasoDeUso> p_metodo)
        {
            foreach (var v_casoDeUso in p_api.CasosDeUso)
            {
                var v_interfaz = v_casoDeUso.Interfaz;
                var v_nombre = v_casoDeUso.Implementacion.Nombre;
                // The use-case namespace is appended so that the unqualified interface name
                // resolves. It is used by the server field type and by Firma's
                // explicit-implementation prefix.
                EscribeFichero(p_fichero, null, v_casoDeUso.Accion, v_nombre + ".cs", p_espacioDeNombres(v_casoDeUso.Implementacion), p_usings.Append(v_interfaz.EspacioDeNombres), p_escritor =>
                {
                    p_escritor.WriteLine($"public class {v_nombre} : {InterfazBlazor(v_interfaz)}");
                    AbreBloque(p_escritor);
                    p_escritor.WriteLine($"private readonly {p_tipoCampo(v_interfaz)} {p_campo};");
                    p_escritor.WriteLineNoTabs("");
                    // The constructor parameter is the field name with "p_" in front, for example
                    // "p_cliente" assigned to "cliente".
                    p_escritor.WriteLine($"public {v_nombre}({p_tipoCampo(v_interfaz)} p_{p_campo}) => {p_campo} = p_{p_campo};");
                    // One method per parameter list and result format. Firma makes each one an
                    // explicit implementation of the use-case interface, which the Blazor
                    // interface inherits.
                    foreach (var v_metodo in MetodosDeCasoDeUso(v_interfaz))
                    {
                        p_escritor.WriteLineNoTabs("");
                        p_metodo(p_escritor, v_casoDeUso.Accion, v_metodo);
                    }
                    CierraBloque(p_escritor);
                    return true;
                });
            }
        }

        /// <summary>
        /// Awaits a task, or waits for it without Asincrono.
        /// </summary>
        private string Espera(string p_tarea) => configuracion.Asincrono ? $"(await {p_tarea})" : $"{p_tarea}.GetAwaiter().GetResult()";

        /// <summary>
        /// A parameter needs a null guard when its type is marked nullable or is a type that
        /// accepts null by itself; EscribeSiNoEsNull relies on this.
        /// </summary>
        private static bool PuedeSerNull(ITipo p_tipo) => p_tipo.Nullable || UtilidadesDeTipo.TipoAceptaNull(p_tipo);

        /// <summary>
        /// The generated code turns any value into text with Convert.ToString, which is declared as
        /// returning string?. The "!" lets the result go straight to Uri.EscapeDataString or
        /// Headers.Add.
        /// </summary>
        private static string Texto(string p_expresion) => $"Convert.ToString({p_expresion})!";

        private void EscribeMetodoWasm(IndentedTextWriter p_escritor, Accion p_accion, MetodoDeCasoDeUso p_metodo)
        {
            var v_parametros = p_metodo.Parametros.Parametros;
            // "async" is written only with Asincrono, because only then does Espera emit await;
            // otherwise the body blocks on the task.
            p_escritor.WriteLine($"{(configuracion.Asincrono ? "async " : "")}{Firma(p_metodo, p_accion.CasoDeUso.Interfaz.Nombre)}");
            AbreBloque(p_escritor);
            // Each route parameter's "{name}" placeholder in the template is replaced by an
            // interpolation hole that escapes its text, and the result is written inside $"..."
            // below. For example, "items/{id}" becomes
            // "items/{Uri.EscapeDataString(Convert.ToString(<local>)!)}".
            var v_ruta = v_parametros.Where(p => p.Origen == OrigenDeParametro.Ruta)
                .Aggregate(p_accion.PlantillaDeRuta, (p_plantilla, p) => p_plantilla.Replace("{" + p.Nombre + "}", $"{{Uri.EscapeDataString({Texto(p.Nombre.NombreDeParametro())})}}"));
            p_escritor.WriteLine($"var v_url = $\"{v_ruta}\";");
            // Query parameters: the name is escaped at generation time and the value at run time,
            // and parameters that can be null are skipped when null. "?" is added only when
            // something was collected, so a=1 with b=null gives "?a=1", and both null add nothing.
            var v_consulta = v_parametros.Where(p => p.Origen == OrigenDeParametro.Url).ToArray();
            if (v_consulta.Length > 0)
            {
                p_escritor.WriteLine("var v_consulta = new List<string>();");
                foreach (var v_parametro in v_consulta)
                    EscribeSiNoEsNull(p_escritor, v_parametro, $"v_consulta.Add(\"{Uri.EscapeDataString(v_parametro.Nombre)}=\" + Uri.EscapeDataString({Texto(v_parametro.Nombre.NombreDeParametro())}));");
                p_escritor.WriteLine("if (v_consulta.Count > 0) v_url += \"?\" + string.Join(\"&\", v_consulta);");
            }
            // Verbo is used as a property name of HttpMethod; for example, Get gives
            // HttpMethod.Get.
            p_escritor.WriteLine($"using var v_peticion = new HttpRequestMessage(HttpMethod.{p_accion.Verbo}, v_url);");
            // Each header is added under its raw name, skipped when the value is null.
            foreach (var v_parametro in v_parametros.Where(p => p.Origen == OrigenDeParametro.Cabecera))
                EscribeSiNoEsNull(p_escritor, v_parametro, $"v_peticion.Headers.Add(\"{v_parametro.Nombre}\", {Texto(v_parametro.Nombre.NombreDeParametro())});");
            // A body parameter is serialized as JSON content on the request.
            foreach (var v_parametro in v_parametros.Where(p => p.Origen == OrigenDeParametro.Cuerpo))
                p_escritor.WriteLine($"v_peticion.Content = JsonContent.Create({v_parametro.Nombre.NombreDeParametro()});");
            p_escritor.WriteLine($"using var v_respuesta = {Espera("cliente.SendAsync(v_peticion)")};");
            // A status outside 2xx makes EnsureSuccessStatusCode throw HttpRequestException, so
            // only success responses reach the result reading below.
            p_escritor.WriteLine("v_respuesta.EnsureSuccessStatusCode();");
            if (!p_metodo.Resultado.EsVoid())
            {
                var v_interfaz = p_accion.CasoDeUso.Interfaz;
                // These are the OK responses that carry this method's format. FirstOrDefault gives
                // null for the others, and OfType drops those nulls. With a single match the body
                // is read directly; otherwise the status code chooses.
                var v_formatos = p_accion.Respuestas.Ok().Select(p => p.RespuestasDeFormato.FirstOrDefault(q => q.Formato == p_metodo.Formato)).OfType<FormatoDeRespuestaDeAccion>().ToArray();
                if (v_formatos.Length == 1)
                    p_escritor.WriteLine($"return {LeeResultado(v_interfaz, v_formatos[0])};");
                else
                {
                    // With several OK responses, for example 200 and 201 in JSON, each arm reads
                    // its own concrete type and casts it to the method's result type. Any other
                    // status throws InvalidOperationException.
                    p_escritor.WriteLine("return (int)v_respuesta.StatusCode switch");
                    AbreBloque(p_escritor);
                    foreach (var v_formato in v_formatos)
                        p_escritor.WriteLine($"{v_formato.RespuestaDeAccion.CodigoDeEstado} => ({p_metodo.Resultado.NombreCualificado}){LeeResultado(v_interfaz, v_formato)},");
                    p_escritor.WriteLine("_ => throw new InvalidOperationException()");
                    CierraBloque(p_escritor, ";");
                }
            }
            CierraBloque(p_escritor);
        }

        private static void EscribeSiNoEsNull(IndentedTextWriter p_escritor, Parametro p_parametro, string p_sentencia) =>
            p_escritor.WriteLine(PuedeSerNull(p_parametro.Tipo) ? $"if ({p_parametro.Nombre.NombreDeParametro()} != null) {p_sentencia}" : p_sentencia);

        /// <summary>
        /// The use-case result of one response read from the HTTP response: the body, or a wrapper
        /// with the body as Resultado and each header from its text.
        /// </summary>
        private string LeeResultado(InterfazDeCasoDeUso p_interfaz, FormatoDeRespuestaDeAccion p_formato)
        {
            // v_concreto is what the use case returns for this response, and v_mapeado is the
            // body's type. When they are the same type, the body alone is the result; otherwise a
            // wrapper is built from the body and headers.
            var v_concreto = p_interfaz.DameResultadoConcretoDeInterfaz(p_formato);
            var v_mapeado = p_interfaz.DameMapeoDeResultado(p_formato);
            // A void body gives null, so the wrapper then holds only headers. The trailing "!" is
            // there because ReadFromJsonAsync returns a nullable value.
            var v_cuerpo = v_mapeado.EsVoid() ? null : Espera($"v_respuesta.Content.ReadFromJsonAsync<{v_mapeado.NombreCualificadoDePropiedad(configuracion)}>()") + "!";
            if (v_concreto == v_mapeado) return v_cuerpo!;
            var v_asignaciones = p_formato.RespuestaDeAccion.Cabeceras.Select(p =>
            {
                var v_tipo = p_interfaz.DameMapeoDeCabecera(p_formato.Formato, p_formato.RespuestaDeAccion, p)!;
                // Takes the first value of the header, looked up by its raw name.
                var v_texto = $"v_respuesta.Headers.GetValues(\"{p.NombreSinFormato}\").First()";
                // A mappable type supplies its own conversion expression, and string is used as
                // is. Any other type is parsed: for a type T, "T.Parse(text)".
                var v_valor = v_tipo is ITipoEntradaMapeable v_mapeable ? v_mapeable.Mapea(v_texto)
                    : v_tipo.Nombre == "string" ? v_texto
                    : $"{v_tipo.NombreCualificado}.Parse({v_texto})";
                return $"{p.Nombre} = {v_valor}";
            });
            if (v_cuerpo != null)
                v_asignaciones = v_asignaciones.Prepend("Resultado = " + v_cuerpo);
            return $"new {v_concreto.NombreCualificado} {{ {string.Join(", ", v_asignaciones)} }}";
        }
    }
}
