/*
 * Emits the command set for the "MP-4200-TH" printer. Formatting and cut hooks append ESC-prefixed
 * sequences, and text nodes are written either as lines or as barcode data. BeginTag switches Mode
 * between "text" and "barcode", but EndTag leaves it unchanged. As a result, text after a closed
 * barcode element is still treated as barcode data until a text element appears.
 */
using System;
using System.Xml;

namespace MonitorDeImpressao.Drivers
{
    public class MP_4200_TH: PrinterDriver
    {		
        /// <summary>
        /// The base constructor calls the overridden Clear, so the buffer already starts with the
        /// STX character before these two sequences. The height of 192 lasts only until a barcode
        /// tag calls SetBarCodeHeight, which sets 80 when no height attribute is given.
        /// </summary>
        public MP_4200_TH() 
        {
            buffer.Append("\u001D\u00F9\u0035\u0000");
            buffer.Append("\u001D\u00F9\u0037\u0002");
            BarCodeWidth = 3;
            BarCodeHeight = 192;
		}

        #region Operações de Impressão
         public override void Init() 
        { 
            base.Init ();
            buffer.Append(ESC + "@");
        }

        public override void Clear() 
        { 
            base.Clear();
            buffer.Append((char)STX);
        }

        public override void Advance(int times = 1)
        {
            // The count is sent as a single character with that code, so 3 becomes the char with
            // code 3; Convert.ToChar throws for negative counts.
            buffer.Append(ESC + "d" + Convert.ToChar(times));
        }

        public override void FullCut() 
        { 
            buffer.Append(ESC + "i");
        }

        public override void PartialCut() 
        {
            buffer.Append(ESC + "m");
        }

        /// <summary>
        /// Normal style is produced by ending both condensed and expanded modes.
        /// </summary>
        public override void BeginNormal() 
        {
            EndCondensed();
            EndExpanded();
        }		
		public override void BeginCondensed() 
        { 
            buffer.Append(ESC + "\u000F");
        }

        public override void EndCondensed() 
        {
            buffer.Append(ESC + "P");
        }

        public override void BeginExpanded() 
        { 
            buffer.Append(ESC + "W" + 1);
        }

        public override void EndExpanded() 
        { 
            buffer.Append(ESC + "W" + 0);
        }
		
        public override void BeginBold() 
        { 
            buffer.Append(ESC + "E");
        }

        public override void EndBold() 
        {
            buffer.Append(ESC + "F");
        }

        public override void Write(String text) 
        {
            if (Mode == "text")
            {
                // AppendLine adds Environment.NewLine after each text node.
                this.buffer.AppendLine(text);                
            }
            else this.WriteBarCode(text);
        }

        public override void WriteBarCode(String text)
        {
            // These settings are emitted for every barcode type, but data follows only for EAN-13.
            buffer.Append((char)(0x1d) + "h" + Convert.ToChar(this.BarCodeHeight));
            buffer.Append((char)(0x1d) + "w" + Convert.ToChar(this.BarCodeWidth));
            buffer.Append((char)(0x1d) + "H" + (char)0x2);
            buffer.Append((char)(0x1d) + "f" + (char)0x0);

            if (BarCodeType == BarCode.EAN_13)
            {
                buffer.Append((char)(0x1d) + "k" + (char)0x2);
                // Short input is padded with leading zeros to 12 characters, so "789123" becomes
                // "000000789123"; longer input is not truncated.
                buffer.Append(text.PadLeft(12, '0'));
                buffer.Append((char)0);
            }

        }

        #endregion

        public override void BeginTag(XmlReader r)
        {
            base.BeginTag(r);

            if (r.LocalName == "text") this.Mode = "text";
            else if (r.LocalName == "barcode")
            {
                SetBarCode(r.GetAttribute("type"));
                SetBarCodeHeight(r.GetAttribute("height"));
                this.Mode = "barcode";
            }
        }

        public override void EndTag(XmlReader r)
        {
            base.EndTag(r);
        }
        
    }
}
