/*
 * Runs the generator on the example and checks the use-case layer and the ASP.NET Core code built
 * around it. That code includes use-case interfaces with nested types, implementation stubs,
 * mapping extension methods that turn a use-case result into an HTTP response, and controllers
 * that call the use case and then its mapping. Some tests change the example's api.yaml text
 * before the run to reach cases the example lacks. Each check reads a written file as text and
 * looks for an exact fragment, so indentation and newlines are part of what is tested.
 */
namespace Dalrazo.Apigen.Tests;

public class CasosDeUsoTests
{
    /// <summary>
    /// Configuration fragment spliced into a JSON object. "{Controlador}" in the paths and "{0}" in
    /// the implementation namespace both become the controller name, giving for example
    /// salida/Mascotas and Tienda.CasosDeUso.Mascotas.Implementacion.
    /// </summary>
    private const string casosDeUso = "\"casosDeUso\": { \"interfaz\": { \"espacioDeNombres\": \"Tienda.CasosDeUso.{Controlador}\", \"ruta\": \"salida/{Controlador}\" }, \"implementacion\": { \"espacioDeNombres\": \"Tienda.CasosDeUso.{0}.Implementacion\", \"ruta\": \"salida/{Controlador}/Implementacion\" } }";

    [Fact]
    public void LaInterfazTieneUnMetodoPorFormatoYSusTipos()
    {
        var v_carpeta = Entorno.GeneraEjemplo("{ \"asincrono\": true, " + casosDeUso + " }");

        var v_lista = Entorno.Lee(v_carpeta, "salida/Mascotas/IListaMascotas.cs");
        // The operation's description becomes the XML summary of the interface.
        Assert.Contains("namespace Tienda.CasosDeUso.Mascotas\n{\n    /// <summary>\n    /// Lista las mascotas\n    /// </summary>\n    public interface IListaMascotas\n", v_lista);
        // The estado parameter is typed by an enum nested in the interface, and the X-Idioma
        // header becomes x_Idioma with the hyphen replaced.
        Assert.Contains("Task<IListaMascotas.Resultados> ListaMascotas(IListaMascotas.estadoParametro estado, int limite, string x_Idioma);", v_lista);
        Assert.Contains("/// <param name=\"x_Idioma\">\n        /// Idioma de la respuesta\n", v_lista);
        Assert.Contains("\n        public class Resultados\n", v_lista);
        Assert.Contains("public IListaMascotas.Resultados.Mascota[] Resultado { get; set; }", v_lista);
        // The response header X-Total becomes the X_Total property of Resultados, next to the body
        // in Resultado.
        Assert.Contains("public int X_Total { get; set; }", v_lista);
        Assert.Contains("\n        public enum estadoParametro\n", v_lista);
        var v_animales = Entorno.Lee(v_carpeta, "salida/Animales/IListaAnimales.cs");
        Assert.Contains("Task<IListaAnimales.ListaAnimalesRespuestaOk[]> ListaAnimales();", v_animales);
        // The same operation with two response formats gets one method per format, and the second
        // carries an Xml suffix.
        Assert.Contains("Task<IListaAnimales.ListaAnimalesRespuestaOk[]> ListaAnimalesXml();", v_animales);
        Assert.Contains("Task BorraMascota(long id);", Entorno.Lee(v_carpeta, "salida/Mascotas/IBorraMascota.cs"));
        var v_guarda = Entorno.Lee(v_carpeta, "salida/Mascotas/IGuardaMascota.cs");
        Assert.Contains("Task<IGuardaMascota.Resultado> GuardaMascota(long id, IGuardaMascota.Peticion peticion);", v_guarda);
        // An operation with more than one success response gets a base Resultado type with one
        // subclass per response.
        Assert.Contains("public class ResultadoCreado : IGuardaMascota.Resultado\n", v_guarda);

        // With asincrono false, the same operations return void or the plain result type instead
        // of Task.
        v_carpeta = Entorno.GeneraEjemplo("{ \"asincrono\": false, " + casosDeUso + " }");
        Assert.Contains("    void BorraMascota(long id);", Entorno.Lee(v_carpeta, "salida/Mascotas/IBorraMascota.cs"));
        Assert.Contains("    IListaMascotas.Resultados ListaMascotas(", Entorno.Lee(v_carpeta, "salida/Mascotas/IListaMascotas.cs"));
    }

