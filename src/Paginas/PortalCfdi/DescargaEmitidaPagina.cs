/*
 * Page object for the emitted-document search and download. Callers switch the page to date mode,
 * type the start and end dates into text boxes enabled by script, and submit. Descargar then walks
 * the paged result table. For each row with a download button, the button's onclick text is
 * trimmed and appended to the portal URL, and the browser navigates there, one row at a time with
 * a pause.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.PageObjects;
using OpenQA.Selenium.Support.UI;

namespace DescargaCFDI.Paginas.PortalCfdi
{
    public class DescargaEmitidaPagina
    {

        private readonly IWebDriver _driver;

        public DescargaEmitidaPagina(IWebDriver driver)
        {
            _driver = driver;
            PageFactory.InitElements(_driver, this);
        }

        #region Elements

        [FindsBy(How = How.Id, Using = "ctl00_MainContent_TxtUUID")]
        private IWebElement _folioFiscal;
                
        [FindsBy(How = How.Id, Using = "ctl00_MainContent_RdoFolioFiscal")]
        private IWebElement _folio;

        [FindsBy(How = How.Id, Using = "ctl00_MainContent_RdoFechas")]
        private IWebElement _fecha;

        [FindsBy(How = How.Id, Using = "ctl00_MainContent_CldFechaInicial2_Calendario_text")]
        private IWebElement _fechaInicio;
        
        [FindsBy(How = How.Id, Using = "ctl00_MainContent_CldFechaFinal2_Calendario_text")]
        private IWebElement _fechaFin;
        
        [FindsBy(How = How.Name, Using = "ctl00$MainContent$BtnBusqueda")]
        private IWebElement _submitButton;

        #endregion

        #region Properties

        public bool DescargaFolio
        {
            set
            {
                if (value)
                    _folio.Click();
                else
                    _fecha.Click();
            }
        }

        public string FolioFiscal
        {
            set
            {
                _folioFiscal.SendKeys(value);
            }
        }
                
        /// <summary>
        /// The date is typed as two-digit day, two-digit month and four-digit year, so day 5 of
        /// month 3 gives 05/03/ followed by the year. The text box is enabled first.
        /// </summary>
        public DateTime FechaInicio
        {
            set
            {
                // Habilitar looks elements up by name, so it receives the $-separated name rather
                // than the _-separated id used in [FindsBy].
                Habilitar("ctl00$MainContent$CldFechaInicial2$Calendario_text");
                _fechaInicio.SendKeys(value.ToString("dd/MM/yyyy"));
            }
        }

        public DateTime FechaFin
        {
            set
            {
                Habilitar("ctl00$MainContent$CldFechaFinal2$Calendario_text");
                _fechaFin.SendKeys(value.ToString("dd/MM/yyyy"));
            }
        }

        #endregion

        /// <summary>
        /// Sets and then removes the disabled attribute on the first element with the given name,
        /// so the field ends up enabled whatever its state was. If no element has that name, the
        /// script fails in the browser.
        /// </summary>
        private void Habilitar(string id)
        {
            IJavaScriptExecutor js = (IJavaScriptExecutor)_driver;
            js.ExecuteScript("document.getElementsByName('" + id + "')[0].setAttribute('disabled', '')");
            js.ExecuteScript("document.getElementsByName('" + id + "')[0].removeAttribute('disabled')");
        }

        #region Methods

        public void SubmitApplication()
        {
            _submitButton.Click();
        }
        /// <summary>
        /// Result rows per page, used to compute each page's row window in DescargaPagina.
        /// </summary>
        int totalPorPagina = 15;

        /// <summary>
        /// Treats each list item from index 2 onward as one result page: it downloads page i - 2,
        /// then runs that item's onclick script and waits 5 seconds. With 5 items, i runs 2, 3 and
        /// 4, and pages 0, 1 and 2 are downloaded.
        /// </summary>
        public void Descargar()
        {

            IWebElement tableElement = _driver.FindElement(By.Id("ctl00_MainContent_tblResult"));
            IWebElement paginasElement = _driver.FindElement(By.Id("ctl00_MainContent_pageNavPosition"));
            if (paginasElement != null)
            {
                IList<IWebElement> paginas = paginasElement.FindElements(By.TagName("li"));
                if (paginas.Count > 0)
                {
                    for (int i = 2; i < paginas.Count; i++)
                    {
                        // Located again on each pass, so the rows read are those shown after the
                        // previous onclick ran.
                        tableElement = _driver.FindElement(By.Id("ctl00_MainContent_tblResult"));
                        DescargaPagina(tableElement, i - 2);
                        IJavaScriptExecutor js = (IJavaScriptExecutor)_driver;
                        js.ExecuteScript(paginas[i].GetAttribute("onclick"));
                        System.Threading.Thread.Sleep(5000);
                    }
                }
                else
                {
                    DescargaPagina(tableElement, 0);
                }
            }
            else
            {
                DescargaPagina(tableElement, 0);
            }
        }

        private void DescargaPagina(IWebElement tableElement, int numPagina)
        {
            IList<IWebElement> rows = tableElement.FindElements(By.TagName("tr"));
            IWebElement Icon;
            bool existeBtnDescarga;
            // Row indexes are absolute within the table: page 0 covers rows 1 to 15 and page 1
            // rows 16 to 30, always capped by the row count. Row 0 is never visited.
            for (int i = numPagina * totalPorPagina + 1; (i < rows.Count && i <= totalPorPagina * (numPagina + 1)); i++)
            {

                // FindElements is counted first because FindElement throws when the row has no
                // download button.
                existeBtnDescarga = rows[i].FindElements(By.Id("BtnDescarga")).Count > 0;
                if (existeBtnDescarga)
                {
                    Icon = rows[i].FindElement(By.Id("BtnDescarga"));
                    string link = Icon.GetAttribute("onclick");
                    // Drops the first 19 and the last 18 characters of onclick, so a 60-character
                    // value keeps characters 19 to 41. A value shorter than 37 characters makes
                    // Substring throw.
                    _driver.Navigate().GoToUrl(Properties.Settings.Default.UrlPortalCfdi + link.Substring(19, link.Length - 37));
                    System.Threading.Thread.Sleep(1500);
                }

            }

        }

        #endregion

    }

}
