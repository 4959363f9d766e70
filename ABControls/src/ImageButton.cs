using System.Drawing;
using System.Windows.Forms;

namespace ABControls
{
    /// <summary>
    /// A control that draws its Image and raises Click when tapped.
    /// </summary>
    public class ImageButton : Control
    {
        private Image image;

        public Image Image
        {
            get { return image; }
            set { image = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (image != null)
                e.Graphics.DrawImage(image, 0, 0);
            base.OnPaint(e);
        }
    }
}
