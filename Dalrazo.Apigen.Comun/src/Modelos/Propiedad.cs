using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using System.Collections;
using System.Diagnostics;

namespace Dalrazo.Apigen.Comun.Modelos;

[DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
public class Propiedad
{
    private readonly string nombre;
    private readonly bool obligatoria;
    private readonly bool patchModifica;
    private readonly string? mensajeValidacion;
    private readonly string? pattern;
    private readonly string? valorPorDefecto;

    public ITipo Tipo { get; init; }
    public OpenApiSchema Esquema { get; init; }

    public Propiedad(string p_nombre, ITipo p_tipo, bool p_obligatoria, OpenApiSchema p_esquema, Configuracion p_configuracion)
    {
        this.nombre = p_nombre;
        this.Tipo = p_tipo;
        this.obligatoria = p_obligatoria;
        this.Esquema = p_esquema;
        // Absent extension reads as false, so only schemas that opt in are marked as modifiable by
        // PATCH.
        this.patchModifica = p_esquema.Extensions.DameValor<bool>("x-apigen-patch-modificable");
        // Backslashes are doubled before quotes are escaped, so the escaped quote's own backslash
        // is not doubled again; line breaks become spaces because the text is placed inside a C#
        // string literal.
        this.mensajeValidacion = p_esquema.Extensions
            .DameValor<string>("x-apigen-mensaje-validacion")?
            .Replace("\\", "\\\\")
            .Replace("\"", "\\\"")
            .Replace("\r\n", " ")
            .Replace("\n", " ");
        // Same escaping as the message, but line breaks are dropped rather than spaced, since a
        // space would change what the regular expression matches.
        this.pattern = p_esquema.Pattern?.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r\n", "").Replace("\n", "");
        // Null when the schema has no default, which is what TieneValorPorDefecto tests.
        this.valorPorDefecto = p_esquema.Default?.ComoCodigo(this.Tipo, p_configuracion);
    }

    /// <summary>
    /// El nombre sin cambios
    /// </summary>
    public string NombreSinFormato { get { return this.nombre; } }

    /// <summary>
    /// El nombre en CamelCase
    /// </summary>
    public string Nombre { get { return this.nombre.NombreDePropiedad(); } }

    /// <summary>
    /// The property description.
    /// </summary>
    public string Descripcion
    {
        get
        {
            // Notes are appended after the schema description, each preceded by a blank line so
            // they render as separate paragraphs. The message is the schema's own text, not the
            // copy escaped for the attribute literal.
            var t_patch = this.patchModifica ?
                "\n\n(Modificable en `PATCH`)" :
                "";
            var t_mensaje = this.mensajeValidacion is null ?
                "" :
                "\n\n**NOTAS:** " + this.Esquema.Extensions.DameValor<string>("x-apigen-mensaje-validacion");
            return this.Esquema.Description + t_patch + t_mensaje;
        }
    }

    /// <summary>
    /// El ejemplo de la propiedad.
    /// </summary>
    public string Ejemplo { get { return this.Esquema.Example.ComoJsonString(); } }

    /// <summary>
    /// Indica si es un dato obligatorio.
    /// </summary>
    public bool EsObligatoria { get { return this.obligatoria; } }

    /// <summary>
    /// Indica si tiene valor por defecto.
    /// </summary>
    public bool TieneValorPorDefecto { get { return this.valorPorDefecto is not null; } }

    /// <summary>
    /// El valor por defecto de la propiedad.
    /// </summary>
    public string ValorPorDefecto { get { return this.valorPorDefecto!; } }

    /// <summary>
    /// Los ámbitos de esta propiedad.
    /// </summary>
    public Ambito Ambito
    {
        get
        {
            // A schema that is neither read-only nor write-only applies in both directions, not in
            // none.
            if (!this.Esquema.ReadOnly && !this.Esquema.WriteOnly)
                return Ambito.SoloLectura | Ambito.SoloEscritura;
            // Both flags set yields SoloLectura | SoloEscritura, the same as neither set; only one
            // flag narrows the scope.
            return (this.Esquema.ReadOnly ? Ambito.SoloLectura : Ambito.Ninguno) |
                (this.Esquema.WriteOnly ? Ambito.SoloEscritura : Ambito.Ninguno);
        }
    }

    /// <summary>
    /// Las anotaciones de la propiedad.
    /// </summary>
    public IEnumerable<string> Atributos()
    {
        // Obligatoria
        if (this.EsObligatoria) yield return "Required";

        // Tipo email
        if (this.Esquema.Type == "string")
        {
            // Formats are only checked for string schemas; any other format adds no attribute.
            switch (this.Esquema.Format)
            {
                case "email":
                    yield return "EmailAddress";
                    break;
                case "uri":
                    yield return "Url";
                    break;
            }
        }

        // Forzado de tipo
        if (this.Esquema.MinLength is not null)
            yield return "MinLength(" + this.Esquema.MinLength.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
        if (this.Esquema.MaxLength is not null)
            yield return "MaxLength(" + this.Esquema.MaxLength.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
        // Range is emitted only when both bounds exist; a lone minimum or maximum produces
        // nothing.
        if (this.Esquema.Minimum is not null && this.Esquema.Maximum is not null)
            yield return "Range(" +
                this.Esquema.Minimum.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " +
                this.Esquema.Maximum.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
        if (this.Esquema.Default is not null)
            yield return $"DefaultValue({this.Esquema.Default.ComoLiteralOpenApi()})";
        // The check reads the raw pattern, but the escaped copy is what goes into the attribute
        // literal.
        if (!String.IsNullOrEmpty(this.Esquema.Pattern))
        {
            if (this.mensajeValidacion is not null)
                yield return $"RegularExpression(\"{this.pattern}\", ErrorMessage = \"{this.mensajeValidacion}\")";
            else
                yield return $"RegularExpression(\"{this.pattern}\")";
        }

        // Extension
        if (this.Esquema.Extensions.DameValor<bool>("x-apigen-datos-extra"))
            yield return "System.Text.Json.Serialization.JsonExtensionData";
    }

    public override string ToString()
    {
        return this.nombre + ": " + this.Tipo.ToString();
    }

    private string GetDebuggerDisplay() => this.ToString();
}
