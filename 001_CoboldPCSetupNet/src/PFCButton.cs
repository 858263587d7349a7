namespace CoboldPCSetup.Net
{
    // Quick and dirty extensions to Button to show the label with hotkeys
    class PFCButton : System.Windows.Forms.Button
    {
        /// <summary>
        /// Holds the caption actually drawn; base.Text stays empty so the base button paints no
        /// text of its own under it.
        /// </summary>
        string bText;

        /// <summary>
        /// Set while the base button paints, so that it reads an empty Text and draws no caption.
        /// </summary>
        bool basePainting;

        public PFCButton()
        {
            bText = base.Text;
            base.Text = "";
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pevent)
        {
            basePainting = true;
            base.OnPaint(pevent);
            basePainting = false;

            System.Drawing.Rectangle r = this.ClientRectangle;
            System.Drawing.Size tSz = System.Drawing.Size.Empty;

            using (System.Drawing.StringFormat fmt = new System.Drawing.StringFormat())
            {
                fmt.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;

                // Measures with HotkeyPrefix.Show so the size includes the underline, capped at
                // the client area.
                System.Drawing.SizeF fSz = pevent.Graphics.MeasureString(bText, base.Font,
                    new System.Drawing.SizeF(r.Width, r.Height), fmt);
                tSz = System.Drawing.Size.Ceiling(fSz);

                // Leaves a 4 pixel margin inside the button edge before aligning the text.
                r.Inflate(-4, -4);
                r = VAlignWithin(tSz, r, base.TextAlign);
                r = HAlignWithin(tSz, r, base.TextAlign);

                // Output text with the same format, so the hotkey letter is underlined instead of
                // '&' being drawn and the caption cut short.
                pevent.Graphics.DrawString(bText, base.Font,
                    new System.Drawing.SolidBrush(base.ForeColor), r, fmt);
            }
        }

        /// <summary>
        /// Returns the rectangle moved horizontally and narrowed to the text width; with a
        /// right-aligned 100 wide area and 60 wide text, X moves by 40.
        /// </summary>
        protected System.Drawing.Rectangle HAlignWithin(System.Drawing.Size alignThis, System.Drawing.Rectangle withinThis,
            System.Drawing.ContentAlignment align)
        {
            // Figure horizontal alignment for left/center/right based on TextAlign
            bool right = false;
            bool center = false;

            if ((align == System.Drawing.ContentAlignment.BottomRight) ||
                (align == System.Drawing.ContentAlignment.MiddleRight) ||
                (align == System.Drawing.ContentAlignment.TopRight))
            {
                right = true;
            }
            if ((align == System.Drawing.ContentAlignment.BottomCenter) ||
                (align == System.Drawing.ContentAlignment.MiddleCenter) ||
                (align == System.Drawing.ContentAlignment.TopCenter))
            {
                center = true;
            }

            if (right)
            {
                withinThis.X += withinThis.Width - alignThis.Width;
            }
            else if (center)
            {
                // Adds 4 before halving, so center text sits slightly right; 100 wide area and 60
                // wide text move X by 22.
                withinThis.X += (withinThis.Width - alignThis.Width + 4) / 2;
            }

            withinThis.Width = alignThis.Width;
            return withinThis;
        }

        /// <summary>
        /// Returns the rectangle moved vertically and shrunk to the text height, mirroring
        /// HAlignWithin.
        /// </summary>
        protected System.Drawing.Rectangle VAlignWithin(System.Drawing.Size alignThis, System.Drawing.Rectangle withinThis,
            System.Drawing.ContentAlignment align)
        {
            // Figure vertical alignment for top/middle/bottom based on TextAlign
            bool down = false;
            bool center = false;
            if ((align == System.Drawing.ContentAlignment.BottomCenter) ||
                (align == System.Drawing.ContentAlignment.BottomLeft) ||
                (align == System.Drawing.ContentAlignment.BottomRight))
            {
                down = true;
            }
            if ((align == System.Drawing.ContentAlignment.MiddleCenter) ||
                (align == System.Drawing.ContentAlignment.MiddleLeft) ||
                (align == System.Drawing.ContentAlignment.MiddleRight))
            {
                center = true;
            }

            if (down)
            {
                withinThis.Y += withinThis.Height - alignThis.Height;
            }
            else if (center)
            {
                // Same +4 bias as the horizontal case, pushing middle text slightly down.
                withinThis.Y += (withinThis.Height - alignThis.Height + 4) / 2;
            }

            withinThis.Height = alignThis.Height;
            return withinThis;
        }

        /// <summary>
        /// Reads return the shown caption, but the empty base text while the base button paints;
        /// writes keep the base text empty so the base paint never draws it.
        /// </summary>
        public override string Text
        {
            get
            {
                return (basePainting ? base.Text : bText);
            }
            set
            {
                bText = value;
                base.Text = "";
            }
        }


    }
}
