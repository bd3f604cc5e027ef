/*
 * Presents a read-only view of a wrapped concrete Clase. Members read through to it, and the
 * DerivaDe setter writes back to it, but Propiedades exposes only the properties whose Ambito
 * includes SoloLectura.
 */
using System.Diagnostics;
using System.Linq;

namespace Dalrazo.Apigen.Comun.Modelos
{
	[DebuggerDisplay("{GetDebuggerDisplay(),nq}")]
	public class ClaseSoloLectura : ITipo, IClase
	{
		private readonly Clase clase;
		public ClaseSoloLectura(Clase p_clase) => clase = p_clase;
		public string Nombre => clase.Nombre;
		public string NombreCualificado => clase.NombreCualificado;
		public string Formato => clase.Formato;
		public ITipo DerivaDe { get => clase.DerivaDe; set => clase.DerivaDe = value; }
		public bool Nullable => clase.Nullable;
		public string TipoConversorJson => clase.TipoConversorJson;
		public string Descripcion => clase.Descripcion;

		/// <summary>
		/// Filtered again on each read into a new array, so later changes to the wrapped class show
		/// through. A property passes when its Ambito holds every bit of SoloLectura, even
		/// alongside other bits.
		/// </summary>
		public Propiedad[] Propiedades
			=> clase.Propiedades.Where(p_propiedad => (p_propiedad.Ambito & Ambito.SoloLectura) == Ambito.SoloLectura).ToArray();
		public ITipo SoloLectura() => this;
		public ITipo SoloEscritura() => this;
		private string GetDebuggerDisplay() => Nombre + " [Clase (SoloLectura)]";
	}
}
