/*
 * Runs the generator with only a descripcion output and parses the written YAML with
 * Microsoft.OpenApi, checking that it reads without errors.
 */
using Microsoft.OpenApi.Readers;

namespace Dalrazo.Apigen.Tests;

public class DescripcionTests
{
    [Fact]
    public void ElEjemploEscribeElDocumentoUnido()
    {
        var v_carpeta = Entorno.GeneraEjemplo("{ \"descripcion\": { \"ruta\": \"salida/openapi.yaml\" } }");

        // Only the one description file is written under salida.
        Assert.Single(Directory.GetFiles(Path.Combine(v_carpeta, "salida"), "*", SearchOption.AllDirectories));
        var v_documento = new OpenApiStringReader().Read(Entorno.Lee(v_carpeta, "salida/openapi.yaml"), out var v_diagnostico);
        Assert.Empty(v_diagnostico.Errors);
        var v_mascota = v_documento.Components.Schemas["Mascota"];
        // The schema carries its name in the x-apigen-nombre extension.
        Assert.Equal("Mascota", ((Microsoft.OpenApi.Any.OpenApiString)v_mascota.Extensions["x-apigen-nombre"]).Value);
        Assert.Contains("estado", v_mascota.Properties.Keys);
        // The list response's items are written inline as an object schema.
        Assert.Equal("object", v_documento.Paths["/mascotas"].Operations[Microsoft.OpenApi.Models.OperationType.Get].Responses["200"].Content["application/json"].Schema.Items.Type);
    }
}
