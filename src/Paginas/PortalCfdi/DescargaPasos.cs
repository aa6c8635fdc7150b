/*
 * Sequences actions on one result page object. The constructor receives either the received page
 * or the emitted page, and each search or download method uses only one of them, so callers must
 * use the methods that match the constructor, as Form1 does. Received searches go one day at a
 * time through SeleccionarFecha, while SeleccionarFechas sets a single range for emitted ones.
 * Fixed waits follow the searches before any download starts.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace DescargaCFDI.Paginas.PortalCfdi
{
    public class DescargaPasos
    {

        IWebDriver _driver;
        DescargaRecibidaPagina _descarga;
        DescargaEmitidaPagina _descargaEmitida;

        public String rutaArchivoLog;

        System.DateTime fechaBusqueda;


        public DescargaPasos(DescargaRecibidaPagina descarga)
        {
            this._descarga = descarga;
        }

        public DescargaPasos(DescargaEmitidaPagina descargaEmitida)
        {
            this._descargaEmitida = descargaEmitida;
        }

        public void IrAConsultar(IWebDriver driver)
        {
            _driver = driver;
            _driver.Manage().Window.Maximize();

        }

        public void SeleccionarFolio( String folio)
        {
            _descarga.DescargaFolio = true;
            _descarga.FolioFiscal = folio;

        }

        public void BuscarPorFecha()
        {
            _descarga.DescargaFolio = false;

        }
        /// <summary>
        /// Waits 2 seconds, then fills the selects, each value written as two digits such as 05.
        /// The day is set both before and after the year and month, and the start hour, minute and
        /// second come from fecha. The end is fixed at 23:59:59, so a date at midnight covers the
        /// whole day.
        /// </summary>
        public void SeleccionarFecha(System.DateTime fecha)
        {

            System.Threading.Thread.Sleep(2000);
            fechaBusqueda=fecha;
            _descarga.Dia = fecha.Day.ToString("D2");
            _descarga.Year = fecha.Year.ToString();
            _descarga.Mes = fecha.Month.ToString("D2");
            _descarga.Dia = fecha.Day.ToString("D2");
            _descarga.DiaAux = fecha.Day.ToString("D2");
            _descarga.HoraInicio = fecha.Hour.ToString("D2");
            _descarga.MinutoInicio = fecha.Minute.ToString("D2");
            _descarga.SegundoInicio = fecha.Second.ToString("D2");
            _descarga.DiaAux = fecha.Day.ToString("D2");
            _descarga.HoraFin = "23";
            _descarga.MinutoFin = "59";
            _descarga.SegundoFin = "59"; 
          

        }
        /// <summary>
        /// Sends an empty string followed by Enter to the RFC field.
        /// </summary>
        public void SeleccionarRFCEmisor()
        {
            _descarga.RFCEmisor = "";
        }
        public void SeleccionarFechas(System.DateTime fechaInicio, System.DateTime fechaFin)
        {
            System.Threading.Thread.Sleep(2000);
            _descargaEmitida.DescargaFolio = false;
            System.Threading.Thread.Sleep(2000);
            _descargaEmitida.FechaInicio  = fechaInicio;
            _descargaEmitida.FechaFin = fechaFin;

        }

        /// <summary>
        /// Copies the log path into the page's log before the downloads write to it, then waits 10
        /// seconds for results.
        /// </summary>
        public void BuscarCFDI()
        {
            _descarga.SubmitApplication();
            _descarga.log.NombreArchivo = rutaArchivoLog;

            System.Threading.Thread.Sleep(10000);

        }

        public void BuscarCFDIEmitida()
        {
            _descargaEmitida.SubmitApplication();

            System.Threading.Thread.Sleep(10000);

        }


        /// <summary>
        /// The setter ignores its value, so this always clicks the select-all checkbox once.
        /// </summary>
        public void SeleccionarTodos()
        {
            _descarga.SeleccionarTodos = true;
        }


        public void Descargar()
        {
            _descarga.Descargar();
        }

        public void DescargarEmitida()
        {
            _descargaEmitida.Descargar();
        }


    }

}
