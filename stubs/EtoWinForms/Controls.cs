// Stand-in Eto platform over Mono's System.Windows.Forms: the common controls (labels, buttons, links,
// text boxes, check boxes, drop-downs, steppers, image views and drawables).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.StandIn.WinForms
{
    public class LabelHandler : WinControl<swf.Label, Label, Label.ICallback>, Label.IHandler
    {
        protected override swf.Label CreateControl() => new swf.Label { AutoSize = false, UseMnemonic = false, TextAlign = sd.ContentAlignment.MiddleLeft };
        public string Text { get => Control.Text; set { Control.Text = value; RequestLayout(); } }
        public Color TextColor { get => Control.ForeColor.ToEto(); set => Control.ForeColor = value.ToSD(); }
        /// <summary>
        /// This stub only keeps both alignments, and the native label stays left-aligned and
        /// vertically centred as CreateControl sets it. Eto aligns the label's text by them.
        /// </summary>
        public TextAlignment TextAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public WrapMode Wrap { get; set; } = WrapMode.Word;
        public TextTrimming Trimming { get; set; }
        public bool UseMnemonic { get; set; }
        public bool AlwaysShowMnemonic { get; set; }

        protected override Size Natural(Size available)
        {
            var width = Wrap != WrapMode.None && available.Width > 0 ? available.Width : int.MaxValue;
            var size = swf.TextRenderer.MeasureText(Control.Text ?? string.Empty, Control.Font, new sd.Size(width, int.MaxValue), swf.TextFormatFlags.WordBreak);
            return new Size(size.Width + 2, Math.Max(size.Height, Control.Font.Height) + 2);
        }

        public override void AttachEvent(string id)
        {
            if (id == TextControl.TextChangedEvent) Control.TextChanged += (s, e) => Callback.OnTextChanged(Widget, EventArgs.Empty);
            else base.AttachEvent(id);
        }
    }

    public class ButtonHandler : WinControl<swf.Button, Button, Button.ICallback>, Button.IHandler
    {
        Image _image;
        protected override swf.Button CreateControl()
        {
            var button = new swf.Button();
            button.Click += (s, e) => Callback.OnClick(Widget, EventArgs.Empty);
            return button;
        }
        public string Text { get => Control.Text; set { Control.Text = value; RequestLayout(); } }
        public Color TextColor { get => Control.ForeColor.ToEto(); set => Control.ForeColor = value.ToSD(); }
        public Image Image { get => _image; set { _image = value; Control.Image = value.ToSD(16); } }
        /// <summary>
        /// This stub only keeps the position, and the native button places its image its own way.
        /// Eto puts the image on the side given.
        /// </summary>
        public ButtonImagePosition ImagePosition { get; set; }
        public bool ImageNextToText { get; set; }
        public Size MinimumSize { get; set; } = new Size(80, 24);
        public bool UseMnemonic { get; set; }
        public bool AlwaysShowMnemonic { get; set; }

        protected override Size Natural(Size available)
        {
            // Measured from the text: Mono's button answers its current size, which would make a
            // button keep any height a layout once gave it.
            var text = swf.TextRenderer.MeasureText(Control.Text ?? string.Empty, Control.Font);
            var size = string.IsNullOrEmpty(Control.Text) && Control.Image != null
                ? new Size(Control.Image.Width + 8, Control.Image.Height + 8)
                : new Size(text.Width + 16, text.Height + 10);
            return string.IsNullOrEmpty(Control.Text) ? size : Size.Max(size, MinimumSize);
        }

        public override void AttachEvent(string id)
        {
            if (id == TextControl.TextChangedEvent) Control.TextChanged += (s, e) => Callback.OnTextChanged(Widget, EventArgs.Empty);
            else base.AttachEvent(id);
        }
    }

    public class LinkButtonHandler : WinControl<swf.LinkLabel, LinkButton, LinkButton.ICallback>, LinkButton.IHandler
    {
        protected override swf.LinkLabel CreateControl() => new swf.LinkLabel { AutoSize = false, UseMnemonic = false };
        public string Text { get => Control.Text; set { Control.Text = value; RequestLayout(); } }
        public Color TextColor { get => Control.LinkColor.ToEto(); set => Control.LinkColor = value.ToSD(); }
        public Color DisabledTextColor { get => Control.DisabledLinkColor.ToEto(); set => Control.DisabledLinkColor = value.ToSD(); }
        public WrapMode Wrap { get; set; }
        public TextTrimming Trimming { get; set; }
        protected override Size Natural(Size available)
        {
            var size = swf.TextRenderer.MeasureText(Control.Text ?? string.Empty, Control.Font);
            return new Size(size.Width + 4, size.Height + 2);
        }

        public override void AttachEvent(string id)
        {
            if (id == LinkButton.ClickEvent) Control.LinkClicked += (s, e) => Callback.OnClick(Widget, EventArgs.Empty);
            else if (id == TextControl.TextChangedEvent) Control.TextChanged += (s, e) => Callback.OnTextChanged(Widget, EventArgs.Empty);
            else base.AttachEvent(id);
        }
    }

    /// <summary>A text box, and the text box inside a text stepper: text, selection and the TextChanging events that masked input needs.</summary>
    public abstract class TextBoxBase<TNative, TWidget, TCallback> : WinControl<TNative, TWidget, TCallback>
        where TNative : swf.Control where TWidget : TextBox where TCallback : TextBox.ICallback
    {
        protected abstract swf.TextBox Box { get; }
        public string Text { get => Box.Text; set => Box.Text = value ?? string.Empty; }
        public Color TextColor { get => Box.ForeColor.ToEto(); set => Box.ForeColor = value.ToSD(); }
        public override Color BackgroundColor { get => Box.BackColor.ToEto(); set => Box.BackColor = value.A == 0 ? sd.SystemColors.Window : value.ToSD(); }
        public bool ReadOnly { get => Box.ReadOnly; set => Box.ReadOnly = value; }
        public int MaxLength { get => Box.MaxLength; set => Box.MaxLength = value; }
        /// <summary>
        /// This stub only keeps the text, so an empty box shows no hint. Eto draws the placeholder
        /// while the box is empty.
        /// </summary>
        public string PlaceholderText { get; set; }
        public int CaretIndex { get => Box.SelectionStart; set => Box.SelectionStart = value; }
        public Range<int> Selection
        {
            get => Range.FromLength(Box.SelectionStart, Box.SelectionLength);
            set { Box.SelectionStart = value.Start; Box.SelectionLength = value.Length(); }
        }
        public bool ShowBorder { get => Box.BorderStyle != swf.BorderStyle.None; set => Box.BorderStyle = value ? swf.BorderStyle.Fixed3D : swf.BorderStyle.None; }
        /// <summary>
        /// This stub only keeps the value, and the native box stays left-aligned. Eto aligns the
        /// text as set.
        /// </summary>
        public TextAlignment TextAlignment { get; set; }
        public AutoSelectMode AutoSelectMode { get; set; }
        public bool AlwaysShowSelection { get; set; }
        public void SelectAll() => Box.SelectAll();
        public int GetCharacterIndex(PointF point) => Box.GetCharIndexFromPosition(new sd.Point((int)point.X, (int)point.Y));
        protected override Size Natural(Size available) => new Size(100, Box.PreferredHeight);

        public override void AttachEvent(string id)
        {
            if (id == TextControl.TextChangedEvent)
                Box.TextChanged += (s, e) => Callback.OnTextChanged(Widget, EventArgs.Empty);
            else if (id == TextBox.TextChangingEvent)
            {
                // Typed characters and deletions are offered to the widget first; it may cancel them.
                Box.KeyPress += (s, e) =>
                {
                    if (e.KeyChar != '\b' && char.IsControl(e.KeyChar)) return;
                    var range = Box.SelectionLength > 0 || e.KeyChar != '\b'
                        ? Range.FromLength(Box.SelectionStart, Box.SelectionLength)
                        : Range.FromLength(Math.Max(0, Box.SelectionStart - 1), Box.SelectionStart > 0 ? 1 : 0);
                    var args = new TextChangingEventArgs(e.KeyChar == '\b' ? string.Empty : e.KeyChar.ToString(), range, true);
                    Callback.OnTextChanging(Widget, args);
                    e.Handled = args.Cancel;
                };
            }
            else base.AttachEvent(id);
        }
    }

    public class TextBoxHandler : TextBoxBase<swf.TextBox, TextBox, TextBox.ICallback>, TextBox.IHandler
    {
        protected override swf.TextBox CreateControl() => new swf.TextBox();
        protected override swf.TextBox Box => Control;
    }

    /// <summary>A text box with up and down buttons beside it.</summary>
    public class TextStepperHandler : TextBoxBase<swf.Panel, TextStepper, TextStepper.ICallback>, TextStepper.IHandler
    {
        readonly swf.TextBox _box = new swf.TextBox { Dock = swf.DockStyle.Fill };
        readonly swf.Panel _buttons = new swf.Panel { Dock = swf.DockStyle.Right, Width = 18 };
        protected override swf.TextBox Box => _box;
        protected override swf.Panel CreateControl()
        {
            var panel = new swf.Panel();
            swf.Button Step(string text, StepperDirection direction, swf.DockStyle dock)
            {
                var button = new swf.Button { Text = text, Dock = dock, Height = 11, Font = new sd.Font(sd.FontFamily.GenericSansSerif, 5) };
                button.Click += (s, e) => { if ((ValidDirection & (direction == StepperDirection.Up ? StepperValidDirections.Up : StepperValidDirections.Down)) != 0) Callback.OnStep(Widget, new StepperEventArgs(direction)); };
                return button;
            }
            _buttons.Controls.Add(Step("▼", StepperDirection.Down, swf.DockStyle.Bottom));
            _buttons.Controls.Add(Step("▲", StepperDirection.Up, swf.DockStyle.Top));
            panel.Controls.Add(_box);
            panel.Controls.Add(_buttons);
            panel.Height = _box.PreferredHeight;
            return panel;
        }
        public StepperValidDirections ValidDirection { get; set; } = StepperValidDirections.Both;
        public bool ShowStepper { get => _buttons.Visible; set => _buttons.Visible = value; }
    }

    /// <summary>A multi-line text box, plain or rich.</summary>
    public abstract class TextAreaBase<TNative, TWidget, TCallback> : WinControl<TNative, TWidget, TCallback>
        where TNative : swf.TextBoxBase where TWidget : TextArea where TCallback : TextArea.ICallback
    {
        public string Text { get => Control.Text; set => Control.Text = value ?? string.Empty; }
        public Color TextColor { get => Control.ForeColor.ToEto(); set => Control.ForeColor = value.ToSD(); }
        public bool ReadOnly { get => Control.ReadOnly; set => Control.ReadOnly = value; }
        public bool Wrap { get => Control.WordWrap; set => Control.WordWrap = value; }
        public string SelectedText { get => Control.SelectedText; set => Control.SelectedText = value; }
        public Range<int> Selection { get => Range.FromLength(Control.SelectionStart, Control.SelectionLength); set { Control.SelectionStart = value.Start; Control.SelectionLength = value.Length(); } }
        public int CaretIndex { get => Control.SelectionStart; set => Control.SelectionStart = value; }
        public bool AcceptsTab { get => Control.AcceptsTab; set => Control.AcceptsTab = value; }
        public virtual bool AcceptsReturn { get; set; } = true;
        public TextReplacements TextReplacements { get; set; }
        public TextReplacements SupportedTextReplacements => TextReplacements.None;
        public TextAlignment TextAlignment { get; set; }
        public bool SpellCheck { get; set; }
        public bool SpellCheckIsSupported => false;
        /// <summary>
        /// This stub only keeps the value, and the native box keeps its own border. Eto draws the
        /// border type set.
        /// </summary>
        public BorderType Border { get; set; } = BorderType.Bezel;
        public int TextLength => Control.TextLength;
        /// <summary>
        /// This stub ignores scrollToCursor. Eto scrolls to the caret when it is true.
        /// </summary>
        public void Append(string text, bool scrollToCursor) => Control.AppendText(text);
        public void SelectAll() => Control.SelectAll();
        public void ScrollTo(Range<int> range) { Control.SelectionStart = range.Start; Control.ScrollToCaret(); }
        public void ScrollToStart() => ScrollTo(Range.FromLength(0, 0));
        public void ScrollToEnd() => ScrollTo(Range.FromLength(Control.TextLength, 0));
        public override void AttachEvent(string id)
        {
            if (id == TextControl.TextChangedEvent) Control.TextChanged += (s, e) => Callback.OnTextChanged(Widget, EventArgs.Empty);
            else base.AttachEvent(id);
        }
    }

    public class TextAreaHandler : TextAreaBase<swf.TextBox, TextArea, TextArea.ICallback>, TextArea.IHandler
    {
        protected override swf.TextBox CreateControl() => new swf.TextBox { Multiline = true, ScrollBars = swf.ScrollBars.Vertical, WordWrap = true };
        public override bool AcceptsReturn { get => Control.AcceptsReturn; set => Control.AcceptsReturn = value; }
        protected override Size Natural(Size available) => new Size(200, 80);
    }

    /// <summary>Rich text: RTF in, plain formatting calls kept to what a reader needs.</summary>
    public class RichTextAreaHandler : TextAreaBase<swf.RichTextBox, RichTextArea, RichTextArea.ICallback>, RichTextArea.IHandler, ITextBuffer
    {
        protected override swf.RichTextBox CreateControl() => new swf.RichTextBox();
        /// <summary>
        /// These selection styles are only stored in this stub. Setting them changes no text, and
        /// reading them doesn't reflect the selection. Eto formats the selected text and reads its
        /// style back.
        /// </summary>
        public bool SelectionBold { get; set; }
        public bool SelectionItalic { get; set; }
        public bool SelectionUnderline { get; set; }
        public bool SelectionStrikethrough { get; set; }
        public Font SelectionFont { get; set; }
        public Color SelectionForeground { get; set; }
        public Color SelectionBackground { get; set; }
        public FontFamily SelectionFamily { get; set; }
        public FontTypeface SelectionTypeface { get; set; }
        public ITextBuffer Buffer => this;
        public IEnumerable<RichTextAreaFormat> SupportedFormats => new[] { RichTextAreaFormat.Rtf, RichTextAreaFormat.PlainText };
        protected override Size Natural(Size available) => new Size(300, 200);

        /// <summary>
        /// Each range formatter has an empty body in this stub, so the text keeps its look. Eto
        /// applies the style to the given range.
        /// </summary>
        public void SetFont(Range<int> range, Font font) { }
        public void SetFamily(Range<int> range, FontFamily family) { }
        public void SetTypeface(Range<int> range, FontTypeface typeface) { }
        public void SetForeground(Range<int> range, Color color) { }
        public void SetBackground(Range<int> range, Color color) { }
        public void SetBold(Range<int> range, bool bold) { }
        public void SetItalic(Range<int> range, bool italic) { }
        public void SetUnderline(Range<int> range, bool underline) { }
        public void SetStrikethrough(Range<int> range, bool strikethrough) { }
        public void Clear() => Control.Clear();
        public void Delete(Range<int> range) { Control.SelectionStart = range.Start; Control.SelectionLength = range.Length(); Control.SelectedText = string.Empty; }
        public void Insert(int position, string text) { Control.SelectionStart = position; Control.SelectionLength = 0; Control.SelectedText = text; }
        public void Load(Stream stream, RichTextAreaFormat format)
        {
            var text = new StreamReader(stream).ReadToEnd();
            if (format == RichTextAreaFormat.Rtf) Control.Rtf = text; else Control.Text = text;
        }
        public void Save(Stream stream, RichTextAreaFormat format)
        {
            var writer = new StreamWriter(stream);
            writer.Write(format == RichTextAreaFormat.Rtf ? Control.Rtf : Control.Text);
            writer.Flush();
        }
    }

    public class CheckBoxHandler : WinControl<swf.CheckBox, CheckBox, CheckBox.ICallback>, CheckBox.IHandler
    {
        protected override swf.CheckBox CreateControl()
        {
            var box = new swf.CheckBox { AutoSize = true, UseMnemonic = false };
            box.CheckStateChanged += (s, e) => Callback.OnCheckedChanged(Widget, EventArgs.Empty);
            return box;
        }
        public string Text { get => Control.Text; set { Control.Text = value; RequestLayout(); } }
        public Color TextColor { get => Control.ForeColor.ToEto(); set => Control.ForeColor = value.ToSD(); }
        public bool? Checked
        {
            get => Control.CheckState == swf.CheckState.Indeterminate ? (bool?)null : Control.Checked;
            set => Control.CheckState = value == null ? swf.CheckState.Indeterminate : value.Value ? swf.CheckState.Checked : swf.CheckState.Unchecked;
        }
        public bool ThreeState { get => Control.ThreeState; set => Control.ThreeState = value; }
        public bool UseMnemonic { get; set; }
        public bool AlwaysShowMnemonic { get; set; }
        public override void AttachEvent(string id)
        {
            if (id == TextControl.TextChangedEvent) Control.TextChanged += (s, e) => Callback.OnTextChanged(Widget, EventArgs.Empty);
            else base.AttachEvent(id);
        }
    }

    public class DropDownHandler : WinControl<swf.ComboBox, DropDown, DropDown.ICallback>, DropDown.IHandler
    {
        IEnumerable<object> _data;
        protected override swf.ComboBox CreateControl()
        {
            var box = new swf.ComboBox { DropDownStyle = swf.ComboBoxStyle.DropDownList };
            box.SelectedIndexChanged += (s, e) => Callback.OnSelectedIndexChanged(Widget, EventArgs.Empty);
            return box;
        }
        public IEnumerable<object> DataStore
        {
            get => _data;
            set
            {
                if (_data is INotifyCollectionChanged old) old.CollectionChanged -= Reload;
                _data = value;
                if (_data is INotifyCollectionChanged changing) changing.CollectionChanged += Reload;
                Reload(null, null);
            }
        }
        void Reload(object sender, NotifyCollectionChangedEventArgs e)
        {
            var selected = Control.SelectedIndex;
            Control.Items.Clear();
            foreach (var item in _data ?? Enumerable.Empty<object>())
                Control.Items.Add(ItemTextBinding?.GetValue(item) ?? item?.ToString() ?? string.Empty);
            Control.SelectedIndex = selected < Control.Items.Count ? selected : -1;
            RequestLayout();
        }
        public int SelectedIndex { get => Control.SelectedIndex; set => Control.SelectedIndex = value < Control.Items.Count ? value : -1; }
        public Color TextColor { get => Control.ForeColor.ToEto(); set => Control.ForeColor = value.ToSD(); }
        public IIndirectBinding<string> ItemTextBinding { get; set; }
        public IIndirectBinding<string> ItemKeyBinding { get; set; }
        /// <summary>
        /// This stub only keeps the value, and the native drop-down keeps its border. Eto removes
        /// the border when this is false.
        /// </summary>
        public bool ShowBorder { get; set; } = true;
        protected override Size Natural(Size available)
        {
            var width = Control.Items.Cast<object>().Select(i => swf.TextRenderer.MeasureText(i.ToString(), Control.Font).Width).DefaultIfEmpty(40).Max();
            return new Size(width + 30, Control.PreferredHeight);
        }
    }

    public class ImageViewHandler : WinControl<swf.PictureBox, ImageView, ImageView.ICallback>, ImageView.IHandler
    {
        Image _image;
        protected override swf.PictureBox CreateControl() => new swf.PictureBox { SizeMode = swf.PictureBoxSizeMode.Zoom };
        public Image Image { get => _image; set { _image = value; Control.Image = value.ToSD(); RequestLayout(); } }
        protected override Size Natural(Size available) => _image?.Size ?? Size.Empty;
    }

    /// <summary>A panel the widget paints itself.</summary>
    public class DrawableHandler : PanelBase<DrawableHandler.Canvas, Drawable, Drawable.ICallback>, Drawable.IHandler
    {
        public class Canvas : swf.Panel
        {
            public Canvas() { DoubleBuffered = true; ResizeRedraw = true; }
        }

        protected override Canvas CreateControl()
        {
            var canvas = new Canvas();
            canvas.Paint += (s, e) =>
            {
                var graphics = new Graphics(new GraphicsHandler(e.Graphics));
                Callback.OnPaint(Widget, new PaintEventArgs(graphics, new RectangleF(e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.Width, e.ClipRectangle.Height)));
            };
            return canvas;
        }
        public void Create() { }
        public void Create(bool largeCanvas) { }
        public void Update(Rectangle region) => Control.Invalidate(new sd.Rectangle(region.X, region.Y, region.Width, region.Height));
        public Graphics CreateGraphics() => new Graphics(new GraphicsHandler(Control.CreateGraphics()));
        public void CancelTextComposition() { }
        public void CommitTextComposition() { }
        public bool SupportsCreateGraphics => true;
        /// <summary>
        /// This stub only keeps the value and never passes it to the native panel. Eto lets a
        /// Drawable take keyboard focus when this is true.
        /// </summary>
        public bool CanFocus { get; set; }
    }
}

