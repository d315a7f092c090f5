/*
 * Shows a fixed-size banner image with two link buttons laid over it in a PixelLayout. The
 * Drawable, the layout and the panel all take the image's size. The Docs link opens the help URL
 * through LinkUtilities.OpenUrl. The Licensing link only gets a command when a license URL is
 * given, and callers can attach click handlers or change its text, colour and tooltip afterwards.
 */
using System;
using TELSAZO.Palette.Utilities;
using Eto.Drawing;
using Eto.Forms;

namespace TELSAZO.Palette.UI.Controls;

public class BannerWithOverlay : Panel
{
    public BannerWithOverlay(
        Image bannerImage,
        string help_url = "https://docs.product.example/about/",
        string license_url = null) 
    {
        // The null check runs first because every size below is read from the image.
        _bannerImage = bannerImage ?? throw new ArgumentNullException( nameof( bannerImage ) );
        _defaultHelpUrl = help_url;
        
        _drawable = new Drawable
        {
            Size = _bannerImage.Size,
            BackgroundColor = Colors.Transparent
        };
        
        // The image is drawn at the origin at its own pixel size, with no scaling to the control.
        _drawable.Paint += ( sender, e ) => e.Graphics.DrawImage( _bannerImage, 0, 0 );

        _helpLink = new LinkButton
        {
            Text = "Docs",
            ToolTip = "docs.product.example",
            TextColor = Colors.Black,
            Font = new Font("Segoe UI", 8, FontStyle.None, FontDecoration.Underline),
            Command = new Command( ( _, __ ) =>TELSAZO.Palette.Utilities.LinkUtilities.OpenUrl( _defaultHelpUrl ) )
        };
        
        _licenseLink = new LinkButton
        {
            Text = "Licensing",
            TextColor = Colors.Black,
            Font = new Font("Segoe UI", 8, FontStyle.None, FontDecoration.Underline),
        };
        
        // A null or whitespace URL leaves the link with no command, so a click does nothing unless
        // a handler is attached.
        if (!string.IsNullOrWhiteSpace(license_url))
            _licenseLink.Command = new Command( ( _, __ ) => TELSAZO.Palette.Utilities.LinkUtilities.OpenUrl( license_url ) );
        
        _layout = new PixelLayout
        {
            Size = _bannerImage.Size
        };
        
        // Controls added later are laid out above earlier ones, so the links sit on top of the
        // image.
        _layout.Add( _drawable, Point.Empty );
        _layout.Add( _helpLink, new Point( 0,10 ) );
        _layout.Add( _licenseLink, new Point( 0,20 ) );
        
        // The x of 0 used above applies only until the first size change. After that, each link is
        // right-aligned 10 px from the edge, at y 10 and y 55. For example, a width of 400 and a
        // link 40 px wide give x = 350.
        SizeChanged += ( _, __ ) =>
        {
            var helpRight = Width - _helpLink.Width - 10;
            _layout.Move( _helpLink, new Point( helpRight, 10 ) );
            var licenceRight = Width - _licenseLink.Width - 10;
            _layout.Move( _licenseLink, new Point( licenceRight, 55 ) );
        };

        Size = _bannerImage.Size;
        Content = _layout;
    }
    

    /// <summary>
    /// This and the LicenseLinkClicked event both subscribe to the same Click event of the link.
    /// </summary>
    public void SetLicenseLinkHandler(EventHandler<EventArgs> handler)
    {
        _licenseLink.Click += handler;
    }
    
    public event EventHandler<EventArgs> LicenseLinkClicked
    {
        add => _licenseLink.Click += value;
        remove => _licenseLink.Click -= value;
    }

    public void SetLicenseLinkText(string text)
    {
        _licenseLink.Text = text;
    }
    
    public void SetLicenseLinkTextColour(Color colour)
    {
        _licenseLink.TextColor = colour;
    }

    public void SetLicenseLinkTooltip(string tooltip)
    {
        _licenseLink.ToolTip = tooltip;
    }


    
    readonly Image _bannerImage;
    readonly Drawable _drawable;
    readonly LinkButton _helpLink;
    readonly LinkButton _licenseLink;
    readonly PixelLayout _layout;
    readonly string _defaultHelpUrl;
}
