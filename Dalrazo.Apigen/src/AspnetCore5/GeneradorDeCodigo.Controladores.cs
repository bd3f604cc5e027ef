/*
 * Generates two outputs. For each action, a static class of ControllerBase extension methods turns
 * each response and format into an IActionResult. For each controller, a partial class has actions
 * that call the use case and pass its result or caught error to those mappings. Convierte writes
 * the expressions that convert values between use-case types and API types of the same shape. When
 * RutaImplementacionesDeAcciones is set, the main controller file holds only the class header and
 * attributes, and each action goes into its own partial file.
 */
using System.CodeDom.Compiler;
using Dalrazo.Apigen.Comun;
using Dalrazo.Apigen.Comun.Modelos;

namespace Dalrazo.Apigen.AspnetCore5
{
    /// <summary>
    /// Mappings of use-case results to action results, and the controllers.
    /// </summary>
    public partial class GeneradorDeCodigo
    {
        /// <summary>
        /// The configured namespace template is filled with the controller and action names.
        /// </summary>
        private string EspacioDeNombresDeMapeos(Accion p_accion) =>
            configuracion.Mapeos.EspacioDeNombres.Interpola(new { Controlador = p_accion.Controlador.Nombre, Accion = p_accion.Nombre });

        /// <summary>
        /// Name of the mapping method of a result of the use case in one format.
        /// </summary>
        private static string NombreDeMapeo(Accion p_accion, RespuestaDeAccion p_respuesta, string p_formato) =>
            p_accion.Mapeos.First(p => p.Destino == p_respuesta).Origen.Nombre + p_formato.MapeaFormato();

        /// <summary>
        /// Converts an expression of one type into another of the same shape: enums by cast,
        /// classes property by property, polymorphic classes by subclass, arrays and dictionaries
        /// element by element; anything else stays as it is.
        /// </summary>
        private string Convierte(string p_expresion, ITipo p_origen, ITipo p_destino, int p_nivel = 0)
        {
            // The nesting level names the lambda variable, so nested lambdas don't clash. An array
            // of arrays gives "e.Select(x0 => x0.Select(x1 => ...).ToArray()).ToArray()".
            var v_x = "x" + p_nivel;
            switch (p_destino)
            {
                case TipoEnum:
                    // Enums are converted by cast, so members correspond by numeric value.
                    return $"({p_destino.NombreCualificadoDePropiedad(configuracion)}){p_expresion}";
                case Comun.Modelos.Array v_array when p_origen is Comun.Modelos.Array v_arrayOrigen:
                    return $"{p_expresion}.Select({v_x} => {Convierte(v_x, v_arrayOrigen.Elemento, v_array.Elemento, p_nivel + 1)}).ToArray()";
                case Diccionario v_diccionario when p_origen is Diccionario v_diccionarioOrigen:
                    return $"{p_expresion}.ToDictionary({v_x} => {v_x}.Key, {v_x} => {Convierte(v_x + ".Value", v_diccionarioOrigen.Elemento, v_diccionario.Elemento, p_nivel + 1)})";
                case ClasePolimorfa v_polimorfa when p_origen is ClasePolimorfa v_polimorfaOrigen:
                    // Subclasses are paired by position, so both lists must be in the same order.
                    // Each arm converts its own subclass, and an unmatched runtime type throws.
                    var v_casos = v_polimorfaOrigen.Subclases.Zip(v_polimorfa.Subclases,
                        (p_subOrigen, p_subDestino) => $"{p_subOrigen.NombreCualificado} {v_x} => ({v_polimorfa.NombreCualificado}){Convierte(v_x, p_subOrigen, p_subDestino, p_nivel + 1)}, ");
                    return $"{p_expresion} switch {{ {string.Concat(v_casos)}_ => throw new InvalidOperationException() }}";
                // Generic classes fall through to the default case and pass unchanged.
                case IClase v_clase when p_origen is IClase v_claseOrigen && p_origen is not IClaseGenerica:
                    // Properties are matched by name. A destination property with no same-named
                    // source property is left out of the initializer and keeps its default. Each
                    // property is converted recursively.
                    var v_asignaciones = v_clase.Propiedades
                        .Select(p => (Destino: p, Origen: v_claseOrigen.Propiedades.FirstOrDefault(q => q.Nombre == p.Nombre)))
                        .Where(p => p.Origen != null)
                        .Select(p => $"{p.Destino.Nombre} = {Convierte(p_expresion + "." + p.Destino.Nombre, p.Origen!.Tipo, p.Destino.Tipo, p_nivel)}");
                    var v_nueva = $"new {v_clase.NombreCualificado} {{ {string.Join(", ", v_asignaciones)} }}";
                    // When the source can be null, the conversion yields null for null instead of
                    // accessing its properties.
                    return p_origen.Nullable ? $"({p_expresion} == null ? null : {v_nueva})" : v_nueva;
                default:
                    return p_expresion;
            }
        }

