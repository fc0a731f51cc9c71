/*
 * Builds PPLA label-printer command text in the inherited buffer while an XML job is read tag by
 * tag. BeginTag and EndTag receive each element. Setting elements either change state or append a
 * command line at once. X, Y, Mode and the font and bar-code settings are kept until Write formats
 * one text or bar-code field from them. A doc element brackets the label: STX L on entry, then E
 * and STX Q on exit. A label element sets the origin that later x and y elements are offset from.
 */
using System;
using System.Xml;
using System.Globalization;

namespace MonitorDeImpressao.Drivers
{
    /// <summary>
    /// Provides printer support for printers using the PPLA printer language.
    /// </summary>
    public class PPLA:PrinterDriver
    {
        public PPLA()
        {

        }

        /// <summary>
        /// Origin of the current label, read from the label element; x and y elements add to it.
        /// Both stay 0 until a label element is seen, and keep their values for later labels that
        /// lack one.
        /// </summary>
        double pos_x;
        double pos_y;

        /// <summary>
        /// Clear the buffer and sends controller back to printing mode.
        /// </summary>
        public override void Clear()
        {
            // After the base clear, appends STX Q (the memory clear below) and then Init's STX m,
            // in that order.
            base.Clear();
            ClearPrinterMemory();
            this.Init();
        }

        public override void Init()
        {
            buffer.Append((char)STX);
            buffer.AppendLine("m");
        }

        #region Basic Commands
        /// <summary>
        /// Begin a document
        /// </summary>
        public void BeginDoc()
        {
            // STX L opens label formatting; the field lines Write produces and the E from EndDoc
            // follow without an STX prefix.
            buffer.Append((char)STX);
            buffer.AppendLine("L");
        }

        public void EndDoc()
        {
            // E closes the label, then the same STX Q sequence that Clear uses is appended.
            buffer.AppendLine("E");

            this.ClearPrinterMemory();
        }
        #endregion

        #region Clearing Backfed Codes
        private void ClearPrinterMemory()
        {
            buffer.Append((char)STX);
            buffer.AppendLine("Q");
        }

        #endregion

        /// <summary>
        /// Maps the base BarCodeType to the one-letter PPLA symbology code; any type not listed
        /// here yields 'X'.
        /// </summary>
        private char GetBarCodeType()
        {
            if (BarCodeType == BarCode.Code_3_of_9)
                return 'A';
            else if (BarCodeType == BarCode.UPC_A)
                return 'B';
            else if (BarCodeType == BarCode.UPC_E)
                return 'C';
            else if (BarCodeType == BarCode.Interleaved_2_of_5)
                return 'D';
            else if (BarCodeType == BarCode.EAN_13)
                return 'F';
            else if (BarCodeType == BarCode.EAN_8)
                return 'G';
            else
                return 'X';
        }

        #region Write Data

        public override void Write(string text)
        {
            // Mode is set by the text and barcode elements in BeginTag; any other value, null
            // included, sends the data to WriteBarCode.
            if (this.Mode == "text")
            {
                buffer.Append(this.Orientation);
                buffer.Append(this.FontCode);
                buffer.Append(this.HorzMult);
                buffer.Append(this.VertMult);
                // A subtype of one to three characters is padded to three, so "5" becomes "005";
                // SetFont keeps it within that length.
                buffer.Append(this.SubTypeFontCode.PadLeft(3, '0'));
                // Positions are multiplied by 100 and truncated, with Y before X: Y = 0.5 gives 50
                // and "0050", and X = 1.234 gives 123 and "0123". PadLeft never shortens, so a
                // position of 100 or more gives five digits and widens the field.
                buffer.Append(((int)(Y * 100)).ToString().PadLeft(4, '0'));
                buffer.Append(((int)(X * 100)).ToString().PadLeft(4, '0'));
                buffer.AppendLine(text);
            }
            else
                this.WriteBarCode(text);
        }

