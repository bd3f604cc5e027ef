/*
 * Runs the generator on the whole example and checks its C# output. Each written file must parse
 * with Roslyn, and the -op option must limit the files to one operation. Only the syntax is
 * checked; names and types are not resolved.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Dalrazo.Apigen.Tests;

public class EjemploCompletoTests
{
    [Fact]
    public void CadaFicheroEscritoEsCSharpValido()
    {
        var v_carpeta = Entorno.GeneraEjemplo(Entorno.Lee(Entorno.Ejemplo(), "apigen.config.json"));

        var v_ficheros = Directory.GetFiles(Path.Combine(v_carpeta, "salida"), "*.cs", SearchOption.AllDirectories);
        Assert.NotEmpty(v_ficheros);
        foreach (var v_fichero in v_ficheros)
        {
            var v_errores = CSharpSyntaxTree.ParseText(File.ReadAllText(v_fichero)).GetDiagnostics().Where(p => p.Severity == DiagnosticSeverity.Error);
            Assert.True(!v_errores.Any(), v_fichero + ": " + string.Join("\n", v_errores));
        }
    }

    [Fact]
    public void UnaOperacionEscribeSoloLosFicherosDeSuAccion()
    {
        // Extra arguments go after -i and -c, so -op=creaMascota selects that operation by its id.
        var v_carpeta = Entorno.GeneraEjemplo(Entorno.Lee(Entorno.Ejemplo(), "apigen.config.json"), "-op=creaMascota");

        var v_ficheros = Directory.GetFiles(Path.Combine(v_carpeta, "salida"), "*.cs", SearchOption.AllDirectories).Select(Path.GetFileName).ToArray();
        Assert.Contains("CreaMascotaPeticion.cs", v_ficheros);
        Assert.Contains("CreaMascotaRespuestaCreado.cs", v_ficheros);
        Assert.Contains("MascotasController.cs", v_ficheros);
        // Apart from the controller file, each written file must carry the action's name.
        Assert.All(v_ficheros.Where(p => p != "MascotasController.cs"), p => Assert.Contains("CreaMascota", p));
    }
}
