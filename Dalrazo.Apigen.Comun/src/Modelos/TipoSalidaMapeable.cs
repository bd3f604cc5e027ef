/*
 * Pairs a source type with a destination type and exposes the destination's names, while keeping
 * its own format, nullability, JSON converter type and inverse mapping function. The read-only and
 * write-only variants are new instances in which both the source and the destination are
 * converted, and every other setting carries over unchanged.
 */
using System;

namespace Dalrazo.Apigen.Comun.Modelos
{
	/// <summary>
	/// Representa cualquier tipo que no es una clase generada por
	/// este mismo generador
	/// </summary>
	public class TipoSalidaMapeable : ITipoSalidaMapeable
	{
		protected readonly ITipo tipoOrigen;
		protected readonly ITipo tipoDestino;
		private readonly string tipoConversorJson;
		/// <summary>
		/// This string-to-string function is only stored, exposed and passed on to each variant;
		/// this class never calls it.
		/// </summary>
		protected readonly Func<string, string> mapeaInverso;
		protected readonly string formato;
		protected readonly bool nullable;

		public TipoSalidaMapeable(
			ITipo p_tipoOrigen, ITipo p_tipoDestino,
			Func<string,string> p_mapeaInverso,
			bool p_nullable, string formato, string tipoConversorJson)
		{
			this.tipoOrigen = p_tipoOrigen;
			this.tipoDestino = p_tipoDestino;
			this.mapeaInverso = p_mapeaInverso;
			this.formato = formato;
			this.tipoConversorJson = tipoConversorJson;
			this.nullable = p_nullable;
		}
		/// <summary>
		/// Both names come from the destination type, never from the source.
		/// </summary>
		public string Nombre => tipoDestino.Nombre;
		public string NombreCualificado => tipoDestino.NombreCualificado;
		public ITipo TipoOrigen => tipoOrigen;
		public ITipo TipoDestino => tipoDestino;
		public string TipoConversorJson => tipoConversorJson;
		public Func<string, string> MapeaInverso => mapeaInverso;
		public string Formato => formato;
		public bool Nullable => nullable;
		public virtual ITipo SoloLectura()
		{
			return new TipoSalidaMapeable(
				this.TipoOrigen.SoloLectura(),
				this.tipoDestino.SoloLectura(), mapeaInverso,
				nullable, formato, tipoConversorJson);
		}
		public virtual ITipo SoloEscritura()
		{
			return new TipoSalidaMapeable(
				this.TipoOrigen.SoloEscritura(),
				this.tipoDestino.SoloEscritura(), mapeaInverso,
				nullable, formato, tipoConversorJson);
		}
	}
}
