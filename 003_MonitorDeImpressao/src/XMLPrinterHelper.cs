/*
 * Turns an XML print document into device output by streaming its nodes. Translate routes them to
 * a PrinterDriver chosen by the PrinterDoc element and returns that driver's accumulated command
 * string. Execute routes them to a fiscal ECFBase device and reports success from its Error field.
 * Both readers drop whitespace-only nodes and set the text reader's XmlResolver to null.
 */
using System;
using System.IO;
using System.Xml;
using MonitorDeImpressao.Drivers;
using AlroTo.Framework.Core;
using System.Xml.Schema;

namespace MonitorDeImpressao
{
    public class XMLPrinterHelper
    {
        /// <summary>
        /// Kept on the instance, so a later Translate without a PrinterDoc element reuses the
        /// earlier driver and appends to its buffer.
        /// </summary>
        private PrinterDriver translationDriver;
        /// <summary>
        /// Static, so one fiscal device is shared by every instance and kept across calls; only the
        /// first ECF element creates it.
        /// </summary>
        private static ECFBase ecf;
        #region TRADUTOR PARA COMANDOS ESC/POS (IMPRESSORAS NAO FISCAIS)

        public String Translate(String xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;

            StringReader fileReader = new StringReader(xml);
            XmlTextReader textReader = new XmlTextReader(fileReader);
            textReader.XmlResolver = null;

            using (XmlReader r 
                = XmlReader.Create(textReader, settings))
            {
                
                while (r.Read())
                {
                    r.MoveToContent();

                    if (r.NodeType == XmlNodeType.Element)
                    {
                        // Elements before PrinterDoc are skipped because no driver exists yet.
                        if (r.LocalName == "PrinterDoc")
                            InitTranslationsDriver(r);
                        else
                            if (translationDriver != null)
                                translationDriver.BeginTag(r);

                    }
                    else if (r.NodeType == XmlNodeType.EndElement)
                    {
                        if (translationDriver != null)
                            translationDriver.EndTag(r);

                    }
                    else if (r.NodeType == XmlNodeType.Text)
                    {
                        if (translationDriver != null)
                            translationDriver.Write(r.Value);

                    }
                }
            }

            // Throws NullReferenceException when no PrinterDoc element has appeared on this
            // instance.
            return translationDriver.Content;
        }

        private void InitTranslationsDriver(XmlReader r)
        {
            // The driver name is the first attribute, whatever it is called; an unknown name
            // throws.
            String driver = r.GetAttribute(0);

            if (driver == "PPLA") 
                translationDriver = new Drivers.PPLA();

            else if (driver == "DR600") 
                translationDriver = new DR600();

            else if (driver == "MP-4200-TH") 
                translationDriver = new MP_4200_TH();

            else 
                throw new ApplicationException("Driver de impressora <" + driver + "> não reconhecido");

        }

        #endregion

        #region TRADUTOR PARA COMANDOS ECF DE IMPRESSORAS FISCAIS

        public Boolean Execute(INotificator notificator, String xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;

            StringReader fileReader = new StringReader(xml);
            XmlTextReader textReader = new XmlTextReader(fileReader);
            textReader.XmlResolver = null;

            using (XmlReader r 
                = XmlReader.Create(textReader, settings))
            {
                while (r.Read())
                {
                    r.MoveToContent();

                    if (r.NodeType == XmlNodeType.Element)
                    {
                        if (r.LocalName == "ECF")
                        {
                            String ver = "";
                            // The version is read only when the element has exactly two
                            // attributes; the first attribute is always the model name.
                            if (r.AttributeCount == 2)
                                ver = r.GetAttribute(1);
                            if (ecf == null)
                            {
                                // An empty or "1.7" version builds ECF_1_7, and any other value
                                // builds ECF_1_8. Later ECF elements only call Init, so their
                                // model, version and notificator are not used.
                                if (ver == "" || ver == "1.7")
                                    ecf = new ECF_1_7(notificator, r.GetAttribute(0));
                                else
                                    ecf = new ECF_1_8(notificator, r.GetAttribute(0));
                            }
                            else
                                ecf.Init();
                        }
                        else
                            if (ecf != null)
                                ecf.BeginTag(r);

                    }
                    else if (r.NodeType == XmlNodeType.EndElement)
                    {
                        if (ecf != null)
                            ecf.EndTag(r);
                    }
                    else if (r.NodeType == XmlNodeType.Text)
                    {
                        if (ecf != null)
                        {
                            // Text reaches the device only while a gerencial report is open; all
                            // other text is dropped.
                            if (ecf.EmModoDeRelatorioGerencial)
                            {
                                if (r.Value != null) ecf.EscreverTexto(r.Value);
                            }
                        }
                    }
                }
            }

            // Throws NullReferenceException if no ECF element has ever been seen.
            return ecf.Error == 0;

        }
        #endregion
    }
}
