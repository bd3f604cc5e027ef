/*
 * Holds one ordered set of parameters for a use case, copied into an array when constructed.
 */
namespace Dalrazo.Apigen.Comun.Modelos;

public class ListaDeParametros
{
	private readonly Parametro[] parametros;

	public ListaDeParametros(IEnumerable<Parametro> parametros)
	{
		this.parametros = parametros.ToArray();
	}

	public Parametro[] Parametros => parametros;
}
