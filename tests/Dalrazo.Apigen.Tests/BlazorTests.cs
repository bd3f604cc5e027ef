/*
 * Runs the generator on the example with a configuration that has use-case interfaces and a
 * repositoriosBlazor section, then reads the written files as text and checks exact fragments of
 * them. The Blazor interface only extends the use-case interface. The server implementation
 * forwards each call to an injected use case, and the WebAssembly implementation turns each call
 * into an HttpClient request. A second run with asincrono false checks the blocking form.
 */
namespace Dalrazo.Apigen.Tests;

public class BlazorTests
{
    /// <summary>
    /// Builds the JSON configuration. p_seccion is spliced unchanged after the interfaz member of
    /// repositoriosBlazor, so it must be whole JSON members with no leading comma; for example
    /// "\"implementacionServer\": null" gives { "interfaz": {...}, "implementacionServer": null }.
    /// </summary>
    private static string Configuracion(bool p_asincrono, string p_seccion) =>
        "{ \"asincrono\": " + (p_asincrono ? "true" : "false") + ", \"casosDeUso\": { \"interfaz\": { \"espacioDeNombres\": \"Tienda.CasosDeUso.{Controlador}\", \"ruta\": \"salida/CasosDeUso\" } }, " +
        "\"repositoriosBlazor\": { \"interfaz\": { \"espacioDeNombres\": \"Tienda.Blazor.{Controlador}\", \"ruta\": \"salida/Blazor\" }, " + p_seccion + " } }";

    [Fact]
    public void LaInterfazExtiendeLaDelCasoDeUso()
    {
        var v_carpeta = Entorno.GeneraEjemplo(Configuracion(true, "\"implementacionServer\": null"));

        var v_interfaz = Entorno.Lee(v_carpeta, "salida/Blazor/IListaMascotas.cs");
        Assert.Contains("namespace Tienda.Blazor.Mascotas\n", v_interfaz);
        // The base list names the use-case interface by its full name, so the file needs no using
        // of the Tienda namespaces.
        Assert.DoesNotContain("using Tienda.", v_interfaz);
        Assert.Contains("public interface IListaMascotas : Tienda.CasosDeUso.Mascotas.IListaMascotas\n    {\n    }\n", v_interfaz);
    }

    [Fact]
    public void LaImplementacionServerLlamaAlCasoDeUso()
    {
        // The "{0}" in the implementation namespace becomes the controller name, so
        // "Tienda.Blazor.Server.{0}" yields Tienda.Blazor.Server.Mascotas, as checked below.
        var v_carpeta = Entorno.GeneraEjemplo(Configuracion(true, "\"implementacionServer\": { \"espacioDeNombres\": \"Tienda.Blazor.Server.{0}\", \"ruta\": \"salida/Server\" }"));

        var v_servidor = Entorno.Lee(v_carpeta, "salida/Server/ListaMascotas.cs");
        Assert.Contains("using Tienda.CasosDeUso.Mascotas;\n\nnamespace Tienda.Blazor.Server.Mascotas\n", v_servidor);
        Assert.Contains("public class ListaMascotas : Tienda.Blazor.Mascotas.IListaMascotas\n", v_servidor);
        Assert.Contains("public ListaMascotas(IListaMascotas p_casoDeUso) => casoDeUso = p_casoDeUso;", v_servidor);
        // Inside the class, IListaMascotas resolves through the using to the use-case interface,
        // and the call passes the arguments through in the same order.
        Assert.Contains("\n        Task<IListaMascotas.Resultados> IListaMascotas.ListaMascotas(IListaMascotas.estadoParametro estado, int limite, string x_Idioma) => casoDeUso.ListaMascotas(estado, limite, x_Idioma);", v_servidor);
    }

    [Fact]
    public void LaImplementacionWasmLlamaALaApi()
    {
        const string v_wasm = "\"implementacionWasm\": { \"espacioDeNombres\": \"Tienda.Blazor.Wasm.{0}\", \"ruta\": \"salida/Wasm\" }";
        var v_carpeta = Entorno.GeneraEjemplo(Configuracion(true, v_wasm));

        var v_borra = Entorno.Lee(v_carpeta, "salida/Wasm/BorraMascota.cs");
        Assert.Contains("using System.Net.Http;\nusing System.Net.Http.Json;\nusing Tienda.CasosDeUso.Mascotas;\n", v_borra);
        Assert.Contains("public BorraMascota(HttpClient p_cliente) => cliente = p_cliente;", v_borra);
        // The path parameter is converted to text and escaped into the URL. A failing status
        // throws from EnsureSuccessStatusCode, and no body is read.
        Assert.Contains("\n        async Task IBorraMascota.BorraMascota(long id)\n        {\n            var v_url = $\"/mascotas/{Uri.EscapeDataString(Convert.ToString(id)!)}\";\n            using var v_peticion = new HttpRequestMessage(HttpMethod.Delete, v_url);\n            using var v_respuesta = (await cliente.SendAsync(v_peticion));\n            v_respuesta.EnsureSuccessStatusCode();\n        }", v_borra);
        var v_lista = Entorno.Lee(v_carpeta, "salida/Wasm/ListaMascotas.cs");
        Assert.Contains("v_consulta.Add(\"limite=\" + Uri.EscapeDataString(Convert.ToString(limite)!));", v_lista);
        // Query parameters are gathered in a list, and the "?" is added only when at least one was
        // set.
        Assert.Contains("if (v_consulta.Count > 0) v_url += \"?\" + string.Join(\"&\", v_consulta);", v_lista);
        Assert.Contains("if (x_Idioma != null) v_peticion.Headers.Add(\"X-Idioma\", Convert.ToString(x_Idioma)!);", v_lista);
        // The JSON body fills Resultado, and the X-Total header, parsed as int, fills X_Total.
        Assert.Contains("return new IListaMascotas.Resultados { Resultado = (await v_respuesta.Content.ReadFromJsonAsync<IListaMascotas.Resultados.Mascota[]>())!, X_Total = int.Parse(v_respuesta.Headers.GetValues(\"X-Total\").First()) };", v_lista);
        var v_guarda = Entorno.Lee(v_carpeta, "salida/Wasm/GuardaMascota.cs");
        Assert.Contains("v_peticion.Content = JsonContent.Create(peticion);", v_guarda);
        Assert.Contains("return (int)v_respuesta.StatusCode switch\n            {\n                200 => (IGuardaMascota.Resultado)new IGuardaMascota.ResultadoOk { Resultado = ", v_guarda);
        Assert.Contains("201 => (IGuardaMascota.Resultado)new IGuardaMascota.ResultadoCreado { Resultado = (await v_respuesta.Content.ReadFromJsonAsync<IGuardaMascota.ResultadoCreado.Mascota>())!, Location = v_respuesta.Headers.GetValues(\"Location\").First() },", v_guarda);

        // A second run with asincrono false goes into a fresh copy, where calls block on
        // GetAwaiter().GetResult() and methods return plain types.
        v_carpeta = Entorno.GeneraEjemplo(Configuracion(false, v_wasm));
        var v_dame = Entorno.Lee(v_carpeta, "salida/Wasm/DameMascota.cs");
        Assert.Contains("\n        IDameMascota.Mascota IDameMascota.DameMascota(long id)\n", v_dame);
        Assert.Contains("using var v_respuesta = cliente.SendAsync(v_peticion).GetAwaiter().GetResult();", v_dame);
        Assert.Contains("return v_respuesta.Content.ReadFromJsonAsync<IDameMascota.Mascota>().GetAwaiter().GetResult()!;", v_dame);
    }
}
