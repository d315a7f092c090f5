/*
 * A panel that shows a caption followed by a horizontal divider line, for heading a section of a
 * form. The Text and Color properties read and write the inner label and divider directly, so
 * nothing is cached here.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Runtime;
using Rhino.UI.Controls;

namespace TELSAZO.Palette.Resource.UI.Controls
{
    internal class LabelSeparator : Panel
    {
        readonly Label m_label;
        readonly Divider m_divider;

        public string Text
        {
            get { return m_label.Text;
                }
            set { m_label.Text = value;
                }
        }

        public Color Color
        {
            get { return m_divider.Color;
                }
            set { m_divider.Color = value;
                }
        }

        public LabelSeparator()
        {
            m_label = new Label();
            m_divider = new Divider();
            // On macOS the divider is set to dark gray. On other platforms it keeps the Divider's
            // default colour until Color is assigned.
            if ( HostUtils.RunningOnOSX )
            {
                m_divider.Color = Colors.DarkGray;
            }
            // The divider's StackLayoutItem has expand set to true, so it fills whatever width the
            // label leaves. Stretch alignment gives the line the full row height to centre in.
            Content = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                VerticalContentAlignment = VerticalAlignment.Stretch,
                Spacing = 2,
                Items =
          {
            m_label,
            new StackLayoutItem( m_divider, true )
          }
            };
        }
    }
}
