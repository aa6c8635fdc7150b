/*
 * Runs the login flow as separate steps: IrAlLogin must come first, because it creates the Chrome
 * driver and the page object that every other step uses. After the username and password are
 * typed, IniciarSesion submits and returns any error text, and CerrarWebDriver disposes the
 * browser.
 */
using System.Threading;
using System.Windows.Forms;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;

namespace DescargaCFDI.Paginas.Login
{
    public class LoginPasos
    {
        private IWebDriver _driver;
        private LoginPagina _login;

        public IWebDriver Driver
        {
            get { return _driver; }
            set { _driver = value; }
        }

        public void IrAlLogin(string rutaArchivos)
        {
            var opciones = new ChromeOptions();
            opciones.AddArguments("test-type");
            opciones.AddArguments("disable-popup-blocking");
            opciones.AddArgument("disable-extensions");
            opciones.AddArgument("safebrowsing-disable-extension-blacklist");
            opciones.AddArgument("safebrowsing-disable-download-protection");
            opciones.AddUserProfilePreference("safebrowsing.enabled", true);
            opciones.AddUserProfilePreference("plugins.plugins_disabled", new string[] {"Adobe Flash Player", "Chrome PDF Viewer"});
            // Files the browser downloads are saved into rutaArchivos.
            opciones.AddUserProfilePreference("download.default_directory", rutaArchivos);
            
            // Chrome
            _driver = new ChromeDriver(Application.StartupPath, opciones);

            _driver.Manage().Window.Maximize();
            _login = LoginPagina.NavigateTo(_driver);
        }

        public void TeclearUsuario(string userName)
        {
            _login.UserName = userName;
        }

        public void TeclearPassword(string password)
        {
            _login.Password = password;
        }

        public string IniciarSesion()
        {
            _login.SubmitApplication();
            // A fixed two-second pause gives the page time to respond before the error text is
            // read; a slower response can return an empty message.
            Thread.Sleep(2000);
            return _login.MensajeError;
        }

        public void CerrarWebDriver()
        {
            // The null check lets this run even when IrAlLogin never created a driver.
            if (_driver != null)
                _driver.Dispose();
        }
    }
}
