/*
 * Opens browser-based dialogs for errors, release notes, login, modal messages and user
 * impersonation, most of them on new STA threads. Some callers return at once, while the login,
 * modal-message and impersonation paths Join the thread and so block until the dialog closes.
 * ShowHtmlDialogTask carries the URL and size and supplies the thread entry methods. The login
 * paths override the system proxy settings for Direct around the login form and reset them
 * afterwards. The impersonation path reads cookies for the Direct server from the dialog and
 * passes a non-empty set to ClientAttribution when the dialog returns true.
 */
using Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using ExcelAddIn.Utils;
using Microsoft.Web.WebView2.Core;
using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Web.WebView2.Wpf;

namespace ExcelAddIn.UI
{
    /// <summary>
    /// HtmlDialog用のユーティリティクラスです。
    /// </summary>
    class HtmlDialogUtils
    {
        /// <summary>
        /// Set when an error dialog starts and reset by DoNormalWork after the form closes; while
        /// it is true, further error calls are dropped.
        /// </summary>
        public static bool HasErrorDialog { get; set; }

        /// <summary>
        /// Milliseconds the hidden login page may take before it is closed.
        /// </summary>
        public const int LOGIN_TIME_OUT = 60000;

        /// <summary>
        /// Picks the limitation page when errorcode equals LimitationError and the common page
        /// otherwise, then appends "?limit=" followed by errormsg as given.
        /// </summary>
        public static void ShowErrorDialog(string errormsg, int errorcode)
        {
            if (HasErrorDialog)
            {
                return;
            }

            HasErrorDialog = true;
            StringBuilder url = new StringBuilder();

            if (errorcode == (int)FormulaData.ErrorCode.LimitationError)
            {
                url.Append(XMLSetting.getErrorPage());
            }
            else
            {
                url.Append(XMLSetting.getCommonErrorPage());
            }

            url.Append("?limit=");
            url.Append(errormsg);

            String ErrorHtmlPath = XMLSetting.getErrorPage();

            // DoNormalWork assigns x to Height and y to Width, so this form is 185 high and 590
            // wide, and it stays on top.
            ShowHtmlDialogTask windowTask = new ShowHtmlDialogTask(url.ToString(), 185, 590, true);

            Thread thread = new Thread(new ThreadStart(windowTask.DoNormalWork));
            // The WinForms form needs an STA thread, and the thread is not joined, so the caller
            // returns while the dialog is still open.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        ///  ReleaseNote消息窗口
        /// </summary>
        public static void ShowRleaseNoteDialog(bool auFlg)
        {
            Thread thread = null;
            // NoteFrm receives auFlg and the update page; the form is 588 high and 585 wide.
            thread = new Thread(new ThreadStart(new ShowHtmlDialogTask(auFlg, XMLSetting.getUpdateDlgPage(), 588, 585).DoReleaseNoteWork));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void ShowUIMAutoLoginNonDisplay()
        {
            System.Threading.Thread.Sleep(100);
            ShowHtmlDialogTask windowTask = new ShowHtmlDialogTask(1000, 1000);
            Thread thread = new Thread(new ThreadStart(windowTask.DoUIMAutoLoginWork));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Blocks the caller until the auto-login form closes, so code after this call runs
            // after the login attempt.
            thread.Join();
        }

        /// <summary>
        /// FG Login窗口 自动登录
        /// </summary>
        public static void ShowUIMLoginDialog()
        {
            System.Threading.Thread.Sleep(100);
            ShowHtmlDialogTask windowTask = new ShowHtmlDialogTask(1000, 1000);
            // Unless FakeLogin succeeds, this shows the interactive UIMLogin form at 1000 by 1000
            // and waits for it to close.
            Thread thread = new Thread(new ThreadStart(windowTask.DoUIMLoginWork));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
        /// <summary>
        /// Thread of the modal message currently shown; a new call aborts one that is still running
        /// before it starts another.
        /// </summary>
        private static Thread ModalMessageThread = null;

        /// <summary>
        /// ModalMessageWindow
        /// </summary>
        /// <param name="url"></param>
        public static bool showModalMessageDialog(String url)
        {
            bool ret = false;

            if (ModalMessageThread != null && ModalMessageThread.IsAlive)
            {
                ModalMessageThread.Abort();
                ModalMessageThread = null;
            }
            
            ModalMessageThread = new Thread(() => 
            {
                SingletonHtmlDialog.Dispose();
                // The shared singleton window is closed first; the returned bool is written to the
                // captured ret before Join returns.
                ret = HtmlDialog.ShowDialog(url, 785d, 550d, null, null);                                               
            });

            ModalMessageThread.SetApartmentState(ApartmentState.STA);
            ModalMessageThread.Start();
            ModalMessageThread.Join();

            return ret;
        }

        /// <summary>
        /// Runs on the caller's thread, unlike the other dialogs here, and overrides the
        /// singleton's 300 by 300 default size.
        /// </summary>
        public static void OpenSingletonHtmlWindow(string url, double width = 600, double height = 550)
        {
            SingletonHtmlDialog.ShowDialog(url, width, height);
        }

        public const string FakeEPIImpersonate = "/EPIImpersonate.html?Close=true";

        /// <summary>
        /// EscapeDataString also escapes "/", "?" and "=", giving
        /// "url=%2FEPIImpersonate.html%3FClose%3Dtrue".
        /// </summary>
        public static string ImpRedirectUrl = "url=" + Uri.EscapeDataString(FakeEPIImpersonate);

        public static string ImpersonateUrl
        {
            get {
                // Rebuilt on each read, so a changed DirectServer setting is used the next time
                // the dialog opens.
                return string.Format("{0}/CRMUser/selectimpersonateuser.aspx?ProductCode=EPI&HostProduct=DIRECT&downloadable=1",
                   XMLSetting.DirectServer)
                   ;
            }
        }

        private static Thread impersonateThread = null;

        public static bool OpenImpersonateWindow()
        {
            bool ret = false;

            if (impersonateThread != null && impersonateThread.IsAlive)
            {
                impersonateThread.Abort();
                impersonateThread = null;
            }            

            // The lambda has no await of its own, so its whole body runs on this thread before
            // Join returns.
            impersonateThread = new Thread(async() =>
            {                
                SingletonHtmlDialog.Dispose();

                Dictionary<string, string> lastCookieMap = null;

                IObserver<CoreWebView2CookieManager> observer = Observer.Create<CoreWebView2CookieManager>(async (CoreWebView2CookieManager cookieManager) =>
                {
                    // Each cookie manager from the dialog starts a cookie read for DirectServer,
                    // and a later read replaces the earlier map.
                    lastCookieMap = await WebView2Until.GetCookieMapAsync(cookieManager, XMLSetting.DirectServer);
                });

                ret = HtmlDialog.ShowDialog(ImpersonateUrl, 600, 750, ImpRedirectUrl, observer);

                // Cleared on every call, so a cancelled impersonation leaves no earlier cookies;
                // new ones are set only for a non-empty map and a true result.
                ClientAttribution.CookieMap = null;

                if (lastCookieMap != null && lastCookieMap.Count > 0 && ret)
                {
                    ClientAttribution.SetValidCookie(lastCookieMap);
                }                                                
            });

            impersonateThread.SetApartmentState(ApartmentState.STA);
            impersonateThread.Start();
            impersonateThread.Join();

            return ret;
        }
    }

    /// <summary>
    /// HtmlDiaog to open browser用のクラスです。
    /// </summary>
    public class ShowHtmlDialogTask
    {
        private String url = "";
        /// <summary>
        /// All Do*Work methods use x as the form's Height and y as its Width.
        /// </summary>
        private int x = 590;
        private int y = 185;
        private bool topMost;
        private string user = "";
        private string pwd = "";
        private bool auFlg = true;

        /// <summary>
        /// When FakeLogin is set and returns true, LoginWithUIM shows no form and skips SaveLogin.
        /// </summary>
        public static System.Func<bool> FakeLogin = null;
        public static System.Action SaveLogin = null;

        private ShowHtmlDialogTask()
        {
        }

        public ShowHtmlDialogTask(String url, int x, int y, bool topMost = false)
        {
            this.url = url;
            this.x = x;
            this.y = y;
            this.topMost = topMost;
        }

        public void DoNormalWork()
        {
            WebSiteForm siteForm = new WebSiteForm(url);
            siteForm.Height = x;
            siteForm.Width = y;
            siteForm.MaximizeBox = false;
            siteForm.MinimizeBox = false;
            siteForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            siteForm.TopMost = topMost;
            siteForm.ShowDialog();
            // Reset after any dialog run through this method closes, so it also reopens the way
            // for ShowErrorDialog.
            HtmlDialogUtils.HasErrorDialog = false;
        }


        public ShowHtmlDialogTask(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public ShowHtmlDialogTask(int x, int y, string user, string pwd)
        {
            this.x = x;
            this.y = y;
            this.user = user;
            this.pwd = pwd;
        }

        public void DoUIMAutoLoginWork()
        {
            var proxyUtils = Utilities.UnityUtils.UnityContainer.Resolve<Utilities.Proxy.IProxyUtils>();
            try
            {
                proxyUtils.OverrideSystemProxySettingsForDirect();
                AutoLoginNoUI();
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(e);
            }
            finally
            {
                // The reset runs even if login throws, and the exception is logged, not rethrown,
                // so a joining caller returns normally.
                proxyUtils.ResetSystemProxySettingsForDirect();
            }
        }

        public void DoUIMLoginWork()
        {
            var proxyUtils = Utilities.UnityUtils.UnityContainer.Resolve<Utilities.Proxy.IProxyUtils>();
            try
            {
                // Same proxy override and reset as DoUIMAutoLoginWork, here around the interactive
                // login form.
                proxyUtils.OverrideSystemProxySettingsForDirect();
                LoginWithUIM();
            }
            catch (Exception e)
            {
                MIMICShared.Helper.LogError(e);
            }
            finally
            {
                proxyUtils.ResetSystemProxySettingsForDirect();
            }           
        }

        public ShowHtmlDialogTask(bool auFlg, String url, int x, int y)
        {
            this.url = url;
            this.auFlg = auFlg;
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// ReleaseNote窗口
        /// </summary>
        public void DoReleaseNoteWork()
        {
            NoteFrm siteForm = new NoteFrm(auFlg, url);
            siteForm.Height = x;
            siteForm.Width = y;
            siteForm.MaximizeBox = false;
            siteForm.MinimizeBox = false;
            siteForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            siteForm.ShowDialog();
        }

        /// <summary>
        /// Login No UI
        /// </summary>
        private void AutoLoginNoUI()
        {
            UIMAutoLogin wf = new UIMAutoLogin();
            // ShowDialog blocks this thread until the form closes itself.
            wf.ShowDialog();
        }

        /// <summary>
        /// Login Code or Edit Pwd
        /// </summary>
        private void LoginWithUIM()
        {
            if (FakeLogin != null && FakeLogin())
            {
                return;
            }
            WebSiteForm siteForm = new UIMLogin();
            siteForm.Height = x;
            siteForm.Width = y;
            siteForm.MaximizeBox = false;
            siteForm.MinimizeBox = false;
            siteForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            siteForm.ShowDialog();
            if (SaveLogin != null)
            {
                // Runs after the login form closes, whatever its outcome.
                SaveLogin();
            }
        }

        /// <summary>
        /// Volatile, so a value set by RequestStop on another thread is seen by readers on other
        /// threads.
        /// </summary>
        private volatile bool _shouldStop;

        public void RequestStop()
        {
            if (!_shouldStop)
            {
                _shouldStop = true;
            }
        }
    }
}
