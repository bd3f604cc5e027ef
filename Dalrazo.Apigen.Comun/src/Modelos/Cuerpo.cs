/*
 * Models an action's request body. The constructor maps each media type of the body to a type and
 * converts it to its write-only form. It also collects every type reachable from those schemas,
 * write-only and without duplicates. Each enum among the collected types gets a ModeloEnum. A body
 * with no content still yields one entry, TipoEstandar.Void, in both type lists.
 */
using Microsoft.OpenApi.Models;
using System.Linq;
using static Dalrazo.Apigen.Comun.Modelos.ClaseEstandar;
using static Dalrazo.Apigen.Comun.UtilidadesDeCadena;
using static Dalrazo.Apigen.Comun.UtilidadesDeEjemplo;
using static Dalrazo.Apigen.Comun.UtilidadesDeTipo;
using Microsoft.OpenApi.Interfaces;

namespace Dalrazo.Apigen.Comun.Modelos;

public class Cuerpo
{
    private readonly Configuracion configuracion;
    private readonly Accion accion;
    private readonly OpenApiRequestBody cuerpo;
    private readonly ITipo[] tiposDelCuerpo;
    private readonly ITipo[] tipos;
    private readonly ModeloEnum[] modelos;

    public Cuerpo(Configuracion p_configuracion, Accion p_accion, OpenApiRequestBody p_cuerpo)
    {
        configuracion = p_configuracion;
        accion = p_accion;
        cuerpo = p_cuerpo;
        // The accion field is read by MapeaTipos, so it must be set before this line. The tipos
        // list must be filled before modelos.
        tiposDelCuerpo = MapeaTipos(cuerpo.Content).Select(p_tipo => p_tipo.SoloEscritura()).ToArray();
        tipos = ExtraeTodosLosTipos(cuerpo.Content).Select(p_tipo => p_tipo.SoloEscritura()).ToArray();
        // Only TipoEnum entries become models. Each model is tied to this body's action.
        modelos = tipos.OfType<TipoEnum>().Select(p => new ModeloEnum(p_configuracion, p, Accion)).ToArray();
    }

    public ModeloEnum[] Modelos => modelos;

    public Accion Accion => accion;

    public ITipo[] TiposDelCuerpo => tiposDelCuerpo;

    public ITipo[] Tipos => tipos;

    /// <summary>
    /// For an action named "CreaPedido" the body is named "CreaPedidoPeticion".
    /// </summary>
    public string Nombre => accion.Nombre + "Peticion";
    /// <summary>
    /// These are the media-type keys of the body's content, in dictionary order.
    /// </summary>
    public string[] Formatos => cuerpo.Content.Keys.ToArray();
    public string Descripcion => cuerpo.Description;

    /// <summary>
    /// Builds one type per media type, using the action name and the suffix "Peticion" for
    /// generated names.
    /// </summary>
    private IEnumerable<ITipo> MapeaTipos(IDictionary<string, OpenApiMediaType> p_contenido)
    {
        var tipos = p_contenido
            .Select(p =>
                Tipo.CreaTipo(
                    configuracion,
                    p.Value.Schema,
                    accion.Nombre,
                    "Peticion",
                    null,
                    p.Key,
                    false,
                    false
                )
            );

        // When the content dictionary is empty, DefaultIfEmpty makes this a single-element
        // sequence holding Void, not an empty one.
        return tipos.Any() ? tipos : Enumerable.Empty<ITipo>().DefaultIfEmpty(TipoEstandar.Void);
    }

    /// <summary>
    /// Unlike MapeaTipos, this flattens each root type through Tipo.ExtraeTipos. Repeats are
    /// removed with Distinct, so it relies on the equality the types themselves define.
    /// </summary>
    private IEnumerable<ITipo> ExtraeTodosLosTipos(IDictionary<string, OpenApiMediaType> p_contenido)
    {
        var tipos = p_contenido
            .SelectMany(p =>
                Tipo.ExtraeTipos(
                    Tipo.CreaTipo(
                        configuracion,
                        p.Value.Schema,
                        accion.Nombre,
                        "Peticion",
                        null,
                        p.Key,
                        false,
                        false
                    )
                )
            );

        return tipos.Any() ? tipos.Distinct() : Enumerable.Empty<ITipo>().DefaultIfEmpty(TipoEstandar.Void);
    }
}
