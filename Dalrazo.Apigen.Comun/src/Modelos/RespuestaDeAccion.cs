/*
 * Wraps one OpenAPI response of an action for a single status code and derives the names,
 * namespace, formats, headers and types used to generate its response classes. The constructor
 * maps the headers first, then builds one format per media type, passing itself to each. Every
 * name starts from the action name plus a suffix looked up by status code in a fixed table.
 */
using Microsoft.OpenApi.Models;
using System.Diagnostics;

namespace Dalrazo.Apigen.Comun.Modelos;

[DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
public class RespuestaDeAccion
{
    /// <summary>
    /// Status codes missing here make SufijoPredeterminado throw, and since the constructor reads
    /// RaizPredeterminada, building a response for, say, "409" throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> plantillaDeTipoRespuestas = new Dictionary<string, string>
    {
        {"200", "Ok" },
        {"201", "Creado" },
        {"202", "Aceptado" },
        {"204", "OkSinContenido" },
        {"400", "SolicitudIncorrecta" },
        {"401", "NoAutorizado" },
        {"403", "Prohibido" },
        {"404", "NoEncontrado" },
        {"500", "ErrorInterno" }
    };

    private readonly Configuracion configuracion;
    private readonly Accion accion;
    private readonly string codigoDeEstado;
    private readonly OpenApiResponse respuesta;
    private readonly Propiedad[] cabeceras;
    private readonly FormatoDeRespuestaDeAccion[] respuestasDeFormato;

    public RespuestaDeAccion(Configuracion p_configuracion, string p_codigoDeEstado, OpenApiResponse p_respuesta, Accion p_accion)
    {
        this.configuracion = p_configuracion;
        this.codigoDeEstado = p_codigoDeEstado;
        this.respuesta = p_respuesta;
        this.accion = p_accion;
        // RaizPredeterminada is evaluated as the argument even when there are no headers, so an
        // unknown status code fails here.
        this.cabeceras = this.MapeaCabeceras(null, this.RaizPredeterminada, "Cabecera");
        // With no content, a single "application/json" format with an empty media type is used, so
        // Formatos is never empty.
        this.respuestasDeFormato = p_respuesta.Content
            .Select(r => new FormatoDeRespuestaDeAccion(p_configuracion, r.Key, r.Value, this))
            .DefaultIfEmpty(new FormatoDeRespuestaDeAccion(p_configuracion, "application/json", new OpenApiMediaType(), this))
            .ToArray();
    }

    /// <summary>
    /// La raíz del nombre de las clases de respuesta de esta acción.
    /// </summary>
    public string RaizPredeterminada
    {
        get
        {
            // For an action "CreaUsuario" and code "201" this gives "CreaUsuarioCreado".
            return this.accion.Nombre + this.SufijoPredeterminado;
        }
    }

    /// <summary>
    /// El sufijo del nombre de las clases de respuesta de esta acción.
    /// </summary>
    public string SufijoPredeterminado
    {
        get
        {
            if (!plantillaDeTipoRespuestas.TryGetValue(this.codigoDeEstado, out var t_plantilla))
                throw new KeyNotFoundException($"No se ha encontrado una plantilla de nombre para el código de estado {this.codigoDeEstado}");
            return t_plantilla;
        }
    }

    /// <summary>
    /// El nombre de esta respuesta
    /// </summary>
    public string Nombre
    {
        get
        {
            var t_plantilla = this.SufijoPredeterminado;
            // Same inputs as the root but with "Respuesta" inserted: "CreaUsuarioRespuestaCreado".
            return this.accion.Nombre + "Respuesta" + t_plantilla;
        }
    }

    /// <summary>
    /// El controlador al que pertenece esta respuesta.
    /// </summary>
    public Controlador Controlador
    {
        get
        {
            return this.accion.Controlador;
        }
    }

    /// <summary>
    /// La acción a la que pertenece esta respuesta.
    /// </summary>
    public Accion Accion
    {
        get
        {
            return this.accion;
        }
    }

    /// <summary>
    /// El código de estado
    /// </summary>
    public string CodigoDeEstado
    {
        get { return this.codigoDeEstado; }
    }

    public string[] Formatos
    {
        get
        {
            return this.respuestasDeFormato.Select(r => r.Formato).ToArray();
        }
    }

    public bool EsOk
    {
        get
        {
            // Any code beginning with "2" counts as success; of the table's codes these are 200,
            // 201, 202 and 204.
            return this.codigoDeEstado.StartsWith("2");
        }
    }

    public FormatoDeRespuestaDeAccion[] RespuestasDeFormato
    {
        get { return this.respuestasDeFormato; }
    }

    public Propiedad[] Cabeceras
    {
        get
        {
            return this.cabeceras;
        }
    }

    /// <summary>
    /// La descripción de esta respuesta. 
    /// </summary>
    public string Descripcion
    {
        get
        {
            return this.respuesta.Description;
        }
    }

    /// <summary>
    /// El espacio de nombres en el que esta definido este tipo de retorno.
    /// </summary>
    public string EspacioDeNombres
    {
        get
        {
            // The configured namespace template is filled with the controller name, the action
            // name and the status code, in that order.
            return this.configuracion.Respuestas.EspacioDeNombres.Interpola(
                [this.accion.Controlador.Nombre, this.accion.Nombre, this.codigoDeEstado]);
        }
    }

    public static Dictionary<string, string> PlantillaDeTipoRespuestas { get { return plantillaDeTipoRespuestas; } }

    public IEnumerable<ITipo> MapeaTipos(string? p_nombreClaseContenedora, string p_raiz, string p_nombrePredeterminado)
    {
        // One type per media type; the fallback class is an object for success codes and an
        // exception otherwise, nullable only when the schema exists and says so.
        var t_tipos = this.respuesta.Content.Select(p =>
            Tipo.CreaTipo(this.configuracion, p.Value.Schema,
                          p_raiz, p_nombrePredeterminado,
                          this.EsOk ? ClaseEstandar.Objeto(this.configuracion, p.Value.Schema?.Nullable ?? false, p.Key) : ClaseEstandar.Excepcion(this.configuracion, p.Value.Schema?.Nullable ?? false, p.Key),
                          p_nombreClaseContenedora, p.Key, false, true)
        ).ToArray();
        if (t_tipos.Any())
            return t_tipos;
        // A response without content maps to a single Void type.
        return Enumerable.Empty<ITipo>().DefaultIfEmpty(TipoEstandar.Void);
    }

    public Propiedad[] MapeaCabeceras(string? p_nombreClaseContenedora, string p_raiz, string p_nombrePredeterminado)
    {
        var t_cabeceras = this.respuesta.Headers;
        if (t_cabeceras.Count == 0) return new Propiedad[0];
        // Each header becomes a required, read-only property whose default class name is derived
        // from the header key.
        return t_cabeceras
            .Select(p => new Propiedad(p.Key,
                Tipo.CreaTipo(this.configuracion, p.Value.Schema, p_raiz ?? "",
                    p.Key.NombreDeClase() ?? "", p_nombreClaseContenedora).SoloLectura(), true,
                    p.Value.Schema, this.configuracion))
            .ToArray();
    }

    private string GetDebuggerDisplay() => this.Nombre ?? "";
}
