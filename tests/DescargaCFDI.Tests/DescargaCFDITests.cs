using System.Diagnostics;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace DescargaCFDI.Tests;

/// <summary>
/// The portal stand-in over one set of invoices, and a copy of the built program whose settings point at it.
/// </summary>
public sealed class Portal : IDisposable
{
    public const string Rfc = "AAA010101AAA", Password = "secreto";
    /// <summary>
    /// Five levels above the test output folder, which the stub and src build paths below are
    /// relative to.
    /// </summary>
    static readonly string Raiz = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    /// <summary>
    /// The output folder's parent, such as Debug or Release, so the stub and the program come from
    /// the same build configuration as the tests.
    /// </summary>
    static readonly string Configuracion = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;

    public readonly string Programa, Cfdis = Carpeta(), Pdf;
    /// <summary>
    /// Only the UUIDs inside the March 1-2 range that the tests request are recorded. The March 3
    /// invoices are written to disk but left out, so downloading them would break the equality
    /// checks.
    /// </summary>
    public readonly List<string> Emitidas = new(), Recibidas = new();
    readonly Process _stub;

    public Portal()
    {
        // Emitted: 16 in March 1-2 (two pages) and one on March 3. Received: one on each of March 1-3, the first with a PDF.
        for (int i = 0; i < 16; i++)
            Emitidas.Add(Cfdi($"2024-03-0{1 + i % 2}T{i:D2}:30:00", Rfc, "XAXX010101000"));
        Cfdi("2024-03-03T10:00:00", Rfc, "XAXX010101000");
        Recibidas.Add(Cfdi("2024-03-01T08:00:00", "BBB010101BBB", Rfc));
        Recibidas.Add(Cfdi("2024-03-02T23:00:00", "CCC010101CCC", Rfc));
        Cfdi("2024-03-03T08:00:00", "BBB010101BBB", Rfc);
        Pdf = Recibidas[0];
        // The stub offers a PDF only when a file with the XML's name and a .pdf extension exists
        // beside it.
        File.WriteAllText(Path.Combine(Cfdis, Pdf + ".pdf"), "%PDF-1.4");

        // Port 0 lets the system choose a free port, which is read and then released so the stub
        // can bind it.
        var escucha = new TcpListener(System.Net.IPAddress.Loopback, 0);
        escucha.Start();
        string url = $"http://127.0.0.1:{((System.Net.IPEndPoint)escucha.LocalEndpoint).Port}/";
        escucha.Stop();
        _stub = Process.Start("dotnet", new[] { Path.Combine(Raiz, "stubs/PortalSat/bin", Configuracion, "net10.0/PortalSat.dll"),
            "--urls", url, "--rfc", Rfc, "--password", Password, "--cfdis", Cfdis, "--Logging:LogLevel:Default=Warning" });

        Programa = Carpeta();
        foreach (string archivo in Directory.GetFiles(Path.Combine(Raiz, "src/bin", Configuracion, "net48")))
            File.Copy(archivo, Path.Combine(Programa, Path.GetFileName(archivo)));
        string settings = Path.Combine(Programa, "DescargaCFDI.exe.config");
        File.WriteAllText(settings, Regex.Replace(File.ReadAllText(settings), "https://[^/]+/", url));
        Programa = Path.Combine(Programa, "DescargaCFDI.exe");

        // Up to 100 refused connections, 300 ms apart, are retried. The next SocketException
        // escapes and fails the fixture.
        for (int i = 0; ; i++)
        {
            try { using var cliente = new TcpClient("127.0.0.1", new Uri(url).Port); break; }
            catch (SocketException) when (i < 100) { Thread.Sleep(300); }
        }
    }

    /// <summary>
    /// Each call creates a new uniquely named temporary folder, so runs and tests never share
    /// working or download folders.
    /// </summary>
    public static string Carpeta() => Directory.CreateTempSubdirectory("descargacfdi").FullName;

    string Cfdi(string fecha, string emisor, string receptor)
    {
        string uuid = Guid.NewGuid().ToString().ToUpperInvariant();
        // The file name is the UUID, which the tests use as the expected download name.
        File.WriteAllText(Path.Combine(Cfdis, uuid + ".xml"), $"""
            <?xml version="1.0" encoding="utf-8"?>
            <cfdi:Comprobante xmlns:cfdi="http://www.sat.gob.mx/cfd/4" xmlns:tfd="http://www.sat.gob.mx/TimbreFiscalDigital" Version="4.0" Fecha="{fecha}">
              <cfdi:Emisor Rfc="{emisor}"/>
              <cfdi:Receptor Rfc="{receptor}"/>
              <cfdi:Complemento><tfd:TimbreFiscalDigital Version="1.1" UUID="{uuid}"/></cfdi:Complemento>
            </cfdi:Comprobante>
            """);
        return uuid;
    }

