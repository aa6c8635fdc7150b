// Stand-in of the tax authority's CFDI portal, for running DescargaCFDI where the real one can't be
// reached: login, the search of emitted and received invoices and their downloads, at the portal's own
// paths, serving the CFDI files of one folder (--cfdis) to one taxpayer (--rfc, --password).
using System.Globalization;
using System.Xml.Linq;

var app = WebApplication.Create(args);
string rfc = app.Configuration["rfc"], password = app.Configuration["password"];
var cfdis = Directory.GetFiles(Path.GetFullPath(app.Configuration["cfdis"]), "*.xml").Select(Cfdi.Leer).ToList();
string sesion = Guid.NewGuid().ToString("N");
const string Boton = "<input type='submit' name='ctl00$MainContent$BtnBusqueda' value='Buscar CFDI'>";
const string Guion = @"<script>
var actual = 1;
function muestra(p) {
  var filas = document.getElementById('ctl00_MainContent_tblResult').rows;
  if (p < 1 || p > Math.ceil((filas.length - 1) / 15)) return;
  actual = p;
  for (var i = 1; i < filas.length; i++) filas[i].style.display = Math.ceil(i / 15) == p ? '' : 'none';
}
function AccionCfdi(url, accion) { location.href = '/' + url; return false; }
function recuperaRepresentacionImpresa(datos) { window.open('/RepresentacionImpresa.aspx?Datos=' + datos); }
</script>";

IResult Pagina(string cuerpo) => Results.Content("<!DOCTYPE html><html><head><meta charset='utf-8'>" + Guion
    + "</head><body><form method='post'>" + cuerpo + "</form></body></html>", "text/html");
string Radio(string id, string grupo) =>
    $"<input type='radio' id='ctl00_MainContent_{id}' name='ctl00$MainContent${grupo}' value='{id}'><label>{id}</label>";
string Lista(string id, int desde, int cuantos, string formato) => $"<select id='{id}' name='{id}'>"
    + string.Concat(Enumerable.Range(desde, cuantos).Select(v => $"<option>{v.ToString(formato)}</option>")) + "</select>";
string Login(string error) => error + "<input name='Ecom_User_ID'><input type='password' name='Ecom_Password'>"
    + "<input type='submit' name='loginButton2' value='Enviar'>";
string Fecha(string cual) =>
    $"<input id='ctl00_MainContent_CldFecha{cual}_Calendario_text' name='ctl00$MainContent$CldFecha{cual}$Calendario_text' disabled>";
string Emisor() => Radio("RdoFolioFiscal", "Filtro") + Radio("RdoFechas", "Filtro")
    + "<input id='ctl00_MainContent_TxtUUID' name='ctl00$MainContent$TxtUUID'>" + Fecha("Inicial2") + Fecha("Final2") + Boton;
string Receptor() => Radio("RdoFolioFiscal", "Filtro") + Radio("RdoFechas", "Filtro")
    + "<input id='ctl00_MainContent_TxtRfcReceptor' name='ctl00$MainContent$TxtRfcReceptor'>"
    + Lista("DdlAnio", 2011, DateTime.Today.Year - 2010, "D4") + Lista("ctl00_MainContent_CldFecha_DdlMes", 1, 12, "D2")
    + Lista("ctl00_MainContent_CldFecha_DdlDia", 1, 31, "D2") + string.Concat(new[] { "Hora", "Minuto", "Segundo", "HoraFin", "MinutoFin", "SegundoFin" }
        .Select(d => Lista("ctl00_MainContent_CldFecha_Ddl" + d, 0, d.StartsWith("Hora") ? 24 : 60, "D2"))) + Boton;

// All rows are in the table, 15 shown at a time; the pager's items show a page by script.
string Resultados(IEnumerable<Cfdi> encontrados)
{
    var filas = encontrados.OrderBy(x => x.Fecha).Select((x, i) => $"<tr{(i >= 15 ? " style='display:none'" : "")}><td>"
        + $"<span id='BtnDescarga' onclick=\"return AccionCfdi('RecuperaCfdi.aspx?Datos={x.Uuid}','Recuperacion');\">XML</span>"
        + (x.Pdf ? $"<span id='BtnRI' onclick=\"recuperaRepresentacionImpresa('{x.Uuid}');\">PDF</span>" : "")
        + $"</td><td>{x.Uuid}</td><td>{x.Emisor}</td><td>{x.Receptor}</td><td>{x.Fecha:s}</td></tr>").ToList();
    int paginas = (filas.Count + 14) / 15;
    string pager = paginas == 0 ? "" : "<li onclick='muestra(actual - 1)'>«</li>"
        + string.Concat(Enumerable.Range(1, paginas).Select(p => $"<li onclick='muestra({p})'>{p}</li>")) + "<li onclick='muestra(actual + 1)'>»</li>";
    return "<table id='ctl00_MainContent_tblResult'><tr><th></th><th>Folio Fiscal</th><th>RFC Emisor</th><th>RFC Receptor</th><th>Fecha</th></tr>"
        + string.Concat(filas) + $"</table><ul id='ctl00_MainContent_pageNavPosition'>{pager}</ul>";
}

