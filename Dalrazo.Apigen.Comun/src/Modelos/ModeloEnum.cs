/*
 * Describes an enum type used by an action's parameters. Its namespace comes from interpolating
 * the configured models template with the action's controller and action names.
 */
namespace Dalrazo.Apigen.Comun.Modelos;

public class ModeloEnum
{
	private readonly Configuracion configuracion;
	private readonly TipoEnum      tipo;
	private readonly Accion        accion;

	public ModeloEnum(Configuracion p_configuracion, TipoEnum p_tipoEnum, Accion p_accion)
	{
		this.configuracion = p_configuracion;
		this.tipo          = p_tipoEnum;
		this.accion        = p_accion;
	}

	public string    Nombre => tipo.Nombre;
	public TipoEnum Tipo => tipo;
	public Accion   Accion => accion;

	public string EspacioDeNombres => UtilidadesDeCadena.Interpola(configuracion.Modelos.EspacioDeNombres, new { Controlador = accion.Controlador.Nombre, Accion = accion.Nombre });
}
