/*
 * Page object for the portal query page. NavigateTo loads the configured portal URL and builds the
 * object, and the DescargaEmitidas setter clicks the emitted or received option. The Continuar
 * methods click search and return the result page object for that choice.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Support.PageObjects;

namespace DescargaCFDI.Paginas.PortalCfdi
{
    public class ConsultaPagina
    {

        private readonly IWebDriver _driver;

        public ConsultaPagina(IWebDriver driver)
        {
            _driver = driver;

            // Fills the [FindsBy] fields with element proxies that look up the page element when
            // first used, not at this point.
            PageFactory.InitElements(_driver, this);
        }

        public static readonly string PageUri = Properties.Settings.Default.UrlPortalCfdi;

        [FindsBy(How = How.Id, Using = "ctl00_MainContent_RdoTipoBusquedaEmisor")]
        private IWebElement _emitidas;

        [FindsBy(How = How.Id, Using = "ctl00_MainContent_RdoTipoBusquedaReceptor")]
        private IWebElement _recibidas;

        [FindsBy(How = How.Name, Using = "ctl00$MainContent$BtnBusqueda")]
        private IWebElement _submitButton;

       
        public static ConsultaPagina NavigateTo(IWebDriver driver)
        {
            driver.Navigate().GoToUrl(PageUri);
            return new ConsultaPagina(driver);
        }

        public bool DescargaEmitidas
        {
            set
            {
                if (value)
                    _emitidas.Click();
                else
                    _recibidas.Click();
            }
        }

       

        /// <summary>
        /// Both Continuar methods click the same button and differ only in the returned type, so
        /// the caller must use the one that matches the option chosen earlier.
        /// </summary>
        public DescargaRecibidaPagina ContinuarRecibida()
        {
            _submitButton.Click();

            return new DescargaRecibidaPagina(_driver);
        }

        public DescargaEmitidaPagina ContinuarEmitida()
        {
            _submitButton.Click();

            return new DescargaEmitidaPagina(_driver);
        }
    }


}