DateTime? Leer(string texto, string formato) =>
    DateTime.TryParseExact(texto, formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out var fecha) ? fecha : null;

IResult Descarga(string datos, string extension, string tipo)
{
    var cfdi = cfdis.FirstOrDefault(x => x.Uuid == datos && (x.Emisor == rfc || x.Receptor == rfc));
    string ruta = cfdi == null ? null : Path.ChangeExtension(cfdi.Ruta, extension);
    return File.Exists(ruta) ? Results.File(ruta, tipo, cfdi.Uuid + extension) : Results.NotFound();
}

app.Use(async (c, siguiente) =>
{
    if (c.Request.Path.StartsWithSegments("/nidp") || c.Request.Cookies["sesion"] == sesion) await siguiente(c);
    else c.Response.Redirect("/nidp/app/login");
});

app.MapGet("/nidp/app/login", () => Pagina(Login("")));
app.MapPost("/nidp/app/login", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    if (f["Ecom_User_ID"] != rfc || f["Ecom_Password"] != password)
        return Pagina(Login("<p class='instructions'>El RFC o la contraseña son incorrectos.</p>"));
    c.Response.Cookies.Append("sesion", sesion);
    return Results.Redirect("/");
});

app.MapGet("/", () => Pagina(Radio("RdoTipoBusquedaEmisor", "TipoBusqueda") + Radio("RdoTipoBusquedaReceptor", "TipoBusqueda") + Boton));
app.MapPost("/", async (HttpContext c) =>
{
    string tipo = (await c.Request.ReadFormAsync())["ctl00$MainContent$TipoBusqueda"];
    return Results.Redirect(tipo == "RdoTipoBusquedaEmisor" ? "/ConsultaEmisor.aspx" : tipo == "RdoTipoBusquedaReceptor" ? "/ConsultaReceptor.aspx" : "/");
});

app.MapGet("/ConsultaEmisor.aspx", () => Pagina(Emisor()));
app.MapPost("/ConsultaEmisor.aspx", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    var desde = Leer(f["ctl00$MainContent$CldFechaInicial2$Calendario_text"], "dd/MM/yyyy");
    var hasta = Leer(f["ctl00$MainContent$CldFechaFinal2$Calendario_text"], "dd/MM/yyyy")?.AddDays(1);
    return Pagina(Emisor() + Resultados(cfdis.Where(x => x.Emisor == rfc && x.Fecha >= desde && x.Fecha < hasta)));
});

app.MapGet("/ConsultaReceptor.aspx", () => Pagina(Receptor()));
app.MapPost("/ConsultaReceptor.aspx", async (HttpContext c) =>
{
    var f = await c.Request.ReadFormAsync();
    string Campo(string d) => f["ctl00_MainContent_CldFecha_Ddl" + d];
    string dia = $"{f["DdlAnio"]}-{Campo("Mes")}-{Campo("Dia")} ";
    var desde = Leer(dia + $"{Campo("Hora")}:{Campo("Minuto")}:{Campo("Segundo")}", "yyyy-MM-dd HH:mm:ss");
    var hasta = Leer(dia + $"{Campo("HoraFin")}:{Campo("MinutoFin")}:{Campo("SegundoFin")}", "yyyy-MM-dd HH:mm:ss");
    return Pagina(Receptor() + Resultados(cfdis.Where(x => x.Receptor == rfc && x.Fecha >= desde && x.Fecha <= hasta)));
});

app.MapGet("/RecuperaCfdi.aspx", (string Datos) => Descarga(Datos, ".xml", "text/xml"));
app.MapGet("/RepresentacionImpresa.aspx", (string Datos) => Descarga(Datos, ".pdf", "application/pdf"));

app.Run();

record Cfdi(string Ruta, DateTime Fecha, string Emisor, string Receptor, string Uuid, bool Pdf)
{
    // Reads the Comprobante's Fecha, the Emisor's and Receptor's Rfc and the TimbreFiscalDigital's UUID.
    public static Cfdi Leer(string ruta)
    {
        var xml = XDocument.Load(ruta).Root;
        string Atributo(string elemento, string nombre) =>
            xml.DescendantsAndSelf().First(e => e.Name.LocalName == elemento).Attribute(nombre).Value;
        return new Cfdi(ruta, DateTime.Parse(Atributo("Comprobante", "Fecha"), CultureInfo.InvariantCulture), Atributo("Emisor", "Rfc"),
            Atributo("Receptor", "Rfc"), Atributo("TimbreFiscalDigital", "UUID"), File.Exists(Path.ChangeExtension(ruta, ".pdf")));
    }
}