    [Fact]
    public void LaImplementacionSoloSeEscribeSiNoExiste()
    {
        var v_carpeta = Entorno.GeneraEjemplo("{ \"asincrono\": true, " + casosDeUso + " }");
        var v_ruta = Path.Combine(v_carpeta, "salida/Mascotas/Implementacion/ListaMascotas.cs");
        var v_implementacion = File.ReadAllText(v_ruta);
        Assert.Contains("namespace Tienda.CasosDeUso.Mascotas.Implementacion\n", v_implementacion);
        Assert.Contains("using Tienda.CasosDeUso.Mascotas;\n", v_implementacion);
        Assert.Contains("public class ListaMascotas : IListaMascotas\n", v_implementacion);
        Assert.Contains("\n        Task<IListaMascotas.Resultados> IListaMascotas.ListaMascotas(IListaMascotas.estadoParametro estado, int limite, string x_Idioma) => throw new NotImplementedException();", v_implementacion);

        // Overwrites the stub by hand and runs the generator again in the same folder. The run
        // must succeed and leave the stub as it is.
        File.WriteAllText(v_ruta, "// rellenado a mano");
        var (v_codigo, v_salida) = Entorno.Ejecuta(v_carpeta, "-i=api.yaml", "-c=apigen.config.json");
        Assert.True(v_codigo == 0, v_salida);
        Assert.Equal("// rellenado a mano", File.ReadAllText(v_ruta));
        // After the rerun, the other stubs are still in place.
        Assert.Contains("public class BorraMascota : IBorraMascota", Entorno.Lee(v_carpeta, "salida/Mascotas/Implementacion/BorraMascota.cs"));
    }

    [Fact]
    public void LosMapeosConviertenElResultadoEnLaRespuesta()
    {
        // Entorno.Ejemplo() copies the example to a new folder only to read its own configuration,
        // which is then used unchanged.
        var v_carpeta = Entorno.GeneraEjemplo(Entorno.Lee(Entorno.Ejemplo(), "apigen.config.json"));

        var v_lista = Entorno.Lee(v_carpeta, "salida/Mapeos/Mascotas/ListaMascotasMapeos.cs");
        Assert.Contains("namespace Tienda.Mapeos.Mascotas\n", v_lista);
        Assert.Contains("using Microsoft.AspNetCore.Mvc;\nusing Tienda.CasosDeUso.Mascotas;\nusing Tienda.Respuestas.Mascotas;\n", v_lista);
        Assert.Contains("public static class ListaMascotasMapeos\n", v_lista);
        Assert.Contains("public static IActionResult ListaMascotasOk(this ControllerBase p_controlador, IListaMascotas.Resultados p_resultado)", v_lista);
        Assert.Contains("p_controlador.Response.Headers[\"X-Total\"] = Convert.ToString(p_resultado.X_Total);", v_lista);
        // Headers are set on the response before the body is returned. Each item is copied into
        // the response model, and the enum is converted by a cast.
        Assert.Contains("return p_controlador.StatusCode(200, p_resultado.Resultado.Select(x0 => new Mascota { Id = x0.Id, Nombre = x0.Nombre, Estado = (Mascota.EstadoMascota)x0.Estado }).ToArray());", v_lista);
        var v_crea = Entorno.Lee(v_carpeta, "salida/Mapeos/Mascotas/CreaMascotaMapeos.cs");
        Assert.Contains("CreaMascotaCreado(this ControllerBase p_controlador, ICreaMascota.Mascota p_resultado)", v_crea);
        Assert.Contains("return p_controlador.StatusCode(201, new Mascota { Id = p_resultado.Id,", v_crea);
        // An error response takes the ErrorApi object as its body.
        Assert.Contains("public static IActionResult CreaMascotaSolicitudIncorrecta(this ControllerBase p_controlador, ErrorApi p_error) => p_controlador.StatusCode(400, p_error);", v_crea);
        // A response with no body and no headers becomes a one-line method that returns only the
        // status code.
        Assert.Contains("public static IActionResult DameMascotaNoEncontrado(this ControllerBase p_controlador) => p_controlador.StatusCode(404);", Entorno.Lee(v_carpeta, "salida/Mapeos/Mascotas/DameMascotaMapeos.cs"));
        Assert.Contains("BorraMascotaOkSinContenido(this ControllerBase p_controlador)\n        {\n            return p_controlador.StatusCode(204);\n", Entorno.Lee(v_carpeta, "salida/Mapeos/Mascotas/BorraMascotaMapeos.cs"));
        var v_animales = Entorno.Lee(v_carpeta, "salida/Mapeos/Animales/ListaAnimalesMapeos.cs");
        // A response with subtypes maps each item by a type switch, and an item of no known
        // subtype throws InvalidOperationException.
        Assert.Contains("p_resultado.Select(x0 => x0 switch { IListaAnimales.Perro x1 => (ListaAnimalesOkRespuesta)new Perro { Ladra = x1.Ladra }, IListaAnimales.Gato x1 => (ListaAnimalesOkRespuesta)new Gato { Maulla = x1.Maulla }, _ => throw new InvalidOperationException() }).ToArray()", v_animales);
        Assert.Contains("ListaAnimalesOkXml(this ControllerBase p_controlador, IListaAnimales.ListaAnimalesRespuestaOk[] p_resultado)", v_animales);
    }

