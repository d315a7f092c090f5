/*
 * A modal dialog that shows a prompt, a comment box and Cancel/Send buttons for an exception
 * supplied by the caller. Send records the exception together with the typed comment through
 * Logger.LogError, then closes with Ok. Cancel closes with Cancel and logs nothing.
 */
using Eto.Drawing;
using Eto.Forms;
using TELSAZO.Logging;
using TELSAZO.Palette.Resource.UI.Controls;
using Rhino;
using System;
using System.Drawing;
using Size = Eto.Drawing.Size;


using TELSAZO.Palette.Data;
using TELSAZO.Palette.Language;


namespace TELSAZO.Palette.Views
{
    public class EtoSupport : Dialog<DialogResult>
    {
        readonly TextBox tbFrom;
        readonly TextArea taComment;
        readonly Button btnSend;
        readonly Button btnCancel;
        readonly Exception exception;

        public EtoSupport( RhinoDoc doc,Exception ex )
        {
            tbFrom = new TextBox { Width = 300, ToolTip = TELSAZO.Palette.Language.strings.Email };
            taComment = new TextArea { Width = 300, Height = 150, ToolTip = TELSAZO.Palette.Language.strings.Comment };
            btnSend = new Button { Text = TELSAZO.Palette.Language.strings.Send, Width = 100, Enabled = true };
            btnCancel = new Button { Text = TELSAZO.Palette.Language.strings.Cancel, Width = 100, Enabled = true };
            exception = ex;

            // A height of -1 lets the layout decide the height, while the width is fixed at 500.
            ClientSize = new Size( 500,-1 );
            Title = TELSAZO.Palette.Properties.Settings.Default.InformalApplicationName + " - " + TELSAZO.Palette.Language.strings.Support;
            Icon = AssemblyResource.appicon_eto;

            var layout = new DynamicLayout { DefaultSpacing = new Size( 5,5 ), Padding = new Padding( 10 ) };

            layout.AddSeparateRow( new Control [] { new Label() { Text = strings.SupportErrorBodyPrompt } } );
            layout.AddSeparateRow( new Control [] { taComment } );
            // The null cell is an expanding spacer, so Cancel sits at the left and Send at the
            // right.
            layout.AddSeparateRow( new Control [] { btnCancel, null, btnSend } );

            Content = layout;

            // create events
            btnSend.Click += BtnSend_Click;
            btnCancel.Click += BtnCancel_Click;
        }

        void BtnCancel_Click( object sender,EventArgs e )
        {
            Result = DialogResult.Cancel;
            Close();
        }

        void BtnSend_Click( object sender,EventArgs e )
        {
            // Result is set before Close so the caller waiting on the modal dialog receives Ok.
            Result = DialogResult.Ok;
           
            // Logging runs before Close, so the dialog stays open while the log call completes.
            Logger.LogError( exception, taComment.Text );
            Close();
        }
    }
}
