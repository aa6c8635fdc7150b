/*
 * Page object for the received-document search and download. Each date and time select is located
 * by id every time its property is set and chosen by visible text, so callers must pass text
 * matching an option, such as two-digit days. Descargar walks the paged results as the emitted
 * page does, with shorter waits. For each row it reads the folio from the second cell, logs it,
 * and navigates to the XML download URL built from the button's onclick. It then runs the PDF
 * button's onclick script in the page.
 */
using System;
using System.Collections.Generic;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.PageObjects;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using Solmemex;
using System.Threading;

namespace DescargaCFDI.Paginas.PortalCfdi
{
    public class DescargaRecibidaPagina
    {

        private readonly IWebDriver _driver;

        /// <summary>
        /// Folio text of the row being processed, used only in log messages.
        /// </summary>
        private string FolioFiscalArchivo;

        public DescargaRecibidaPagina(IWebDriver driver)
        {
            _driver = driver;
            PageFactory.InitElements(_driver, this);
        }


        #region Elements

        [FindsBy(How = How.Id, Using = "ctl00_MainContent_TxtUUID")]
        private IWebElement _folioFiscal;

        [FindsBy(How = How.Id, Using = "ctl00_MainContent_RdoFolioFiscal")]
        private IWebElement _folio;

        /// <summary>
        /// The RFCEmisor setter types into this field.
        /// </summary>
        [FindsBy(How = How.Id, Using = "ctl00_MainContent_TxtRfcReceptor")]
        private IWebElement _rfcEmisor;

        [FindsBy(How = How.Id, Using = "ctl00_MainContent_RdoFechas")]
        private IWebElement _fecha;

        [FindsBy(How = How.Name, Using = "ctl00$MainContent$BtnBusqueda")]
        private IWebElement _loginButton;

        private SelectElement _year;

        private SelectElement _mes;

        private SelectElement _dia;

        private SelectElement _hora_inicio;

        private SelectElement _segundo_inicio;

        private SelectElement _hora_fin;

        private SelectElement _minuto_fin;

        private SelectElement _segundo_fin;

        private IWebElement _diaAux;

        [FindsBy(How = How.Name, Using = "ctl00$MainContent$BtnBusqueda")]
        private IWebElement _submitButton;

        #endregion

        #region Properties

        /// <summary>
        /// Appends Enter after the text, so setting an empty value just presses Enter in the field.
        /// </summary>
        public string RFCEmisor
        {
            set
            {
                _rfcEmisor.SendKeys(value + Keys.Enter);
            }
        }

        /// <summary>
        /// Finds the checkbox each time the property is set and clicks it; the value itself is not
        /// read.
        /// </summary>
        public bool SeleccionarTodos
        {
            set
            {
                _seleccionarTodos = _driver.FindElement(By.XPath("//input[@id='seleccionador']"));
                _seleccionarTodos.Click();
            }
        }

        private IWebElement _seleccionarTodos;

        /// <summary>
        /// true clicks the folio option; false clicks the date option that BuscarPorFecha uses.
        /// </summary>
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
        /// Looked up by the short id DdlAnio, unlike the other selects. SelectByText needs the
        /// exact option text, such as the four-digit year, and throws if no option matches.
        /// </summary>
        public string Year
        {

            set
            {

                SelectElement SelYear = new SelectElement(_driver.FindElement(By.Id("DdlAnio")));
                SelYear.SelectByText(value);
            }

        }

        public string Mes
        {

            set
            {
                SelectElement SelMes = new SelectElement(_driver.FindElement(By.Id("ctl00_MainContent_CldFecha_DdlMes")));
                SelMes.SelectByText(value);
            }

        }
        /// <summary>
        /// Selects the day as Dia does, then also types the value and Tab into the same select,
        /// which moves focus off it.
        /// </summary>
        public string DiaAux
        {

            set
            {
                SelectElement SelDia = new SelectElement(_driver.FindElement(By.Id("ctl00_MainContent_CldFecha_DdlDia")));
                SelDia.SelectByText(value);
                _driver.FindElement(By.Id("ctl00_MainContent_CldFecha_DdlDia")).SendKeys(value + Keys.Tab);

            }

        }
        public string Dia
        {
            set
            {
                SelectElement SelDia = new SelectElement(_driver.FindElement(By.Id("ctl00_MainContent_CldFecha_DdlDia")));
                SelDia.SelectByText(value);

            }
        }

