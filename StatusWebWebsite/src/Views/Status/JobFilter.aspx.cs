/*
 * Lets a user view and edit the job and group filters held in the browser's session data. On first
 * load it reads the saved filter lists into two text boxes, one entry per line. Save hands the raw
 * text back to SessionData.SaveFilters and redirects, Cancel redirects without saving, and Clear
 * only empties the boxes. The page to return to is kept in ViewState across postbacks. Every
 * handler wraps its work in the trace enter/exit pattern, reports unexpected errors on the page,
 * and treats a ThreadAbortException from Redirect as a normal exit.
 */
using LandaRia;
using StatusWebWebsite.Models;
using Telerik.Web.UI;

namespace StatusWebWebsite.Views.Status
{
    using Models;
    using MvcApplication1.Controllers;
    using System;
    using System.Web.UI;

    /// <summary>
    /// All pages must viewable without an WCF Service up and running.  No methods of Agents should 
    /// get called from any of the below methods, or their called methods, or their called methods.
    /// </summary>
    public partial class JobFilter : System.Web.UI.Page
    {
        private static string ModuleName = "JobFilter";
        /// <summary>
        /// Stored in ViewState so it survives postbacks; when nothing is stored, the getter falls
        /// back to Status.
        /// </summary>
        protected string ReturnPage
        {
            get { return GetPropertyValue("ReturnPage", "Status"); }
            set { this.ViewState["ReturnPage"] = value; }
        }

        #region Protected Methods
        /// <summary>
        /// Returns nullValue when the key is absent; a stored value of another type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public V GetPropertyValue<V>(string propertyName, V nullValue)
        {
            if (this.ViewState[propertyName] == null)
                return nullValue;

            return ((V)this.ViewState[propertyName]);
        }
        #endregion

    #region Protected Methods
        protected void Page_Load(object sender, EventArgs e)
        {
            int TraceNbr = 0;

            try
            {
                TraceNbr = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".Page_Load", SPIBase.EnterExitTraceLevels.basic);

                if (!IsPostBack)
                {
                    var shared = SessionData.FindOrCreateSessionData(Request, Response, User.Identity);
                    // An empty identity sends the user to login; Redirect ends the response by
                    // throwing ThreadAbortException, which the first catch below leaves unreported.
                    if (string.IsNullOrEmpty(shared.IdentityName))
                    {
                        this.Response.Redirect(this.ResolveClientUrl("~/Account/Login"));
                    }

                    ReturnPage = Request.QueryString["ReturnPage"];
                    // Any query value other than Status, including a missing one, is replaced, so
                    // redirects from this page always go to ~/Status.
                    if (ReturnPage != "Status")
                    {
                        ReturnPage = "Status";
                    }

                    // Entries are joined with newlines rather than each followed by one: for [A,
                    // B] the box holds A, a line break, then B, with no trailing break.
                    txtJobFilters.Text = "";
                    foreach (string text in shared.JobFilters)
                    {
                        if (txtJobFilters.Text.Length > 0)
                        {
                            txtJobFilters.Text = txtJobFilters.Text + Environment.NewLine;
                        }
                        txtJobFilters.Text = txtJobFilters.Text + text;
                    }

                    // Same joining as the job filters above; an empty list leaves the box empty.
                    txtGroupFilters.Text = "";
                    foreach (string text in shared.GroupFilters)
                    {
                        if (txtGroupFilters.Text.Length > 0)
                        {
                            txtGroupFilters.Text = txtGroupFilters.Text + Environment.NewLine;
                        }
                        txtGroupFilters.Text = txtGroupFilters.Text + text;
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // The finally block still runs SPIExit, so the trace entry is closed even when
                // Redirect ends the request.
                return;
            }
            catch (Exception ex)
            {
                var SPIException = SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + LandaRia.SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(TraceNbr);
            }
        }

        /// <summary>
        /// Redirect to page from which this page was called
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            int TraceNbr = 0;

            try
            {
                TraceNbr = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".btnCancel_Click", SPIBase.EnterExitTraceLevels.basic);

                // ReturnPage comes from the ViewState set on first load, so this goes to ~/Status,
                // and nothing typed in the boxes is saved.
                this.Response.Redirect(this.ResolveClientUrl("~/"+ ReturnPage));
            }
            catch (System.Threading.ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                var SPIException = SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + LandaRia.SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(TraceNbr); 
            }
        }

        protected void btnClearFilter_Click(object sender, EventArgs e)
        {
            int TraceNbr = 0;

            try
            {
                TraceNbr = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".btnClearFilter_Click", SPIBase.EnterExitTraceLevels.basic);

                // Only the boxes are cleared; the session filters stay as they were until Save is
                // clicked.
                txtGroupFilters.Text = "";
                txtJobFilters.Text = "";
            }
            catch (Exception ex)
            {
                var SPIException = SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + LandaRia.SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(TraceNbr);
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            int TraceNbr = 0;

            try
            {
                TraceNbr = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".btnSave_Click", SPIBase.EnterExitTraceLevels.basic);

                var shared = SessionData.FindOrCreateSessionData(Request, Response, User.Identity);
                // A null session shows a message and returns, and finally still runs SPIExit.
                if (shared == null)
                {
                    WebErrorMessage.Text = "Browser session was not found.";
                    return;
                }
                // The raw multi-line text of both boxes goes to SaveFilters unchanged, in the same
                // one-entry-per-line form that Page_Load produced.
                shared.SaveFilters(Request, Response, txtJobFilters.Text, txtGroupFilters.Text);

                // The redirect comes after the save, so the filters are stored before the request
                // is ended.
                this.Response.Redirect(this.ResolveClientUrl("~/" + ReturnPage));
            }
            catch (System.Threading.ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                var SPIException = SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + LandaRia.SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(TraceNbr);
            }
        }
    #endregion
    }
}
