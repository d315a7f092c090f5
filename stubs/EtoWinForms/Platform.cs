// Stand-in Eto platform over Mono's System.Windows.Forms: registers a handler for each Eto widget the
// plug-in, the Rhino stand-in and the host use; where Eto.Forms ships a themed handler, that one.
using Eto.Drawing;
using Eto.Forms;
using Eto.Forms.ThemedControls;

namespace Eto.StandIn.WinForms
{
    /// <summary>
    /// Registers one factory per listed handler interface and reports no optional platform
    /// features. A widget with no entry here, such as MenuBar, ToolBar or Slider, gets no handler,
    /// so creating one fails, unlike on Eto's full WinForms platform.
    /// </summary>
    public class Platform : Eto.Platform
    {
        public override string ID => "StandIn.WinForms";
        public override bool IsDesktop => true;
        public override PlatformFeatures SupportedFeatures => PlatformFeatures.None;

        public Platform()
        {
            Add<Application.IHandler>(() => new ApplicationHandler());
            Add<Form.IHandler>(() => new FormHandler());
            Add<Dialog.IHandler>(() => new DialogHandler());
            Add<UITimer.IHandler>(() => new UITimerHandler());
            Add<Panel.IHandler>(() => new PanelHandler());
            Add<Scrollable.IHandler>(() => new ScrollableHandler());
            Add<TableLayout.IHandler>(() => new TableLayoutHandler());
            Add<PixelLayout.IHandler>(() => new PixelLayoutHandler());
            Add<Label.IHandler>(() => new LabelHandler());
            Add<Button.IHandler>(() => new ButtonHandler());
            Add<LinkButton.IHandler>(() => new LinkButtonHandler());
            Add<TextBox.IHandler>(() => new TextBoxHandler());
            Add<TextStepper.IHandler>(() => new TextStepperHandler());
            Add<TextArea.IHandler>(() => new TextAreaHandler());
            Add<RichTextArea.IHandler>(() => new RichTextAreaHandler());
            Add<CheckBox.IHandler>(() => new CheckBoxHandler());
            Add<DropDown.IHandler>(() => new DropDownHandler());
            Add<ImageView.IHandler>(() => new ImageViewHandler());
            Add<Drawable.IHandler>(() => new DrawableHandler());
            Add<GridView.IHandler>(() => new GridViewHandler());
            Add<GridColumn.IHandler>(() => new GridColumnHandler());
            Add<TextBoxCell.IHandler>(() => new TextBoxCellHandler());
            Add<ImageViewCell.IHandler>(() => new ImageViewCellHandler());
            Add<OpenFileDialog.IHandler>(() => new OpenFileDialogHandler());
            Add<SaveFileDialog.IHandler>(() => new SaveFileDialogHandler());
            Add<SelectFolderDialog.IHandler>(() => new SelectFolderDialogHandler());
            Add<Bitmap.IHandler>(() => new BitmapHandler());
            Add<Icon.IHandler>(() => new IconHandler());
            Add<IconFrame.IHandler>(() => new IconFrameHandler());
            Add<Font.IHandler>(() => new FontHandler());
            Add<FontFamily.IHandler>(() => new FontFamilyHandler());
            Add<Graphics.IHandler>(() => new GraphicsHandler());
            Add<Pen.IHandler>(() => new PenHandler());
            Add<SolidBrush.IHandler>(() => new SolidBrushHandler());
            Add<SystemColors.IHandler>(() => new SystemColorsHandler());
            Add<Fonts.IHandler>(() => new FontsHandler());
            Add<Screen.IScreensHandler>(() => new ScreensHandler());
            Add<Screen.IHandler>(() => new ScreenHandler());
            Add<Cursor.IHandler>(() => new CursorHandler());
            Add<SystemIcons.IHandler>(() => new SystemIconsHandler());
            Add<Keyboard.IHandler>(() => new KeyboardHandler());
            Add<FixedMaskedTextProvider.IHandler>(() => new FixedMaskedTextProviderHandler());
            Add<Splitter.IHandler>(() => new SplitterHandler());
            Add<TabControl.IHandler>(() => new TabControlHandler());
            Add<TabPage.IHandler>(() => new TabPageHandler());

            // Eto's own handlers, built of the controls above.
            Add<AboutDialog.IHandler>(() => new ThemedAboutDialogHandler());
            Add<FilePicker.IHandler>(() => new ThemedFilePickerHandler());
            Add<MessageBox.IHandler>(() => new ThemedMessageBoxHandler());
            Add<NumericStepper.IHandler>(() => new ThemedNumericStepperHandler());

        }
    }
}
