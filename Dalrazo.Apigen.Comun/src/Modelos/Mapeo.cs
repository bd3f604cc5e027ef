/*
 * Pairs an origin value with a destination value in a read-only holder; Crea lets the compiler
 * infer both type arguments.
 */
namespace Dalrazo.Apigen.Comun.Modelos;

public static class Mapeo
{
	public static Mapeo<TOrigen, TDestino> Crea<TOrigen, TDestino>(TOrigen p_origen, TDestino p_destino)
	{
		return new Mapeo<TOrigen, TDestino>(p_origen, p_destino);
	}
}

public class Mapeo<TOrigen, TDestino>
{
	private readonly TOrigen  origen;
	private readonly TDestino destino;

	public Mapeo(TOrigen p_origen, TDestino p_destino)
	{
		this.origen  = p_origen;
		this.destino = p_destino;
	}

	public TOrigen Origen => origen;

	public TDestino Destino => destino;
}
