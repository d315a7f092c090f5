/*
 * Wraps a borderless text box between an icon and a clear button, and uses the panel's own
 * background as the frame. Each change to the inner text updates whether the clear button shows,
 * then is raised again as this panel's TextChanged. Text, placeholder and both icons are passed
 * straight through to the inner controls.
 */
using System;
using TELSAZO.Palette.Utilities;
using Eto.Drawing;
using Eto.Forms;

namespace TELSAZO.Palette.UI.Controls;

/// <summary>
/// A search box: a search icon, the text box and a button that clears it, framed in the theme's
/// border colour, which brightens while the text box has focus.
/// </summary>
public class SearchBoxWithIcon : Panel
{
    readonly TextBox _textBox;
    readonly ImageView _searchIcon = new ImageView { Size = ThemeManager.IconSize };
    readonly Button _clearButton = new Button { Size = ThemeManager.ClearButtonSize, Visible = false };

    public SearchBoxWithIcon(string placeholder)
    {
        _textBox = new TextBox
        {
            PlaceholderText = placeholder,
            Font = ThemeManager.DefaultFont,
            TextColor = ThemeManager.Text,
            BackgroundColor = ThemeManager.Background,
            ShowBorder = false
        };

        // The clear button shows only while there is text to clear.
        _clearButton.Click += (sender, e) => _textBox.Text = string.Empty;
        // Clearing through the button also sets the inner text, so this handler runs for it too.
        _textBox.TextChanged += (sender, e) =>
        {
            _clearButton.Visible = !string.IsNullOrEmpty(_textBox.Text);
            // The sender passed on is this panel, not the inner text box.
            TextChanged?.Invoke(this, e);
        };
        _textBox.GotFocus += (sender, e) => BackgroundColor = ThemeManager.Border(true);
        _textBox.LostFocus += (sender, e) => BackgroundColor = ThemeManager.Border(false);

        // The one-pixel padding leaves a rim of the panel's background around the layout. That rim
        // is the visible border, because the layout paints the normal background over everything
        // inside it.
        Padding = new Padding(1);
        BackgroundColor = ThemeManager.Border(false);
        Content = new TableLayout(new TableRow(new TableCell(_searchIcon), new TableCell(_textBox, true), new TableCell(_clearButton)))
        {
            Padding = ThemeManager.TightPadding,
            Spacing = new Size(4, 0),
            BackgroundColor = ThemeManager.Background
        };
    }

    public string Text
    {
        get => _textBox.Text;
        set => _textBox.Text = value;
    }

    public string PlaceholderText
    {
        get => _textBox.PlaceholderText;
        set => _textBox.PlaceholderText = value;
    }

    public Icon SearchIcon
    {
        get => _searchIcon.Image as Icon;
        set => _searchIcon.Image = value;
    }

    public Icon ClearIcon
    {
        get => _clearButton.Image as Icon;
        set => _clearButton.Image = value;
    }

    public event EventHandler<EventArgs> TextChanged;
}
