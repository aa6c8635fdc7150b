/*
 * Runs the whole download job when the form loads. It reads a seven-line configuration file,
 * strips quotes, and checks the dates and the download folder. It then logs in through LoginPasos
 * and drives the portal pages with ConsultaPasos and DescargaPasos. The third line picks between
 * two flows: the emitted flow runs one date-range search and download, and the received flow runs
 * one search and download per day from start to end. Steps are logged through the shared
 * ArchivoLog, whose file name comes from the seventh line. Validation failures go through
 * AgregaError, which logs, closes the browser driver and closes the form.
 */
using DescargaCFDI.Paginas.Login;
using DescargaCFDI.Paginas.PortalCfdi;
using Solmemex;
using System;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Windows.Forms;



namespace DescargaCFDI
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Configuration lines in order: user, password, type, start date, end date, download
        /// folder and log file name. Filled in Form1_Load and cleaned of double quotes in place.
        /// </summary>
        private String[] configuracion;
        private ArchivoLog log = new ArchivoLog();
        /// <summary>
        /// Holds the browser session. Its Driver is handed to the portal pages after login, and
        /// CerrarWebDriver is called on the error and end paths.
        /// </summary>
        private LoginPasos login = new LoginPasos();

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {

            // The es-MX culture set here governs the DateTime.TryParse calls below, so
            // configuration dates are read in that culture's day-first order. It also shapes the
            // ToShortDateString and ToLongDateString text written to the log.
            CultureInfo es = new CultureInfo("es-MX");
            Thread.CurrentThread.CurrentUICulture = es;
            Thread.CurrentThread.CurrentCulture = es;

            String[] param = Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the executable path at index 0, so a length of 2 means
            // exactly one argument, taken as the configuration path. With no argument or several,
            // config.txt in the working directory is used if it exists.
            if (param.Length != 2)
            {
                if (File.Exists("config.txt"))
                    param = new string[] { "", "config.txt" };
                else
                {
                    String mensajeError = "No existe el archvio de configuración";
                    AgregaError(mensajeError);
                    return;
                }
            }
            else
            {
                if( param.Length == 2)
                {

                }
                else
                {
                    param = new string[] { "", "config.txt" };

                }
            }

            // Reached with either the argument path or config.txt; for a supplied argument this is
            // the first existence check.
            if (!File.Exists(param[1]) )
            {
                String mensajeError = "El archivo de configuración no existe";
                AgregaError(mensajeError);
                return;
            }

            configuracion = File.ReadAllLines(param[1]);


            // Only the first seven lines are used; extra lines are ignored, and fewer stop the
            // run.
            if (configuracion.Length < 7)
            {
                String mensajeError = "El archivo de configuración no tiene todos los parámetros";
                AgregaError(mensajeError);
                return;
            }
            // Removes every double quote from each line in place, so a line written as "abc" is
            // read as abc. The variable i is reused later as the day counter.
            int i = 0;
            foreach (string s in configuracion)
            {
                configuracion[i++] = s.Replace("\"", "");
            }

            // Assigned before the date and folder checks, each of which may call AgregaError.
            log.NombreArchivo = configuracion[6];
            String usuario = configuracion[0];
            String pass = configuracion[1];
            String tipo = configuracion[2];
            DateTime fechaInicio;
            DateTime fechaFin;
            if (!DateTime.TryParse(configuracion[3], out fechaInicio))
            {

                String mensajeError = "El archivo de configuración no tiene una fecha de inicio correcta";
                AgregaError(mensajeError);
                return;

            }

            if (!DateTime.TryParse(configuracion[4], out fechaFin))
            {
                String mensajeError = "El archivo de configuración no tiene una fecha de fin correcta";
                AgregaError(mensajeError);
                return;
            }
            String carpeta = configuracion[5];
            // The same folder is passed to IrAlLogin below.
            if (!Directory.Exists(carpeta))
            {
                String mensajeError = "La carpeta para descargar archivos no existe";
                AgregaError(mensajeError);
                return;
            }

            // Equal dates are accepted and give a single day. On this error the method simply
            // ends, because nothing follows the else.
            if (fechaInicio > fechaFin)
            {
                String mensajeError = "La fecha de inicio es mayor a la fecha final";
                this.AgregaError(mensajeError);
            }
            else
            {

                // The login steps run in this order. Any non-empty string returned by
                // IniciarSesion is treated as an error message and ends the run.
                try
                {
                    log.AgregaLog("Ir al login", true);

                    login.IrAlLogin(carpeta);
                    log.AgregaLog("Teclear usuario", true);

                    login.TeclearUsuario(usuario);
                    log.AgregaLog("Teclear password", true);

                    login.TeclearPassword(pass);
                    log.AgregaLog("Iniciar sesion", true);

                    String mensajeError = login.IniciarSesion();
                    if (mensajeError != String.Empty)
                    {
                        this.AgregaError(mensajeError);
                        return;
                    }



                    // ConsultaPasos works on the same browser that LoginPasos opened, passed in
                    // through login.Driver.
                    ConsultaPasos consulta = new ConsultaPasos();

                    log.AgregaLog("Login Descarga de CFDIS", true);

                    consulta.IrAConsultar(login.Driver);

                    log.AgregaLog("Seleccionar Recibidas", true);

                   

                    // The comparison ignores case, so Emitidas or EMITIDAS select the emitted
                    // flow. Any other value, including an empty line, runs the received flow.
                    if (tipo.ToLowerInvariant() == "emitidas")
                    {
                        consulta.SeleccionarEmitidas();

                        DescargaEmitidaPagina descargaEmitida = consulta.ContinuarEmitida();
                        
                        log.AgregaLog("Consultar ", true);

                        DescargaPasos descarga = new DescargaPasos(descargaEmitida);
                        log.AgregaLog("Seleccionar Fecha Inicial: " + fechaInicio.ToShortDateString() + " Fecha Final:" + fechaFin.ToShortDateString(), true);

                        // The emitted flow searches the whole range at once and downloads the
                        // paged results in one pass.
                        descarga.SeleccionarFechas(fechaInicio, fechaFin);
                        descarga.BuscarCFDIEmitida();



                        log.AgregaLog("Descargar: " + fechaInicio.ToLongDateString(), true);

                        descarga.DescargarEmitida();
                    }
                    else
                    {

                        try
                        {

                            consulta.SeleccionarRecibidas();
                            DescargaRecibidaPagina descargaRecibida = consulta.Continuar();
                            // Counts whole days between the dates, dropping any partial day. A
                            // start on day 1 and an end on day 3 gives 2, so the loop below runs
                            // for i = 0, 1 and 2.
                            int differenceInDays = (fechaFin - fechaInicio).Days;

                            log.AgregaLog("Consultar ", true);

                            DescargaPasos descarga = new DescargaPasos(descargaRecibida);
                            // Fixed three-second wait before the page is switched to date search.
                            Thread.Sleep(3000);
                            descarga.BuscarPorFecha();
                            // Must be set before BuscarCFDI, which copies it into the page
                            // object's own log.
                            descarga.rutaArchivoLog = log.NombreArchivo;
                            for (i = 0; i <= differenceInDays; i++)
                            {
                                log.AgregaLog("Seleccionar fecha: " + fechaInicio.AddDays(i).ToLongDateString(), true);

                                // The date is applied, the empty RFC field receives Enter, and
                                // then the date is applied again, so the selects hold this day's
                                // values right before the search.
                                descarga.SeleccionarFecha(fechaInicio.AddDays(i));
                                descarga.SeleccionarRFCEmisor();
                                descarga.SeleccionarFecha(fechaInicio.AddDays(i));
                                descarga.BuscarCFDI();

                                log.AgregaLog("Descargar ", true);

                                descarga.Descargar();
                            }
                        }

                        catch (Exception ex)
                        {
                            
                            // An error in the received flow is logged and the browser is closed.
                            // Control then falls through to the closing lines after the outer try.
                            log.AgregaLog("Error: " + ex.Message, false);

                            login.CerrarWebDriver();
                        }

                    }

                }
                catch (Exception ex)
                {
                    // Catches failures from login or from the emitted flow, logs them and closes
                    // the browser.
                    log.AgregaLog("Error: " + ex.Message, false);

                    login.CerrarWebDriver();

                }
                // Reached after success or after a caught error. Closing the form ends
                // Application.Run in Program.
                login.CerrarWebDriver();
                this.Close();

            }
            


        }

        /// <summary>
        /// Shared exit for failures: logs the message, closes the browser driver through LoginPasos
        /// and closes the form. Every caller returns or ends right after calling it.
        /// </summary>
        private void AgregaError(String mensajeError)
        {
            log.AgregaLog(mensajeError, true);
            login.CerrarWebDriver();
            this.Close();
        }
    }
}