        public string HoraInicio
        {

            set
            {
                SelectElement SelHoraInicio = new SelectElement(_driver.FindElement(By.Id("ctl00_MainContent_CldFecha_DdlHora")));
                SelHoraInicio.SelectByText(value);

            }
        }
        public string MinutoInicio
        {

            set
            {
                SelectElement SelMinutoInicio = new SelectElement(_driver.FindElement(By.Id("ctl00_MainContent_CldFecha_DdlMinuto")));
                SelMinutoInicio.SelectByText(value);

            }
        }
        public string SegundoInicio
        {

            set
            {
                SelectElement SelSegundoInicio = new SelectElement(_driver.FindElement(By.Id("ctl00_MainContent_CldFecha_DdlSegundo")));
                SelSegundoInicio.SelectByText(value);
            }
        }
        public string HoraFin
        {
            set
            {
                SelectElement SelHoraFin = new SelectElement(_driver.FindElement(By.Id("ctl00_MainContent_CldFecha_DdlHoraFin")));
                SelHoraFin.SelectByText(value);

            }
        }
        public string MinutoFin
        {
            set
            {
                SelectElement SelMinutoFin = new SelectElement(_driver.FindElement(By.Id("ctl00_MainContent_CldFecha_DdlMinutoFin")));
                SelMinutoFin.SelectByText(value);

            }
        }
        public string SegundoFin
        {
            set
            {
                SelectElement SelSegundoFin = new SelectElement(_driver.FindElement(By.Id("ctl00_MainContent_CldFecha_DdlSegundoFin")));
                SelSegundoFin.SelectByText(value);

            }
        }
        #endregion


        #region Methods

        public void SubmitApplication()
        {
            _submitButton.Click();
        }
        /// <summary>
        /// Result rows per page, used for the row windows in DescargaPagina.
        /// </summary>
        int totalPorPagina = 15;

        /// <summary>
        /// Public so that DescargaPasos.BuscarCFDI can set its NombreArchivo to the form's log file
        /// before downloads are logged.
        /// </summary>
        public ArchivoLog log = new ArchivoLog();

        /// <summary>
        /// Handles pages as the emitted page does: items from index 2 onward, page i - 2 downloaded
        /// and then the item's onclick run, with a 2-second wait here.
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
                        tableElement = _driver.FindElement(By.Id("ctl00_MainContent_tblResult"));
                        DescargaPagina(tableElement, i - 2);
                        IJavaScriptExecutor js = (IJavaScriptExecutor)_driver;
                        js.ExecuteScript(paginas[i].GetAttribute("onclick"));
                        System.Threading.Thread.Sleep(2000);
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
            IWebElement Pdf;
            bool existeBtnDescarga;
            bool existePdf;
            String link;
            // Uses the same absolute row window as the emitted page: page 2 covers rows 31 to 45,
            // bounded by the row count.
            for (int i = numPagina * totalPorPagina + 1; (i < rows.Count && i <=  totalPorPagina * (numPagina + 1)); i++)
            {
                
                // Both buttons are counted with FindElements, so a row lacking either one does not
                // throw.
                existeBtnDescarga = rows[i].FindElements(By.Id("BtnDescarga")).Count > 0;
                existePdf = rows[i].FindElements(By.Id("BtnRI")).Count > 0;

                // The second cell's text is taken as the folio; a row with fewer than two cells
                // makes the indexer throw.
                FolioFiscalArchivo = rows[i].FindElements(By.TagName("td"))[1].Text ;

                if (existeBtnDescarga)
                {
                    Icon = rows[i].FindElement(By.Id("BtnDescarga"));

                    link = Icon.GetAttribute("onclick");

                    log.AgregaLog("Descargando:" + FolioFiscalArchivo + ".xml", true);

                    // Applies the same trimming as the emitted page, 19 characters off the front
                    // and 18 off the end, and appends the result to the portal URL. Rows without a
                    // download button are only logged.
                    _driver.Navigate().GoToUrl(Properties.Settings.Default.UrlPortalCfdi + link.Substring(19, link.Length - 37));
                    System.Threading.Thread.Sleep(1500);
                }
                else
                {
                    log.AgregaLog("Archivo Sin link de descarga:" + FolioFiscalArchivo, true);
                }

                // The PDF is fetched by running the button's onclick script in the page, not by
                // navigating.
                if (existePdf)
                {
                    Pdf = rows[i].FindElement(By.Id("BtnRI"));
                    if (Pdf != null)
                    {
                        log.AgregaLog("Descargando:" + FolioFiscalArchivo + ".pdf", true);

                        IJavaScriptExecutor js = (IJavaScriptExecutor)_driver;
                        js.ExecuteScript(Pdf.GetAttribute("onclick"));

                        System.Threading.Thread.Sleep(1500);
                    }

                }

            }

        }

        #endregion

    }

}
