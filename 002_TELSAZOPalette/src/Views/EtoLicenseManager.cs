/*
 * Shows a licensing dialog where the user types a product key, activates it or deactivates the
 * current license. On success it refreshes the document's main panel and closes. The Activate
 * button tracks whether the typed text matches the key pattern, and pressing Enter triggers
 * Activate under the same check. Deactivate is visible only while the current license is valid;
 * UpdateUI sets that at construction and again after a deactivate attempt.
 */
using TELSAZO.Logging;
using TELSAZO.Palette.Data;
using TELSAZO.Palette.Licensing;
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Diagnostics;
using Rhino;
using Rhino.UI;

namespace TELSAZO.Palette.Views
{
    public class EtoLicenseManager : Eto.Forms.Dialog<DialogResult>
    {
        RhinoDoc doc;

        private readonly DynamicLayout layout_licensed;
        private readonly DynamicLayout layout_unlicensed;
        private readonly MaskedTextBox mtbLicenseKey;
        private readonly LinkButton lbObtainLicenseKey;
        private readonly Label lbLicenseDetails;
        private readonly Label laMessage;

        private readonly Button btnCancel;
        private readonly Button btnActivate;
        private readonly Button btnDeactivate;

        public EtoLicenseManager(RhinoDoc doc)
        {
            this.layout_licensed = new DynamicLayout { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };
            this.layout_unlicensed = new DynamicLayout { DefaultSpacing = new Size(5, 5), Padding = new Padding(10) };

            // MaxLength and the masking provider limit what can be typed; the regex checks in the
            // handlers decide whether the key is complete.
            this.mtbLicenseKey = new MaskedTextBox()
            {
                PlaceholderText = SettingDefaults.PRODUCT_KEY_PLACEHOLDER_TEXT,
                ShowPlaceholderWhenEmpty = true,
                MaxLength = 19,
                Provider = new FixedMaskedTextProvider(SettingDefaults.PRODUCT_KEY_TEXTBOX_FILTER),
                
                ToolTip = Language.strings.EnterLicenseKey
            };

            //to get the Beta LIcense Keys
            this.lbObtainLicenseKey = new LinkButton { Text = Language.strings.ObtainBetaLicense };

            this.lbLicenseDetails = new Label()
            {
                Width = 300,                
                ToolTip = Language.strings.Comment
            };

            this.laMessage = new Label()
            {
                Text = Language.strings.EnterLicenseKeyMessage,
                VerticalAlignment = VerticalAlignment.Top
            };

            this.btnCancel = new Button()
            {
                Text = Language.strings.Cancel,
                Width = 100,
                Enabled = true
            };

            this.btnActivate = new Button()
            {
                Text = Language.strings.Activate,
                Width = 100,
                Enabled = true
            };

            this.btnDeactivate = new Button()
            {
                Text = Language.strings.Deactivate,
                Width = 100,
                Enabled = true
            };

            // Dialog properties
            this.ClientSize = new Size(500, -1);
            this.Title = $"{TELSAZO.Palette.Properties.Settings.Default.InformalApplicationName} - {Language.strings.Licensing}";
            this.Icon = Data.AssemblyResource.appicon_eto;
            this.doc= doc;

            this.AutoSize = true;

            layout_unlicensed.AddSeparateRow(new Label { Text = Language.strings.EnterLicenseKey });
            layout_unlicensed.AddSeparateRow(this.mtbLicenseKey);
            layout_unlicensed.AddSeparateRow(this.laMessage);
            layout_unlicensed.AddSeparateRow(this.lbObtainLicenseKey);
            layout_unlicensed.AddSeparateRow(new Label { Text = string.Empty });
            // The null between Deactivate and Activate is a spacer that pushes Activate to the
            // right end of the row.
            layout_unlicensed.AddSeparateRow(btnCancel, btnDeactivate, null, btnActivate);

            // No text change happens in the constructor, so Activate stays enabled from its
            // initializer until the first edit; BtnActivate_Click repeats the pattern check for
            // that reason.
            this.mtbLicenseKey.TextChanged += this.MtbLicenseKey_TextChanged;
            this.mtbLicenseKey.KeyUp += this.MtbLicenseKey_KeyUp;
            this.btnActivate.Click += this.BtnActivate_Click;
            this.btnDeactivate.Click += this.BtnDeactivate_Click;
            this.btnCancel.Click += this.BtnCancel_Click;
            this.lbObtainLicenseKey.Click += this.LbObtainLicenseKey_Click;

            this.Content = layout_unlicensed;

            UpdateUI();
        }

