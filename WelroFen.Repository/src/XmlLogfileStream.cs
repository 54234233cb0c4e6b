using System.IO;
using System.Text;

namespace WelroFen.Repository
{
    public class XmlLogfileStream : MemoryStream
    {
        public XmlLogfileStream(string filename) : base(Encoding.UTF8.GetBytes("<Log>" + File.ReadAllText(filename) + "</Log>"))
        {
        }
    }
}