namespace Eto.StandIn.WinForms
{
    /// <summary>Eto's fixed mask over .NET's own MaskedTextProvider.</summary>
    public class FixedMaskedTextProviderHandler : FixedMaskedTextProvider.IHandler
    {
        System.ComponentModel.MaskedTextProvider _provider;
        public void Create(string mask, System.Globalization.CultureInfo culture, bool allowPromptAsInput, bool asciiOnly) =>
            _provider = new System.ComponentModel.MaskedTextProvider(mask, culture, allowPromptAsInput, '_', '\0', asciiOnly);
        public System.Globalization.CultureInfo Culture => _provider.Culture;
        public string Mask => _provider.Mask;
        public bool AllowPromptAsInput => _provider.AllowPromptAsInput;
        public bool AsciiOnly => _provider.AsciiOnly;
        public bool IsPassword { get => _provider.IsPassword; set => _provider.IsPassword = value; }
        public char PromptChar { get => _provider.PromptChar; set => _provider.PromptChar = value; }
        public char PasswordChar { get => _provider.PasswordChar; set => _provider.PasswordChar = value; }
        public bool IncludeLiterals { get => _provider.IncludeLiterals; set => _provider.IncludeLiterals = value; }
        public bool IncludePrompt { get => _provider.IncludePrompt; set => _provider.IncludePrompt = value; }
        public bool SkipLiterals { get => _provider.SkipLiterals; set => _provider.SkipLiterals = value; }
        public bool AutoAdvance { get; set; } = true;
        public bool MaskFull => _provider.MaskFull;