        private void GeneraMapeos(Api p_api)
        {
            foreach (var v_accion in p_api.Acciones)
            {
                var v_interfaz = v_accion.CasoDeUso.Interfaz;
                var v_usings = usingsAspNet.Append(v_interfaz.EspacioDeNombres).Concat(v_accion.Respuestas.Select(p => p.EspacioDeNombres));
                EscribeFichero(configuracion.Mapeos, null, v_accion, v_accion.Nombre + "Mapeos.cs", EspacioDeNombresDeMapeos(v_accion), v_usings, p_escritor =>
                {
                    p_escritor.WriteLine($"public static class {v_accion.Nombre}Mapeos");
                    AbreBloque(p_escritor);
                    // Flags the first method so that the blank lines go between methods only.
                    var v_primero = true;
                    foreach (var v_mapeo in v_accion.Mapeos)
                        foreach (var v_formato in v_mapeo.Destino.RespuestasDeFormato)
                        {
                            if (!v_primero)
                                p_escritor.WriteLineNoTabs("");
                            v_primero = false;
                            EscribeDocumentacion(p_escritor, "summary", v_mapeo.Destino.Descripcion);
                            // One method for each mapping and each format of its destination
                            // response.
                            EscribeMapeo(p_escritor, v_interfaz, v_mapeo.Origen.Nombre + v_formato.Formato.MapeaFormato(), v_formato);
                        }
                    CierraBloque(p_escritor);
                    return true;
                });
            }
        }

        private void EscribeMapeo(IndentedTextWriter p_escritor, InterfazDeCasoDeUso p_interfaz, string p_nombre, FormatoDeRespuestaDeAccion p_formato)
        {
            var v_respuesta = p_formato.RespuestaDeAccion;
            // An error response takes the error object, when its type isn't void, and returns it
            // as the body with the response's status code.
            if (!v_respuesta.EsOk)
            {
                var v_error = p_formato.Tipo.EsVoid() ? "" : $", {p_formato.Tipo.NombreCualificadoDePropiedad(configuracion)} p_error";
                var v_cuerpo = p_formato.Tipo.EsVoid() ? "" : ", p_error";
                p_escritor.WriteLine($"public static IActionResult {p_nombre}(this ControllerBase p_controlador{v_error}) => p_controlador.StatusCode({v_respuesta.CodigoDeEstado}{v_cuerpo});");
                return;
            }
            var v_concreto = p_interfaz.DameResultadoConcretoDeInterfaz(p_formato);
            var v_mapeado = p_interfaz.DameMapeoDeResultado(p_formato);
            // Void use-case results get no p_resultado parameter.
            var v_parametro = v_concreto.EsVoid() ? "" : $", {v_concreto.NombreCualificadoDePropiedad(configuracion)} p_resultado";
            p_escritor.WriteLine($"public static IActionResult {p_nombre}(this ControllerBase p_controlador{v_parametro})");
            AbreBloque(p_escritor);
            // Headers are set from the wrapper's properties before the result is returned. A
            // mappable type supplies the inverse conversion, and any other type goes through
            // Convert.ToString.
            foreach (var v_cabecera in v_respuesta.Cabeceras)
            {
                var v_tipo = p_interfaz.DameMapeoDeCabecera(p_formato.Formato, v_respuesta, v_cabecera)!;
                var v_valor = "p_resultado." + v_cabecera.Nombre;
                v_valor = v_tipo is ITipoSalidaMapeable v_mapeable ? v_mapeable.MapeaInverso(v_valor) : $"Convert.ToString({v_valor})";
                p_escritor.WriteLine($"p_controlador.Response.Headers[\"{v_cabecera.NombreSinFormato}\"] = {v_valor};");
            }
            if (v_mapeado.EsVoid())
                p_escritor.WriteLine($"return p_controlador.StatusCode({v_respuesta.CodigoDeEstado});");
            else
            {
                // When the use case returns the body type directly, p_resultado is the body;
                // otherwise the body is the wrapper's Resultado. It is converted to the type
                // declared for this format.
                var v_expresion = v_concreto == v_mapeado ? "p_resultado" : "p_resultado.Resultado";
                p_escritor.WriteLine($"return p_controlador.StatusCode({v_respuesta.CodigoDeEstado}, {Convierte(v_expresion, v_mapeado, p_formato.Tipo)});");
            }
            CierraBloque(p_escritor);
        }

