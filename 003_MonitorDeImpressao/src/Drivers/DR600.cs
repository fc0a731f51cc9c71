/*
 * Emits the command set for the printer named "DR600" in XMLPrinterHelper. Its overrides of the
 * PrinterDriver formatting and cut hooks append fixed control sequences to the shared buffer
 * through Write. Barcode output is produced only for EAN-13.
 */
using System;
using System.Xml;

namespace MonitorDeImpressao.Drivers
{
    public class DR600 : PrinterDriver
    {
        /// <summary>
        /// The base constructor has already set WideBarWidth to 2, so this assignment replaces it
        /// with 3 for this model.
        /// </summary>
        public DR600()
        {
            this.WideBarWidth = 3;
        }

        public override void Advance(int times = 1) 
        { 
            Write("M"); 
        }

        public override void FullCut() 
        { 
            Write("m");
        }

        public override void BeginNormal() 
        { 
            Write("\u0014");
        }

        public override void BeginCondensed() 
        { 
            Write("\u000F");
        }

        public override void EndCondensed() 
        { 
            Write("\u0012");
        }

        public override void BeginExpanded()
        {
            Write("\u000E");
        }

        public override void EndExpanded() 
        { 
            Write("\u0014");
        }

        public override void BeginBold() 
        {
            Write(ESC + "E");
        }

        public override void EndBold() 
        {
            Write(ESC + "F");
        }

        public override void WriteBarCode(String text)
        {
            // For any other BarCodeType nothing is appended, so the text never reaches the buffer.
            // For EAN-13 the digits follow the fixed prefix and end with a zero character.
            if (BarCodeType == BarCode.EAN_13)
            {
                buffer.Append(
                      "\u001B"
                    + (char)0x62
                    + (char)0x1
                    + (char)0x3
                    + "P1"
                    + text
                    + (char)0
                );
            }
        }

        public override void BeginTag(XmlReader r)
        {
            base.BeginTag(r);
        }

        public override void EndTag(XmlReader r)
        {
            base.EndTag(r);
        }

    }
}
