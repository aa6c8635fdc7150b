/*
 * Holds the query page between steps. IrAConsultar keeps the driver, maximizes the window and
 * opens the query page, and the later calls act on that page. IrAConsultar must run first, because
 * it is the only place _consulta is set.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;

namespace DescargaCFDI.Paginas.PortalCfdi
{
    public class ConsultaPasos
    {

        IWebDriver _driver;
        ConsultaPagina _consulta;
        DescargaRecibidaPagina _descargaRecibida;
        DescargaEmitidaPagina _descargaEmitida;


        public void IrAConsultar(IWebDriver driver)
        {
            _driver = driver;
            _driver.Manage().Window.Maximize();
            _consulta = ConsultaPagina.NavigateTo(_driver);
            
            
          
        }

        public void SeleccionarEmitidas()
        {
            _consulta.DescargaEmitidas = true;
        }

        public void SeleccionarRecibidas()
        {
            _consulta.DescargaEmitidas = false;
        }

        public DescargaRecibidaPagina Continuar()
        {
            // Keeps the received result page in a field as well as returning it.
            this._descargaRecibida = this._consulta.ContinuarRecibida();

            return this._descargaRecibida;
        }

        public DescargaEmitidaPagina ContinuarEmitida()
        {
            this._descargaEmitida = this._consulta.ContinuarEmitida();

            return this._descargaEmitida;
        }
    }

}
