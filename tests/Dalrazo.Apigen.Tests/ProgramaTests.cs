/*
 * Checks the command line. Unknown or missing arguments print the errors and the usage and exit
 * with 1, and the Argumentos parser reports number errors before validation errors. A missing
 * input or referenced file ends with 1, while a missing configuration writes nothing and still
 * exits with 0.
 */
using Dalrazo.Apigen.LineaDeComandos;

namespace Dalrazo.Apigen.Tests;

public class ProgramaTests
{
    [Fact]
    public void UnArgumentoDesconocidoOAusenteMuestraElErrorYElUso()
    {
        var (v_codigo, v_salida) = Entorno.Ejecuta(Entorno.CarpetaNueva(), "-x=1");
        Assert.Equal(1, v_codigo);
        Assert.Contains("'x' no es un parámetro válido.", v_salida);
        Assert.Contains("'i' es obligatorio.", v_salida);
        Assert.Contains("-i=entrada.yaml [-c=apigen.config.json] [-op=operación]", v_salida);
        Assert.Contains("Fichero de entrada.", v_salida);
    }

    [Fact]
    public void LosNumerosSeCompruebanAntesQueSusValidaciones()
    {
        // The property names of the anonymous object become the parameter names, so n is read from
        // -n= and looked up as v_argumentos["n"].
        var v_definiciones = new
        {
            n = Argumentos.Int64(),
            p = Argumentos.Int().Valida(p => p > 0, "Debe ser positivo"),
            o = Argumentos.Int().Opcional().Valida(p => p > 0, "Debe ser positivo")
        };
        var v_argumentos = Argumentos.Crear(new[] { "-n=5000000000", "-p=3", "-o=4" }, v_definiciones);
        // 5000000000 is beyond the range of int, so it needs the Int64 definition.
        Assert.Equal(5000000000L, v_argumentos["n"]);
        Assert.Equal(4, v_argumentos["o"]);

        var v_error = Assert.Throws<ErrorArgumentosException>(() => Argumentos.Crear(new[] { "-n=1", "-p=abc", "-o=-1" }, v_definiciones));
        // For -p=abc the number check fails, so its validation does not run and p is then reported
        // as missing. Meanwhile -o=-1 parses and fails its validation. The messages come in that
        // order.
        Assert.Equal("'p' no es un valor numérico válido.\n'o' debe ser positivo. \n'p' es obligatorio.", v_error.Message);
    }

    [Fact]
    public void UnaEntradaOUnaReferenciaQueNoExisteTerminaConError()
    {
        var v_carpeta = Entorno.CarpetaNueva();
        var (v_codigo, v_salida) = Entorno.Ejecuta(v_carpeta, "-i=no.yaml");
        Assert.Equal(1, v_codigo);
        Assert.Contains("no.yaml", v_salida);

        // A valid input whose schema refers to a file that is not there.
        File.WriteAllText(Path.Combine(v_carpeta, "api.yaml"), "openapi: 3.0.1\ncomponents:\n  schemas:\n    A:\n      $ref: './falta.yaml'\n");
        (v_codigo, v_salida) = Entorno.Ejecuta(v_carpeta, "-i=api.yaml");
        Assert.Equal(1, v_codigo);
        Assert.Contains("falta.yaml", v_salida);
    }

    [Fact]
    public void SinConfiguracionNoEscribeNadaYSinCUsaLaDeLaCarpeta()
    {
        var v_carpeta = Entorno.Ejemplo();
        File.Delete(Path.Combine(v_carpeta, "apigen.config.json"));
        // A configuration file that does not exist is reported, but the run ends with 0 and writes
        // no salida folder.
        var (v_codigo, v_salida) = Entorno.Ejecuta(v_carpeta, "-i=api.yaml", "-c=nada.json");
        Assert.Equal(0, v_codigo);
        Assert.Contains("\"nada.json\" no existe.", v_salida);
        Assert.False(Directory.Exists(Path.Combine(v_carpeta, "salida")));

        (v_codigo, v_salida) = Entorno.Ejecuta(v_carpeta, "-i=api.yaml");
        // Without -c, the program looks for apigen.config.json in the working folder and says
        // which full path it will use.
        Assert.Contains("Se usará \"" + Path.Combine(v_carpeta, "apigen.config.json") + "\"", v_salida);
        Assert.Contains("\"./apigen.config.json\" no existe.", v_salida);

        File.WriteAllText(Path.Combine(v_carpeta, "apigen.config.json"), "{ \"descripcion\": { \"ruta\": \"salida/api.json\" } }");
        (v_codigo, v_salida) = Entorno.Ejecuta(v_carpeta, "-i=api.yaml");
        Assert.True(v_codigo == 0, v_salida);
        // An output path ending in .json gets the description written as JSON.
        Assert.Contains("\"openapi\": \"3.0", Entorno.Lee(v_carpeta, "salida/api.json"));
    }
}