        private void GeneraControladores(Api p_api)
        {
            foreach (var v_controlador in p_api.Controladores)
            {
                // Keeps only this controller's actions that are also in p_api.Acciones; a
                // controller left with none gets no file.
                var v_acciones = v_controlador.Acciones.Where(p_api.Acciones.Contains).ToArray();
                if (v_acciones.Length == 0) continue;
                var v_separadas = configuracion.Controladores.RutaImplementacionesDeAcciones;
                var v_clase = $"public partial class {v_controlador.Nombre}Controller";
                // In the split layout the main file needs only the ASP.NET usings, because each
                // action file gets its own namespaces.
                EscribeFichero(configuracion.Controladores, null, v_acciones[0], v_controlador.Nombre + "Controller.cs", v_controlador.EspacioDeNombres,
                    v_separadas != null ? usingsAspNet : usingsAspNet.Concat(v_acciones.SelectMany(EspaciosDeNombresDeAccion)), p_escritor =>
                {
                    EscribeDocumentacion(p_escritor, "summary", v_controlador.Descripcion);
                    p_escritor.WriteLine("[ApiController]");
                    foreach (var v_atributo in v_controlador.Atributos())
                        p_escritor.WriteLine($"[{v_atributo}]");
                    p_escritor.WriteLine(v_clase + " : ControllerBase");
                    AbreBloque(p_escritor);
                    if (v_separadas == null)
                        foreach (var v_accion in v_acciones)
                            EscribeAccion(p_escritor, v_accion, v_accion != v_acciones[0]);
                    CierraBloque(p_escritor);
                    return true;
                });
                // In the split layout, each action goes into a partial file of the same class,
                // without attributes, which the main file already carries.
                if (v_separadas == null) continue;
                foreach (var v_accion in v_acciones)
                    EscribeFichero(configuracion.Controladores, v_separadas, v_accion, $"{v_controlador.Nombre}Controller.{v_accion.Nombre}.cs", v_controlador.EspacioDeNombres,
                        usingsAspNet.Concat(EspaciosDeNombresDeAccion(v_accion)), p_escritor =>
                    {
                        p_escritor.WriteLine(v_clase);
                        AbreBloque(p_escritor);
                        EscribeAccion(p_escritor, v_accion, false);
                        CierraBloque(p_escritor);
                        return true;
                    });
            }
        }

        /// <summary>
        /// The generated namespaces that the code of an action refers to.
        /// </summary>
        private IEnumerable<string> EspaciosDeNombresDeAccion(Accion p_accion)
        {
            var v_interfaz = p_accion.CasoDeUso.Interfaz;
            var v_espacios = new List<string> { v_interfaz.EspacioDeNombres, EspacioDeNombresDeMapeos(p_accion) };
            // The action's own namespace holds its request body type, so it is added only when
            // there is a body.
            if (p_accion.Cuerpo != null)
                v_espacios.Add(p_accion.EspacioDeNombres);
            v_espacios.AddRange(v_interfaz.Modelos.Select(p => p.EspacioDeNombres));
            v_espacios.AddRange(p_accion.Respuestas.Select(p => p.EspacioDeNombres));
            return v_espacios;
        }

