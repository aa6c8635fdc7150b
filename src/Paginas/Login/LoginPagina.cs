/*
 * Page object for a web login form: NavigateTo opens the configured login URL and returns a page
 * whose username, password and button fields are bound by their HTML name attributes. Callers type
 * credentials through the write-only properties, click submit, then read MensajeError, which
 * yields the text of an element with class "instructions" or an empty string.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Support.PageObjects;

namespace DescargaCFDI.Paginas.Login
{
    public class LoginPagina
    {
        private readonly IWebDriver _driver;
        private static readonly string PageUri = Properties.Settings.Default.UrlLogin;

        [FindsBy(How=How.Name, Using="Ecom_User_ID")] private IWebElement _userName;
        [FindsBy(How=How.Name, Using="Ecom_Password")] private IWebElement _password;
        [FindsBy(How=How.Name, Using="loginButton2")] private IWebElement _loginButton;

        private IWebElement _error;

        public LoginPagina(IWebDriver driver)
        {
            _driver = driver;
            // InitElements populates the FindsBy fields on this instance, so the setters and the
            // click depend on this call.
            PageFactory.InitElements(_driver, this);
        }

        public static LoginPagina NavigateTo(IWebDriver driver)
        {
            driver.Navigate().GoToUrl(PageUri);
            return new LoginPagina(driver);
        }

        public string UserName
        {
            // SendKeys adds to whatever the field already holds; nothing clears it first.
            set { _userName.SendKeys(value); }
        }

        public string MensajeError
        {
            get
            {
                try
                {
                    // FindElement throws when nothing matches, so the catch turns a missing
                    // message into an empty string instead of an exception.
                    _error = _driver.FindElement(By.ClassName("instructions"));
                }
                catch (System.Exception)
                {
                    return string.Empty;
                }
                return _error != null ? _error.Text : string.Empty;
            }
        }

        public string Password
        {
            set { _password.SendKeys(value); }
        }

        public void SubmitApplication()
        {
            _loginButton.Click();
        }
    }
}
