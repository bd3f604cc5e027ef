/*
 * Models one API controller built from an OpenAPI tag and the operations grouped under it. The
 * constructor turns each operation tuple into an Accion and hands every Accion this controller.
 * The class then exposes the controller's name, description and namespace. Atributos turns the
 * tag's extensions into attribute texts.
 */
using Microsoft.OpenApi.Models;
using static Dalrazo.Apigen.Comun.UtilidadesDeCadena;
using static Dalrazo.Apigen.Comun.UtilidadesDeEjemplo;
using System.Diagnostics;

namespace Dalrazo.Apigen.Comun.Modelos;

[DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
public class Controlador
{
    private readonly Configuracion configuracion;
    private readonly OpenApiTag tag;
    private readonly Accion[] acciones;

    public Controlador(Configuracion p_configuracion, OpenApiTag p_tag, IEnumerable<(OpenApiTag Tag, string Dir, OpenApiPathItem Path, OperationType Tipo, OpenApiOperation Operacion)> p_acciones)
    {
        configuracion = p_configuracion;
        tag = p_tag;
        // CreaAcciones reads the configuracion field, so that field must be assigned before this
        // line.
        acciones = CreaAcciones(p_acciones);
    }

    private Accion[] CreaAcciones(IEnumerable<(OpenApiTag Tag, string Dir, OpenApiPathItem Path, OperationType Tipo, OpenApiOperation Operacion)> p_acciones)
    {
        return p_acciones
            .Select(p => new Accion(configuracion, this, p.Dir, p.Path, p.Tipo, p.Operacion))
            .ToArray();
    }

    public string Nombre => tag.Name.NombreDeClase();
    public string Descripcion => tag.Description;

    /// <summary>
    /// The configured namespace template is interpolated with the class name taken from the tag.
    /// </summary>
    public string EspacioDeNombres => configuracion.Controladores.EspacioDeNombres.Interpola(Nombre);

    public Accion[] Acciones => acciones;

    private string GetDebuggerDisplay()
    {
        return Nombre;
    }

    /// <summary>
    /// Yields nothing when the tag has no extensions. Each extension value is cast to IOpenApiAny,
    /// so a value of any other type throws InvalidCastException here.
    /// </summary>
    public IEnumerable<string> Atributos()
    {
        if (tag.Extensions.Any())
        {
            foreach (var extension in tag.Extensions)
            {
                var valor = (Microsoft.OpenApi.Any.IOpenApiAny)extension.Value;
                // For a key "x-orden" this gives the text ExtensionOpenApi("x-orden", …), with the
                // value's literal form as the second argument.
                yield return $"ExtensionOpenApi(\"{extension.Key}\", {valor.ComoLiteral()})";
            }
        }
    }
}
