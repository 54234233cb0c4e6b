using System;
using System.IO;
using System.Text;
using System.Xml;

namespace WelroFen.Repository.SmartSales.Utils
{
    public class LogFile
    {
        public static string LastMessage { get; set; }
        public static DateTime LastDateTime { get; set; }

        static LogFile()
        {
            LastMessage = "";
            LastDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// Skips writing when the message matches the previous one and less than a minute has
        /// passed since it, so repeats are logged at most once a minute.
        /// </summary>
        public void WriteLogInformation(string filename, string info1)
        {
            var dataHora = DateTime.Now;
            // The last message and its time are static, so the suppression applies across all
            // LogFile instances.
            if (LastMessage == info1)
            {
                // Nao escreve se a mensagem for a mesma que a anterior
                if(dataHora.Subtract(LastDateTime).TotalMinutes <= 1)
                    return;
            }

            var strInfo = new StringBuilder();
            using (var tw = new StringWriter(strInfo))
            {
                using (var xw = new XmlTextWriter(tw))
                {
                    xw.WriteStartElement("Log.BeltaroOMS");
                    xw.WriteElementString("DataHora", dataHora.ToString());
                    xw.WriteElementString("Mensagem", info1);
                    xw.WriteEndElement();
                }
            }

            // Each entry is a separate XML element appended to the file, so the file as a whole
            // has no single root element.
            using (var sw = new StreamWriter(filename, true, Encoding.UTF8))
            {
                sw.WriteLine(strInfo.ToString());
            }

            LastMessage = info1;
            LastDateTime = dataHora;
        }

        public System.Data.DataSet ReadLogfile(string filename)
        {
            using (var reader = new XmlLogfileStream(filename))
            {
                var xmlDs = new System.Data.DataSet();
                xmlDs.ReadXml(reader);

                return xmlDs;
                
            }
        }
    }
}
