using System.Diagnostics;

namespace Dalrazo.Apigen.Tests;

/// <summary>
/// Runs the built program in a folder of its own and prepares the example there.
/// </summary>
internal static class Entorno
{
    private static readonly string programa = Path.Combine(AppContext.BaseDirectory, "Dalrazo.Apigen.dll");

    public static string CarpetaNueva()
    {
        var v_carpeta = Path.Combine(Path.GetTempPath(), "apigen-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(v_carpeta);
        return v_carpeta;
    }

    /// <summary>
    /// Copies the project's example into a new folder, with the given configuration in place of
    /// its own when one is given.
    /// </summary>
    public static string Ejemplo(string? p_configuracion = null)
    {
        var v_origen = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(v_origen, "ejemplo", "api.yaml")))
            v_origen = Path.GetDirectoryName(v_origen)!;
        v_origen = Path.Combine(v_origen, "ejemplo");
        var v_carpeta = CarpetaNueva();
        foreach (var v_fichero in Directory.GetFiles(v_origen, "*.*", SearchOption.AllDirectories).Where(p => !p.Contains(Path.DirectorySeparatorChar + "salida" + Path.DirectorySeparatorChar)))
        {
            var v_destino = Path.Combine(v_carpeta, Path.GetRelativePath(v_origen, v_fichero));
            Directory.CreateDirectory(Path.GetDirectoryName(v_destino)!);
            File.Copy(v_fichero, v_destino);
        }
        if (p_configuracion != null)
            File.WriteAllText(Path.Combine(v_carpeta, "apigen.config.json"), p_configuracion);
        return v_carpeta;
    }

    public static (int Codigo, string Salida) Ejecuta(string p_carpeta, params string[] p_argumentos)
    {
        var v_inicio = new ProcessStartInfo("dotnet") { WorkingDirectory = p_carpeta, RedirectStandardOutput = true, RedirectStandardError = true };
        v_inicio.ArgumentList.Add(programa);
        foreach (var v_argumento in p_argumentos) v_inicio.ArgumentList.Add(v_argumento);
        using var v_proceso = Process.Start(v_inicio)!;
        var v_error = v_proceso.StandardError.ReadToEndAsync();
        var v_salida = v_proceso.StandardOutput.ReadToEnd();
        v_proceso.WaitForExit();
        return (v_proceso.ExitCode, v_salida + v_error.Result);
    }

    /// <summary>
    /// Runs the example with the given configuration and returns its folder.
    /// </summary>
    public static string GeneraEjemplo(string p_configuracion, params string[] p_argumentos)
    {
        var v_carpeta = Ejemplo(p_configuracion);
        var (v_codigo, v_salida) = Ejecuta(v_carpeta, new[] { "-i=api.yaml", "-c=apigen.config.json" }.Concat(p_argumentos).ToArray());
        Assert.True(v_codigo == 0, v_salida);
        return v_carpeta;
    }

    /// <summary>
    /// Runs the example with its api.yaml changed by p_cambio, and with the given configuration
    /// or its own, and returns its folder.
    /// </summary>
    public static string GeneraEjemploCambiado(Func<string, string> p_cambio, string? p_configuracion = null)
    {
        var v_carpeta = Ejemplo(p_configuracion);
        File.WriteAllText(Path.Combine(v_carpeta, "api.yaml"), p_cambio(Lee(v_carpeta, "api.yaml")));
        var (v_codigo, v_salida) = Ejecuta(v_carpeta, "-i=api.yaml", "-c=apigen.config.json");
        Assert.True(v_codigo == 0, v_salida);
        return v_carpeta;
    }

    public static string Lee(string p_carpeta, string p_fichero) => File.ReadAllText(Path.Combine(p_carpeta, p_fichero));
}