         /// <summary>
         /// Builds one bar-code field line: orientation, symbology letter, wide and narrow bar
         /// widths, and height padded to three digits (25 gives "025"). The same Y and X fields as
         /// Write and then the data follow.
         /// </summary>
         public override void WriteBarCode(string text)
        {
            buffer.Append(this.Orientation);
            buffer.Append(this.GetBarCodeType());
            buffer.Append(this.WideBarWidth);
            buffer.Append(this.NarrowBarWidth);
            buffer.Append(this.BarCodeHeight.ToString().PadLeft(3,'0'));
            buffer.Append(((int)(Y * 100)).ToString().PadLeft(4, '0'));
            buffer.Append(((int)(X * 100)).ToString().PadLeft(4, '0'));
            buffer.AppendLine(text);
        }

        /// <summary>
        /// Elements are matched by local name only; after the base handling, unknown names have no
        /// effect.
        /// </summary>
        public override void BeginTag(XmlReader r)
        {
            base.BeginTag(r);
            if (r.LocalName == "label")
            {
                // The origin is read by attribute position, not by name: the first attribute
                // becomes pos_x and the second pos_y. The invariant culture makes "1.5" parse the
                // same under any machine locale.
                pos_x = double.Parse(r.GetAttribute(0), CultureInfo.InvariantCulture);
                pos_y = double.Parse(r.GetAttribute(1), CultureInfo.InvariantCulture);
            }
            else if (r.LocalName == "x")
                X = pos_x + double.Parse(r.GetAttribute(0), CultureInfo.InvariantCulture);
            else if (r.LocalName == "y")
                Y = pos_y + double.Parse(r.GetAttribute(0), CultureInfo.InvariantCulture);
            else if (r.LocalName == "text")
                Mode = "text";
            else if (r.LocalName == "doc")
                this.BeginDoc();
            else if (r.LocalName == "barcode")
            {
                // Type and height go to base methods, while the two widths fall back to 3 and 1
                // when their attributes are absent. Mode is switched last, so a following Write
                // emits a bar-code field.
                SetBarCode(r.GetAttribute("type"));
                SetBarCodeHeight(r.GetAttribute("height"));
                SetWideBarWidth(r.GetAttribute("wideBarWidth"));
                SetNarrowBarWidth(r.GetAttribute("narrowBarWidth"));
                Mode = "barcode";
            }
            else if (r.LocalName == "heat")
                SetHeat(r.GetAttribute("value"));
            else if (r.LocalName == "orientation")
                SetOrientation(r.GetAttribute("value"));
            else if (r.LocalName == "font")
                SetFont(r.GetAttribute("value"), r.GetAttribute("subtype"));
            else if (r.LocalName == "multiplicator")
                SetMultiplicator(r.GetAttribute("horz"), r.GetAttribute("vert"));
            else if (r.LocalName == "pixelSize")
                SetPixelSize(r.GetAttribute("width"), r.GetAttribute("height"));
            else if (r.LocalName == "continuosPaper")
                SetContinuosPaper(r.GetAttribute("size"));
            else if (r.LocalName == "enableSensorGap")
                this.EnableSensorGap();
            else if (r.LocalName == "enableReflexiveSensorGap")
                this.EnableReflexiveSensorGap();
            else if (r.LocalName == "feed")
                this.Feed();
            else if (r.LocalName == "backfeed")
                this.Backfeed(r.GetAttribute("size"));
            else if (r.LocalName == "printSpeed")
                this.SetPrintSpeed(r.GetAttribute("value"));

        }

        /// <summary>
        /// A missing attribute gives the default 3; a present but non-numeric value makes int.Parse
        /// throw.
        /// </summary>
        private void SetWideBarWidth(string width)
        {
            if (width != null)
            {
                WideBarWidth = int.Parse(width);
            }
            else
            {
                WideBarWidth = 3;
            }
        }

