/*
 * Shows the license text read-only and records whether the user accepted it. Ticking the checkbox
 * sets UserAgreedToTerms and enables Agree, and unticking clears both. Agree then only closes the
 * dialog, while Disagree clears the flag before closing.
 */
using Eto.Drawing;
using Eto.Forms;
using TELSAZO.Logging;
using Rhino;
using System;
using Rhino.Input.Custom;
using Rhino.UI;
using TELSAZO.Palette.Language;
using TELSAZO.Palette.Data;

namespace TELSAZO.Palette.Views
{
  public class EtoEULA : Dialog
  {
    private bool userAgreedToTerms;
    private RichTextArea rtEULA;
    private CheckBox cbIHaveReadAndAgreeToEULA;
    private Button btnDisagree;
    private Button btnAgree;
    internal bool UserAgreedToTerms { get => userAgreedToTerms; set => userAgreedToTerms = value; }

    public EtoEULA(RhinoDoc doc)
    {
      // The RTF comes from an embedded resource, and the area is read-only with dropping disabled,
      // so the displayed terms cannot be edited.
      rtEULA = new RichTextArea()
      {
        Rtf = AssemblyResource.eula,
        AllowDrop = false,
        ToolTip = strings.EULA,
        ReadOnly = true,
        Height = 380
      };


      cbIHaveReadAndAgreeToEULA = new CheckBox
      {
        Text = strings.EULAPersonalStatement,
        Enabled = true,
        Checked = false
      };

      btnDisagree = new Button() { Text = strings.Disagree, Width = 100 };
      // Agree starts disabled, and only the checkbox handler enables it.
      btnAgree = new Button() { Text = strings.Agree, Width = 100, Enabled = false };

      ClientSize = new Size(800, 450);
      Title = strings.EULAViewTitle;
      Icon = AssemblyResource.appicon_eto;

      var layout = new DynamicLayout
      {
        DefaultSpacing = new Size(5, 5),
        Padding = new Padding(10),
      };
      layout.AddSeparateRow(new Label { Text = strings.ConditionalPermissionStatement });
      layout.AddSeparateRow(rtEULA);
      layout.AddSeparateRow(btnDisagree, null, cbIHaveReadAndAgreeToEULA, btnAgree);

      Content = layout;

      cbIHaveReadAndAgreeToEULA.CheckedChanged += CbIHaveReadAndAgreeToEULA_CheckedChanged;
      btnAgree.Click += BtnAgree_Click;
      btnDisagree.Click += BtnDisagree_Click;
    }

    private void BtnDisagree_Click(object sender, EventArgs e)
    {
      UserAgreedToTerms = false;
      Close();
    }

    /// <summary>
    /// The flag is already true here, because ticking the checkbox is the only way this button
    /// becomes enabled.
    /// </summary>
    private void BtnAgree_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void CbIHaveReadAndAgreeToEULA_CheckedChanged(object sender, EventArgs e)
    {
      // The flag and the Agree button always change together, so Agree can close the dialog only
      // while the flag is true.
      if ((sender as CheckBox).Checked.Value)
      {
        userAgreedToTerms = true;
        btnAgree.Enabled = true;
      }
      else
      {
        userAgreedToTerms = false;
        btnAgree.Enabled = false;
      }
    }
  }
}