        private void LbObtainLicenseKey_Click(object sender, System.EventArgs e)
        {
            // Opens the configured product URL through the operating system's default handler; the
            // returned process is discarded.
            _ = Process.Start(TELSAZO.Palette.Properties.Settings.Default.ProductURL);
        }

        private void MtbLicenseKey_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter acts as an Activate click only when the text matches the key pattern;
            // otherwise the key press does nothing.
            if (e.Key == Keys.Enter)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(this.mtbLicenseKey.Text, SettingDefaults.PRODUCT_KEY_PATTERN))
                {
                    this.btnActivate.PerformClick();
                }
            }
        }

        private void MtbLicenseKey_TextChanged(object sender, System.EventArgs e)
        {
            this.btnActivate.Enabled = System.Text.RegularExpressions.Regex.IsMatch(this.mtbLicenseKey.Text, SettingDefaults.PRODUCT_KEY_PATTERN);
        }

        private void UpdateUI()
        {
            this.btnDeactivate.Visible = LicenseSpringLicensing.IsValid;
        }

        private void BtnCancel_Click(object sender, System.EventArgs e)
        {
            this.Result = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Shows a checking message and then calls the activation. On success, it confirms in a
        /// message box, refreshes the main panel and closes. On failure, it shows the returned
        /// error in both the label and a message box and leaves the dialog open for another try.
        /// Text that does not match the pattern only clears the label.
        /// </summary>
        private void BtnActivate_Click(object sender, System.EventArgs e)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(this.mtbLicenseKey.Text, SettingDefaults.PRODUCT_KEY_PATTERN))
            {
                laMessage.Text = Language.strings.CheckingLicense;
                
                if (LicenseSpringLicensing.Activate(this.mtbLicenseKey.Text, out string error))
                {
                    _ = Dialogs.ShowMessage(Language.strings.LicenseSuccessfullyActivated, Language.strings.Message);

                    // The panel is refreshed only if one exists for this document.
                    if (Panels.GetPanel<EtoMainPanel>(doc) is EtoMainPanel p)
                    {
                        //now update the panel
                        p.UpdateControlText();
                    }
                    this.Close();
                }
                else
                {
                    laMessage.Text = error;
                    _ = Dialogs.ShowMessage(error, Language.strings.Message);
                }
            }
            else
            {
                laMessage.Text = string.Empty;
            }
        }

        /// <summary>
        /// Acts only when a current license exists and reports itself valid; with no license the
        /// click does nothing. After a successful deactivation the dialog closes. UpdateUI runs in
        /// either case, hiding Deactivate once the license is no longer valid.
        /// </summary>
        private void BtnDeactivate_Click(object sender, System.EventArgs e)
        {
            var license = LicenseSpringLicensing.CurrentLicense;

            if (license != null && license.IsValid())
            {
                if (LicenseSpringLicensing.Deactivate(out string info))
                {
                    Dialogs.ShowMessage(Language.strings.LicenseSuccessfullyDeactivated, Language.strings.Message);

                    if (Panels.GetPanel<EtoMainPanel>(doc) is EtoMainPanel p)
                    {
                        //now update the panel
                        p.UpdateControlText();
                    }

                    this.Close();
                }

                this.UpdateUI();
            }
        }
    }
}