        /// <summary>
        /// Same pattern as SetWideBarWidth, with a default of 1.
        /// </summary>
        private void SetNarrowBarWidth(string width)
        {
            if (width != null)
            {
                NarrowBarWidth = int.Parse(width);
            }
            else
            {
                NarrowBarWidth = 1;

            }

        }

        /// <summary>
        /// Anything but a single-character font value falls back to "0". A subtype outside one to
        /// three characters also falls back to "0", which Write pads to "000".
        /// </summary>
        private void SetFont(string value, string subtype)
        {
            if (value != null && value.Length == 1)
                FontCode = value;
            else
                FontCode = "0";


            if (subtype != null && (subtype.Length >= 1 && subtype.Length <= 3))
                SubTypeFontCode = subtype;
            else
                SubTypeFontCode = "0";
        }

        private void SetMultiplicator(string horz, string vert)
        {
            // Both multipliers must be exactly one character. Unlike the width and font setters,
            // there is no default: a missing or longer value throws ApplicationException.
            if (horz != null && horz.Length == 1 && vert != null && vert.Length == 1)
            {
                HorzMult = horz;
                VertMult = vert;
            }
            else
            {
                throw new ApplicationException("PPLA XML DRIVER: Valores dos multiplicadores horz/vert inválidos");

            }
        }

        /// <summary>
        /// Only the closing doc element has an effect here, emitting E and the memory clear.
        /// </summary>
        public override void EndTag(XmlReader r)
        {
            base.EndTag(r);
            if (r.LocalName == "doc")
                this.EndDoc();
        }
        #endregion

        #region Extended Commands

        /// <summary>
        /// A width outside 1–2 or a height outside 1–3 is replaced by 1, so width 3 and height 2
        /// give "D12". A missing attribute makes int.Parse throw.
        /// </summary>
        public void SetPixelSize(string width, string height)
        {
            int w = int.Parse(width);
            int h = int.Parse(height);
            this.PixelWidth = (w <= 0 || w > 2) ? 1 : w;
            this.PixelHeight = (h <= 0 || h > 3) ? 1 : h;
            buffer.AppendLine("D" + PixelWidth.ToString() + PixelHeight.ToString());
        }

        public void Feed()
        {
            buffer.Append((char)STX);
            buffer.AppendLine("F");
        }

        /// <summary>
        /// The size is appended unchanged; a missing attribute leaves just STX f.
        /// </summary>
        public void Backfeed(string size)
        {
            buffer.Append((char)STX);
            buffer.AppendLine("f" + size);
        }

        public void SetHeat(string heat)
        {
            // Only values 2 to 20 emit a command, padded to two digits (5 gives "H05"). The values
            // 1, 0 and anything above 20 are dropped silently, while a non-numeric value throws.
            int h = int.Parse(heat);

            if (h > 1 && h <= 20)
                buffer.AppendLine("H" + h.ToString().PadLeft(2, '0'));
        }

        public void SetPrintSpeed(string speed)
        {
            // Speeds A to D pass through; anything else, null included, becomes "PC".
            if (speed == "A" || speed == "B" || speed == "C" || speed == "D")
                buffer.AppendLine("P" + speed);
            else
                buffer.AppendLine("PC");
        }

        public void SetContinuosPaper(string size)
        {
            buffer.Append((char)STX);
            buffer.AppendLine("c" + size);
        }

        public void EnableSensorGap()
        {
            buffer.Append((char)STX);
            buffer.AppendLine("e");
        }

        public void EnableReflexiveSensorGap()
        {
            buffer.Append((char)STX);
            buffer.AppendLine("r");
        }

        #endregion

        /// <summary>
        /// The value is parsed to int and later written as its decimal digits at the start of each
        /// field line.
        /// </summary>
        public void SetOrientation(string orientation)
        {
            this.Orientation = int.Parse(orientation);
        }
    }
}
