/*
 * Base printer driver that XMLPrinterHelper feeds node by node. BeginTag and EndTag map tag names
 * to formatting hooks, Write receives text, and all output accumulates in a StringBuilder that
 * Content returns as one string. The hooks are empty here, so subclasses decide the actual bytes.
 * Barcode settings are filled from tag attributes by SetBarCode and SetBarCodeHeight.
 */
using System;
using System.Text;
using System.Xml;

namespace MonitorDeImpressao.Drivers
{
    public enum BarCode
    {
          Code_3_of_9
        , UPC_A
        , UPC_E
        , Interleaved_2_of_5
        , EAN_13
        , EAN_8	
    }

    public class PrinterDriver
    {
        protected StringBuilder buffer;

        /// <summary>
        /// Clear is virtual and runs first, so a subclass override of it executes before the
        /// subclass constructor body.
        /// </summary>
        public PrinterDriver()
        {
            Clear();
            PixelWidth = 0;
            PixelHeight = 0;            
            FontCode = "0";
            SubTypeFontCode = "0";
            HorzMult = "1";
            VertMult = "1";
            Orientation = 1;
            BarCodeType = BarCode.EAN_13;
            WideBarWidth = 2;
            NarrowBarWidth = 1;
            BarCodeHeight = 80;

            Mode = "text"; // normal text
        }

        public virtual void Clear()
        {
            buffer = new StringBuilder();
        }

        public virtual void Init() { }

        #region Propriedades
        public double X { get; set; }
        public double Y { get; set; }
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
        public string FontCode { get; set; }
        public string SubTypeFontCode { get; set; }
        public string HorzMult { get; set; }
        public string VertMult { get; set; }
        public int Orientation { get; set; }
        public string Mode { get; set; }

        public BarCode BarCodeType{get;set;}
        public int WideBarWidth { get; set; }
        public int NarrowBarWidth { get; set; }
        public int BarCodeHeight { get; set; }
        public int BarCodeWidth { get; set; }

        public string Content
        {
            get
            {
                return buffer.ToString();
            }
        }
        #endregion

        public virtual void FullCut()
        {
        }

        public virtual void PartialCut()
        {

        }

        public virtual void Advance(int times = 1)
        {
        }
       
        /// <summary>
        /// Appends directly instead of going through Write, so subclass overrides of Write do not
        /// apply.
        /// </summary>
        public virtual void Raw(String text)
        {
            buffer.Append(text);
        }

        public virtual void Write(String text)
        {
            buffer.Append(text);
        }

        /// <summary>
        /// Goes through Write, so a subclass that overrides Write also handles the newline; in
        /// MP_4200_TH text mode this yields a second line break.
        /// </summary>
        public virtual void WriteLine(String text)
        {
            Write(text + '\n');
        }

        public virtual void WriteBarCode(String text)
        {

        }

        public virtual void BeginBold()
        {

        }

        public virtual void EndBold()
        {

        }

        public virtual void BeginNormal()
        {

        }

        public virtual void EndNormal()
        {

        }

        public virtual void BeginCondensed()
        {

        }

        public virtual void EndCondensed()
        {
        }

        public virtual void BeginExpanded()
        {

        }

        public virtual void EndExpanded()
        {

        }

        public static char ESC = (char)27;
        public const int STX = 2;

        protected void SetBarCodeHeight(String height)
        {
            // Non-numeric text makes int.Parse throw; a missing attribute restores the default of
            // 80.
            if (height != null) BarCodeHeight = int.Parse(height);
            else BarCodeHeight = 80;
        }

        /// <summary>
        /// Names must match exactly, including spaces and case, as in "EAN 13". Null selects
        /// EAN-13, and any other text throws.
        /// </summary>
        protected void SetBarCode(String type)
        {
            if (type != null)
            {
                if (type == "Code 3 of 9") BarCodeType = BarCode.Code_3_of_9;
                else if (type == "UPC A") BarCodeType = BarCode.UPC_A;
                else if (type == "UPC E") BarCodeType = BarCode.UPC_E;
                else if (type == "Interleaved 2 of 5") BarCodeType = BarCode.Interleaved_2_of_5;
                else if (type == "EAN 13") BarCodeType = BarCode.EAN_13;
                else if (type == "EAN 8") BarCodeType = BarCode.EAN_8;
                else throw new ApplicationException("Tipo de codigo de barras nao reconhecido: " + type);
            }
            else BarCodeType = BarCode.EAN_13;
        }

        public virtual void BeginTag(XmlReader r)
        {
            // This check stands apart from the chain below, so br appends a newline and then
            // matches nothing else.
            if (r.LocalName == "br") buffer.Append('\n');
            if (r.LocalName == "b") this.BeginBold();
            else if (r.LocalName == "e") this.BeginExpanded();
            else if (r.LocalName == "c") this.BeginCondensed();
            else if (r.LocalName == "n") this.BeginNormal();
            else if (r.LocalName == "advance") 
                this.Advance(r.AttributeCount>0 ? int.Parse(r.GetAttribute(0)):1);
            else if (r.LocalName == "cut")
                this.FullCut();

        }

        /// <summary>
        /// Only b, e, c and n have closing actions; closing any other tag does nothing here.
        /// </summary>
        public virtual void EndTag(XmlReader r)
        {
            if (r.LocalName == "b") this.EndBold();
            else if (r.LocalName == "e") this.EndExpanded();
            else if (r.LocalName == "c") this.EndCondensed();
            else if (r.LocalName == "n") this.EndNormal();

        }

        
    }
}
