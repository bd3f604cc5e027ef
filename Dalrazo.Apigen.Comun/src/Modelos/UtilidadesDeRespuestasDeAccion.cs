/*
 * Filters action responses lazily by their EsOk flag: Ok keeps those where it is true and Erroneas
 * those where it is false, so together they split the input.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.Apigen.Comun.Modelos
{
	public static class UtilidadesDeRespuestasDeAccion
	{
		public static IEnumerable<RespuestaDeAccion> Ok(this IEnumerable<RespuestaDeAccion> p_respuestas)
		{
			return p_respuestas.Where(c=>c.EsOk);
		}
		public static IEnumerable<RespuestaDeAccion> Erroneas(this IEnumerable<RespuestaDeAccion> p_respuestas)
		{
			return p_respuestas.Where(c=>!c.EsOk);
		}
	}
}
