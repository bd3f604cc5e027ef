/*
 * Pairs a use case's interface with its implementation, and at construction turns the OpenAPI
 * parameters of the interface's action into typed parameter lists. Route parameters come first,
 * then operation parameters. When the action has a body, each body type gets its own list ending
 * in a required body parameter. Without a body, there is exactly one list.
 */
using System.Diagnostics;
using System.Linq;

namespace Dalrazo.Apigen.Comun.Modelos
{
    [DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
    public class CasoDeUso
    {
        private readonly Configuracion configuracion;
        private readonly InterfazDeCasoDeUso interfaz;
        private readonly ImplementacionDeCasoDeUso implementacion;
        private readonly ListaDeParametros[] parametros;

        /// <summary>
        /// The interface must be assigned before the lists are built, because building them reads
        /// Accion through it.
        /// </summary>
        public CasoDeUso(Configuracion p_configuracion, InterfazDeCasoDeUso p_interfaz, ImplementacionDeCasoDeUso p_implementacion)
        {
            configuracion = p_configuracion;
            interfaz = p_interfaz;
            implementacion = p_implementacion;
            parametros = CreaListaDeParametros();
        }

        public string Nombre => interfaz.Accion.Nombre;
        public Accion Accion => interfaz.Accion;
        public InterfazDeCasoDeUso Interfaz => interfaz;
        public ImplementacionDeCasoDeUso Implementacion => implementacion;

        public ListaDeParametros[] Parametros => parametros;

        /// <summary>
        /// Example: path parameter id, query parameter filtro and two body types give two lists,
        /// each [id (Ruta), filtro (Url), peticion (Cuerpo)]. The first list uses the first
        /// request-body content entry and the second list uses the second.
        /// </summary>
        private ListaDeParametros[] CreaListaDeParametros()
        {
            if (Accion.Cuerpo != null)
            {
                return Accion.Cuerpo.TiposDelCuerpo.Select((p_tipo, p_indice) =>
                {
                    var parametros =
                        Accion.Ruta.Parameters.Concat(Accion.Operacion.Parameters).Select(p_parametro =>
                        {
                            var nombre = p_parametro.Name;
                            // Parameter types are created with the parameter name plus the suffix
                            // Parametro, together with the action name and the interface name
                            // (empty when null).
                            var tipo = Tipo.CreaTipo(configuracion, p_parametro.Schema, Accion.Nombre, p_parametro.Name + "Parametro", interfaz.Nombre ?? "");
                            var descripcion = p_parametro.Description;
                            var obligatorio = p_parametro.Required;
                            // Only path, query and header locations are mapped. Any other
                            // location, such as a cookie, throws NotSupportedException and aborts
                            // construction.
                            var origen = p_parametro.In switch
                            {
                                Microsoft.OpenApi.Models.ParameterLocation.Path => OrigenDeParametro.Ruta,
                                Microsoft.OpenApi.Models.ParameterLocation.Query => OrigenDeParametro.Url,
                                Microsoft.OpenApi.Models.ParameterLocation.Header => OrigenDeParametro.Cabecera,
                                _ => throw new System.NotSupportedException()
                            };
                            var limitaElementos = false;
                            var ejemplo = p_parametro.Example.ComoTexto();
                            return new Parametro(nombre, tipo, descripcion, obligatorio, origen, limitaElementos, ejemplo);
                        }).Concat(
                                Accion.Operacion.RequestBody.Content.Skip(p_indice).Take(1).SelectMany(p =>
                                {
                                    // The body type is reduced with SoloEscritura and is created
                                    // with the use case name and the content-type key.
                                    var tipo = Tipo.CreaTipo(configuracion, p.Value.Schema, Accion.Nombre, this.Nombre, interfaz.Nombre ?? "", p.Key).SoloEscritura();
                                    // DefaultIfEmpty on an empty sequence yields exactly one
                                    // element, so each matching content entry adds a single
                                    // required parameter named peticion.
                                    return Enumerable.Empty<Parametro>().DefaultIfEmpty(new Parametro("peticion", tipo, "Cuerpo de la petición", true, OrigenDeParametro.Cuerpo, false, null));
                                }));
                    return new ListaDeParametros(parametros.ToArray());
                }).ToArray();
            }

            var parametrosSinCuerpo = Accion.Ruta.Parameters.Concat(Accion.Operacion.Parameters).Select(p_parametro =>
            {
                var nombre = p_parametro.Name;
                var tipo = Tipo.CreaTipo(configuracion, p_parametro.Schema, Accion.Nombre, p_parametro.Name + "Parametro", interfaz.Nombre ?? "");
                var descripcion = p_parametro.Description;
                var obligatorio = p_parametro.Required;
                var origen = p_parametro.In switch
                {
                    Microsoft.OpenApi.Models.ParameterLocation.Path => OrigenDeParametro.Ruta,
                    Microsoft.OpenApi.Models.ParameterLocation.Query => OrigenDeParametro.Url,
                    Microsoft.OpenApi.Models.ParameterLocation.Header => OrigenDeParametro.Cabecera,
                    _ => throw new System.NotSupportedException()
                };
                var limitaElementos = false;
                var ejemplo = p_parametro.Example.ComoTexto();
                return new Parametro(nombre, tipo, descripcion, obligatorio, origen, limitaElementos, ejemplo);
            }).ToArray();

            // The empty-plus-default idiom again returns an array holding exactly one list, so
            // Parametros never comes back empty here.
            return Enumerable.Empty<ListaDeParametros>().DefaultIfEmpty(new ListaDeParametros(parametrosSinCuerpo)).ToArray();
        }

        private string GetDebuggerDisplay()
        {
            return Implementacion.Nombre ?? "";
        }
    }
}