        private void EscribeAccion(IndentedTextWriter p_escritor, Accion p_accion, bool p_separa)
        {
            var v_interfaz = p_accion.CasoDeUso.Interfaz;
            // Each action overload is paired with the use-case method of the same Indice. First
            // picks the method of the first result format, because MetodosDeCasoDeUso yields all
            // formats of a list together.
            var v_metodos = MetodosDeCasoDeUso(v_interfaz).ToArray();
            foreach (var (v_lista, v_indice) in p_accion.Parametros.Enumera())
            {
                if (p_separa || v_indice > 0)
                    p_escritor.WriteLineNoTabs("");
                var v_metodo = v_metodos.First(p => p.Indice == v_indice);
                EscribeDocumentacionDeMetodo(p_escritor, p_accion, v_lista.Parametros);
                foreach (var v_atributo in p_accion.Atributos())
                    p_escritor.WriteLine($"[{v_atributo}]");
                // Parameters with a default value are moved last, because C# requires optional
                // parameters after required ones; OrderBy is stable, so the rest keep their order.
                // Mappable inputs are declared as their TipoOrigen.
                var v_parametros = v_lista.Parametros.OrderBy(p => p.TieneValorPredeterminado).Select(p =>
                    string.Concat(p.Atributos().Select(q => $"[{q}] ")) +
                    (p.Tipo is ITipoEntradaMapeable v_entrada ? v_entrada.TipoOrigen : p.Tipo).NombreCualificadoDePropiedad(configuracion) + " " + p.Nombre.NombreDeParametro() +
                    (p.TieneValorPredeterminado ? $" = {p.ValorPredeterminado}" : ""));
                var v_retorno = configuracion.Asincrono ? "async Task<IActionResult>" : "IActionResult";
                // The use case is injected through [FromServices] as the first parameter.
                p_escritor.WriteLine($"public {v_retorno} {p_accion.Nombre}({string.Join(", ", v_parametros.Prepend($"[FromServices] {v_interfaz.Nombre} p_casoDeUso"))})");
                AbreBloque(p_escritor);
                // Error responses whose types are classes, taken once per type name. Each gets a
                // catch clause, and the try block is written only when there is at least one.
                var v_errores = p_accion.Respuestas.Erroneas()
                    .SelectMany(p => p.RespuestasDeFormato).Where(p => p.Tipo is IClase).DistinctBy(p => p.Tipo.NombreCualificado).ToArray();
                if (v_errores.Length > 0)
                {
                    p_escritor.WriteLine("try");
                    AbreBloque(p_escritor);
                }
                // Arguments pair the declared parameter list, in its original order and not the
                // reordered one, with the use-case method's parameters by position. Mappable
                // inputs are converted by Mapea, and the rest by Convierte.
                var v_argumentos = v_lista.Parametros.Zip(v_metodo.Parametros.Parametros, (p_parametro, p_destino) =>
                    p_parametro.Tipo is ITipoEntradaMapeable v_entrada ? v_entrada.Mapea(p_parametro.Nombre.NombreDeParametro()) : Convierte(p_parametro.Nombre.NombreDeParametro(), p_parametro.Tipo, p_destino.Tipo));
                var v_llamada = $"{(configuracion.Asincrono ? "await " : "")}p_casoDeUso.{v_metodo.Nombre}({string.Join(", ", v_argumentos)})";
                EscribeResultado(p_escritor, p_accion, v_metodo, v_llamada);
                if (v_errores.Length > 0)
                {
                    CierraBloque(p_escritor);
                    foreach (var v_error in v_errores)
                    {
                        p_escritor.WriteLine($"catch ({v_error.Tipo.NombreCualificado} v_error)");
                        AbreBloque(p_escritor);
                        p_escritor.WriteLine($"return this.{NombreDeMapeo(p_accion, v_error.RespuestaDeAccion, v_error.Formato)}(v_error);");
                        CierraBloque(p_escritor);
                    }
                }
                CierraBloque(p_escritor);
            }
        }

        /// <summary>
        /// Calls the use case and hands its result to the mapping of its response: through a switch
        /// over the subclasses when several OK responses share the format.
        /// </summary>
        private void EscribeResultado(IndentedTextWriter p_escritor, Accion p_accion, MetodoDeCasoDeUso p_metodo, string p_llamada)
        {
            var v_interfaz = p_accion.CasoDeUso.Interfaz;
            var v_formato = p_metodo.Formato;
            // A use case with no result types is called and the action answers NoContent.
            if (v_interfaz.TiposDeResultadoPorFormato.Count == 0)
            {
                p_escritor.WriteLine(p_llamada + ";");
                p_escritor.WriteLine("return NoContent();");
                return;
            }
            // With several OK responses in this format, the result is taken to be a
            // ClasePolimorfa. Each subclass is routed to the mapping of its associated response,
            // and anything else throws.
            if (p_accion.Respuestas.Ok().Count(p => p.Formatos.Contains(v_formato)) > 1)
            {
                p_escritor.WriteLine($"var v_resultado = {p_llamada};");
                p_escritor.WriteLine("return v_resultado switch");
                AbreBloque(p_escritor);
                foreach (var v_subclase in ((ClasePolimorfa)p_metodo.Resultado).Subclases)
                    p_escritor.WriteLine($"{v_subclase.NombreCualificado} v_r => this.{NombreDeMapeo(p_accion, v_interfaz.DameRespuestaDeAccionAsociada(v_subclase), v_formato)}(v_r),");
                p_escritor.WriteLine("_ => throw new InvalidOperationException()");
                CierraBloque(p_escritor, ";");
                return;
            }
            var v_respuesta = p_accion.Respuestas.Ok().First(p => p.Formatos.Contains(v_formato));
            var v_mapeo = NombreDeMapeo(p_accion, v_respuesta, v_formato);
            // A void result is still passed through its mapping, which then gets no argument.
            if (p_metodo.Resultado.EsVoid())
            {
                p_escritor.WriteLine(p_llamada + ";");
                p_escritor.WriteLine($"return this.{v_mapeo}();");
                return;
            }
            p_escritor.WriteLine($"var v_resultado = {p_llamada};");
            p_escritor.WriteLine($"return this.{v_mapeo}(v_resultado);");
        }
    }
}
