/*
 * Admin control for entering the active provider's Pardot credentials. Page_Load loads the
 * provider's settings, fills in the stored email and user key on first load, and sets the
 * localized label and button text. uxSave_OnClick runs after the validators pass. It creates
 * settings when none exist and saves through the provider only when a field is empty or differs
 * from the stored value. Any exception's message is shown in the error paragraph.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.MarketingAutomation.Connectors.Contracts;
using EPiServer.MarketingAutomationIntegration.Core;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.DataClasses;
using EPiServer.MarketingAutomationIntegration.Pardot.Contracts.Interfaces;
using EPiServer.MarketingAutomationIntegration.Pardot.Framework;
using HtmlGenericControl = System.Web.UI.HtmlControls.HtmlGenericControl;

namespace EPiServer.MarketingAutomationIntegration.Pardot.Views.Admin
{
    public partial class Settings : UserControlBase
    {
        /// <summary>
        /// Gives null if the active provider is not a PardotProvider. Page_Load dereferences it, so
        /// the control expects a PardotProvider to be active.
        /// </summary>
        private PardotProvider CurrentProvider
        {
            get
            {
                return WorkingContext.Current.ActiveProvider as PardotProvider;
            }
        }

        public PardotSettings PardotSettings { get; set; }
        
        protected void Page_Load(object sender, EventArgs e)
        {            
            // This is reloaded on every request, postbacks included. In Web Forms, Page_Load runs
            // before the click handler, so uxSave_OnClick compares against the stored values.
            PardotSettings = CurrentProvider.Settings as PardotSettings;

            // Only the first request fills the boxes, so values typed before a postback are not
            // overwritten. The password is never filled back in.
            if (!IsPostBack && PardotSettings != null && !string.IsNullOrEmpty(PardotSettings.UserName) && !string.IsNullOrEmpty(PardotSettings.UserKey))
            {               
                uxEmail.Text = PardotSettings.UserName;
                uxUserKey.Text = PardotSettings.UserKey;
            }

            lblEmail.Text = Translate("/EPiServer/pardot/admin/lblEmail");
            lblPassword.Text = Translate("/EPiServer/pardot/admin/lblPassword");
            lblUserKey.Text = Translate("/EPiServer/pardot/admin/lblUserKey");
            
            uxSave.Text = Translate("/EPiServer/pardot/admin/savebtn");
            uxSettings.Visible = true;
        }

        protected void uxSave_OnClick(object sender, EventArgs e)
        {
            pErrorMessage.Visible = false;
            pStatusMessage.Visible = false;
                        
            // IsValid reflects the three required-field validators, so the handler does nothing if
            // any box is empty.
            if (Page.IsValid)
            {
                try
                {
                    var addedPardotSettings = false;
                    var updatedPardotSettings = false;
                    if (PardotSettings == null)
                    {
                        PardotSettings = new PardotSettings
                        {
                            UserName = string.Empty,
                            Password = string.Empty,
                            UserKey = string.Empty
                        };

                        addedPardotSettings = true;
                    }

                    if (addedPardotSettings ||
                        string.IsNullOrEmpty(PardotSettings.UserName) ||
                        string.IsNullOrEmpty(PardotSettings.Password) ||
                        string.IsNullOrEmpty(PardotSettings.UserKey) ||
                        PardotSettings.UserName.ToLower() != uxEmail.Text.ToLower() ||
                        PardotSettings.Password != uxPassword.Text ||
                        PardotSettings.UserKey.ToLower() != uxUserKey.Text.ToLower())
                    {
                        PardotSettings.UserName = uxEmail.Text;
                        PardotSettings.Password = uxPassword.Text;
                        PardotSettings.UserKey = uxUserKey.Text;                        
                        // Stamped with local server time.
                        PardotSettings.LastUpdated = DateTime.Now;

                        updatedPardotSettings = true;
                    }

                    if (updatedPardotSettings)
                    {
                        CurrentProvider.SaveSettings(PardotSettings);
                    }

                    // The status message shows even when nothing changed and nothing was saved.
                    uxSettings.Visible = true;
                    
                    pStatusMessage.Visible = true;
                    pErrorMessage.Visible = false;
                }
                catch (Exception caught)
                {
                    pErrorMessage.Visible = true;
                    // Only the exception's message is shown; the status message stays hidden
                    // because it was cleared at the start.
                    pErrorMessage.InnerText = caught.Message;
                }
            }
        }
    }
}
