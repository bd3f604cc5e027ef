/*
 * Binds an action to the configuration to give the namespaces of its use-case implementation. It
 * also gives the namespaces of the server and WebAssembly Blazor repository implementations. Each
 * namespace comes from its configured template, interpolated with the controller name and then the
 * action name.
 */
using Macross.Json.Extensions;
using System.Text.Json;
using static Dalrazo.Apigen.Comun.UtilidadesDeCadena;

namespace Dalrazo.Apigen.Comun.Modelos;

public class ImplementacionDeCasoDeUso
{
    private readonly Configuracion configuracion;
    private readonly Accion accion;


    public ImplementacionDeCasoDeUso(Configuracion p_configuracion, Accion p_accion)
    {
        configuracion = p_configuracion;
        accion = p_accion;
    }
    public Accion Accion => accion;
    public string Nombre => accion.Nombre;
    public string Descripcion => accion.Descripcion;
    /// <summary>
    /// The argument order, controller name then action name, is the same in all three templates.
    /// </summary>
    public string EspacioDeNombres => configuracion.CasosDeUso.Implementacion.EspacioDeNombres.Interpola(accion.Controlador.Nombre, accion.Nombre);

    public string EspacioDeNombresRepositorioBlazorWebServer => configuracion.RepositoriosBlazor.ImplementacionServer.EspacioDeNombres.Interpola(accion.Controlador.Nombre, accion.Nombre);

    public string EspacioDeNombresRepositorioBlazorWebAssembly => configuracion.RepositoriosBlazor.ImplementacionWasm.EspacioDeNombres.Interpola(accion.Controlador.Nombre, accion.Nombre);
}
