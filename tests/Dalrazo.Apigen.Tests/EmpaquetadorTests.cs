/*
 * Checks the merging of an OpenAPI document with its references. Empaqueta is called directly to
 * resolve a chain of external files and internal pointers into YAML with no $ref left. The program
 * is then run to show that a cycle of references ends with the pointer kept as $ref.
 */
namespace Dalrazo.Apigen.Tests;

public class EmpaquetadorTests
{
    [Fact]
    public void UneLasReferenciasExternasEnCadenaYLasInternas()
    {
        var v_carpeta = Entorno.CarpetaNueva();
        Directory.CreateDirectory(Path.Combine(v_carpeta, "esquemas"));
        File.WriteAllText(Path.Combine(v_carpeta, "api.yaml"),
            "openapi: 3.0.1\npaths:\n  /a:\n    get:\n      responses:\n        '200':\n          content:\n            application/json:\n              schema:\n                $ref: '#/components/schemas/Local'\n" +
            "components:\n  schemas:\n    Externo:\n      $ref: './esquemas/externo.yaml'\n    Local:\n      type: object\n      properties:\n        marca: {type: boolean}\n");
        // The ./vecino.yaml in externo.yaml is resolved from the folder of externo.yaml, so the
        // chain reaches esquemas/vecino.yaml.
        File.WriteAllText(Path.Combine(v_carpeta, "esquemas", "externo.yaml"), "type: object\nproperties:\n  vecino:\n    $ref: './vecino.yaml'\n");
        File.WriteAllText(Path.Combine(v_carpeta, "esquemas", "vecino.yaml"), "type: string\nformat: email\n");

        var v_yaml = Empaquetador.Empaqueta(Path.Combine(v_carpeta, "api.yaml"));

        Assert.DoesNotContain("$ref", v_yaml);
        Assert.Contains("vecino:\n", v_yaml);
        Assert.Contains("format: email", v_yaml);
        // The internal pointer is replaced by the schema it names.
        Assert.Equal(2, v_yaml.Split("marca:").Length - 1);
    }

    [Fact]
    public void UnCicloDeReferenciasQuedaComoReferencia()
    {
        var v_carpeta = Entorno.CarpetaNueva();
        Directory.CreateDirectory(Path.Combine(v_carpeta, "esquemas"));
        // Nodo points to itself internally, a.yaml and b.yaml point to each other, and b.yaml
        // points back to the root document.
        File.WriteAllText(Path.Combine(v_carpeta, "api.yaml"), "openapi: 3.0.1\ninfo: {title: t, version: '1'}\npaths: {}\ncomponents:\n  schemas:\n" +
            "    Nodo:\n      type: object\n      properties:\n        hijo:\n          $ref: '#/components/schemas/Nodo'\n    A:\n      $ref: './esquemas/a.yaml'\n");
        File.WriteAllText(Path.Combine(v_carpeta, "esquemas", "a.yaml"), "type: object\nproperties:\n  b:\n    $ref: './b.yaml'\n");
        File.WriteAllText(Path.Combine(v_carpeta, "esquemas", "b.yaml"), "type: object\nproperties:\n  a:\n    $ref: './a.yaml'\n  raiz:\n    $ref: '../api.yaml'\n");
        File.WriteAllText(Path.Combine(v_carpeta, "apigen.config.json"), "{ \"descripcion\": { \"ruta\": \"salida/api.yaml\" } }");

        // Run as a process: without the cycle check the merge overflows the stack.
        var (v_codigo, v_salida) = Entorno.Ejecuta(v_carpeta, "-i=api.yaml");
        Assert.True(v_codigo == 0, v_salida);
        var v_yaml = Entorno.Lee(v_carpeta, "salida/api.yaml");
        // The internal self reference is kept as written.
        Assert.Contains("hijo:\n          $ref: '#/components/schemas/Nodo'", v_yaml);
        // A reference that closes a cycle stays as $ref, written with the full path of the file it
        // names.
        Assert.Contains("a:\n              $ref: " + Path.Combine(v_carpeta, "esquemas", "a.yaml") + "\n", v_yaml);
        Assert.Contains("raiz:\n              $ref: " + Path.Combine(v_carpeta, "api.yaml"), v_yaml);
    }
}