    [Fact]
    public void UnaRespuestaSinContenidoConCabecerasLasDevuelve()
    {
        // Adds an X-Traza header to the delete operation's response described as Borrada, which
        // has no body.
        var v_carpeta = Entorno.GeneraEjemploCambiado(p => p.Replace("description: Borrada\n", "description: Borrada\n          headers:\n            X-Traza:\n              schema:\n                type: string\n"));

        var v_mapeos = Entorno.Lee(v_carpeta, "salida/Mapeos/Mascotas/BorraMascotaMapeos.cs");
        // With a header, the mapping gains a Resultados parameter and sets the header before
        // returning the 204.
        Assert.Contains("BorraMascotaOkSinContenido(this ControllerBase p_controlador, IBorraMascota.Resultados p_resultado)\n        {\n            p_controlador.Response.Headers[\"X-Traza\"] = Convert.ToString(p_resultado.X_Traza);\n            return p_controlador.StatusCode(204);", v_mapeos);
    }

    [Fact]
    public void LosControladoresLlamanAlCasoDeUsoYASuMapeo()
    {
        var v_carpeta = Entorno.GeneraEjemplo(Entorno.Lee(Entorno.Ejemplo(), "apigen.config.json"));

        var v_controlador = Entorno.Lee(v_carpeta, "salida/Controladores/MascotasController.cs");
        // The controller file holds only the empty partial class with its summary, and each action
        // is in its own file under Acciones.
        Assert.Contains("/// Gestión de mascotas\n    /// </summary>\n    [ApiController]\n    public partial class MascotasController : ControllerBase\n    {\n    }\n", v_controlador);
        var v_lista = Entorno.Lee(v_carpeta, "salida/Controladores/Acciones/MascotasController.ListaMascotas.cs");
        Assert.Contains("namespace Tienda.Controladores\n{\n    public partial class MascotasController\n", v_lista);
        Assert.Contains("using Tienda.Mapeos.Mascotas;\nusing Tienda.Modelos;\nusing Tienda.Respuestas.Mascotas;\n", v_lista);
        Assert.Contains("[Route(\"/mascotas\", Name = \"listaMascotas\")]\n        [HttpGet]\n", v_lista);
        // The parameter limite has a default of 10 and comes last in the action, while the
        // use-case call below keeps the order estado, limite, x_Idioma.
        Assert.Contains("public async Task<IActionResult> ListaMascotas([FromServices] IListaMascotas p_casoDeUso, [FromQuery(Name = \"estado\")] ListaMascotasestadoParametro estado, [FromHeader(Name = \"X-Idioma\")] string x_Idioma, [FromQuery(Name = \"limite\")] int limite = 10)", v_lista);
        // The controller's enum is cast to the enum nested in the use-case interface.
        Assert.Contains("var v_resultado = await p_casoDeUso.ListaMascotas((IListaMascotas.estadoParametro)estado, limite, x_Idioma);\n            return this.ListaMascotasOk(v_resultado);", v_lista);
        var v_guarda = Entorno.Lee(v_carpeta, "salida/Controladores/Acciones/MascotasController.GuardaMascota.cs");
        // Several success results are dispatched by a type switch, each to its own mapping method.
        Assert.Contains("return v_resultado switch\n            {\n                IGuardaMascota.ResultadoOk v_r => this.GuardaMascotaOk(v_r),\n                IGuardaMascota.ResultadoCreado v_r => this.GuardaMascotaCreado(v_r),\n", v_guarda);
        var v_crea = Entorno.Lee(v_carpeta, "salida/Controladores/Acciones/MascotasController.CreaMascota.cs");
        Assert.Contains("[Authorize]\n", v_crea);
        Assert.Contains("[FromBody] [Required] CreaMascotaPeticion peticion)", v_crea);
        // The request model is copied into the use-case Peticion, and a null Dueno stays null
        // instead of being copied.
        Assert.Contains("await p_casoDeUso.CreaMascota(new ICreaMascota.Peticion { Nombre = peticion.Nombre, Edad = peticion.Edad, Dueno = (peticion.Dueno == null ? null : new ICreaMascota.PeticionDueno { Email = peticion.Dueno.Email }) });", v_crea);
        // An ErrorApi thrown by the use case is caught and turned into the 400 response.
        Assert.Contains("catch (ErrorApi v_error)\n            {\n                return this.CreaMascotaSolicitudIncorrecta(v_error);", v_crea);
        Assert.Contains("await p_casoDeUso.BorraMascota(id);\n            return this.BorraMascotaOkSinContenido();", Entorno.Lee(v_carpeta, "salida/Controladores/Acciones/MascotasController.BorraMascota.cs"));
    }

