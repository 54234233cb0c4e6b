/*
 * Appends timestamped log entries to a file as small XML fragments and reads such a file back into
 * a DataSet. Static state shared by all instances holds the last message and its time, which lets
 * WriteLogInformation skip a message repeated within about a minute.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace WelroFen.Repository.Utils
{
    public class LogFile
    {
        /// <summary>
        /// These are static, so repeat suppression applies across all LogFile instances in the
        /// process.
        /// </summary>
        public static string LastMessage { get; set; }
        public static DateTime LastDateTime { get; set; }
        static LogFile()
        {
            LastMessage = "";
            LastDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// Write a info message  into a log file.
        /// </summary>
        public void WriteLogInformation(string filename, string info1)
        {
            DateTime now = DateTime.Now;

            // Example: a message written at 10:00:00 and repeated at 10:00:50 is skipped, but the
            // same message at 10:01:30 is written. A different message is always written.
            if (LastMessage == info1)
            {
                if ((now.Subtract(LastDateTime).TotalMinutes) <= 1)
                {
                    return;
                }
            }

            StringBuilder sb = new StringBuilder();

            using (StringWriter sw = new StringWriter(sb))
            {
                using (XmlTextWriter xtw = new XmlTextWriter(sw))
                {
                    xtw.WriteStartElement("Log.BeltaroOMS");
                    xtw.WriteElementString("DataHora", now.ToString());
                    xtw.WriteElementString("Mensagem", info1);
                    xtw.WriteEndElement();
                }
            }
            // Each call appends one element, so the file holds many top-level elements rather than
            // one XML document, and ReadLogfile reads it through XmlLogfileStream.
            using (StreamWriter w = new StreamWriter(filename, true, Encoding.UTF8))
            {
                w.WriteLine(sb.ToString());
            }

            LastMessage = info1;
            LastDateTime = now;
        }

        public DataSet ReadLogfile(string filename)
        {
            using (XmlLogfileStream xls = new XmlLogfileStream(filename))
            {
                DataSet ds = new DataSet();
                ds.ReadXml(xls);
                return ds;
            }
        }
    }
}
