using Microsoft.OpenApi.Models;
using System.Diagnostics;

namespace Dalrazo.Apigen.Comun.Modelos;

/// <summary>
/// Una acción que se requiere desde la API
/// </summary>
[DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
public class Accion {
  private readonly Configuracion configuracion;
  private readonly Controlador controlador;
  private readonly string plantillaDeRuta;
  private readonly OpenApiPathItem ruta;
  private readonly OperationType verbo;
  private readonly OpenApiOperation operacion;
  private readonly ListaDeParametros[] parametros;
  private readonly Cuerpo? cuerpo;
  private readonly RespuestaDeAccion[] respuestas;
  private readonly CasoDeUso casoDeUso;
  private readonly ResultadoDeCasoDeUso[] resultadosDeCasosDeUso;
  private readonly Mapeo<ResultadoDeCasoDeUso, RespuestaDeAccion>[] mapeos;

  /// <summary>
  /// El constructor del modelo.
  /// </summary>
  /// <param name="p_configuracion">La configuración.</param>
  /// <param name="p_controlador">El controlador que contiene esta acción.</param>
  /// <param name="p_plantillaDeRuta">La ruta.</param>
  /// <param name="p_ruta">La definición de OpenApi de la ruta.</param>
  /// <param name="p_verbo">Los verbos HTTP.</param>
  /// <param name="p_operacion">La definición de OpenApi de la operación, incluyendo el cuerpo, respuestas, etc.</param>
  public Accion(Configuracion p_configuracion, Controlador p_controlador, string p_plantillaDeRuta, OpenApiPathItem p_ruta, OperationType p_verbo, OpenApiOperation p_operacion) {
    // Fields are set before the body and collections are built, since those constructors receive
    // this instance and may read it.
    configuracion = p_configuracion;
    controlador = p_controlador;
    plantillaDeRuta = p_plantillaDeRuta;
    ruta = p_ruta;
    verbo = p_verbo;
    operacion = p_operacion;
    // The body must exist before the parameter lists, which create one list per body type.
    if (operacion.RequestBody is not null)
      cuerpo = new Cuerpo(configuracion, this, operacion.RequestBody);
    parametros = CreaListaDeParametros();
    respuestas = CreaRespuestasDeAccion(p_configuracion);
    // The use case is built last because its interface and implementation receive this action,
    // whose parameters and responses must already be set.
    casoDeUso = CreaCasoDeUso();
    // One result of the use case per response, each paired with the response it maps to.
    resultadosDeCasosDeUso = respuestas.Select(p => new ResultadoDeCasoDeUso(casoDeUso, p)).ToArray();
    mapeos = resultadosDeCasosDeUso.Select(p => Mapeo.Crea(p, p.RespuestaDeAccion)).ToArray();
  }

  /// <summary>
  /// El controlador.
  /// </summary>
  public Controlador Controlador => controlador;

  /// <summary>
  /// La plantilla de la ruta.
  /// </summary>
  public string PlantillaDeRuta => plantillaDeRuta;

  /// <summary>
  /// El nombre de la acción.
  /// </summary>
  public string Nombre => UtilidadesDeCadena.NombreDeMetodo(operacion.OperationId);

  /// <summary>
  /// Su descripción.
  /// </summary>
  public string? Descripcion => operacion.Summary;

  /// <summary>
  /// Los comentarios.
  /// </summary>
  public string? Comentarios => operacion.Description;

  /// <summary>
  /// La operación de OpenApi.
  /// </summary>
  public OpenApiOperation Operacion => operacion;

  /// <summary>
  /// La petición del servicio.
  /// </summary>
  public Cuerpo? Cuerpo => cuerpo;

  /// <summary>
  /// Los parámetros de la acción.
  /// </summary>
  public ListaDeParametros[] Parametros => parametros;

  /// <summary>
  /// Las respuestas.
  /// </summary>
  public RespuestaDeAccion[] Respuestas => respuestas;

  /// <summary>
  /// El caso de uso al que llama el controlador.
  /// </summary>
  public CasoDeUso CasoDeUso => casoDeUso;

  /// <summary>
  /// Los resultados del caso de uso, uno por respuesta.
  /// </summary>
  public ResultadoDeCasoDeUso[] ResultadosDeCasosDeUso => resultadosDeCasosDeUso;

  /// <summary>
  /// Los mapeos de cada resultado del caso de uso a su respuesta.
  /// </summary>
  public Mapeo<ResultadoDeCasoDeUso, RespuestaDeAccion>[] Mapeos => mapeos;

  /// <summary>
  /// Define la ruta que contiene al verbo.
  /// </summary>
  public OpenApiPathItem Ruta => ruta;

  /// <summary>
  /// Consulta si se debe autorizar la petició.
  /// </summary>
  public bool NecesitaAutorizacion => operacion.Security.Any();

  /// <summary>
  /// El espacio de nombre de la acción.
  /// </summary>
  public string EspacioDeNombres
    => configuracion.Peticiones.EspacioDeNombres.Interpola(new {
      Controlador = Controlador.Nombre,
      Accion = Nombre
    });

  /// <summary>
  /// El verbo HTTP.
  /// </summary>
  public OperationType Verbo => verbo;

  /// <summary>
  /// Obtiene los tipos de petición.
  /// </summary>
  /// <param name="p_contenido">El contenido.</param>
  /// <returns>Los tipos definidos para el cuerpo de la petición.</returns>
  private IEnumerable<ITipo> MapeaTipos(IDictionary<string, OpenApiMediaType> p_contenido) {
    // One type per media type in the content, with the media type passed as the format.
    ITipo[] v_tipos = p_contenido.Select(p => Tipo.CreaTipo(configuracion, p.Value.Schema, Nombre, Nombre + "Peticion", p_formato: p.Key)).ToArray();
    if (v_tipos.Any()) return v_tipos;
    // Empty content yields a single void type, so callers always get at least one element.
    return Enumerable.Empty<ITipo>().DefaultIfEmpty(TipoEstandar.Void);
  }

  /// <summary>
  /// Los atributos de la acción.
  /// </summary>
  /// <returns>La colección con los atributos.</returns>
  public IEnumerable<string> Atributos() {
    if (operacion.Security.Any()) {
      // A non-empty profile list turns the plain Authorize attribute into a role-restricted one.
      string? v_perfiles = UtilidadesDeExtensiones.DameValor<string>(operacion.Extensions, "x-perfiles-autorizados");
      if (string.IsNullOrEmpty(v_perfiles))
        yield return "Authorize";
      else
        yield return $"Authorize(Roles = \"{v_perfiles}\")";
    }
    yield return $"Route(\"{plantillaDeRuta}\", Name = \"{operacion.OperationId}\")";
    // Verbs outside this list, such as Options or Trace, throw while the attributes are
    // enumerated, not when the action is built.
    yield return verbo switch {
      OperationType.Get => "HttpGet",
      OperationType.Post => "HttpPost",
      OperationType.Put => "HttpPut",
      OperationType.Patch => "HttpPatch",
      OperationType.Delete => "HttpDelete",
      OperationType.Head => "HttpHead",
      _ => throw new NotSupportedException(),
    };
    if (cuerpo is not null) {
      foreach (string v_formato in cuerpo.Formatos)
        yield return $"Consumes(\"{v_formato}\")";
    }
    // "application/problem+json" is always appended, so the Produces attribute is always emitted
    // even when no response declares a format.
    IEnumerable<string> v_formatos = respuestas.SelectMany(r => r.Formatos).Append("application/problem+json").Distinct();
    if (v_formatos.Any())
      yield return $"Produces(\"{string.Join("\", \"", v_formatos)}\")";
    foreach (RespuestaDeAccion v_respuesta in respuestas) {
      string v_statusCode = StatusCode(v_respuesta.CodigoDeEstado);
      foreach (FormatoDeRespuestaDeAccion v_formato in v_respuesta.RespuestasDeFormato) {
        // Void is detected by name, so the response type attribute carries only the status code.
        if (v_formato.Tipo is TipoEstandar { Nombre: "void" })
          yield return $"ProducesResponseType({v_statusCode})";
        else
          yield return $"ProducesResponseType({v_statusCode}, Type = typeof({v_formato.Tipo.Nombre}))";
      }
    }
    yield return "ValidacionDeModelo";
    // Hides the action from API exploration only when the extension is a boolean true.
    if (operacion.Extensions.DameValor<bool>("x-oculta", false))
      yield return "ApiExplorerSettings(IgnoreApi = true)";
    foreach (RespuestaDeAccion v_respuesta in respuestas) {
      string v_statusCode = StatusCode(v_respuesta.CodigoDeEstado);
      foreach (Propiedad v_cabecera in v_respuesta.Cabeceras) {
        // For mapped output types, the header is documented with its source type, not the
        // destination. The description is escaped for the string literal it is placed in.
        yield return $"ProduceCabeceraDeRespuesta({v_statusCode}, typeof({(v_cabecera.Tipo is ITipoSalidaMapeable v_mapeable ? v_mapeable.TipoOrigen.Nombre : v_cabecera.Tipo.Nombre)}), \"{v_cabecera.NombreSinFormato}\", \"{UtilidadesDeEjemplo.EscaparLiteralDeCadena(v_cabecera.Descripcion)}\")";
      }
    }
  }

  /// <summary>
  /// Only these codes are supported; any other response code, including "default" or ranges such as
  /// "2XX", throws when the attributes are listed.
  /// </summary>
  private string StatusCode(string p_codigo) => p_codigo switch {
    "200" => "StatusCodes.Status200OK",
    "201" => "StatusCodes.Status201Created",
    "202" => "StatusCodes.Status202Accepted",
    "204" => "StatusCodes.Status204NoContent",
    "400" => "StatusCodes.Status400BadRequest",
    "401" => "StatusCodes.Status401Unauthorized",
    "403" => "StatusCodes.Status403Forbidden",
    "404" => "StatusCodes.Status404NotFound",
    "500" => "StatusCodes.Status500InternalServerError",
    _ => throw new NotSupportedException()
  };

  private ListaDeParametros[] CreaListaDeParametros() {
    // Produces one parameter list per body type. Each list holds path-level and operation-level
    // parameters followed by a required "peticion" body parameter, and a blank body description is
    // replaced by a fixed text.
    if (cuerpo is not null)
      return cuerpo.TiposDelCuerpo
        .Select(p_tipo => new ListaDeParametros(
          ruta.Parameters.Concat(operacion.Parameters).Select(CreaParametro)
            .Concat(Enumerable.Empty<Parametro>().DefaultIfEmpty(new Parametro("peticion", p_tipo, !string.IsNullOrEmpty(cuerpo.Descripcion) ? cuerpo.Descripcion : "Cuerpo de la petición", true, OrigenDeParametro.Cuerpo, false, null)))))
        .ToArray();
    Parametro[] v_parametros = ruta.Parameters.Concat(operacion.Parameters).Select(CreaParametro).ToArray();
    // With no body, there is always exactly one list, possibly empty.
    return Enumerable.Empty<ListaDeParametros>().DefaultIfEmpty(new ListaDeParametros(v_parametros)).ToArray();
  }

  private Parametro CreaParametro(OpenApiParameter p_parametro) {
    string v_nombre = p_parametro.Name;
    ITipo v_tipo = Tipo.CreaTipo(configuracion, p_parametro.Schema, Nombre, p_parametro.Name + "Parametro");
    string? v_descripcion = p_parametro.Description;
    bool v_requerido = p_parametro.Required;
    // Assumes "in" is set; cookie parameters and any other location throw with the parameter and
    // operation named.
    OrigenDeParametro v_origen = p_parametro.In!.Value switch {
      ParameterLocation.Path => OrigenDeParametro.Ruta,
      ParameterLocation.Query => OrigenDeParametro.Url,
      ParameterLocation.Header => OrigenDeParametro.Cabecera,
      _ => throw new NotSupportedException($"No se ha definido un valor correcto en el atributo 'in' del parámetro {p_parametro.Name} en {operacion.OperationId}")
    };
    bool v_limita = UtilidadesDeExtensiones.DameValor<bool>(p_parametro.Extensions, "x-apigen-limita");
    // The parameter's own example takes precedence over the schema example.
    string? v_ejemplo = UtilidadesDeEjemplo.ComoTexto(p_parametro.Example ?? p_parametro.Schema.Example);
    // The overload with a default value is used only when the schema declares one, rendered as
    // code for the parameter type.
    if (p_parametro.Schema.Default is null)
      return new Parametro(v_nombre, v_tipo, v_descripcion, v_requerido, v_origen, v_limita, v_ejemplo);
    string? v_predeterminado = UtilidadesDeEjemplo.ComoCodigo(p_parametro.Schema.Default, v_tipo, configuracion);
    return new Parametro(v_nombre, v_tipo, v_descripcion, v_requerido, v_predeterminado, v_origen, v_limita, v_ejemplo);
  }

  private CasoDeUso CreaCasoDeUso() {
    InterfazDeCasoDeUso v_interfaz = new InterfazDeCasoDeUso(configuracion, this);
    ImplementacionDeCasoDeUso v_implementacion = new ImplementacionDeCasoDeUso(configuracion, this);
    return new CasoDeUso(configuracion, v_interfaz, v_implementacion);
  }

  /// <summary>
  /// Responses keep the order of the operation's response dictionary; keys are the status-code
  /// strings passed to StatusCode.
  /// </summary>
  private RespuestaDeAccion[] CreaRespuestasDeAccion(Configuracion p_configuracion)
    => operacion.Responses.Select(p => new RespuestaDeAccion(p_configuracion, p.Key, p.Value, this)).ToArray();

  private string GetDebuggerDisplay() => $"{verbo} {operacion.OperationId}";
}