    /// <summary>
    /// Kills the whole tree started by dotnet, not only the host process.
    /// </summary>
    public void Dispose() => _stub.Kill(true);
}

/// <summary>
/// Runs the built program with mono, as a user starts it, inside the desktop that the README's command gives.
/// </summary>
public class DescargaCFDITests : IClassFixture<Portal>
{
    readonly Portal _portal;

    public DescargaCFDITests(Portal portal) => _portal = portal;

    /// <summary>Runs the program in a new working folder, with config.txt there as its argument unless no lines are given.</summary>
    string Ejecutar(params string[] config)
    {
        string trabajo = Portal.Carpeta();
        var inicio = new ProcessStartInfo("mono") { WorkingDirectory = trabajo };
        inicio.ArgumentList.Add(_portal.Programa);
        // With no lines the program is started with no argument at all, which the first test
        // relies on.
        if (config.Length > 0)
        {
            File.WriteAllLines(Path.Combine(trabajo, "config.txt"), config);
            inicio.ArgumentList.Add("config.txt");
        }
        using var programa = Process.Start(inicio)!;
        // A run longer than five minutes fails the test, and the working folder is returned so its
        // log can be read.
        Assert.True(programa.WaitForExit(300_000), "the program did not end by itself");
        return trabajo;
    }

    static string[] Config(string tipo, string inicio, string fin, string descargas, string password = Portal.Password) =>
        new[] { Portal.Rfc, password, tipo, inicio, fin, descargas, "descarga.log" };

    static string Log(string trabajo, string nombre = "descarga.log") => File.ReadAllText(Path.Combine(trabajo, nombre));

    static string[] Archivos(string carpeta) => Directory.GetFiles(carpeta).Select(Path.GetFileName).Order().ToArray()!;

    [Fact]
    public void ConfiguracionIncorrectaSeReportaEnElLog()
    {
        string descargas = Portal.Carpeta();
        // With no usable configuration the program logs to log.txt rather than to the configured
        // descarga.log.
        Assert.Contains("No existe el archvio de configuración", Log(Ejecutar(), "log.txt"));
        Assert.Contains("El archivo de configuración no tiene todos los parámetros", Log(Ejecutar(Portal.Rfc, Portal.Password), "log.txt"));
        Assert.Contains("El archivo de configuración no tiene una fecha de inicio correcta",
            Log(Ejecutar(Config("emitidas", "mañana", "02/03/2024", descargas))));
        Assert.Contains("La fecha de inicio es mayor a la fecha final", Log(Ejecutar(Config("emitidas", "03/03/2024", "02/03/2024", descargas))));
        Assert.Contains("La carpeta para descargar archivos no existe",
            Log(Ejecutar(Config("emitidas", "01/03/2024", "02/03/2024", Path.Combine(descargas, "no-existe")))));
    }

    [Fact]
    public void LoginConPasswordIncorrectoTerminaYConElCorrectoLlegaALaBusqueda()
    {
        string descargas = Portal.Carpeta();
        // A wrong password must stop the program at the stub's login error, before logging in or
        // downloading anything.
        string log = Log(Ejecutar(Config("emitidas", "01/03/2024", "02/03/2024", descargas, "otro")));
        Assert.Contains("El RFC o la contraseña son incorrectos.", log);
        Assert.DoesNotContain("Login Descarga de CFDIS", log);
        Assert.Empty(Archivos(descargas));

        // No invoice falls on 01/01/2024, so the search is reached without errors and without
        // downloads.
        log = Log(Ejecutar(Config("emitidas", "01/01/2024", "01/01/2024", descargas)));
        Assert.Contains("Descargar: ", log);
        Assert.DoesNotContain("ERROR", log);
        Assert.Empty(Archivos(descargas));
    }

    [Fact]
    public void EmitidasDescargaTodasLasDelRango()
    {
        string descargas = Portal.Carpeta();
        Ejecutar(Config("emitidas", "01/03/2024", "02/03/2024", descargas));
        // Sixteen emitted invoices fill two stub pages of 15, so all of them appear only if the
        // program pages through the results.
        Assert.Equal(_portal.Emitidas.Select(uuid => uuid + ".xml").Order(), Archivos(descargas));
    }

    [Fact]
    public void RecibidasDescargaCadaDiaSusXmlYPdf()
    {
        string descargas = Portal.Carpeta();
        string log = Log(Ejecutar(Config("recibidas", "01/03/2024", "02/03/2024", descargas)));
        // Only the first received invoice has a PDF, so the expected files are two XMLs and one
        // PDF, each named in a Descargando: log line.
        var esperados = _portal.Recibidas.Select(uuid => uuid + ".xml").Append(_portal.Pdf + ".pdf").Order().ToArray();
        Assert.Equal(esperados, Archivos(descargas));
        Assert.All(esperados, archivo => Assert.Contains("Descargando:" + archivo, log));
    }
}