    [Fact]
    public void CadaFormatoDelCuerpoTieneSuPeticionYLosTextosSeEscapan()
    {
        // Makes three edits to the example. It adds an x-fecha extension with an unquoted date
        // next to the description that becomes the Mascotas controller summary. It puts a
        // description with quotes and a newline on the X-Total header schema. It adds an
        // application/xml body before the JSON body of the create operation.
        var v_carpeta = Entorno.GeneraEjemploCambiado(p => p
            .Replace("    description: Gestión de mascotas\n", "    description: Gestión de mascotas\n    x-fecha: 2024-01-15\n")
            .Replace("            X-Total:\n              schema:\n", "            X-Total:\n              schema:\n                description: \"Total \\\"real\\\"\\nsin filtro\"\n")
            .Replace("        content:\n          application/json:\n            schema:\n              type: object\n              required: [nombre]\n",
                "        content:\n          application/xml:\n            schema:\n              $ref: '#/components/schemas/Base'\n          application/json:\n            schema:\n              type: object\n              required: [nombre]\n"));

        var v_crea = Entorno.Lee(v_carpeta, "salida/CasosDeUso/Mascotas/ICreaMascota.cs");
        // Each request body format gets its own method, so the same signature appears exactly
        // twice.
        Assert.Equal(2, v_crea.Split("Task<ICreaMascota.Mascota> CreaMascota(ICreaMascota.Peticion peticion);").Length - 1);
        // The quotes and the newline of the description are escaped inside the C# string literal.
        Assert.Contains("[ProduceCabeceraDeRespuesta(StatusCodes.Status200OK, typeof(int), \"X-Total\", \"Total \\\"real\\\"\\nsin filtro\")]", Entorno.Lee(v_carpeta, "salida/Controladores/Acciones/MascotasController.ListaMascotas.cs"));
        // The unquoted YAML date comes through as date-time text.
        Assert.Contains("[ExtensionOpenApi(\"x-fecha\", \"2024-01-15T00:00:00\")]", Entorno.Lee(v_carpeta, "salida/Controladores/MascotasController.cs"));
    }

    [Fact]
    public void SinRutaDeAccionesLasAccionesVanEnElControlador()
    {
        // Switches to blocking calls and removes the rutaImplementacionesDeAcciones member. Both
        // Replace calls need the exact text of the example configuration, or the configuration
        // stays as it was.
        var v_configuracion = Entorno.Lee(Entorno.Ejemplo(), "apigen.config.json").Replace("\"asincrono\": true", "\"asincrono\": false").Replace(", \"rutaImplementacionesDeAcciones\": \"salida/Controladores/Acciones\"", "");
        var v_carpeta = Entorno.GeneraEjemplo(v_configuracion);

        Assert.False(Directory.Exists(Path.Combine(v_carpeta, "salida/Controladores/Acciones")));
        var v_controlador = Entorno.Lee(v_carpeta, "salida/Controladores/MascotasController.cs");
        Assert.Contains("public IActionResult ListaMascotas([FromServices] IListaMascotas p_casoDeUso,", v_controlador);
        Assert.Contains("var v_resultado = p_casoDeUso.ListaMascotas(", v_controlador);
        Assert.Contains("public IActionResult BorraMascota(", v_controlador);
        // With the actions in the controller file, their usings, such as the request models, are
        // written there too.
        Assert.Contains("using Tienda.Peticiones.Mascotas;\n", v_controlador);
    }
}
