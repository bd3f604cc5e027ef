/*
 * Describes one parameter of a generated use-case method: name, type, description, whether it is
 * required, where its value comes from, an optional example and an optional default. Atributos
 * turns the origin and flags into the attribute texts to emit.
 */
using System.Diagnostics;

namespace Dalrazo.Apigen.Comun.Modelos;

[DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
public class Parametro
{
	private readonly string? nombre;
	private readonly ITipo         tipo;
	private readonly string        descripcion;
	private readonly bool          obligatorio;
	private readonly OrigenDeParametro origen;
	private readonly bool limitaElementos;
	private readonly bool tieneValorPredeterminado;
	private readonly object? valorPredeterminado;
	private readonly string? ejemplo;

	public Parametro(string? p_nombre, ITipo p_tipo, string? p_descripcion, bool p_obligatorio, OrigenDeParametro p_origen, bool p_limitaElementos, string? p_ejemplo)
	{
		nombre                  = p_nombre;
		tipo                    = p_tipo;
		descripcion             = p_descripcion;
		obligatorio             = p_obligatorio;
		this.tieneValorPredeterminado = false;
		this.valorPredeterminado = null;
		origen                  = p_origen;
		limitaElementos         = p_limitaElementos;
		this.ejemplo = p_ejemplo;
	}

	/// <summary>
	/// Unlike the other constructor, this one normalizes the name through NombreDeParametro. It
	/// also marks a default as present even when p_valorPredeterminado is null, so
	/// TieneValorPredeterminado tells no default apart from a null default.
	/// </summary>
	public Parametro(string? p_nombre, ITipo p_tipo, string? p_descripcion, bool p_obligatorio, object? p_valorPredeterminado, OrigenDeParametro p_origen, bool p_limitaElementos, string? p_ejemplo)
	{
		nombre                  = UtilidadesDeCadena.NombreDeParametro(p_nombre);
		tipo                    = p_tipo;
		descripcion             = p_descripcion;
		obligatorio             = p_obligatorio;
		this.tieneValorPredeterminado = true;
		this.valorPredeterminado = p_valorPredeterminado;
		origen                  = p_origen;
		limitaElementos         = p_limitaElementos;
		this.ejemplo = p_ejemplo;
	}

	public string Nombre => nombre ?? "";

	public ITipo  Tipo => tipo;

	public string Descripcion => descripcion;
	
	public bool TieneValorPredeterminado => tieneValorPredeterminado;
	public object? ValorPredeterminado => valorPredeterminado;

	public bool Obligatorio => obligatorio;
	
	
	/// <summary>
	/// Yields lazily, so an unsupported origin throws NotSupportedException only when enumerated.
	/// The origin attribute always comes first, then Required, then ElementosLimitados. For
	/// example, a required query parameter named page yields FromQuery(Name = "page") followed by
	/// Required. The raw field is used here, so a null name is concatenated as empty text.
	/// </summary>
	public IEnumerable<string> Atributos()
	{
		yield return origen switch
					 {
						OrigenDeParametro.Ruta    => "FromRoute(Name = \"" + nombre + "\")",
						OrigenDeParametro.Url     => "FromQuery(Name = \"" + nombre + "\")",
						OrigenDeParametro.Cabecera => "FromHeader(Name = \"" + nombre + "\")",
						OrigenDeParametro.Cuerpo  => "FromBody",
						_                        => throw new NotSupportedException()
					 };
		if(this.obligatorio)
			yield return "Required";
		if (limitaElementos)
			yield return "ElementosLimitados";
	}

	public string? Ejemplo => ejemplo;

	public OrigenDeParametro Origen => this.origen;

	/// <summary>
	/// Backs the DebuggerDisplay attribute with the parameter name and its type name.
	/// </summary>
	private string GetDebuggerDisplay()
	{
		return this.Nombre + ": " + this.tipo.Nombre;
	}
}
