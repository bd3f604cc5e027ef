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
        File.WriteAllText(Path.Combine(v_carpeta, "esquemas", "externo.yaml"), "type: object\nproperties:\n  vecino:\n    $ref: './vecino.yaml'\n");
        File.WriteAllText(Path.Combine(v_carpeta, "esquemas", "vecino.yaml"), "type: string\nformat: email\n");

        var v_yaml = Empaquetador.Empaqueta(Path.Combine(v_carpeta, "api.yaml"));

        Assert.DoesNotContain("$ref", v_yaml);
        Assert.Contains("vecino:\n", v_yaml);
        Assert.Contains("format: email", v_yaml);
        // The internal pointer is replaced by the schema it names.
        Assert.Equal(2, v_yaml.Split("marca:").Length - 1);
    }
}
