/*
 * Describes a generic dictionary type whose keys are strings and whose values have the given
 * element type. Its names are built from the element's property names. Read-only and write-only
 * variants are new instances that convert only the element and keep the other settings. It has no
 * properties and no description.
 */
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using static Dalrazo.Apigen.Comun.UtilidadesDeEjemplo;

using System.Diagnostics;

namespace Dalrazo.Apigen.Comun.Modelos;

[DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
public class Diccionario : IClaseGenerica
{
    private readonly Configuracion configuracion;
    private readonly ITipo elemento;
    private readonly string formato;
    private readonly string? tipoConversorJson;

    private readonly bool nullable;

    /// <summary>
    /// This is always an empty array.
    /// </summary>
    public Propiedad[] Propiedades { get; } = new Propiedad[0];

    public Diccionario(Configuracion p_configuracion, ITipo p_elemento, bool p_nullable, string formato, string? tipoConversorJson = null)
    {
        configuracion = p_configuracion;
        elemento = p_elemento;
        this.formato = formato;
        this.tipoConversorJson = tipoConversorJson;
        // When the configuration has nullable reference types disabled, every dictionary counts as
        // nullable whatever the schema says.
        nullable = p_nullable || !p_configuracion.NullableEnabled;
    }


    public ITipo Elemento => elemento;


    /// <summary>
    /// If the element's property name is "Pedido", this gives
    /// System.Collections.Generic.IDictionary&lt;string, Pedido&gt;.
    /// </summary>
    public string Nombre => $"System.Collections.Generic.IDictionary<string, {UtilidadesDeTipo.NombreDePropiedad(elemento, configuracion)}>";

    public string NombreCualificado => $"System.Collections.Generic.IDictionary<string, {UtilidadesDeTipo.NombreCualificadoDePropiedad(elemento, configuracion)}>";

    private string GetDebuggerDisplay()
    {
        return Nombre;
    }

    public string? TipoConversorJson => tipoConversorJson;


    /// <summary>
    /// This passes on the already computed nullable flag, so a dictionary made nullable by the
    /// configuration stays nullable. DerivaDe is not copied to the new instance.
    /// </summary>
    public ITipo SoloLectura()
    {
        return new Diccionario(configuracion, elemento.SoloLectura(), nullable, formato, tipoConversorJson);
    }
    public ITipo SoloEscritura()
    {
        return new Diccionario(configuracion, elemento.SoloEscritura(), nullable, formato, tipoConversorJson);
    }

    public string Formato => formato;

    public ITipo? DerivaDe { get; set; }

    /// <summary>
    /// This is always null.
    /// </summary>
    public string Descripcion => null;

    public bool Nullable => nullable;
}