        public bool Insert(char character, ref int position)
        {
            if (!_provider.InsertAt(character, position, out var end, out _)) return false;
            position = end + 1;
            return true;
        }
        public bool Replace(char character, ref int position)
        {
            if (!_provider.Replace(character, position, out var end, out _)) return false;
            position = end + 1;
            return true;
        }
        public bool Delete(ref int position, int length, bool forward)
        {
            if (length == 0)
            {
                if (!forward) position--;
                length = 1;
            }
            if (position < 0 || position >= _provider.Length) { position = Math.Max(0, position); return false; }
            return _provider.RemoveAt(position, Math.Min(_provider.Length - 1, position + length - 1));
        }
        public bool Clear(ref int position, int length, bool forward) => Delete(ref position, length, forward);
        public void CommitText() { }
        public string DisplayText => _provider.ToDisplayString();
        public string Text
        {
            get => _provider.ToString(IncludePrompt, IncludeLiterals);
            set { _provider.Clear(); if (!string.IsNullOrEmpty(value)) _provider.Set(value); }
        }
        public bool MaskCompleted => _provider.MaskCompleted;
        public IEnumerable<int> EditPositions => Enumerable.Range(0, _provider.Length).Where(_provider.IsEditPosition);
        public bool IsEmpty => _provider.AssignedEditPositionCount == 0;
    }
}

namespace Eto.StandIn.WinForms
{
    public class KeyboardHandler : Keyboard.IHandler
    {
        // Mono can read the Caps Lock state only; typing always inserts.
        public bool IsKeyLocked(Keys key) => key == Keys.CapsLock && swf.Control.IsKeyLocked(swf.Keys.CapsLock);
        public IEnumerable<Keys> SupportedLockKeys => new[] { Keys.CapsLock };
        public Keys Modifiers => swf.Control.ModifierKeys.ToEto();
        public event EventHandler<EventArgs> ModifiersChanged { add { } remove { } }
    }
}
